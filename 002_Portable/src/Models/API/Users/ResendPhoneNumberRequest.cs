/*
 * A CheckStatusRequest that adds a single number string to its fields.
 */
namespace Portable.Models.API.Users
{
    class ResendPhoneNumberRequest : CheckStatusRequest
    {
        public string number { get; set; }
    }
}
