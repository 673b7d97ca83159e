/*
 * A user record among the API models: its id, email, names, phone and country, a UserStatus from
 * the App models, admin and debug flags, and a token string.
 */
using Portable.Models.App;

namespace Portable.Models.API.Users
{
    class User
    {
        public int userId { get; set; }
        public string email { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        /// <summary>
        /// Prefix and number separated by one space, e.g. "+34 600111222".
        /// </summary>
        public string phone { get; set; }
        public string country { get; set; }
        public UserStatus status { get; set; }
        public bool isAdmin { get; set; }
        public bool debug { get; set; }
        public string token { get; set; }
    }
}
