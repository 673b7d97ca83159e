/*
 * Request with job site number, date string and material number.
 */
namespace Portable.Models.App.Orders
{
    public class ContractReq
    {
        public string jobsite_number { get; set; }
        public string date { get; set; }
        public string material_number { get; set; }
    }
}
