/*
 * Runs device sign-up from the register view in steps: email check, email verification polling,
 * phone number check, SMS code verification and cancellation. The stored current user, read and
 * written through userDao, carries state between the steps. CheckEmailAddress creates or updates
 * it, CheckPhoneNumber expects it to exist, VerifyCode replaces it with the server's user and
 * token, and CancelRegistration clears it. The language picked on the email step is saved through
 * settingsDao and read back for the requests of the later steps. Each method answers a fixed
 * register.* JavaScript function, with BadGateway when an HttpRequestException is caught.
 */
using System;
using Portable.ApiServices;
using Portable.DAO;
using Portable.Helper;
using Portable.Models.API.Users;
using Portable.Models.App;
using Portable.Models.App.Register;
using Portable.Services;
using DeviceUser = Portable.Models.App.DeviceUser;
using User = Portable.Models.App.User;

namespace Portable.Controller
{
  public class RegisterController : IHybridController
  {
    private IHybridWebViewPortable webView;
    private IDataAccess dataAccess;
    /// <summary>
    /// Both DAOs are built in the constructor over the same dataAccess instance that is passed in.
    /// </summary>
    private UserDao userDao;
    private SettingsDAO settingsDao;

    public string ControllerName { get { return "Register"; } }

    public RegisterController(IHybridWebViewPortable webView, IDataAccess dataAccess)
    {
      this.webView = webView;
      this.dataAccess = dataAccess;
      this.userDao = new UserDao(dataAccess);
      this.settingsDao = new SettingsDAO(dataAccess);
    }

    public void Register()
    {
      webView.LoadView("Register", "Register");
    }

    public async void CheckEmailAddress(HybridRequestModel<CheckEmailAddress> email)
    {
      try {
        // The language is saved before the request is built, so GetLanguage below returns the
        // language picked on this form.
        settingsDao.SetLanguage(email.Data.Language);
        SendEmailResponse result = await UsersService.CheckEmailAsync(new SendEmailRequest
        {
          language = settingsDao.GetLanguage(),
          email = email.Data.EmailAddress,
          firstName = email.Data.FirstName,
          lastName = email.Data.LastName,
          country = email.Data.Country,
          company = email.Data.Company,
          device = DeviceUser.FromDeviceInfo(webView.GetDeviceInfo())
        });


        // A reply marked unsuccessful still counts as OK once the server reports at least
        // VerificationEmailSent, so an address that has already started signup can continue.
        ResultCode resultCode = !result.success && (result.info == null || result.info.status < UserStatus.VerificationEmailSent) ? ResultCode.Error : ResultCode.OK;
        // Error puts the stored user back to NotRegistered, not the state it had before.
        UserStatus status = resultCode == ResultCode.OK ? UserStatus.VerificationEmailSent : UserStatus.NotRegistered;


        // The reply echoes the submitted form data, whatever the result code is.
        HybridResponseModel response = new HybridResponseModel
        {
          ResultCode = resultCode,
          Data = email.Data
        };


        // An existing user is updated in place, so its fields not set in this branch keep their
        // stored values. Otherwise a new user is built from the form.
        User user = userDao.GetCurrentUser();
        if (user == null)
          user = new User
          {
            EmailAddress = email.Data.EmailAddress,
            FirstName = email.Data.FirstName,
            LastName = email.Data.LastName,
            Country = email.Data.Country,
            CompanyRegister = email.Data.Company,
            Status = status,
            Device = Models.App.DeviceUser.FromDeviceInfo(webView.GetDeviceInfo())
          };
        else
        {
          // always use email now ... that was requested to enable testing with live tests
          user.FirstName = email.Data.FirstName;
          user.LastName = email.Data.LastName;
          user.EmailAddress = email.Data.EmailAddress;
          user.Country = email.Data.Country;
          user.CompanyRegister = email.Data.Company;
          user.Status = status;
          user.Device = Models.App.DeviceUser.FromDeviceInfo(webView.GetDeviceInfo());
        }

        // The user is stored even when the result is Error, in which case its status is
        // NotRegistered.
        userDao.SetCurrentUser(user);


        webView.ExecuteJSFunction("register.checkEmailAddress", response);
      }
      catch (System.Net.Http.HttpRequestException e) {
        webView.LogException(e);
        webView.ExecuteJSFunction("register.checkEmailAddress",
            new HybridResponseModel
            {
              Data = null, ResultCode = ResultCode.BadGateway
            }
        );
      }

    }

