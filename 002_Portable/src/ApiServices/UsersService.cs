/*
 * Exposes the users endpoints: each method appends a fixed path, sometimes followed by an id or a
 * language, to a root fixed at type initialization, then awaits a JsonClient verb with a typed
 * request and response. Lookups use GET. The "/user_notifications/" path is read with GET, marked
 * seen with PUT and cleared with DELETE. Only CheckEmailAsync catches; every other method lets Uri
 * or JsonClient exceptions reach its caller, such as UsersController, which handles
 * HttpRequestException only.
 */
using Newtonsoft.Json;
using Portable.Config;
using Portable.Helper;
using Portable.Models.API.Users;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Portable.Models.API;

namespace Portable.ApiServices
{
    /// <summary>
    /// Users service calls. _serviceUri is built by Path.Combine.
    /// </summary>
    static class UsersService
    {
        static string _baseUri = ConfigHelper.GetBaseUri();
        /// <summary>
        /// Path.Combine inserts the platform's directory separator when _baseUri lacks a trailing
        /// one, and returns UsersUrl alone if UsersUrl is rooted.
        /// </summary>
        static string _serviceUri = Path.Combine(_baseUri, AppConfig.UsersUrl);

        public async static Task<SendEmailResponse> CheckEmailAsync(SendEmailRequest request)
        {
            // Building the Uri also happens inside the try, so any exception, not only a network
            // error, becomes a failed SendEmailResponse instead of a faulted task.
            try
            {
                var uri = new Uri(_serviceUri + "/checkEmail");
                return await JsonClient.Post<SendEmailRequest, SendEmailResponse>(request, uri);
            }
            catch (Exception ex)
            {
                // errorDescription gets ex.ToString(), which holds the exception type, message and
                // stack trace, not only the message.
                return new SendEmailResponse
                {
                    success = false,
                    errorDescription = ex.ToString(),
                };
            }
        }

        public async static Task<ResendEmailResponse> ResendEmailAsync(ResendEmailRequest request)
        {
            // Unlike "/checkEmail", this path ends in a slash; each path string is sent exactly as
            // written, casing included.
            var uri = new Uri(_serviceUri + "/sendEmail/");
            return await JsonClient.Post<ResendEmailRequest, ResendEmailResponse>(request, uri);
        }

        public async static Task<CheckStatusResponse> CheckStatusAsync(CheckStatusRequest request)
        {
            var uri = new Uri(_serviceUri + "/CheckStatus/");
            return await JsonClient.Post<CheckStatusRequest, CheckStatusResponse>(request, uri);
        }

        public async static Task<SendPhoneNumberResponse> CheckPhoneNumberAsync(SendPhoneNumberRequest request)
        {
            var uri = new Uri(_serviceUri + "/sendSMS/");
            return await JsonClient.Post<SendPhoneNumberRequest, SendPhoneNumberResponse>(request, uri);
        }

        public async static Task<ResendPhoneNumberResponse> ResendPhoneNumberAsync(ResendPhoneNumberRequest request)
        {
            var uri = new Uri(_serviceUri + "/ResendSMSCode/");
            return await JsonClient.Post<ResendPhoneNumberRequest, ResendPhoneNumberResponse>(request, uri);
        }

        public async static Task<ValidatePhoneNumberCodeResponse> VerifyPhoneNumberCodeAsync(ValidatePhoneNumberCodeRequest request)
        {
            var uri = new Uri(_serviceUri + "/validateSMS/");
            return await JsonClient.Post<ValidatePhoneNumberCodeRequest, ValidatePhoneNumberCodeResponse>(request, uri);
        }

        public async static Task<SettingsResponse> SetSettingsAsync(SettingsRequest request)
        {
            var uri = new Uri(_serviceUri + "/settings/");
            return await JsonClient.Post<SettingsRequest, SettingsResponse>(request, uri);
        }

        public async static Task<SettingsResponse> GetSettingsAsync()
        {
            // This is the same "/settings/" URI as SetSettingsAsync; GET reads and POST writes,
            // and both answer with SettingsResponse.
            var uri = new Uri(_serviceUri + "/settings/");
            return await JsonClient.Get<SettingsResponse>(uri);
        }

        public async static Task<UsersResponse> GetUsersAsync()
        {
            // The root plus a slash is the company user list, while a single user lives under
            // "/user/" plus its id.
            var uri = new Uri(_serviceUri + "/");
            return await JsonClient.Get<UsersResponse>(uri);
        }

        public async static Task<UserResponse> GetUserAsync(string userId)
        {
            // SaveUser posts to this same "/user/{id}" path, so GET here reads and POST there
            // writes.
            var uri = new Uri(_serviceUri + "/user/" + userId);
            return await JsonClient.Get<UserResponse>(uri);
        }

