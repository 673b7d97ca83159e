/*
 * API response bundling job sites with product extras, pumping options, material applications and
 * their config, and pending surveys. Job sites come in two arrays of Contracts: jobsites and
 * jobsitesAll. The smaller classes here are plain serialization shapes, and Customer is also
 * reused by CustomerResponse.
 */
using System;

namespace Portable.Models.API.Orders
{
    class JobSitesResponse : Response
    {
        public Contracts[] jobsites { get; set; }
        public Contracts[] jobsitesAll { get; set; }
        public ProductExtras[] productExtras { get; set; }
        public Pumping pumping { get; set; }
        public MaterialApplication[] materialApplications { get; set; }
        public MaterialApplicationConfig materialApplicationConfig { get; set; }
        public Survey[] pendingSurveys { get; set; }
    }

    public class Pumping
    {
        /// <summary>
        /// type is a single flag, while the available pumping types are listed in types.
        /// </summary>
        public bool type { get; set; }
        public bool enabled { get; set; }
        public string[] types { get; set; }
    }

    public class Customer
    {
        public string customer_sap_id { get; set; }
        public string name { get; set; }
        public bool follow { get; set; }
    }

    public class MaterialApplication
    {
        public string name { get; set; }
        /// <summary>
        /// An integer position, unrelated to the Order class.
        /// </summary>
        public int order { get; set; }
        public string i18n_name { get; set; }
    }

    public class MaterialApplicationConfig
    {
        public bool required { get; set; }
    }

    public class Survey
    {
        public int id { get; set; }
        public string survey_name { get; set; }
        public string question_1 { get; set; }
        public string question_2 { get; set; }
        public string question_3 { get; set; }
        public string question_4 { get; set; }
        public DateTime start_date { get; set; }
        public DateTime end_date { get; set; }
        /// <summary>
        /// Whole hours as an int, next to start and end dates.
        /// </summary>
        public int interval_hours { get; set; }
        public string country { get; set; }
    }
}