    public void VerifyEmailAddress(HybridRequestModel<CheckEmailAddress> email)
    {
      // Each call starts a new poller; RegisterService stops the one it replaces, so
      // CancelEmailVerification and CancelRegistration stop the only one running.
      EmailVerificationService emailVerificationService = new EmailVerificationService(email.Data);
      // The poller gets AutoReset and a 10-second interval before Start, and is then registered so
      // the cancel methods can find it through GetService.
      emailVerificationService.AutoReset = true;
      emailVerificationService.IntervalSeconds = 10;
      emailVerificationService.DataAccess = dataAccess;
      emailVerificationService.WebView = webView;
      emailVerificationService.Start();
      webView.RegisterService(emailVerificationService);
    }

    public void CancelEmailVerification()
    {
      // Stops the poller if one is registered, and the reply is OK even when none was running.
      webView.GetService<EmailVerificationService>()?.Stop();

      HybridResponseModel hybridResponse = new HybridResponseModel
      {
        ResultCode = ResultCode.OK
      };
      webView.ExecuteJSFunction("register.cancelEmailVerification", hybridResponse);
    }

    public async void ResendEmail(HybridRequestModel<CheckEmailAddress> email)
    {
      try
      {
        // Uses the stored language, which CheckEmailAddress saved, rather than a language from
        // this request.
        ResendEmailResponse result = await UsersService.ResendEmailAsync(new ResendEmailRequest
        {
          language = settingsDao.GetLanguage(),
          email = email.Data.EmailAddress,
          firstName = email.Data.FirstName,
          lastName = email.Data.LastName,
          country = email.Data.Country,
          company = email.Data.Company,
          device = DeviceUser.FromDeviceInfo(webView.GetDeviceInfo())
        });


        ResultCode resultCode = ResultCode.OK;
        if (!result.success)
        {
          resultCode = ResultCode.Error;
        }


        HybridResponseModel response = new HybridResponseModel
        {
          ResultCode = resultCode,
          Data = null
        };


        webView.ExecuteJSFunction("register.resendEmail", response);
      } catch (System.Net.Http.HttpRequestException e) {
        webView.LogException(e);
        webView.ExecuteJSFunction("register.resendEmail",
            new HybridResponseModel
            {
              Data = null, ResultCode = ResultCode.BadGateway
            }
        );
      }

    }

    public async void CheckPhoneNumber(HybridRequestModel<CheckPhoneNumber> phoneNumber)
    {
      try
      {
        SendPhoneNumberResponse result = await UsersService.CheckPhoneNumberAsync(new SendPhoneNumberRequest
        {
          email = phoneNumber.Data.EmailAddress,
          language = settingsDao.GetLanguage(),
          phone = phoneNumber.Data.FullPhoneNumber,
          device = DeviceUser.FromDeviceInfo(webView.GetDeviceInfo())
        });


        ResultCode resultCode = ResultCode.OK;
        if (!result.success)
        {
          resultCode = ResultCode.Error;
        }


        // OK moves the stored user to SmsSent, while Error sets EmailValidated.
        UserStatus status = resultCode == ResultCode.OK ? UserStatus.SmsSent : UserStatus.EmailValidated;


        HybridResponseModel response = new HybridResponseModel
        {
          ResultCode = resultCode,
          Data = phoneNumber.Data
        };

        // Expects a user already stored by CheckEmailAddress. With none, the next line throws
        // NullReferenceException, which this catch does not handle, so the page gets no reply.
        User user = userDao.GetCurrentUser();
        user.Prefix = phoneNumber.Data.Prefix;
        user.PhoneNumber = phoneNumber.Data.PhoneNumber;
        user.Device = Models.App.DeviceUser.FromDeviceInfo(webView.GetDeviceInfo());
        user.Status = status;
        userDao.SetCurrentUser(user);

        webView.ExecuteJSFunction("register.checkPhoneNumber", response);
      }
      catch (System.Net.Http.HttpRequestException e) {
        webView.LogException(e);
        webView.ExecuteJSFunction("register.checkPhoneNumber",
            new HybridResponseModel
            {
              Data = null, ResultCode = ResultCode.BadGateway
            }
        );
      }

    }

