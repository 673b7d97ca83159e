/*
 * Request naming a contract and a job site, both as strings.
 */
namespace Portable.Models.App.Orders
{
    public class ContractItemsReq
    {
        public string contract { get; set; }
        public string jobsite { get; set; }
    }
}
