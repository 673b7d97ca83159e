/*
 * Pairs a display name with a saved NewOrder.
 */
namespace Portable.Models.App.Orders
{
    public class Favorite
    {
        public string Name { get; set; }
        public NewOrder Order { get; set; }
    }
}
