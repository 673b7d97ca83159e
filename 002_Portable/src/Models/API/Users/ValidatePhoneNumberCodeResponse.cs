/*
 * A CheckStatusResponse that adds no fields of its own to the base class.
 */
namespace Portable.Models.API.Users
{
    class ValidatePhoneNumberCodeResponse : CheckStatusResponse
    {
    }
}
