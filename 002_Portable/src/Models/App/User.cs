/*
 * App-side user model, read and saved through UserDao, with profile, device, auth token,
 * companies, status and admin flag. CompanyUser.FromMW copies an API company record into the app's
 * naming. DeviceUser.FromDeviceInfo builds the device part from the platform's device info. The
 * polling services call it both when asking for status and when saving the user.
 */
using Portable.Models.API.Users;

namespace Portable.Models.App
{
    class User
    {
        public string UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string Country { get; set; }
        public string Prefix { get; set; }
        public string PhoneNumber { get; set; }
        public DeviceUser Device { get; set; }
        public string AuthToken { get; set; }
        public CompanyUser[] Company { get; set; }
        public string CompanyRegister { get; set; }
        /// <summary>
        /// The polling services advance this: EmailVerificationService sets EmailValidated and
        /// AccountApprovalService sets FullyLogedIn once the API reports them.
        /// </summary>
        public UserStatus Status { get; set; }
        /// <summary>
        /// Set from the API's isAdmin when the account is approved.
        /// </summary>
        public bool IsAdmin { get; set; }
    }

    class CompanyUser
    {
        public string Id { get; set; }
        public string CompanyCode { get; set; }
        public string CompanyDescription { get; set; }
        public string SalesOrgCode { get; set; }
        public string SalesOrgDescription { get; set; }
        public string DistribChCode { get; set; }
        public string DistribchDescription { get; set; }
        public string DivisionCode { get; set; }
        public string DivisionDescription { get; set; }
        public string Country { get; set; }

        /// <summary>
        /// Copies each field one to one, e.g. companycode to CompanyCode and distribchdescription
        /// to DistribchDescription; the argument must not be null.
        /// </summary>
        public static CompanyUser FromMW(Models.API.Users.CompanyUser company)
        {
            CompanyUser compUser = new CompanyUser()
            {
                Id = company.id,
                CompanyCode = company.companycode,
                CompanyDescription = company.companydescription,
                Country = company.country,
                DistribChCode = company.distribchcode,
                DistribchDescription = company.distribchdescription,
                DivisionCode = company.divisioncode,
                DivisionDescription = company.divisiondescription,
                SalesOrgCode = company.salesorgcode,
                SalesOrgDescription = company.salesorgdescription
            };
            return compUser;
        }
    }

    class PermissionUser
    {
        public bool Admin { get; set; }
        public object Orders { get; set; }
    }

    class DeviceUser
    {
        public string Id { get; set; }
        public string PushToken { get; set; }
        public string Name { get; set; }
        public string OSVersion { get; set; }

        /// <summary>
        /// Copies id, name, OS version and push token; internal, so only this assembly calls it.
        /// </summary>
        internal static DeviceUser FromDeviceInfo(IDeviceInfo dev)
        {
            DeviceUser user = new DeviceUser();
            user.Id = dev.Id;
            user.Name = dev.Name;
            user.OSVersion = dev.OSVersion;
            user.PushToken = dev.PushToken;
            return user;
        }
    }
}
