/*
 * User edit data: numeric id, names, an admin flag and a deleted flag.
 */
namespace Portable.Models.App.Users
{
    public class SaveUser
    {
        public int userId { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public bool isAdmin { get; set; }
        public bool deleted { get; set; }
    }
}
