/*
 * Bridges the web view's user screens to UsersService. Each public method is async void: it awaits
 * one service call, maps the reply's success flag to ResultCode.OK or ResultCode.Error, and hands
 * a HybridResponseModel to a JavaScript function through webView.ExecuteJSFunction. Some methods
 * answer a fixed function name such as "users.getUser", and others answer the Callback carried in
 * the request. An HttpRequestException is logged with webView.LogException and reported as
 * ResultCode.BadGateway; other exceptions are not caught here. Because the methods return void, a
 * caller cannot await them, so the JavaScript call is the only channel for results.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Portable.ApiServices;
using Portable.DAO;
using Portable.Helper;
using Portable.Models.API;
using Portable.Models.API.Users;
using Portable.Models.App;
using Response = Portable.Models.API.Response;

namespace Portable.Controller
{
    public class UsersController : IHybridController
    {
        private IHybridWebViewPortable webView;
        private IDataAccess dataAccess;
        UserDao userDao;
        private SettingsDAO settingsDao;

        /// <summary>
        /// Every method, including its catch block, reports through webView, so it must not be
        /// null.
        /// </summary>
        public UsersController(IHybridWebViewPortable webView, IDataAccess dataAccess)
        {
            this.webView = webView;
            this.dataAccess = dataAccess;
            this.userDao = new UserDao(dataAccess);
            this.settingsDao = new SettingsDAO(dataAccess);
        }
        /// <summary>
        /// Fixed name "Users" required by IHybridController.
        /// </summary>
        public string ControllerName { get => "Users"; }

        public async void GetCompanyUsers()
        {
            try
            {
                var result = await UsersService.GetUsersAsync();
                ResultCode resultCode = ResultCode.OK;
                // Data still carries result.users when success is false; only the ResultCode
                // changes.
                if (!result.success)
                {
                    resultCode = ResultCode.Error;
                }
                var response = new HybridResponseModel()
                {
                    ResultCode = resultCode,
                    Data = result.users,
                };

                webView.ExecuteJSFunction("users.getCompanyUsers", response);
            }
            catch (HttpRequestException e)
            {
                webView.LogException(e);
                // Failure goes to the same JS function as success, told apart by ResultCode 502
                // and null Data.
                webView.ExecuteJSFunction("users.getCompanyUsers",
                    new HybridResponseModel() {
                        Data = null,
                        ResultCode = ResultCode.BadGateway
                    });
            }
        }

        public async void GetUser(HybridRequestModel<string> req)
        {
            try
            {
                // req.Data is the user id, appended unchanged as the "/user/" path segment.
                var result = await UsersService.GetUserAsync(req.Data);
                ResultCode resultCode = ResultCode.OK;
                if (!result.success)
                {
                    resultCode = ResultCode.Error;
                }
                var response = new HybridResponseModel()
                {
                    ResultCode = resultCode,
                    Data = result.user,
                };

                // req.Callback is not used; the reply always goes to "users.getUser".
                webView.ExecuteJSFunction("users.getUser", response);
            }
            catch (HttpRequestException e)
            {
                webView.LogException(e);
                webView.ExecuteJSFunction("users.getUser",
                    new HybridResponseModel() {
                        Data = null,
                        ResultCode = ResultCode.BadGateway
                    });
            }

        }

        public async void InviteUsers(HybridRequestModel<Models.App.Users.InviteUser[]> model)
        {
            try
            {
                // Only email, firstName and lastName are copied into each UserInvite. A null Data
                // array makes Select throw ArgumentNullException, which the HttpRequestException
                // catch does not handle.
                var result = await UsersService.InviteUsersAsync(new InviteRequest
                {
                    users = model.Data.Select(x => new UserInvite
                    {
                        email = x.email,
                        firstName = x.firstName,
                        lastName = x.lastName,
                    }).ToArray()
                });
                // The contents of the invite reply are dropped; the callback learns only OK or
                // Error.
                ResultCode resultCode = result.success ? ResultCode.OK : ResultCode.Error;

                webView.ExecuteJSFunction("users.inviteUsers", new HybridResponseModel() { Data = null, ResultCode = resultCode });
            }
            catch (HttpRequestException e)
            {
                webView.LogException(e);
                webView.ExecuteJSFunction("users.inviteUsers", new HybridResponseModel() { Data = null, ResultCode = ResultCode.BadGateway });
            }
        }

        public async void GetUserPermissions(HybridRequestModel<string> req)
        {
            try
            {
                // req.Data is the user id whose shiptos permissions are read, and the reply's
                // shiptos list becomes Data.
                var result = await UsersService.GetShiptosPermissionAsync(req.Data);
                ResultCode resultCode = ResultCode.OK;
                if (!result.success)
                {
                    resultCode = ResultCode.Error;
                }
                var response = new HybridResponseModel()
                {
                    ResultCode = resultCode,
                    Data = result.shiptos,
                };

                webView.ExecuteJSFunction("users.getShiptosPermissions", response);
            }
            catch (HttpRequestException e)
            {
                webView.LogException(e);
                webView.ExecuteJSFunction("users.getShiptosPermissions",
                    new HybridResponseModel() {
                        Data = null,
                        ResultCode = ResultCode.BadGateway
                    });
            }
        }

        public async void SaveShiptoPermissions(HybridRequestModel<ContractsPermissions> model)
        {
            try
            {
                // model.Data is wrapped unchanged as the permissions object, whose userId also
                // forms the request path.
                var result = await UsersService.SetShiptosPermissions(new SetPermissionsRequest { permissions = model.Data });
                ResultCode resultCode = result.success ? ResultCode.OK : ResultCode.Error;

                webView.ExecuteJSFunction("users.savePermissions", new HybridResponseModel() { Data = null, ResultCode = resultCode });
            }
            catch (HttpRequestException e)
            {
                // A failed save and a network failure both reach "users.savePermissions", told
                // apart by 500 versus 502.
                webView.LogException(e);
                webView.ExecuteJSFunction("users.savePermissions", new HybridResponseModel() { Data = null, ResultCode = ResultCode.BadGateway });
            }

        }

        public async void SaveUser(HybridRequestModel<Models.App.Users.SaveUser> model)
        {
            try
            {
                // Five fields, including the isAdmin and deleted flags, are copied one by one, so
                // a new field on the app model is not sent until it is added here.
                var result = await UsersService.SaveUser(new SaveUserRequest
                {
                    isAdmin = model.Data.isAdmin,
                    userId = model.Data.userId,
                    firstName = model.Data.firstName,
                    lastName = model.Data.lastName,
                    deleted = model.Data.deleted,
                });
                ResultCode resultCode = result.success ? ResultCode.OK : ResultCode.Error;

                // Replies to the Callback named in the request rather than to a fixed function.
                webView.ExecuteJSFunction(model.Callback, new HybridResponseModel() { Data = null, ResultCode = resultCode });
            }
            catch (HttpRequestException e)
            {
                webView.LogException(e);
                webView.ExecuteJSFunction(model.Callback, new HybridResponseModel() { Data = null, ResultCode = ResultCode.BadGateway });
            }

        }

        public async void DeleteNotifications(HybridRequestModel<Models.API.Notifications.UserNotificationsRequest> model)
        {
            try
            {
                var result = await UsersService.DeleteNotifications(model.Data);
                ResultCode resultCode = result.success ? ResultCode.OK : ResultCode.Error;

                // The request's notifications are echoed back as Data on success and on failure
                // alike, so the callback receives the items it sent.
                webView.ExecuteJSFunction(model.Callback, new HybridResponseModel() { Data = model.Data.notifications, ResultCode = resultCode });
            }
            catch (HttpRequestException e)
            {
                webView.LogException(e);
                webView.ExecuteJSFunction(model.Callback, new HybridResponseModel() { Data = model.Data.notifications, ResultCode = ResultCode.BadGateway });
            }
        }

        public async void SeeNotifications(HybridRequestModel<Models.API.Notifications.UserNotificationsRequest> model)
        {
            try
            {
                var result = await UsersService.SeeNotifications(model.Data);
                ResultCode resultCode = result.success ? ResultCode.OK : ResultCode.Error;

                // Echoes the request's notifications the same way DeleteNotifications does; only
                // the service call differs, PUT instead of DELETE.
                webView.ExecuteJSFunction(model.Callback, new HybridResponseModel() { Data = model.Data.notifications, ResultCode = resultCode });
            }
            catch (HttpRequestException e)
            {
                webView.LogException(e);
                webView.ExecuteJSFunction(model.Callback, new HybridResponseModel() { Data = model.Data.notifications, ResultCode = ResultCode.BadGateway });
            }

        }

        public async void GetNotifications(HybridRequestModel<object> model)
        {
            try
            {
                var result = await UsersService.GetUserNotifications();
                ResultCode resultCode = result.success ? ResultCode.OK : ResultCode.Error;

                // When success is false, Data still carries result.notifications; the catch path
                // sends null instead.
                webView.ExecuteJSFunction(model.Callback, new HybridResponseModel() { Data = result.notifications, ResultCode = resultCode });
            }
            catch (HttpRequestException e)
            {
                webView.LogException(e);
                webView.ExecuteJSFunction(model.Callback, new HybridResponseModel() { Data = null, ResultCode = ResultCode.BadGateway });
            }
        }

        public async void SendSurveyResults(HybridRequestModel<object> hybrid)
        {
            try
            {
                // hybrid.Data is forwarded untouched as the survey body.
                var result = await UsersService.SendSurveyResults(hybrid.Data);

                ResultCode resultCode = ResultCode.OK;
                if (!result.success)
                {
                    resultCode = ResultCode.Error;
                }
                // No Data is assigned, so the callback gets only the ResultCode.
                var response = new HybridResponseModel()
                {
                    ResultCode = resultCode,
                };
                webView.ExecuteJSFunction(hybrid.Callback, response);
            }
            catch (HttpRequestException e)
            {
                webView.LogException(e);
                webView.ExecuteJSFunction(hybrid.Callback,
                    new HybridResponseModel() {
                        Data = null,
                        ResultCode = ResultCode.BadGateway
                    });
            }
        }

    }
}
