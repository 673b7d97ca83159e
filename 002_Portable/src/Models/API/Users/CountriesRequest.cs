/*
 * Request type with no members, so it carries no data.
 */
namespace Portable.Models.API.Users
{
    class CountriesRequest
    {
    }
}
