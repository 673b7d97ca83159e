using System.Globalization;
using Portable.DAO;
using Portable.Helper;

namespace Portable.Controller
{
  public class SplashController : IHybridController
  {
    private IHybridWebViewPortable webView;
    private IDataAccess dataAccess;

    public string ControllerName { get { return "Splash"; } }

    public SplashController(IHybridWebViewPortable webView, IDataAccess dataAccess)
    {
      this.webView = webView;
      this.dataAccess = dataAccess;
    }

    public void Splash()
    {
      SettingsDAO settingsDao = new SettingsDAO(dataAccess);

      // if no language is set we take the default language of the user
      if (settingsDao.GetLanguage().IsNullOrEmpty())
      {
        string language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        settingsDao.SetLanguage(language);
      }

      // load view into the stack - the second parameter is the title of the page displayed to the user if the app exits
      webView.LoadView("", "Splash");
    }

    public void AppVersion()
    {
      string version = webView.GetDeviceInfo().AppVersion;
        
      // The version is placed inside CSS and a JS string without escaping, so a quote in the
      // version text breaks the script.
      webView.EvaluateJavascript("$$('head').append('<style>.light:after{content: \\'v" + version+"\\';}</style>')");
    }
  }
}
