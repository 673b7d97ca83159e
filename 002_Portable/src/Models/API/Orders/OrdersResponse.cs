/*
 * API response returning orders, which GetOrdersService forwards to JavaScript. Each Order repeats
 * the contract, ship-to, sold-to and plant fields of Contracts. It adds request timing, dispatcher
 * and order notes, quantities, status codes, orderer and contact persons, comments and its
 * Delivery entries. Most dates, times and quantities arrive as strings, while a few are typed as
 * DateTime or double.
 */
using System;

namespace Portable.Models.API.Orders
{
    class OrdersResponse : Response
    {
        /// <summary>
        /// GetOrdersService forwards this array as is, also when success is false.
        /// </summary>
        public Order[] orders { get; set; }
    }

    public class Order
    {
        public string order_request_id { get; set; }
        public string system_requester_id { get; set; }
        public string message_id { get; set; }
        public string lds_order_no { get; set; }
        public string lds_order_id { get; set; }
        public string request_action { get; set; }
        public string plant_no_sap { get; set; }
        public string contract_no_sap { get; set; }
        /// <summary>
        /// Delivery date, time window and interval are all strings, so any parsing or time zone
        /// handling with the separate timezone field happens in the consumer.
        /// </summary>
        public string order_delivery_date { get; set; }
        public string time_delivery_min { get; set; }
        public string time_delivery_max { get; set; }
        public string interval_delivery { get; set; }
        public string info_dispatcher { get; set; }
        /// <summary>
        /// Kept as a string, so the client decodes its contents.
        /// </summary>
        public string info_dispatcher_json { get; set; }
        public string info_dispatcher_pump { get; set; }
        public string info_dispatcher_material_application { get; set; }
        public string info_order { get; set; }
        public string info_production { get; set; }
        public string info_dn { get; set; }
        public string customer_ref_no { get; set; }
        public string shipto_number { get; set; }
        public string soldto_number { get; set; }
        public string material_number { get; set; }
        /// <summary>
        /// material_quantity is a string while remaining_quantity and delivered_quantity are
        /// doubles, so comparing them needs a parse first.
        /// </summary>
        public string material_quantity { get; set; }
        /// <summary>
        /// status and request_status are two separate integer codes with no enum in this model.
        /// </summary>
        public int status { get; set; }
        public int request_status { get; set; }
        public double remaining_quantity { get; set; }
        public double delivered_quantity { get; set; }
        public DateTime request_date { get; set; }
        public string material_name { get; set; }
        public string contract_number { get; set; }
        public string contract_type { get; set; }
        public string contract_type_description { get; set; }
        public string shipto_name { get; set; }
        public string shipto_address_street { get; set; }
        public string shipto_address_number { get; set; }
        public string shipto_address_postalcode { get; set; }
        public string shipto_address_city { get; set; }
        public string plant { get; set; }
        public string plant_description { get; set; }
        public string soldto_name { get; set; }
        public string country { get; set; }
        public string timezone { get; set; }
        public double loading_capacity { get; set; }
        public int legalentity_id { get; set; }
        public string customer_sap_id { get; set; }
        public string customer_sap_name { get; set; }
        public int permission { get; set; }
        public string incoterm { get; set; }
        public DateTime status_datetime { get; set; }
        public string rejection_comment { get; set; }
        /// <summary>
        /// The delivery entries belonging to this order.
        /// </summary>
        public Delivery[] deliveries { get; set; }
        /// <summary>
        /// Nests another Order of the same type, so serializers and copies must handle a recursive
        /// shape; it stays null unless the payload supplies it.
        /// </summary>
        public Order order_request_original { get; set; }
        public string pump_no { get; set; }
        /// <summary>
        /// Nullable unlike the other order quantities, so a missing pump quantity stays distinct
        /// from zero.
        /// </summary>
        public double? pump_quantity { get; set; }
        public string orderer_person_name { get; set; }
        public string orderer_person_phone { get; set; }
        public string orderer_person_email { get; set; }
        public string contact_person_name { get; set; }
        public string contact_person_phone { get; set; }
        public string contact_person_email { get; set; }
        public string material_uom { get; set; }
        public string material_usage { get; set; }
        public string cancellation_comment { get; set; }
        public string credit_reason { get; set; }
    }

    /// <summary>
    /// One delivery linked to its order by order_request_id. It carries truck and trailer, timing
    /// strings, tracking availability flags and signing details.
    /// </summary>
    public class Delivery
    {
        public string order_request_id { get; set; }
        public int status { get; set; }
        public string dn_number { get; set; }
        public string plant_no_sap { get; set; }
        /// <summary>
        /// Date, time and each phase duration below are strings.
        /// </summary>
        public string date { get; set; }
        public string time { get; set; }
        public string truck { get; set; }
        public string trailer { get; set; }
        public string material_number { get; set; }
        public string material_name { get; set; }
        /// <summary>
        /// Nullable, so an unknown quantity differs from zero.
        /// </summary>
        public double? material_quantity { get; set; }
        public string production_start { get; set; }
        public string production_time { get; set; }
        public string drive_to_site_time { get; set; }
        public string waiting_on_site_time { get; set; }
        public string unload_on_site_time { get; set; }
        public string pump_no { get; set; }
        public double? pump_quantity { get; set; }
        public string telematicorderid { get; set; }
        public string telephone { get; set; }
        public bool gps { get; set; }
        public string last_event { get; set; }
        public string customer_acceptance { get; set; }
        public bool status_available { get; set; }
        public bool position_available { get; set; }
        public string material_uom { get; set; }
        public string material_usage { get; set; }
        public string driver_notes { get; set; }
        public string no_signature_reasons_list_json { get; set; }
        public string automatically_signed { get; set; }
        /// <summary>
        /// Typed as object, so its shape depends on the deserializer.
        /// </summary>
        public object other_info { get; set; }
    }
}
