/*
 * Loads translation dictionaries for the hybrid page. Init uses the language saved in settings,
 * and SetLanguage uses a language named by the page. Both go through GetTranslationsAsync, which
 * turns the API's list of code/translation pairs into a dictionary. Any failure, including an
 * unsuccessful API answer, is logged and reported as BadGateway.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Portable.ApiServices;
using Portable.DAO;
using Portable.Models.API.Users;
using Portable.Models.App;

namespace Portable.Controller
{
    public class I18nController: IHybridController
    {
        private IHybridWebViewPortable webView;
        private IDataAccess dataAccess;

        public string ControllerName => "I18n";

        public I18nController(IHybridWebViewPortable webView, IDataAccess dataAccess)
        {
            this.webView = webView;
            this.dataAccess = dataAccess;
        }

        /// <summary>
        /// The language falls back to "en" when settings hold none. The page receives both the
        /// language and its dictionary in one object.
        /// </summary>
        public async void Init()
        {
            try
            {
                SettingsDAO settingsDao = new SettingsDAO(dataAccess);
                string language = settingsDao.GetLanguage();

                Dictionary<string, string> dict = await GetTranslationsAsync(language);

                HybridResponseModel result = new HybridResponseModel
                {
                    Data = new { language, dict },
                    ResultCode = ResultCode.OK
                };
                webView.ExecuteJSFunction("i18n.init", result);
            }
            catch (Exception ex)
            {
                webView.LogException(ex);
                webView.ExecuteJSFunction("i18n.init", new HybridResponseModel { Data = null, ResultCode = ResultCode.BadGateway});
            }
        }

        /// <summary>
        /// Keys are translation codes and values are the texts. ToDictionary throws if a code
        /// appears twice, and the callers' catch turns that into BadGateway.
        /// </summary>
        private async Task<Dictionary<string, string>> GetTranslationsAsync(string language)
        {
            LanguagesResponse languageResult = await UsersService.GetTranslationsAsync(language);

            if (languageResult.success)
            {
                return languageResult.translations.ToDictionary(
                    x => x.code,
                    x => x.translation);
            }
            else
            {
                throw new Exception("i18n success false");
            }
        }

        /// <summary>
        /// This only returns the requested language's translations to the page's callback. The
        /// language stored in settings is left as it is.
        /// </summary>
        public async void SetLanguage(HybridRequestModel<Settings> data)
        {
            try
            {

                Dictionary<string, string> dict = await GetTranslationsAsync(data.Data.language);
                HybridResponseModel result = new HybridResponseModel
                {
                    Data = new { language = data.Data.language, dict },
                    ResultCode = ResultCode.OK
                };
                webView.ExecuteJSFunction(data.Callback, result);
            }
            catch (Exception ex)
            {
                webView.LogException(ex);
                webView.ExecuteJSFunction(data.Callback, new HybridResponseModel { Data = null, ResultCode = ResultCode.BadGateway });
            }
        }
    }
}
