/*
 * A Response that carries an array of User records in its users field.
 */
namespace Portable.Models.API.Users
{
    class UsersResponse : Response
    {
        public User[] users { get; set; }
    }
}
