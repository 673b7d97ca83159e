/*
 * Decides the login state that the hybrid page starts in. Init reads the stored user and sets the
 * auth token and device id on JsonClient. It then asks the server for the user's status. Depending
 * on the answer it refreshes the stored user, pulls server settings and starts a log upload.
 * Finally it sends one login.init payload. CheckAppVersion compares the device's app version with
 * the server's minimum and latest versions. InitDebugAsync gathers the local log files in the
 * background, uploads them, and deletes them only after a successful upload.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Portable.ApiServices;
using Portable.DAO;
using Portable.Models.API.Users;
using Portable.Models.App;
using Portable.Helper;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace Portable.Controller
{
	public class LoginController : IHybridController
	{
		private IHybridWebViewPortable webView;
		private IDataAccess dataAccess;

		public string ControllerName => "Login";

		public LoginController(IHybridWebViewPortable webView, IDataAccess dataAccess)
		{
			this.webView = webView;
			this.dataAccess = dataAccess;
		}

		public async void Init()
		{
			try
			{
				UserDao userDao = new UserDao(dataAccess);
				SettingsDAO settingsDao = new SettingsDAO(dataAccess);

				//borrado del cache de ordenes.
				dataAccess.Save<Models.App.Orders.DateRange>(KeysDict.OrdersDateRange, null);

				// A null user means nobody is stored, and the last else branch reports
				// NotRegistered.
				Models.App.User currentUser = userDao.GetCurrentUser();
				HybridResponseModel result;
				if (currentUser != null)
				{
					// These are set before the first API call so that the status and settings
					// requests carry them. WebsocketClient also reads this token for its cookie.
					JsonClient.AuthorizationToken = currentUser.AuthToken;
					JsonClient.DeviceId = webView.GetDeviceInfo().Id;

					CheckStatusResponse statusResult = await UsersService.CheckStatusAsync(new CheckStatusRequest
					{
						email = currentUser.EmailAddress,
						language = settingsDao.GetLanguage(),
						device = DeviceUser.FromDeviceInfo(webView.GetDeviceInfo())
					});

					// A user stored as VerificationEmailSent goes on even when the server call
					// fails. Its status object is replaced with one that carries only that status,
					// so the code below always has a User to read.
					if (statusResult.success || currentUser.Status==UserStatus.VerificationEmailSent)
					{
						if (currentUser.Status == UserStatus.VerificationEmailSent)
						{
							statusResult.User = new Models.API.Users.User
							{
								status = UserStatus.VerificationEmailSent
							};
						}

						// Only a fully logged-in user gets admin flag and country refreshed from
						// the server and saved back.
						if(statusResult.User.status == UserStatus.FullyLogedIn)
						{
							currentUser.IsAdmin = statusResult.User.isAdmin;
							currentUser.Country = statusResult.User.country;
							userDao.SetCurrentUser(currentUser);

							if (statusResult.User.debug)
							{
								// This is not awaited; the log upload runs in the background while
								// Init continues.
								InitDebugAsync();
							}
						}
						
						result = new HybridResponseModel {
							Data = new
							{
								firstName = currentUser.FirstName,
								lastName = currentUser.LastName,
								email = currentUser.EmailAddress,
								prefix = currentUser.Prefix,
								phoneNumber = currentUser.PhoneNumber,
								country = currentUser.Country,
								userState = statusResult.User.status,
								isAdmin = currentUser.IsAdmin,
								language = settingsDao.GetLanguage(),
								companyRegister = currentUser.CompanyRegister
							},
							ResultCode = (statusResult.User.status >= UserStatus.PhoneNumberValidated) ? ResultCode.OK : ResultCode.NoContent
						};

						// Server settings are fetched only for an OK status. The GPS interval and
						// the country's default language are merged into the stored settings, so
						// other stored fields keep their values.
						if (result.ResultCode == ResultCode.OK)
						{
							SettingsResponse settingsResult = await UsersService.GetSettingsAsync();

							if (settingsResult.success)
							{
								Settings settings = settingsDao.GetSettings();
								settings.gpsIntervalSeconds = settingsResult.settings.gpsIntervalSeconds;
								settings.countryDefaultLanguage = settingsResult.settings.countryDefaultLanguage;
								settingsDao.SetSettings(settings);

								// These JavaScript calls run on a separate task and are not
								// awaited, so their timing relative to login.init below is not
								// fixed.
								Task.Run(() =>
								{
									webView.ExecuteJSFunction("i18n.setLanguage", settingsResult.settings.language);
									webView.ExecuteJSFunction("i18n.setCountryLanguage", settingsResult.settings.countryDefaultLanguage);
								});
							}
						}
					}
					else
                    {
						// The server refused the status and the user is not awaiting email
						// verification, so the page gets an empty NotRegistered profile.
						result = new HybridResponseModel
						{
							Data = new
							{
								firstName = "",
								lastName = "",
								email = "",
								prefix = "",
								phoneNumber = "",
								userState = UserStatus.NotRegistered
							},
							ResultCode = ResultCode.NoContent
						};

						// The session-closed notice is shown only when a token had been stored.
						if(!currentUser.AuthToken.IsNullOrEmpty()) 
							webView.EvaluateJavascript("login.sessionClosed()");
					}
				}
				else
				{
					// There is no stored user, so the page gets the same empty NotRegistered
					// profile without contacting the server.
					result = new HybridResponseModel
					{
						Data = new
						{
							firstName = "",
							lastName = "",
							email = "",
							prefix = "",
							phoneNumber = "",
							userState = UserStatus.NotRegistered
						},
						ResultCode = ResultCode.NoContent
					};
				}
				webView.ExecuteJSFunction("login.init", result);
				
			}
			catch (HttpRequestException ex)
			{
				webView.LogException(ex);
				webView.ExecuteJSFunction("login.init", new HybridResponseModel { Data = null, ResultCode = ResultCode.BadGateway});
			}
		}

		/// <summary>
		/// Versions are parsed even when success is false; only the result code reflects that flag.
		/// For example, with device 1.2.0, minimum 1.1.0 and latest 1.3.0, the page gets canLogin
		/// true and mustUpdate true.
		/// </summary>
		public async void CheckAppVersion(HybridRequestModel<object> model)
		{
			try
			{
				CheckAppVersionResponse appversion = await UsersService.CheckAppVersion();
				ResultCode resultCode = appversion.success ? ResultCode.OK : ResultCode.Error;

				string appVersion = webView.GetDeviceInfo().AppVersion;
				// Version throws on a missing or unparseable string; the catch below answers Error.
				Version currentAppVersion = new Version(appVersion);
				Version minAppVersion = new Version(appversion.MinVersion);
                Version lastAppVersion = new Version(appversion.LastVersion);

				bool canLogin = currentAppVersion >= minAppVersion;
				bool mustUpdate = currentAppVersion < lastAppVersion;

				HybridResponseModel response = new HybridResponseModel
				{
					ResultCode = resultCode, 
                    Data = new { canLogin, mustUpdate }
				};
				webView.ExecuteJSFunction(model.Callback, response);
			}
			catch (HttpRequestException ex)
			{
				webView.LogException(ex);
				webView.ExecuteJSFunction(model.Callback, new HybridResponseModel {Data = null, ResultCode = ResultCode.BadGateway });
			}
			catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is OverflowException)
			{
				webView.LogException(ex);
				webView.ExecuteJSFunction(model.Callback, new HybridResponseModel {Data = null, ResultCode = ResultCode.Error });
			}
		}

		/// <summary>
		/// The work runs inside Task.Run and is not awaited, and exceptions are logged rather than
		/// thrown. Each file's lines are wrapped in START and END marker lines and then joined with
		/// newlines into one UTF-8 payload.
		/// </summary>
		private void InitDebugAsync()
        {
			Task.Run(async () =>
			{
				try
				{
					string[] files = webView.GetLogFiles();
					// With no log files, nothing is uploaded.
					if (files.Length > 0)
					{
						List<string> logs = new List<string>();
						foreach (string file in files)
                        {
							logs.Add($"------------ START OF FILE {file} ------------");
							logs.AddRange(webView.GetLog(file));
							logs.Add($"------------ END OF FILE {file} ------------");
						}
						string log = String.Join("\n", logs);
						byte[] bytes = Encoding.UTF8.GetBytes(log);

						var response = await UsersService.UploadLogs(bytes);

						if (response.success)
						{
							// Files are deleted only after a successful upload, so a failed upload
							// leaves them for a later attempt.
							webView.DeleteLogs(files);
						}
					}
				}
				catch (HttpRequestException ex)
				{
					webView.LogException(ex);
				}
				catch (Exception ee)
				{
					webView.LogException(ee);
				}
			});
		}
	}
}
