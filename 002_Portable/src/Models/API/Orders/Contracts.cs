/*
 * Describes one contract as returned by the API, and is also the element type of the job-site
 * arrays in JobSitesResponse. It covers contract number and type, ship-to and sold-to parties with
 * address parts, plant, country, customer codes, permission, follow flags and a validity window.
 * Property names are kept in snake case.
 */
using System;
using Portable.Models.API.Users;

namespace Portable.Models.API.Orders
{
    class Contracts
    {
        public int id { get; set; }
        public string contract_number { get; set; }
        public string contract_type { get; set; }
        public string contract_type_description { get; set; }
        public string shipto_number { get; set; }
        public string shipto_name { get; set; }
        public string shipto_address_street { get; set; }
        public string shipto_address_number { get; set; }
        public string shipto_address_postalcode { get; set; }
        public string shipto_address_city { get; set; }
        public string plant { get; set; }
        public string plant_description { get; set; }
        public string soldto_number { get; set; }
        public string soldto_name { get; set; }
        public string country { get; set; }
        public int legalentity_id { get; set; }
        public string customer_sap_id { get; set; }
        public string customer_sap_name { get; set; }
        public int permission { get; set; }
        public string incoterm { get; set; }
        public bool follow { get; set; }
        public bool company_follow { get; set; }
        public bool expired { get; set; }
        /// <summary>
        /// valid_from and valid_to bound the contract's validity; expired is a separate flag and is
        /// not computed from them here.
        /// </summary>
        public DateTime valid_from { get; set; }
        public DateTime valid_to { get; set; }
        /// <summary>
        /// Typed as object, so its shape is whatever the deserializer produces.
        /// </summary>
        public object additional_contracts { get; set; }
        /// <summary>
        /// Uses the ShipTo type from the Users namespace.
        /// </summary>
        public ShipTo[] ship_tos { get; set; }
    }
}
