/*
 * The App SaveUser model, reused unchanged as a request body type.
 */
namespace Portable.Models.API.Users
{
    class SaveUserRequest : Models.App.Users.SaveUser
    {
    }
}
