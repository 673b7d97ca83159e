/*
 * A CheckStatusRequest that adds the user's first name, last name, country and company as strings.
 */
namespace Portable.Models.API.Users
{
    class SendEmailRequest : CheckStatusRequest
    {
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string country { get; set; }
        public string company { get; set; }
    }
}
