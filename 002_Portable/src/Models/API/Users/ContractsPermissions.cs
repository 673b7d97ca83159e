/*
 * A user id paired with ShipTo entries, each of which carries its own permission value.
 */
namespace Portable.Models.API.Users
{
    public class ContractsPermissions
    {
        public int userId { get; set; }
        public ShipTo[] shiptos { get; set; }
    }
}
