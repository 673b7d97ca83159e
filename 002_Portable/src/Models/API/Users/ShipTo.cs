/*
 * One ShipTo entry: its number, its name and an integer permission value.
 */
namespace Portable.Models.API.Users
{
    public class ShipTo
    {
        public string shipto_number { get; set; }
        public string shipto_name { get; set; }
        public int permission { get; set; }
    }
}
