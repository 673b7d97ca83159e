/*
 * Request body carrying an array of integer notification ids.
 */
namespace Portable.Models.API.Notifications
{
    public class UserNotificationsRequest
    {
        public int[] notifications { get; set; }
    }
}
