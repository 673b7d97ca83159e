/*
 * The same fields as SendEmailRequest, under a request type of its own.
 */
namespace Portable.Models.API.Users
{
    class ResendEmailRequest : SendEmailRequest
    {
    }
}