    public async void VerifyCode(HybridRequestModel<CheckVerificationCode> verificationCode)
    {
      try
      {
        // The result stays NoContent when the server rejects the code, so a wrong code is reported
        // as NoContent, not Error.
        ResultCode result = ResultCode.NoContent;
        ValidatePhoneNumberCodeResponse verificationResult = await UsersService.VerifyPhoneNumberCodeAsync(new ValidatePhoneNumberCodeRequest
        {
          code = verificationCode.Data.VerificationCode,
          email = verificationCode.Data.EmailAddress,
          language = settingsDao.GetLanguage(),
          number = verificationCode.Data.FullPhoneNumber,
          device = DeviceUser.FromDeviceInfo(webView.GetDeviceInfo())
        });

        if (verificationResult.success)
        {
          result = ResultCode.OK;
          // The stored user is replaced, not updated, so Country and CompanyRegister from the
          // email step are not carried over. The server's phone is split at spaces: "+49 1234"
          // gives Prefix "+49" and PhoneNumber "1234". A phone without a space makes index 1 throw
          // IndexOutOfRangeException, which escapes the catch.
          userDao.SetCurrentUser(new User()
          {
            EmailAddress = verificationResult.User.email,
            FirstName = verificationResult.User.firstName,
            LastName = verificationResult.User.lastName,
            Prefix = verificationResult.User.phone.Split(' ')[0],
            PhoneNumber = verificationResult.User.phone.Split(' ')[1],
            Status = UserStatus.PhoneNumberValidated,
            Device = Models.App.DeviceUser.FromDeviceInfo(webView.GetDeviceInfo()),
            AuthToken = verificationResult.User.token,
            IsAdmin = verificationResult.User.isAdmin
          });
          
          // The token and device id are also set as static values on JsonClient, next to the copy
          // kept in the stored user.
          JsonClient.AuthorizationToken = verificationResult.User.token;
          JsonClient.DeviceId = webView.GetDeviceInfo().Id;
        }
        
        HybridResponseModel response = new HybridResponseModel
        {
          ResultCode = result,
          Data = verificationCode.Data
        };


        webView.ExecuteJSFunction("register.verifyCode", response);
      }
      catch (System.Net.Http.HttpRequestException e) {
        webView.LogException(e);
        webView.ExecuteJSFunction("register.verifyCode",
            new HybridResponseModel
            {
              Data = null, ResultCode = ResultCode.BadGateway
            }
        );
      }

    }

    public async void ResendSMS(HybridRequestModel<CheckPhoneNumber> phoneNumber)
    {
      try
      {
        ResendPhoneNumberResponse result = await UsersService.ResendPhoneNumberAsync(new ResendPhoneNumberRequest
        {
          email = phoneNumber.Data.EmailAddress,
          language = settingsDao.GetLanguage(),
          number = phoneNumber.Data.FullPhoneNumber,
          device = DeviceUser.FromDeviceInfo(webView.GetDeviceInfo())
        });


        ResultCode resultCode = ResultCode.OK;
        if (!result.success)
        {
          resultCode = ResultCode.Error;
        }


        HybridResponseModel response = new HybridResponseModel
        {
          ResultCode = resultCode,
          Data = null
        };

        webView.ExecuteJSFunction("register.resendSMS", response);
      }
      catch (System.Net.Http.HttpRequestException e) {
        webView.LogException(e);
        webView.ExecuteJSFunction("register.resendSMS",
            new HybridResponseModel
            {
              Data = null, ResultCode = ResultCode.BadGateway
            }
        );
      }

    }

    public void CancelRegistration()
    {
      // Email polling is stopped before the stored user is cleared below.
      webView.GetService<EmailVerificationService>()?.Stop();

      HybridResponseModel hybridResponse = new HybridResponseModel
      {
        ResultCode = ResultCode.OK
      };

      // Clearing the user means a new attempt at CheckEmailAddress takes the branch that builds a
      // fresh user.
      userDao.SetCurrentUser(null);

      webView.ExecuteJSFunction("register.cancelRegistration", hybridResponse);
    }

    public async void GetFormInfo()
    {
      try
      {
        // The two lookups run one after the other, and both must report success for an OK reply.
        Models.API.Users.CountriesResponse countriesResult = await UsersService.GetCountriesAsync();
        Models.API.Users.AvailableLanguagesResponse languagesResult = await UsersService.GetLanguages();


        ResultCode resultCode = ResultCode.Error;
        // If either lookup fails, the reply has no Data, only the Error code set below.
        HybridResponseModel response = new HybridResponseModel();
        if (countriesResult.success &&
            languagesResult.success
        )
        {
          resultCode = ResultCode.OK;
          response = new HybridResponseModel
          {
            Data = new
            {
              countriesResult.countries,
              languages = languagesResult.languages
            }
          };
        }

        // The result code is set after the branch because the OK branch replaces the response
        // object.
        response.ResultCode = resultCode;
        webView.ExecuteJSFunction("register.prepareForm", response);
      }
      catch (System.Net.Http.HttpRequestException e) {
        webView.LogException(e);
        webView.ExecuteJSFunction("register.prepareForm",
            new HybridResponseModel
            {
              Data = null, ResultCode = ResultCode.BadGateway
            }
        );
      }
    }
  }
}
