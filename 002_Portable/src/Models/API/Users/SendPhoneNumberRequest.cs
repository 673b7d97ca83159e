/*
 * A CheckStatusRequest that adds a single phone string to its fields.
 */
namespace Portable.Models.API.Users
{
    class SendPhoneNumberRequest : CheckStatusRequest
    {
        public string phone { get; set; }
    }
}
