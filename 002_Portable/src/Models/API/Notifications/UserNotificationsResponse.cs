/*
 * API response listing a user's notifications with seen and deleted flags. order_request_id is
 * nullable, so a notification need not point to an order request.
 */
using System;

namespace Portable.Models.API.Notifications
{
    class UserNotificationsResponse : Response
    {
        public UserNotification[] notifications { get; set; }
    }

    class UserNotification
    {
        public int id { get; set; }
        public string title { get; set; }
        public string body { get; set; }
        public DateTime creation_date { get; set; }
        public bool seen { get; set; }
        public bool deleted { get; set; }
        public int? order_request_id { get; set; }
    }
}
