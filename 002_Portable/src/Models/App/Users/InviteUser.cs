/*
 * First name, last name and email of a person to invite.
 */
namespace Portable.Models.App.Users
{
    public class InviteUser
    {
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string email { get; set; }
    }
}
