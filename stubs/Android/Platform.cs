// Stand-in for Android on this machine: preferences, settings, Java.IO, Firebase Messaging and the
// support library, with only what the app calls, and the namespaces its files import.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Host;

namespace Android.Bluetooth { }
namespace Android.Icu.Text { }
namespace Android.Media { }
namespace Android.Runtime { }
namespace Android.Service { }
namespace Android.Util { }

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => SharedPreferences.Default;
    }

    /// <summary>
    /// The app's default preferences, kept as Android keeps them: shared_prefs/&lt;package&gt;_preferences.xml
    /// in the app's data folder. Apply writes the file before it returns.
    /// </summary>
    internal class SharedPreferences : ISharedPreferences
    {
        internal static readonly SharedPreferences Default = new SharedPreferences();

        private readonly string file = Path.Combine(Device.DataDir, "shared_prefs", Device.PackageName + "_preferences.xml");
        private readonly Dictionary<string, string> values;

        private SharedPreferences()
        {
            values = File.Exists(file)
                ? XDocument.Load(file).Root.Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value)
                : new Dictionary<string, string>();
        }

        public string GetString(string key, string defValue)
        {
            lock (values) return values.TryGetValue(key, out string value) ? value : defValue;
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        public void Dispose() { }

        private class Editor : ISharedPreferencesEditor
        {
            private readonly SharedPreferences preferences;
            private readonly Dictionary<string, string> changes = new Dictionary<string, string>();

            public Editor(SharedPreferences preferences)
            {
                this.preferences = preferences;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                changes[key] = value;
                return this;
            }

            /// <summary>
            /// Android's apply changes the values in memory at once and writes the file in the
            /// background, but here the write happens inside the lock.
            /// </summary>
            public void Apply()
            {
                lock (preferences.values)
                {
                    foreach (var change in changes) preferences.values[change.Key] = change.Value;
                    Directory.CreateDirectory(Path.GetDirectoryName(preferences.file));
                    // Every value is saved as a string element, and the constructor reads back
                    // only string elements, while Android's file can also hold int, boolean and
                    // other typed entries.
                    new XDocument(new XElement("map", preferences.values.Select(v => new XElement("string", new XAttribute("name", v.Key), v.Value))))
                        .Save(preferences.file);
                }
            }

            public void Dispose() { }
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>The device's id: made once, then kept in the app's data folder.</summary>
            public static string GetString(ContentResolver resolver, string name)
            {
                string file = Path.Combine(Device.DataDir, name);
                // Any name gets its own random 16-hex-digit value kept in a file of that name,
                // while Android answers only names of existing settings and gives null for the
                // rest.
                if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N").Substring(0, 16));
                return File.ReadAllText(file);
            }
        }
    }

    public sealed class ContactsContract
    {
        public sealed class CommonDataKinds
        {
        }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path)
        {
            AbsolutePath = Path.GetFullPath(path);
        }

        public File(File parent, string child) : this(Path.Combine(parent.AbsolutePath, child)) { }

        public string AbsolutePath { get; }

        public bool Mkdirs()
        {
            bool created = !Directory.Exists(AbsolutePath);
            Directory.CreateDirectory(AbsolutePath);
            return created;
        }

        public bool CreateNewFile()
        {
            if (System.IO.File.Exists(AbsolutePath)) return false;
            System.IO.File.Create(AbsolutePath).Dispose();
            return true;
        }
    }

    public class FileOutputStream
    {
        private readonly FileStream stream;

        public FileOutputStream(File file)
        {
            stream = new FileStream(file.AbsolutePath, FileMode.Create);
        }

        public void Write(byte[] buffer) => stream.Write(buffer, 0, buffer.Length);

        public void Flush() => stream.Flush();

        public void Close() => stream.Dispose();
    }
}

namespace Firebase.Messaging
{
    /// <summary>The device hands it the tokens and messages typed as "token", "push" and "data".</summary>
    public class FirebaseMessagingService : Service
    {
        public virtual void OnNewToken(string token) { }

        public virtual void OnMessageReceived(RemoteMessage message) { }
    }

    public class RemoteMessage
    {
        private readonly Notification notification;

        /// <summary>A data-only message: it has no notification part.</summary>
        internal RemoteMessage()
        {
        }

        internal RemoteMessage(string title, string body)
        {
            notification = new Notification { Title = title, Body = body };
        }

        public Notification GetNotification() => notification;

        public class Notification
        {
            public string Title { get; internal set; }
            public string Body { get; internal set; }
        }
    }
}

namespace Android.Support.V4.App
{
    public class NotificationCompat
    {
        public const int ColorDefault = 0;

        public class Builder
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context, string channelId) { }

            public Builder SetSmallIcon(int icon) => this;

            public Builder SetColor(int argb) => this;

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public Builder SetStyle(Style style) => this;

            public Builder SetAutoCancel(bool autoCancel) => this;

            public Builder SetContentIntent(PendingIntent intent) => this;

            public Notification Build() => notification;
        }

        public class Style
        {
        }

        public class BigTextStyle : Style
        {
            public BigTextStyle BigText(string text) => this;
        }
    }

    public class NotificationManagerCompat
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        /// <summary>
        /// Only prints the id, title and text, and drops the style, icon, colour and content intent
        /// set on the builder, which Android shows in the posted notification.
        /// </summary>
        public void Notify(int id, Notification notification) => Console.WriteLine($"notification {id} {notification.Title}: {notification.Text}");
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        /// <summary>The colour resource's value; an id that is no colour throws.</summary>
        public static int GetColor(Context context, int id) => Device.Color(id);
    }
}
