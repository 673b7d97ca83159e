/*
 * The App Settings model, reused unchanged as a request body type.
 */
namespace Portable.Models.API.Users
{
    class SettingsRequest : Models.App.Settings
    {
    }
}