        public async static Task<Response> SendPushToken(PushTokenRequest request)
        {
            var uri = new Uri(_serviceUri + "/savePushToken/");
            return await JsonClient.Post<PushTokenRequest, Response>(request, uri);
        }

        public async static Task<InviteResponse> InviteUsersAsync(InviteRequest request)
        {
            var uri = new Uri(_serviceUri + "/addUsers/");
            return await JsonClient.Post<InviteRequest, InviteResponse>(request, uri);
        }

        public async static Task<CountriesResponse> GetCountriesAsync()
        {
            var uri = new Uri(_serviceUri + "/countries/");
            return await JsonClient.Get<CountriesResponse>(uri);
        }
        public async static Task<AvailableLanguagesResponse> GetLanguages()
        {
            var uri = new Uri(_serviceUri + "/languages/");
            // Lists the languages; GetTranslationsAsync appends one language to this path to fetch
            // it.
            return await JsonClient.Get<AvailableLanguagesResponse>(uri);
        }


        public async static Task<PermissionsResponse> GetShiptosPermissionAsync(string userId)
        {
            var uri = new Uri(_serviceUri + "/permissions/" + userId);
            return await JsonClient.Get<PermissionsResponse>(uri);
        }

        public async static Task<Models.API.Response> SetShiptosPermissions(SetPermissionsRequest request)
        {
            // The id in the path is read from request.permissions, so path and body name the same
            // user. GetShiptosPermissionAsync GETs this same path.
            var uri = new Uri(_serviceUri + "/permissions/" + request.permissions.userId.ToString());
            return await JsonClient.Post<SetPermissionsRequest, Models.API.Response>(request, uri);
        }

        public async static Task<Models.API.Response> SaveUser(SaveUserRequest request)
        {
            var uri = new Uri(_serviceUri + "/user/" + request.userId.ToString());
            return await JsonClient.Post<SaveUserRequest, Models.API.Response>(request, uri);
        }

        public async static Task<LanguagesResponse> GetTranslationsAsync(string language)
        {
            var uri = new Uri(_serviceUri + "/languages/" + language);
            return await JsonClient.Get<LanguagesResponse>(uri);
        }

        public async static Task<Models.API.Notifications.NotificationsResponse> GetNotificationsAsync()
        {
            // There are two notification paths: "/notifications/" here, and "/user_notifications/"
            // for the three per-user methods below.
            var uri = new Uri(_serviceUri + "/notifications/");
            return await JsonClient.Get<Models.API.Notifications.NotificationsResponse>(uri);
        }

        public async static Task<CheckAppVersionResponse> CheckAppVersion()
        {
            var uri = new Uri(_serviceUri + "/checkappversion/");
            return await JsonClient.Get<CheckAppVersionResponse>(uri);
        }

        public async static Task<Response> UploadLogs(byte[] log)
        {
            var uri = new Uri(_serviceUri + "/log/");
            // The log goes up as raw bytes through JsonClient.PostFile instead of as a serialized
            // request object.
            return await JsonClient.PostFile<Response>(log, uri);
        }

        public async static Task<Models.API.Response> DeleteNotifications(Models.API.Notifications.UserNotificationsRequest request)
        {
            var uri = new Uri(_serviceUri + "/user_notifications/");
            // This DELETE and the PUT below send the same UserNotificationsRequest body to one
            // URI; only the verb separates clearing from marking seen.
            return await JsonClient.Delete<Models.API.Notifications.UserNotificationsRequest, Models.API.Response>(request, uri);
        }

        public async static Task<Models.API.Response> SeeNotifications(Models.API.Notifications.UserNotificationsRequest request)
        {
            var uri = new Uri(_serviceUri + "/user_notifications/");
            return await JsonClient.Put<Models.API.Notifications.UserNotificationsRequest, Models.API.Response>(request, uri);
        }

        public async static Task<Models.API.Notifications.UserNotificationsResponse> GetUserNotifications()
        {
            var uri = new Uri(_serviceUri + "/user_notifications/");
            return await JsonClient.Get<Models.API.Notifications.UserNotificationsResponse>(uri);
        }

        public async static Task<Models.API.Response> SendSurveyResults(object results)
        {
            var uri = new Uri(_serviceUri + "/Survey/");
            return await JsonClient.Post<object, Response>(results, uri);
        }

        public async static Task<DeleteAccountResponse> DeleteAccount()
        {
            var uri = new Uri(_serviceUri + "/settings/deleteAccount");
            // An empty anonymous object fills the request-body argument; the path alone selects
            // the action.
            return await JsonClient.Post<object, DeleteAccountResponse>(new {}, uri);
        }
    }
}
