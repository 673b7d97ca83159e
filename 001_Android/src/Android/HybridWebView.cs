/*
 * Drives an HTML and JavaScript user interface hosted in an Android WebView for the portable
 * controllers. It loads pages packaged under the app's assets and passes parameters to them in a
 * query string. It runs script in the page, sends link clicks through HybridRouteHandler, and
 * shows JavaScript alerts and confirms as native dialogs. It also keeps a static registry of
 * services keyed by type name, and it reports device details. Exceptions are written to
 * timestamped files under a logs folder, where they can later be read back and deleted. Every
 * WebView call goes through RunOnUIThread, which casts the view's Context to Activity, so the
 * WebView must be hosted by an activity.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Newtonsoft.Json;
using Portable;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Portable.Services;
using Android.Provider;
using Android.Bluetooth;
using Android.Runtime;
using Java.IO;
using static Android.Provider.ContactsContract.CommonDataKinds;
using Android.Content.PM;

namespace Android
{
	internal class HybridWebView : IHybridWebViewPortable
	{
        public String BasePath { get; set; } = "web/Views/";
		/// <summary>
		/// The registry is static, so it is shared by every HybridWebView. Keys are full type
		/// names, which means there is at most one service per concrete type.
		/// </summary>
		private static System.Collections.SortedList _services = new System.Collections.SortedList();

		WebView webView;

		public HybridWebView(WebView uiWebView)
		{
			this.webView = uiWebView;
			var webViewClient = new HybridWebViewClient();
			this.webView.SetWebViewClient(webViewClient);
			this.webView.Settings.JavaScriptEnabled = true;
			this.webView.Settings.AllowFileAccess = true;
			this.webView.Settings.AllowContentAccess = true;
			this.webView.Settings.DomStorageEnabled = true;
			this.webView.SetBackgroundColor(Android.Graphics.Color.Transparent);
			this.webView.Settings.AllowUniversalAccessFromFileURLs = true;
			// A chrome client is needed so that OnJsAlert and OnJsConfirm below are called for the
			// page's alert() and confirm().
			this.webView.SetWebChromeClient(new HybridWebChromeClient(this.webView.Context));
		}

		private class HybridWebViewClient : WebViewClient
		{
			public override bool ShouldOverrideUrlLoading(WebView webView, string url)
			{
				// Controllers get the URL first. Whatever happens next, this overload returns
				// true, so the WebView never navigates by itself. An unhandled tel: or http(s)
				// link opens in an external app through ACTION_VIEW, and any other unhandled URL
				// is dropped.
				var handled = HybridRouteHandler.HandleRequest(url);

				if (!handled)
				{
					if (url.StartsWith("tel:") || url.StartsWith("http"))
					{
						Android.Content.Intent intent = new Android.Content.Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
						((Activity)webView.Context).StartActivity(intent);
					}
				}

				return true;
			}

			public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
			{
				return base.ShouldOverrideUrlLoading(view, request);
			}
		}

		private class HybridWebChromeClient : WebChromeClient
		{
			private Context context;

			public HybridWebChromeClient(Context context)
			{
				this.context = context;
			}

			/// <summary>
			/// Returning true tells the WebView that the dialog is being handled here. The page's
			/// script stays blocked until result.Confirm is called, and because the dialog cannot
			/// be cancelled, its only way out is the Ok button.
			/// </summary>
			public override bool OnJsAlert(WebView view, string url, string message, JsResult result)
			{
				new AlertDialog.Builder(context)
					.SetMessage(message)
					.SetCancelable(false)
					.SetPositiveButton("Ok", (sender, args) => result.Confirm())
					.Create()
					.Show();

				return true;
			}

			/// <summary>
			/// Ok makes the page's confirm() return true, and Cancel makes it return false.
			/// </summary>
			public override bool OnJsConfirm(WebView view, string url, string message, JsResult result)
			{
				new AlertDialog.Builder(context)
					.SetMessage(message)
					.SetCancelable(false)
					.SetPositiveButton("Ok", (sender, args) => result.Confirm())
					.SetNegativeButton("Cancel", (sender, args) => result.Cancel())
					.Create()
					.Show();

				return true;
			}
		}

		public void LoadHtmlString(String html)
		{
			// The HTML is given the app's files folder as its base URL, so relative references
			// inside it resolve against that folder.
			var path =  string.Format("/data/data/{0}/files/", Android.App.Application.Context.PackageName);
			var url = "file://" + path;
			RunOnUIThread(() => webView.LoadDataWithBaseURL(url, html, "text/html", "UTF-8", null));
		}
		/// <summary>
		/// This method returns "" at once. The script runs later on the UI thread and its result is
		/// not collected. While the WebView is still hidden, the first script that contains
		/// "login.init" removes the splash overlay, fades the WebView in over 250 ms and makes the
		/// status bar white. Other scripts sent while the view is hidden still run, but the view
		/// stays hidden.
		/// </summary>
		public string EvaluateJavascript(string script)
		{
			RunOnUIThread(() => { 
				if(webView.Visibility == ViewStates.Invisible)
				{
					if(script.Contains("login.init"))
					{
						var overlay = ((Activity)webView.Context).FindViewById<RelativeLayout>(Resource.Id.splashOverlay);
						overlay.Visibility = ViewStates.Gone;

						var parent =((Activity)webView.Context).FindViewById<RelativeLayout>(Resource.Id.contentLayout);
						parent.RemoveView(overlay);

						webView.Visibility = ViewStates.Visible;
						webView.Alpha = 0.0f;
						webView.Animate().SetDuration(250).Alpha(1.0f);
						((Activity)webView.Context).Window.SetStatusBarColor(Color.Rgb(255,255,255) );
					}
				}

				webView.EvaluateJavascript(script, null); 
			});
			return "";
		}

		public void ClearCache()
		{

			RunOnUIThread(() =>
			{
				webView.ClearCache(true);
				Android.Webkit.CookieManager.Instance.RemoveAllCookie();
			});
			

		}

		public void CloseApp()
		{
			// This ends the app's own process at once, without any activity lifecycle callbacks.
			Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
		}

		public void LoadView(string controller, string viewName, IDictionary<string, string> parameters)
		{
			var tempParams = new List<string>();
			foreach (var item in parameters)
			{
				// Keys and values are percent-escaped, and a null value becomes empty. For
				// example, {id: "5", q: "a b"} gives ?id=5&q=a%20b, while an empty dictionary
				// leaves only "?".
				tempParams.Add(System.Uri.EscapeDataString(item.Key) + "=" + System.Uri.EscapeDataString(item.Value ?? ""));
			}

			var queryString = "?" + string.Join("&", tempParams);
			// A slash is added only when there is a controller folder, so an empty controller
			// loads the view straight from BasePath.
			controller = String.IsNullOrEmpty(controller) ? controller : controller + "/";

			RunOnUIThread(() => webView.LoadUrl("file:///android_asset/" + BasePath + controller + viewName + ".html" + queryString));

		}

		public void LoadView(string controller, string viewName, object model)
		{
			// The model is passed through JSON so that its properties become the query parameters
			// of the other overload.
			var dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(model));
			LoadView(controller, viewName, dict);
		}

		public void LoadView(string controller, string viewName)
		{
			controller = String.IsNullOrEmpty(controller) ? controller : controller + "/";

			RunOnUIThread(() => webView.LoadUrl("file:///android_asset/" + BasePath + controller + viewName + ".html"));
		}

		private void RunOnUIThread(Action action)
		{
			((Activity)webView.Context).RunOnUiThread(action);
		}

		public void ExecuteJSFunction(string function, params object[] parameters)
		{
			var strFunction = function + "(";

			// Each argument is JSON-serialized, so strings arrive quoted and escaped. For example,
			// ("app.show", "a", 3) becomes app.show("a",3).
			strFunction += string.Join(",", parameters.Select(x => JsonConvert.SerializeObject(x)));

			strFunction += ")";

			EvaluateJavascript(strFunction);
		}

		public void RegisterService(IService service)
		{
			string key = service.GetType().FullName;
			// When a service of the same type is registered again, the previous instance is
			// stopped before it is replaced.
			if (_services.ContainsKey(key))
			{
				((IService)_services[key]).Stop();
				_services[key] = service;
			}
			else
			{
				_services[key] = service;
			}
		}

		public IService GetService<T>()
		{
			// The key is typeof(T).FullName, so T must be the concrete type that was registered,
			// not an interface. The non-generic SortedList indexer returns null for a key that is
			// not present.
			string key = typeof(T).FullName;
			return (IService)_services[key];
		}

		private string GetDeviceName()
		{
			string manufacturer = Build.Manufacturer;
			string model = Build.Model;

			// A manufacturer name is not repeated when the model already starts with it, compared
			// case-insensitively. For example, manufacturer "acme" with model "acme X1" gives
			// "Acme X1", while with model "Z5" it gives "Acme Z5".
			if (model.ToLowerInvariant().StartsWith(manufacturer.ToLowerInvariant()))
			{
				return Capitalize(model);
			}
			else
			{
				return Capitalize(manufacturer) + " " + model;
			}
		}

		string Capitalize(string s)
		{
			// A null or empty string gives "". Only the first character is changed.
			if (s == null || s.Count() == 0)
			{
				return "";
			}

			char first = s[0];
			if (Char.IsUpper(first))
			{
				return s;
			}

			var upper = Char.ToUpperInvariant(first);
			return upper + s.Substring(1);
		}

		private string GetDeviceId()
		{
			return Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
		}

		private string GetAndroidVersion()
		{
			string release = Build.VERSION.Release;

			var sdk = Build.VERSION.SdkInt;

			return "Android " + release + " (" + sdk.ToString() + ")";
		}

		public IDeviceInfo GetDeviceInfo()
		{

			var device = new Android.Models.DeviceInfo
			{
				Id = GetDeviceId(),
				Name = GetDeviceName(),
				OSVersion = GetAndroidVersion(),
				AppVersion = GetAppVersion()
			};

			return device;
		}

		private string GetAppVersion()
		{
			return global::Android.App.Application.Context.ApplicationContext.PackageManager.GetPackageInfo(
					global::Android.App.Application.Context.ApplicationContext.PackageName, 0).VersionName;
		}

		public void LogException(Exception exception)
		{
			// The file name holds the UTC time down to the millisecond. Because the digits sort in
			// time order, GetLogFiles' lexical sort lists the files oldest first.
			string timestamp = DateTime.UtcNow.ToString("yyyyMMddHHmmssfff");

			var logDirectory = new File(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "/logs/");
			logDirectory.Mkdirs();
			var file = new File(logDirectory, "trace_" + timestamp + ".stack");
			// Any failure while writing is swallowed, so logging an exception cannot throw from
			// this block.
			try
			{
				var s = exception.ToString();
				if (s.Length > 0)
				{
					file.CreateNewFile();
					var fs = new FileOutputStream(file);
					fs.Write(System.Text.Encoding.UTF8.GetBytes(s));
					fs.Flush();
					fs.Close();
				}
			}
			catch (Exception ex)
			{
				
			}
		}

		public string[] GetLog(string file)
		{
			// This takes a full path, as returned by GetLogFiles.
			return System.IO.File.ReadAllLines(file);
		}

		public string[] GetLogFiles()
		{
			// This reads the same logs folder that both LogException methods write to.
			return System.IO.Directory.GetFiles(new File(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "/logs/").AbsolutePath)
				.OrderBy(f => f).ToArray();
		}

		public void DeleteLogs(string[] files)
		{
			foreach(var file in files)
			{
				System.IO.File.Delete(file);
			}
		}

		public bool IsAppVisible()
		{
			// The flag is set in MainActivity.OnResume and cleared in OnPause.
			return MainActivity.isVisible;
		}
	}

}
