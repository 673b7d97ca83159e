/*
 * A Response that carries the App Settings model in its settings field.
 */
namespace Portable.Models.API.Users
{
    class SettingsResponse : Response
    {
        public Models.App.Settings settings { get; set; }
    }
}
