namespace Portable.Models.API.Gps
{
    /// <summary>
    /// The truck's last known position.
    /// </summary>
    class LocationResponse : Response
    {
        public double latitude { get; set; }
        public double longitude { get; set; }
        public string truck { get; set; }
    }
}
