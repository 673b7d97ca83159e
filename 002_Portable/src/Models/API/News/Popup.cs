/*
 * API response adding a URL and message to the shared success fields.
 */
namespace Portable.Models.API.News
{
    public class Popup : Response
    {
        public string url { get; set; }
        public string message { get; set; }
    }
}
