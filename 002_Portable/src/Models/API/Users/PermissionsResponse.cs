/*
 * A Response carrying an array of ShipTo entries with their permission values.
 */
namespace Portable.Models.API.Users
{
    class PermissionsResponse : Response
    {
        public ShipTo[] shiptos { get; set; }
    }
}
