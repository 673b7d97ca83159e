/*
 * A Response that carries one User record in its info field.
 */
namespace Portable.Models.API.Users
{
    class SendEmailResponse : Response
    {
        public User info { get; set; }
    }
}
