/*
 * A Response whose body carries an array of App Language models.
 */
namespace Portable.Models.API.Users
{
    class AvailableLanguagesResponse : Response
    {
        public Models.App.Language[] languages { get; set; }
    }
}
