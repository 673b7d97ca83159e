// Stand-in for Android on this machine: Android.Content and its PM and Res parts, with only what
// the app calls. The package manager answers from Properties/AndroidManifest.xml.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Host;
using Android.OS;

namespace Android.Content
{
    public abstract class Context
    {
        public const string NotificationService = "notification";

        public string PackageName => Device.PackageName;
        public Context ApplicationContext => Application.Context;
        public PackageManager PackageManager { get; } = new PackageManager();
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public Resources Resources { get; } = new Resources();

        /// <summary>
        /// Only the notification name gives a service, as a new manager on each call, and any other
        /// name gives null, while Android also returns its other system services.
        /// </summary>
        public object GetSystemService(string name) => name == NotificationService ? new NotificationManager() : null;

        /// <summary>
        /// Only prints the intent's data, where Android starts the matching activity.
        /// </summary>
        public void StartActivity(Intent intent) => Console.WriteLine("open " + intent.Data);
    }

    public class ContentResolver
    {
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action, Android.Net.Uri uri)
        {
            Data = uri;
        }

        public Android.Net.Uri Data { get; }
    }

    public class DialogClickEventArgs : EventArgs
    {
    }

    public interface ISharedPreferences : IDisposable
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : IDisposable
    {
        ISharedPreferencesEditor PutString(string key, string value);
        void Apply();
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public enum LaunchMode
    {
        SingleTask = 2
    }

    [Flags]
    public enum PackageInfoFlags
    {
        MetaData = 128
    }

    public class PackageManager
    {
        /// <summary>
        /// Ignores the package name and flags and always gives this app's version, whereas Android
        /// throws NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo { VersionName = Device.VersionName };

        /// <summary>The application's meta-data: android:value as a string, android:resource as its resource id.</summary>
        public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags)
        {
            var metaData = new Bundle();
            foreach (XElement item in Device.Manifest.Element("application")?.Elements("meta-data") ?? Enumerable.Empty<XElement>())
            {
                string resource = (string)item.Attribute(Device.AndroidNs + "resource");
                metaData.Put((string)item.Attribute(Device.AndroidNs + "name"),
                    resource != null ? (object)Device.ResourceId(resource) : (string)item.Attribute(Device.AndroidNs + "value"));
            }
            return new ApplicationInfo { MetaData = metaData };
        }

        public Intent GetLaunchIntentForPackage(string packageName) => new Intent("android.intent.action.MAIN", null);
    }

    public class PackageInfo
    {
        public string VersionName { get; set; }
    }

    public class ApplicationInfo
    {
        public Bundle MetaData { get; set; }
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        /// <summary>A drawable resource: a picture, or the frames of an animation-list.</summary>
        public Drawable GetDrawable(int id)
        {
            var (type, name) = Device.ResourceName(id);
            if (type == "Drawable") return new BitmapDrawable();
            if (type != "Animation") throw new NotFoundException("Drawable resource ID #0x" + id.ToString("x"));
            XElement list = XDocument.Load(Device.ResourcePath("anim", name + ".xml")).Root;
            return new AnimationDrawable(name, list.Elements("item").Select(i => ((string)i.Attribute(Device.AndroidNs + "drawable")).Split('/')[1])
                .Select(frame => File.Exists(Device.ResourcePath("drawable", frame + ".png")) ? frame : throw new NotFoundException(frame)).ToArray());
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}
