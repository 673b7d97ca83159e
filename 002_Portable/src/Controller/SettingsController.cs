/*
 * Loads and saves the user's notification and language settings through the users API and keeps a
 * local copy through SettingsDAO. It also sends the stored push token and requests account
 * deletion. Init and DeleteAccount answer the request's Callback and Save answers settings.save,
 * and all three reply BadGateway on HttpRequestException. Save stores the settings returned by the
 * server and notifies the page's i18n when that changes the stored language.
 */
using System;
using Portable.ApiServices;
using Portable.Config;
using Portable.DAO;
using Portable.Helper;
using Portable.Models.App;
using Portable.Models.API.Users;

namespace Portable.Controller
{
  public class SettingsController : IHybridController
  {
    private IHybridWebViewPortable webView;
    private IDataAccess dataAccess;

    public string ControllerName { get { return "Settings"; } }

    public SettingsController(IHybridWebViewPortable webView, IDataAccess dataAccess)
    {
      this.webView = webView;
      this.dataAccess = dataAccess;
    }

    public async void Init(HybridRequestModel<object> req)
    {
      try
      {
        // Settings are stored locally only when the server reports success. On Error the reply
        // carries no Data.
        Models.API.Users.SettingsResponse settingsResult = await UsersService.GetSettingsAsync();

        ResultCode resultCode = ResultCode.Error;
        HybridResponseModel response = new HybridResponseModel();
        if (settingsResult.success)
        {
          resultCode = ResultCode.OK;

          SettingsDAO settingsDao = new SettingsDAO(dataAccess);
      
          Settings settings = settingsResult.settings;
          
          // The settings are stored before AppVersion is set on the object below.
          settingsDao.SetSettings(settings);

          // get app version
          string version = webView.GetDeviceInfo().AppVersion;
          // The shown version joins the device's app version and AppConfig.Environment with one
          // space, so version V and environment E give "V E".
          settings.AppVersion = version + " " + AppConfig.Environment;
          response = new HybridResponseModel{ Data = settings };
        }

        response.ResultCode = resultCode;
        webView.ExecuteJSFunction(req.Callback, response);
      } catch (System.Net.Http.HttpRequestException e) {
        webView.LogException(e);
        webView.ExecuteJSFunction(req.Callback,
            new HybridResponseModel
            {
              Data = null, ResultCode = ResultCode.BadGateway
            }
        );
      }
    }

    public async void Save(HybridRequestModel<Settings> settings)
    {
      try
      {
        // Every field is copied from the page's settings, and the local copy is not touched until
        // the server answers with success.
        Models.API.Users.SettingsResponse settingsResult = await UsersService.SetSettingsAsync(new SettingsRequest()
          {
            language = settings.Data.language,
            firstName = settings.Data.firstName,
            lastName = settings.Data.lastName,
            confirmation_sms = settings.Data.confirmation_sms,
            planned_email = settings.Data.planned_email,
            production_sms = settings.Data.production_sms,
            rejection_email = settings.Data.rejection_email,
            rejection_sms = settings.Data.rejection_sms,
            confirmation_push = settings.Data.confirmation_push,
            production_push = settings.Data.production_push,
            rejection_push = settings.Data.rejection_push,
            order_edit_dispatcher_push = settings.Data.order_edit_dispatcher_push,
            order_edit_dispatcher_sms = settings.Data.order_edit_dispatcher_sms,
            order_edit_dispatcher_email = settings.Data.order_edit_dispatcher_email,
            pdf_email = settings.Data.pdf_email,
            email_list = settings.Data.email_list
          }
        );

        // Only the success flag decides the code, and the same code goes to settings.save below.
        ResultCode resultCode = settingsResult.success ? ResultCode.OK : ResultCode.Error;

        if (resultCode == ResultCode.OK)
        {
          SettingsDAO settingsDao = new SettingsDAO(dataAccess);
          // this is somewhat bad, but you cannot pass javascript functions as parameter
          
          string languageBefore = settingsDao.GetLanguage();
          // Stores the settings the server returned, not the ones sent, so values from the server
          // take precedence locally.
          settingsDao.SetSettings(settingsResult.settings);
          string languageAfter = settingsDao.GetLanguage();
          // The language is read from the local store before and after the update, and
          // i18n.setLanguage runs only when it changed, before the settings.save reply.
          if (languageBefore != languageAfter)
          {
            // change the language in javascript i18n if needed
            webView.ExecuteJSFunction("i18n.setLanguage", languageAfter);
          }
        }
        
        webView.ExecuteJSFunction("settings.save", 
          new HybridResponseModel
          {
            Data = null, ResultCode = resultCode
          }
        );
      } catch (System.Net.Http.HttpRequestException e) {
        webView.LogException(e);
        webView.ExecuteJSFunction("settings.save",
            new HybridResponseModel
            {
              Data = null, ResultCode = ResultCode.BadGateway
            }
        );
      }
    }

    public async void SendPushToken()
    {
      // Without a stored token nothing is sent and no error is logged.
      string pushToken = dataAccess.Get<string>(KeysDict.FirebaseToken);
      if (string.IsNullOrEmpty(pushToken))
        return;
      
      // A network failure is logged only; there is no JS callback to report it to.
      try
      {
        await UsersService.SendPushToken(new Models.API.Users.PushTokenRequest
        {
          PushToken = pushToken
        });
      }
      catch (System.Net.Http.HttpRequestException e)
      {
        webView.LogException(e);
      }
    }
    

    public async void DeleteAccount(HybridRequestModel<object> hybrid)
    {
      try
      {
        DeleteAccountResponse result = await UsersService.DeleteAccount();
        
        ResultCode resultCode = ResultCode.OK;
        if (!result.success)
        {
          resultCode = ResultCode.Error;
        }

        // The requestId is forwarded with both OK and Error.
        HybridResponseModel response = new HybridResponseModel
        {
          ResultCode = resultCode,
          Data = result.requestId
        };
        webView.ExecuteJSFunction(hybrid.Callback, response);
      }
      catch (System.Net.Http.HttpRequestException e) 
      {
        webView.LogException(e);
        webView.ExecuteJSFunction(hybrid.Callback, 
            new HybridResponseModel
            {
              Data = null, 
              ResultCode = ResultCode.BadGateway
            });
      }         
    }
  }
}
