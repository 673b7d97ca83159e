/*
 * Status query sent by the polling services with email, language and device.
 */
namespace Portable.Models.API.Users
{
    class CheckStatusRequest
    {
        public string email { get; set; }
        public string language { get; set; }
        public Models.App.DeviceUser device { get; set; }
    }
}
