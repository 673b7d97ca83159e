// Stand-in for Android on this machine: the device host. It launches the MainLauncher activity
// as Android does, runs the one UI thread, keeps the app's data folder, resolves resources and
// the manifest, and turns the lines typed on standard input into what the page, the user or
// Android would do (README lists them).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Webkit;
using Firebase.Messaging;

namespace Android.Host
{
    internal static class Device
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        internal static readonly string BaseDir = AppContext.BaseDirectory;
        internal static readonly XElement Manifest = XDocument.Load(Path.Combine(BaseDir, "Properties", "AndroidManifest.xml")).Root;
        internal static readonly string PackageName = Manifest.Attribute("package").Value;
        internal static readonly string VersionName = Manifest.Attribute(AndroidNs + "versionName").Value;
        internal static string DataDir;
        internal static AlertDialog OpenDialog;

        private static readonly BlockingCollection<Action> uiQueue = new BlockingCollection<Action>();
        private static Thread uiThread;
        private static Activity activity;
        private static FirebaseMessagingService messagingService;

        private static void Main()
        {
            DataDir = Environment.GetEnvironmentVariable("ANDROID_DATA_DIR") ?? Path.Combine(BaseDir, "data", PackageName);
            Directory.CreateDirectory(DataDir);
            // Personal (My Documents) is the app's files folder, as on a device.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.GetFullPath(DataDir));
            if (CultureInfo.CurrentUICulture.Name == "")
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-US");

            Application.Context = new Application();
            uiThread = new Thread(() => { foreach (Action action in uiQueue.GetConsumingEnumerable()) action(); }) { IsBackground = true };
            uiThread.Start();

            Type[] types = Assembly.GetExecutingAssembly().GetTypes();
            Type launcher = types.Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Type messaging = types.SingleOrDefault(t => t.IsSubclassOf(typeof(FirebaseMessagingService)) && t.GetCustomAttribute<ServiceAttribute>() != null);
            Post(() =>
            {
                activity = (Activity)Activator.CreateInstance(launcher);
                activity.Launch();
            });
            // The messaging service is created once at startup, whereas Android creates the
            // service when a token or message arrives.
            if (messaging != null) messagingService = (FirebaseMessagingService)Activator.CreateInstance(messaging);

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                Command(line.Trim());
        }

        private static void Command(string line)
        {
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string arg = space < 0 ? "" : line.Substring(space + 1);
            switch (verb)
            {
                case "": break;
                case "back": Post(() => activity.OnBackPressed()); break;
                case "pause": Post(() => activity.Pause()); break;
                case "resume": Post(() => activity.Resume()); break;
                case "token": messagingService.OnNewToken(arg); break;
                case "push":
                    string[] message = arg.Split(new[] { '|' }, 2);
                    messagingService.OnMessageReceived(new RemoteMessage(message[0], message.Length > 1 ? message[1] : ""));
                    break;
                case "data": messagingService.OnMessageReceived(new RemoteMessage()); break;
                case "alert": Post(() => CurrentWebView().ChromeClient?.OnJsAlert(CurrentWebView(), CurrentWebView().Url, arg, new JsResult())); break;
                case "confirm": Post(() => CurrentWebView().ChromeClient?.OnJsConfirm(CurrentWebView(), CurrentWebView().Url, arg, new JsResult())); break;
                case "ok":
                case "cancel": Post(() => OpenDialog?.Press(verb == "ok")); break;
                default:
                    if (line.Contains(":")) Post(() => CurrentWebView().Navigate(line));
                    else Console.WriteLine("unknown command: " + line);
                    break;
            }
        }

        private static WebView CurrentWebView() => activity.ContentView.All().OfType<WebView>().First();

        internal static bool OnUiThread => Thread.CurrentThread == uiThread;

        internal static void Post(Action action) => uiQueue.Add(action);

        // Resources: the ids of the generated Resource class, by type (Id, Layout, Drawable...) and name.
        private static readonly Dictionary<int, (string Type, string Name)> resourceNames = typeof(Resource).GetNestedTypes()
            .SelectMany(t => t.GetFields().Select(f => (Id: (int)f.GetRawConstantValue(), Type: t.Name, Name: f.Name)))
            .ToDictionary(r => r.Id, r => (r.Type, r.Name));

        private static readonly Dictionary<string, string> resourceTypes = new Dictionary<string, string>
        {
            ["anim"] = "Animation", ["color"] = "Color", ["drawable"] = "Drawable", ["id"] = "Id", ["layout"] = "Layout"
        };

        internal static (string Type, string Name) ResourceName(int id) =>
            resourceNames.TryGetValue(id, out var name) ? name : throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));

        /// <summary>The id of a reference such as "@drawable/icon" or "@+id/mainview".</summary>
        internal static int ResourceId(string reference)
        {
            string[] parts = reference.TrimStart('@', '+').Split('/');
            FieldInfo field = typeof(Resource).GetNestedType(resourceTypes[parts[0]])?.GetField(parts[1]);
            return field != null ? (int)field.GetRawConstantValue() : throw new Resources.NotFoundException(reference);
        }

        internal static string ResourcePath(string folder, string file) => Path.Combine(BaseDir, "Resources", folder, file);

        /// <summary>Builds the views of a layout, with their ids and visibility.</summary>
        internal static View Inflate(Context context, int layoutId)
        {
            XElement root = XDocument.Load(ResourcePath("layout", ResourceName(layoutId).Name + ".axml")).Root;
            return Inflate(context, root);
        }

        /// <summary>
        /// Only the id and visibility attributes are applied to each view, while Android's inflater
        /// also applies the element's other attributes, such as sizes and text.
        /// </summary>
        private static View Inflate(Context context, XElement element)
        {
            Type type = typeof(View).Assembly.GetTypes().Single(t => t.Name == element.Name.LocalName && typeof(View).IsAssignableFrom(t));
            var view = (View)Activator.CreateInstance(type, context);
            string id = (string)element.Attribute(AndroidNs + "id");
            if (id != null)
            {
                view.Id = ResourceId(id);
                view.IdName = id.Split('/')[1];
            }
            string visibility = (string)element.Attribute(AndroidNs + "visibility");
            if (visibility != null) view.visibility = (ViewStates)Enum.Parse(typeof(ViewStates), visibility, true);
            foreach (XElement child in element.Elements()) ((ViewGroup)view).AddView(Inflate(context, child));
            return view;
        }

        /// <summary>A colour of Resources/values as ARGB; an id that is no colour throws.</summary>
        internal static int Color(int id)
        {
            var (type, name) = ResourceName(id);
            string value = type != "Color" ? null : Directory.GetFiles(Path.Combine(BaseDir, "Resources", "values"), "*.xml")
                .SelectMany(f => XDocument.Load(f).Root.Elements("color"))
                .FirstOrDefault(c => (string)c.Attribute("name") == name)?.Value.Trim().TrimStart('#');
            if (value == null) throw new Resources.NotFoundException("Color resource ID #0x" + id.ToString("x"));
            // A six-digit value gets an opaque FF alpha, and any other length is read as plain
            // hex, so "#FFF" gives 0x00000FFF here where Android expands it to opaque white
            // 0xFFFFFFFF.
            return (int)Convert.ToUInt32(value.Length == 6 ? "FF" + value : value, 16);
        }
    }
}
