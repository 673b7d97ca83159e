/*
 * A company user record with an id and a country, plus code and description pairs for company,
 * distribch, division and salesorg.
 */
namespace Portable.Models.API.Users
{
    class CompanyUser
    {
        public string id { get; set; }
        public string companycode { get; set; }
        public string companydescription { get; set; }
        public string country { get; set; }
        public string distribchcode { get; set; }
        public string distribchdescription { get; set; }
        public string divisioncode { get; set; }
        public string divisiondescription { get; set; }
        public string salesorgcode { get; set; }
        public string salesorgdescription { get; set; }
    }
}
