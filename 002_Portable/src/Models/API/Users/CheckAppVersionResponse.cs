/*
 * API response with minimum and latest version strings beside success fields.
 */
namespace Portable.Models.API.Users
{
    class CheckAppVersionResponse : Response
    {
        public string MinVersion { get; set; }
        public string LastVersion { get; set; }
    }
}
