/*
 * A ResendPhoneNumberRequest, which keeps its check-status fields and number and adds a code
 * string.
 */
namespace Portable.Models.API.Users
{
    class ValidatePhoneNumberCodeRequest : ResendPhoneNumberRequest
    {
        public string code { get; set; }
    }
}
