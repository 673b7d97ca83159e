/*
 * Holds an id and a message text, with no behavior.
 */
namespace Portable.Models.API.News
{
    public class DontShowAgain
    {
        public int id { get; set; }
        public string message { get; set; }
    }
}
