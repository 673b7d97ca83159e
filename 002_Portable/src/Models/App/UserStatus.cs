/*
 * Registration stages in order from 0; FullyLogedIn is implicitly 5.
 */
namespace Portable.Models.App
{
    enum UserStatus
    {
        NotRegistered = 0,
        VerificationEmailSent,
        EmailValidated,
        SmsSent,
        PhoneNumberValidated,
        FullyLogedIn
    }
}
