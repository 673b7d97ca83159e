/*
 * Extends the registration form with a phone number and prefix.
 */
namespace Portable.Models.App.Register
{
    public class CheckPhoneNumber : CheckEmailAddress
    {
        private string _phoneNumber;
        public string PhoneNumber
        {
            // All spaces are removed on read; null stays null.
            get { return _phoneNumber?.Replace(" ", ""); }
            set { _phoneNumber = value; }
        }
        public string Prefix { get; set; }

        public string FullPhoneNumber
        {
            // Joins prefix and number with one space.
            get { return Prefix + " " + PhoneNumber; }
        }
    }
}
