/*
 * API response carrying an orderRequestId string beside the success fields.
 */
namespace Portable.Models.API.Orders
{
    class NewOrderResponse : Response
    {
        public string orderRequestId { get; set; }
    }
}
