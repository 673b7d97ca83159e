/*
 * A Response carrying an array of countries, each only an id and a name.
 */
namespace Portable.Models.API.Users
{
    class CountriesResponse : Response
    {
        public Country[] countries { get; set; }
    }

    class Country
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
