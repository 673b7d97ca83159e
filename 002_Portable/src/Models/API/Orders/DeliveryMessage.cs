/*
 * Pairs a dn_number string with a free message text.
 */
namespace Portable.Models.API.Orders
{
    public class DeliveryMessage
    {
        public string dn_number { get; set; }
        public string message { get; set; }
    }
}
