/*
 * API response listing notifications beside the shared success and error fields;
 * NotificationsService reads each entry's id, title and body to show it.
 */
using System;

namespace Portable.Models.API.Notifications
{
    class NotificationsResponse : Response
    {
        public Notification[] notifications { get; set; }
    }

    class Notification
    {
        public int id { get; set; }
        public string body { get; set; }
        public string title { get; set; }
        public DateTime date { get; set; }
        public string action { get; set; }
    }
}
