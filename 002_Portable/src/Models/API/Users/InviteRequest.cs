/*
 * A request body wrapping an array of UserInvite, each an App InviteUser.
 */
namespace Portable.Models.API.Users
{
    class InviteRequest
    {
        public UserInvite[] users { get; set; }
    }

    class UserInvite : Models.App.Users.InviteUser
    {
    }
}
