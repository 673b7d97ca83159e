/*
 * Registration form data: email address plus name, country, language and company; base of the
 * phone and verification code forms.
 */
namespace Portable.Models.App.Register
{
    public class CheckEmailAddress
    {
        public string EmailAddress { get; set; }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Country { get; set; }
        public string Language { get; set; }
        public string Company { get; set; }
    }
}
