/*
 * API response listing a contract's items and the product extras that can be entered with them.
 * Each extra has an input type, placeholder, suffix, required flag, and translated name and
 * placeholder.
 */
namespace Portable.Models.API.Orders
{
    class ContractItemsResponse : Response
    {
        public ContractItems[] items { get; set; }
        public ProductExtras[] productExtras { get; set; }
    }

    class ContractItems
    {
        public string name { get; set; }
        public string number { get; set; }
        public string contract_number { get; set; }
        /// <summary>
        /// Position is a string, not a number.
        /// </summary>
        public string position { get; set; }
    }

    class ProductExtras
    {
        public string name { get; set; }
        public string type { get; set; }
        public string placeholder { get; set; }
        public string suffix { get; set; }
        public bool required { get; set; }
        public string i18n_name { get; set; }
        public string i18n_placeholder { get; set; }
    }
}
