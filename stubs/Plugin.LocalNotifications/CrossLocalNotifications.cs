// Stand-in for the Xam.Plugins.Notifier package (not served here): the one call the app makes,
// which shows the notification on this machine by printing it.
using System;
using System.Threading.Tasks;

namespace Plugin.LocalNotifications
{
    public static class CrossLocalNotifications
    {
        public static LocalNotifications Current { get; } = new LocalNotifications();
    }

    public class LocalNotifications
    {
        /// <summary>
        /// Shows the notification at notifyTime, at once when that time has passed.
        /// </summary>
        public void Show(string title, string body, int id, DateTime notifyTime)
        {
            TimeSpan wait = notifyTime - DateTime.Now;
            Task.Delay(wait > TimeSpan.Zero ? wait : TimeSpan.Zero)
                .ContinueWith(t => Console.WriteLine($"notification {id} {title}: {body}"));
        }
    }
}
