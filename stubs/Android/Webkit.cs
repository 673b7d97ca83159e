// Stand-in for Android on this machine: Android.Webkit and Android.Net, with only what the app
// calls. The WebView runs no script: it prints what it loads ("load <url> (<title>)") and what
// it evaluates ("js <script>"), and hands page navigations to its WebViewClient as Android does
// from API 24 on.
using System;
using System.IO;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Host;
using Android.Views;

namespace Android.Webkit
{
    public class WebView : View
    {
        private const string AssetPrefix = "file:///android_asset/";

        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        internal WebViewClient Client { get; private set; }
        internal WebChromeClient ChromeClient { get; private set; }
        internal string Url { get; private set; }

        public static void SetWebContentsDebuggingEnabled(bool enabled) { }

        public void SetWebViewClient(WebViewClient client) => Client = client;

        public void SetWebChromeClient(WebChromeClient client) => ChromeClient = client;

        /// <summary>Assets are read from the Assets folder beside the app.</summary>
        public void LoadUrl(string url)
        {
            Url = url;
            if (!url.StartsWith(AssetPrefix))
            {
                Console.WriteLine("load " + url);
                return;
            }
            string file = Path.Combine(Device.BaseDir, "Assets", url.Substring(AssetPrefix.Length).Split('?', '#')[0]);
            if (!File.Exists(file))
            {
                Console.WriteLine($"load {url}: not found");
                return;
            }
            Match title = Regex.Match(File.ReadAllText(file), "<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            Console.WriteLine($"load {url} ({title.Groups[1].Value.Trim()})");
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Url = baseUrl;
            Console.WriteLine($"load {baseUrl} ({data.Length} characters of {mimeType})");
        }

        public void EvaluateJavascript(string script, IValueCallback resultCallback) => Console.WriteLine("js " + script);

        public void ClearCache(bool includeDiskFiles) => Console.WriteLine("cache cleared");

        /// <summary>The page navigates to a URL: the client may take it, else the WebView loads it.</summary>
        internal void Navigate(string url)
        {
            if (Client == null || !Client.ShouldOverrideUrlLoading(this, new WebResourceRequest(url))) LoadUrl(url);
        }
    }

    public class WebSettings
    {
        public bool JavaScriptEnabled { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool AllowContentAccess { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
    }

    public interface IValueCallback
    {
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    internal class WebResourceRequest : IWebResourceRequest
    {
        public WebResourceRequest(string url)
        {
            Url = Android.Net.Uri.Parse(url);
        }

        public Android.Net.Uri Url { get; }
    }

    public class WebViewClient
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;

        /// <summary>As on Android, the base of this overload calls the one above.</summary>
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => ShouldOverrideUrlLoading(view, request.Url.ToString());
    }

    public class WebChromeClient
    {
        public virtual bool OnJsAlert(WebView view, string url, string message, JsResult result) => false;

        public virtual bool OnJsConfirm(WebView view, string url, string message, JsResult result) => false;
    }

    /// <summary>The answer to the page's alert() or confirm(), printed as "jsresult confirm" or "jsresult cancel".</summary>
    public class JsResult
    {
        public void Confirm() => Console.WriteLine("jsresult confirm");

        public void Cancel() => Console.WriteLine("jsresult cancel");
    }

    public class CookieManager
    {
        public static CookieManager Instance { get; } = new CookieManager();

        public void RemoveAllCookie() { }
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly string uri;

        private Uri(string uri)
        {
            this.uri = uri;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => uri;
    }
}
