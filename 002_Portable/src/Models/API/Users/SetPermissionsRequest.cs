/*
 * A request body wrapping one ContractsPermissions: a user id and its ShipTo list.
 */
namespace Portable.Models.API.Users
{
    class SetPermissionsRequest
    {
        public ContractsPermissions permissions { get; set; }
    }
}
