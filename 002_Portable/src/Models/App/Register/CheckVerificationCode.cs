/*
 * Adds a verification code to the phone form.
 */
namespace Portable.Models.App.Register
{
    public class CheckVerificationCode : CheckPhoneNumber
    {
        private string _verificationCode { get; set; }
        public string VerificationCode
        {
            // Dashes are removed on read, e.g. "123-456" gives "123456"; a value must be set
            // first.
            get { return _verificationCode.Replace("-", ""); }
            set { _verificationCode = value; }
        }
    }
}
