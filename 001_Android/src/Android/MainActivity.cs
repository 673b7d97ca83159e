/*
 * Launcher activity that starts the app. It shows an animated splash image and routes unhandled
 * and unobserved exceptions into timestamped log files. It also creates the push notification
 * channel and binds the layout's WebView to a HybridWebView. Controllers are then registered and
 * SplashController is started on a background task. The static _context and _dataAccess fields are
 * read by the Firebase helper classes, so _context has to be set before CreateNotificationChannel
 * runs.
 */
namespace Android
{
    using Android.App;
    using Android.Content.PM;
    using Android.OS;
    using Android.Webkit;
    using Android.Widget;
    using Android.Graphics.Drawables;
    using Portable;
    using Portable.Controller;
    using Android.Views;
    using Java.IO;
    using Newtonsoft.Json;
    using Service;
    using System;
    using System.Threading.Tasks;
    using Android.Content;
    using static Android.Provider.ContactsContract.CommonDataKinds;
    using Android.Util;
    using Android.Runtime;
    using Android.Provider;

    /// <summary>
    /// SingleTask keeps a single instance of the activity, and the screen is fixed to portrait. The
    /// splash theme applies until the layout is set.
    /// </summary>
    [Activity(Theme = "@style/MyTheme.Splash", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTask)]
	public class MainActivity : Activity
	{
		public static Context _context;
		public WebView webView;
		/// <summary>
		/// This flag is read through HybridWebView.IsAppVisible.
		/// </summary>
		internal static bool isVisible = false;
		public static DataAccess _dataAccess;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.Main);
			// This must come before FirebaseHelper.CreateNotificationChannel, which reads
			// _context.
			_context = global::Android.App.Application.Context;

			try
			{

				var animImageView = FindViewById<ImageView>(Resource.Id.splash);
				animImageView.SetAdjustViewBounds(true);
				animImageView.SetImageDrawable(Resources.GetDrawable(Resource.Animation.TransitionAnim));               
				// The animation is started in a posted callback, after the view has been attached.
				// If anything in the splash setup fails, it is logged and startup carries on.
				animImageView.Post(() => {
					try
					{
						((AnimationDrawable)animImageView.Drawable).Start();
					}
					catch (Exception ex)
					{
						LogException(ex);
					}
				});

			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
			{
				// Remote debugging of the page is on only when IsDebugRelease is true, and that
				// property returns false.
				global::Android.Webkit.WebView.SetWebContentsDebuggingEnabled(IsDebugRelease);
			}

			// Both handlers wrap the error in an Exception that names its source and pass it to
			// LogException.
			AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
			System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;

			FirebaseHelper.CreateNotificationChannel();

			webView = FindViewById<WebView>(Resource.Id.mainview);
			if(Build.VERSION.SdkInt >= BuildVersionCodes.O)
			{
				// Autofill is turned off for the WebView on API 26 and later.
				webView.ImportantForAutofill = ImportantForAutofill.No;
			}


			// _dataAccess is set here; a token arriving in OnNewToken before the activity has been
			// created is saved through a DataAccess of its own.
			var dataAccess = new DataAccess(this);
			_dataAccess = dataAccess;
			HybridWebView hybridWebView = new HybridWebView(webView);
			
            // Registration and Splash run off the UI thread. HybridWebView still sends its WebView
            // calls back to the UI thread.
            Task.Run(() =>
			{

				RegisterControllers(hybridWebView, dataAccess);
			
				// The controller is looked up by the name "Splash", which only works after
				// RegisterControllers, because that method first clears all controllers.
				HybridRouteHandler.GetController<SplashController>("Splash").Splash();
			});
			
		}

		private void RegisterControllers(HybridWebView webView, IDataAccess dataAccess)
		{

			// Clearing first means an activity created again does not keep controllers bound to an
			// earlier WebView.
			HybridRouteHandler.ClearControllers();
			
			HybridRouteHandler.RegisterController(new HomeController(webView, dataAccess));
			HybridRouteHandler.RegisterController(new AppController(webView, dataAccess));
			HybridRouteHandler.RegisterController(new RegisterController(webView, dataAccess));
			HybridRouteHandler.RegisterController(new LoginController(webView, dataAccess));
            HybridRouteHandler.RegisterController(new SplashController(webView, dataAccess));
            HybridRouteHandler.RegisterController(new I18nController(webView, dataAccess));
            HybridRouteHandler.RegisterController(new OrdersController(webView, dataAccess));
			HybridRouteHandler.RegisterController(new SettingsController(webView, dataAccess));
			HybridRouteHandler.RegisterController(new UsersController(webView, dataAccess));
			HybridRouteHandler.RegisterController(new GpsController(webView, dataAccess));
		}
		public override void OnBackPressed()
		{
			// The back button is handled by the page's script. Since base.OnBackPressed is not
			// called, pressing back never closes the activity.
			webView.EvaluateJavascript("app.methods.goBack()", null);
		}

		protected override void OnResume()
		{
			base.OnResume();
			isVisible = true;
		}

		protected override void OnPause()
		{
			base.OnPause();
			isVisible = false;
		}

		protected override void OnRestart()
		{
			base.OnRestart();
		}

		private static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
		{
			LogException(new Exception("TaskSchedulerOnUnobservedTaskException", unobservedTaskExceptionEventArgs.Exception));
		}

		private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
		{
			// ExceptionObject is cast with "as", so a thrown object that is not an Exception ends
			// up as a null inner exception.
			LogException(new Exception("CurrentDomainOnUnhandledException", unhandledExceptionEventArgs.ExceptionObject as Exception));
		}

		/// <summary>
		/// This writes to the same folder with the same trace_ naming as
		/// HybridWebView.LogException, so GetLogFiles lists both kinds of file.
		/// </summary>
		public static void LogException(Exception exception)
		{
			string timestamp = DateTime.UtcNow.ToString("yyyyMMddHHmmssfff");

			var logDirectory = new File(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "/logs/");
			logDirectory.Mkdirs();
			var file = new File(logDirectory, "trace_" + timestamp + ".stack");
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

		public static bool IsDebugRelease
		{
			get
			{
				return false;
			}
		}

    }
}
