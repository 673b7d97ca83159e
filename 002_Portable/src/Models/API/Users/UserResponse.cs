/*
 * A Response that carries a single User record in its user field.
 */
namespace Portable.Models.API.Users
{
    class UserResponse : Response
    {
        public User user { get; set; }
    }
}
