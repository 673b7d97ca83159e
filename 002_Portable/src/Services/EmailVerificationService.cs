/*
 * Polls the user status API for an address being registered until the email is reported validated.
 * Each tick sends the given address with the stored language and device info. On EmailValidated it
 * marks the stored current user validated, refreshes the user's device info and saves it. It then
 * passes the original form data to register.verifyEmailAddress in JavaScript and stops the timer.
 * HTTP failures are logged and the next tick retries.
 */
using Portable.ApiServices;
using Portable.DAO;
using Portable.Helper;
using Portable.Models.API.Users;
using System;
using System.Net.Http;

namespace Portable.Services
{
    class EmailVerificationService : BaseService
    {
        /// <summary>
        /// Set by the constructor, sent on each tick and echoed back to JavaScript as response
        /// data.
        /// </summary>
        Models.App.Register.CheckEmailAddress _emailAddress;

        public EmailVerificationService(Models.App.Register.CheckEmailAddress emailAddress)
        {
            _emailAddress = emailAddress;
            action = RunAsync;
        }

        private async void RunAsync(object sender, EventArgs args)
        {
            try
            {
                var result = await UsersService.CheckStatusAsync(new CheckStatusRequest()
                {
                    email = _emailAddress.EmailAddress,
                    language = new SettingsDAO(DataAccess).GetLanguage(),
                    device = Models.App.DeviceUser.FromDeviceInfo(WebView.GetDeviceInfo())
                });
                if (result.success && result.User.status == Models.App.UserStatus.EmailValidated)
                {
                    HybridResponseModel response = new HybridResponseModel();
                    response.ResultCode = ResultCode.OK;
                    response.Data = _emailAddress;

                    UserDao userDao = new UserDao(DataAccess);
                    // Relies on a current user already stored through UserDao.
                    var user = userDao.GetCurrentUser();
                    user.Status = Models.App.UserStatus.EmailValidated;
                    user.Device = Models.App.DeviceUser.FromDeviceInfo(WebView.GetDeviceInfo());
                    userDao.SetCurrentUser(user);

                    WebView.ExecuteJSFunction("register.verifyEmailAddress", response);
                    ((PclTimer)sender).Stop();
                }
            }
            catch (HttpRequestException ex)
            {
                WebView.LogException(ex);
            }
        }
    }
}
