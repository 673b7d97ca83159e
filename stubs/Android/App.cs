// Stand-in for Android on this machine: Android.App, with only what the app calls.
using System;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { }
    }

    public class Application : Context
    {
        /// <summary>The application's context, set by the device before the first activity starts.</summary>
        public static Context Context { get; internal set; }
    }

    public class Service : Context
    {
    }

    public class Activity : Context
    {
        internal View ContentView { get; private set; }
        public Window Window { get; } = new Window();

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnRestart() { }
        /// <summary>
        /// Does nothing in this stub, whereas Android's base implementation finishes or backgrounds
        /// the activity.
        /// </summary>
        public virtual void OnBackPressed() { }

        internal void Launch()
        {
            OnCreate(null);
            OnResume();
        }

        internal void Pause() => OnPause();

        internal void Resume()
        {
            OnRestart();
            OnResume();
        }

        public void SetContentView(int layoutResID) => ContentView = Device.Inflate(this, layoutResID);

        /// <summary>The view with that id in the content view, or null.</summary>
        public T FindViewById<T>(int id) where T : View => (T)ContentView?.Find(id);

        public void RunOnUiThread(Action action)
        {
            if (Device.OnUiThread) action();
            else Device.Post(action);
        }
    }

    public class AlertDialog
    {
        private string message;
        private (string Text, EventHandler<DialogClickEventArgs> Handler) positive, negative;

        /// <summary>
        /// Only prints the dialog to standard output and records it as the open one, while Android
        /// draws it on screen.
        /// </summary>
        public void Show()
        {
            Device.OpenDialog = this;
            Console.WriteLine("dialog " + message + (positive.Text == null ? "" : " [" + positive.Text + "]")
                + (negative.Text == null ? "" : " [" + negative.Text + "]"));
        }

        /// <summary>The user presses the positive or the negative button, when the dialog has it.</summary>
        internal void Press(bool positiveButton)
        {
            var button = positiveButton ? positive : negative;
            if (button.Text == null) return;
            Device.OpenDialog = null;
            button.Handler?.Invoke(this, new DialogClickEventArgs());
        }

        public class Builder
        {
            private readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context) { }

            public Builder SetMessage(string message)
            {
                dialog.message = message;
                return this;
            }

            /// <summary>
            /// The flag is ignored, so here only a button press closes the dialog, while Android
            /// lets a cancelable dialog be dismissed with back.
            /// </summary>
            public Builder SetCancelable(bool cancelable) => this;

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.positive = (text, handler);
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.negative = (text, handler);
                return this;
            }

            public AlertDialog Create() => dialog;
        }
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public class NotificationChannel
    {
        /// <summary>
        /// The importance is dropped, unlike Android, which keeps it on the channel.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
        public string Description { get; set; }
    }

    public class NotificationManager
    {
        public void CreateNotificationChannel(NotificationChannel channel) =>
            Console.WriteLine($"notification channel {channel.Id} ({channel.Name}): {channel.Description}");
    }

    public class Notification
    {
        internal string Title;
        internal string Text;
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 0x04000000
    }

    public class PendingIntent
    {
        /// <summary>
        /// Returns an empty PendingIntent and ignores the intent, unlike Android, whose
        /// PendingIntent later launches that intent.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent();
    }
}
