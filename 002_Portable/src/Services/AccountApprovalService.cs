/*
 * Polls the user status API on a timer until the current user is approved. Each tick sends the
 * stored user's email, language and device info. When the API reports FullyLogedIn, it saves that
 * status and the admin flag through UserDao, calls home.initAccountApprovalCheck in JavaScript
 * with the admin flag, and stops the timer that raised the tick. HTTP failures are logged and
 * polling continues.
 */
using Portable.ApiServices;
using Portable.DAO;
using Portable.Models.API.Users;
using System;
using System.Net.Http;

namespace Portable.Services
{
    class AccountApprovalService : BaseService
    {
        public AccountApprovalService()
        {
            action = RunAsync;
        }

        /// <summary>
        /// Runs on each tick; sender is the PclTimer built in BaseService.Start and is cast to stop
        /// polling after approval.
        /// </summary>
        private async void RunAsync(object sender, EventArgs args)
        {
            UserDao userDao = new UserDao(DataAccess);
            // Read before the request, so a current user must already be stored.
            var currentUser = userDao.GetCurrentUser();
            try
            {
                var result = await UsersService.CheckStatusAsync(new CheckStatusRequest()
                {
                    email = currentUser.EmailAddress,
                    language = new SettingsDAO(DataAccess).GetLanguage(),
                    device = Models.App.DeviceUser.FromDeviceInfo(WebView.GetDeviceInfo())
                });
                if (result.success && result.User.status == Models.App.UserStatus.FullyLogedIn)
                {
                    HybridResponseModel response = new HybridResponseModel();
                    response.ResultCode = ResultCode.OK;
                    currentUser.Status = Models.App.UserStatus.FullyLogedIn;
                    currentUser.IsAdmin = result.User.isAdmin;
                    userDao.SetCurrentUser(currentUser);
                    response.Data = new
                    {
                        administrator = currentUser.IsAdmin
                    };

                    WebView.ExecuteJSFunction("home.initAccountApprovalCheck", response);
                    ((Helper.PclTimer)sender).Stop();
                }
            }
            catch (HttpRequestException ex)
            {
                WebView.LogException(ex);
            }
        }
    }
}
