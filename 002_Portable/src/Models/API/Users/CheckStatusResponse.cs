/*
 * API response carrying a User whose status and isAdmin the services read.
 */
namespace Portable.Models.API.Users
{
    class CheckStatusResponse : Response
    {
        public User User { get; set; }
    }
}
