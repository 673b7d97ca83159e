/*
 * Language option with a string id and name, listed in Settings.
 */
namespace Portable.Models.App
{
    public class Language
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
