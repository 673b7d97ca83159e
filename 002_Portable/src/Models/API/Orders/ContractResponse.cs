/*
 * API response wrapping a single contract beside the shared success fields.
 */
namespace Portable.Models.API.Orders
{
    class ContractResponse : Response
    {
        public Contracts contract { get; set; }
    }
}
