/*
 * API response listing translations, each a code paired with its translated text.
 */
namespace Portable.Models.API.Users
{
    class LanguagesResponse : Response
    {
        public Translations[] translations { get; set; }
    }

    class Translations
    {
        public string code { get; set; }
        public string translation { get; set; }
    }
}
