/*
 * Holds user and app settings: language and name, hour limits for cancelling and editing orders,
 * weekend days and a default color. It also carries feature flags, the language list, app version
 * and GPS interval. The remaining switches turn SMS, push and email notifications on or off per
 * event.
 */
namespace Portable.Models.App
{
    public class Settings
    {
        public string language { get; set; }

        public string firstName { get; set; }
        public string lastName { get; set; }
        public string email { get; set; }

        public int orderCancelHours { get; set; }
        public int orderEditHours { get; set; }

        /// <summary>
        /// Weekend days are kept as one string; this class does not parse them.
        /// </summary>
        public string weekend_days_iso { get; set; }
        public string default_color { get; set; }

        public bool contactPersonEditable { get; set; }
        public bool external_signature_enabled { get; set; }

        public Language[] languages { get; set; }
        public string AppVersion { get; set; }
        
        /// <summary>
        /// Seconds as a whole number.
        /// </summary>
        public int gpsIntervalSeconds { get; set; }

        public string countryDefaultLanguage { get; set; }
        public bool confirmation_sms { get; set; }
        public bool planned_email { get; set; }
        public bool production_sms { get; set; }
        public bool rejection_email { get; set; }
        public bool rejection_sms { get; set; }
        public bool confirmation_push { get; set; }
        public bool production_push { get; set; }
        public bool rejection_push { get; set; }
        /// <summary>
        /// The only nullable switch, so an unset value stays distinct from false.
        /// </summary>
        public bool? pdf_email { get; set; }
        public bool order_edit_dispatcher_push { get; set; }
        public bool order_edit_dispatcher_sms { get; set; }
        public bool order_edit_dispatcher_email { get; set; }
        /// <summary>
        /// A list of addresses kept alongside the boolean switches.
        /// </summary>
        public string[] email_list { get; set; }
    }
}
