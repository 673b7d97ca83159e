/*
 * Polls for new notifications and shows each one inside the app through users.showNotification in
 * JavaScript, or as a local system notification when the app is not visible. Visibility is checked
 * per notification, so one batch can be split between both paths. Unsuccessful results show
 * nothing.
 */
using Plugin.LocalNotifications;
using Portable.ApiServices;
using Portable.Models.API;
using System;
using System.Net.Http;

namespace Portable.Services
{
    class NotificationsService : BaseService
    {
        public NotificationsService()
        {
            action = RunAsync;
        }

        private async void RunAsync(object sender, EventArgs args)
        {
            try
            {
                var result = await UsersService.GetNotificationsAsync();
                if (result.success)
                {
                    foreach (var noti in result.notifications)
                    {
                        if (WebView.IsAppVisible())
                        {
                            HybridResponseModel response = new HybridResponseModel();
                            response.ResultCode = ResultCode.OK;
                            response.Data = noti;

                            WebView.ExecuteJSFunction("users.showNotification", response);
                        }
                        else
                        {
                            // Reuses the notification id as the local notification id and shows it
                            // immediately.
                            CrossLocalNotifications.Current.Show(noti.title, noti.body, noti.id, DateTime.Now);
                        }
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                WebView.LogException(ex);
            }
        }
    }
}
