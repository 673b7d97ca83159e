/*
 * A request body that carries only a single push token string.
 */
namespace Portable.Models.API.Users
{
    class PushTokenRequest
    {
        public string PushToken { get; set; }
    }
}
