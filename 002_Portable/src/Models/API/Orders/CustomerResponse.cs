/*
 * API response listing customers, each with SAP id, name and follow flag.
 */
namespace Portable.Models.API.Orders
{
    class CustomerResponse : Response
    {
        public Customer[] customers { get; set; }
    }
}
