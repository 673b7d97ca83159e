/*
 * Feeds the Home and News screens of the hybrid page. Init sends the stored user to the page first
 * and then fetches a popup message from the news API. The popup can be dismissed permanently
 * through DontShowPopupAgain. News converts the API news list into app models and pushes it to the
 * page.
 */
using Portable.ApiServices;
using Portable.DAO;
using Portable.Helper;
using Portable.Models.API.News;
using Portable.Models.App;
using Portable.Models.App.Home;
using System;
using System.Linq;
using System.Net.Http;

namespace Portable.Controller
{
    public class HomeController: IHybridController
    {
        private IHybridWebViewPortable webView;
        private IDataAccess dataAccess;
        private UserDao userDao;

        public string ControllerName => "Home";

        public HomeController(IHybridWebViewPortable webView, IDataAccess dataAccess)
        {
            this.webView = webView;
            this.dataAccess = dataAccess;
            userDao = new UserDao(dataAccess);
        }

        /// <summary>
        /// Two separate JavaScript calls are made. home.init gets the stored user right away, and
        /// that user may be null when none is saved. home.checkPopup follows once the network call
        /// finishes.
        /// </summary>
        public async void Init()
        {
            User currentUser = userDao.GetCurrentUser();

            HybridResponseModel response = new HybridResponseModel
            {
                ResultCode = ResultCode.OK,
                Data = currentUser
            };
            webView.ExecuteJSFunction("home.init", response);

            try
            {
                Popup communication = await NewsService.GetPopup();
                response = new HybridResponseModel
                {
                    ResultCode = communication.message.IsNullOrEmpty() ? ResultCode.NoContent : ResultCode.OK,
                    Data = communication
                };
                webView.ExecuteJSFunction("home.checkPopup", response);
            }
            catch (HttpRequestException ex)
            {
                webView.LogException(ex);
                webView.ExecuteJSFunction("home.checkPopup",
                    new HybridResponseModel { Data = null, ResultCode = ResultCode.BadGateway });
            }
        }

        /// <summary>
        /// A failure is only logged; the page receives no reply either way.
        /// </summary>
        public async void DontShowPopupAgain()
        {
            try
            {
                await NewsService.DontShowAgain();
            }
            catch (HttpRequestException ex)
            {
                webView.LogException(ex);
            }
        }

        public async void News()
        {
            try
            {
                string country = userDao.GetCurrentUser().Country;

                NewsResponse result = await NewsService.GetNews();
                // ShortText is the plain text pulled out of the HTML content and cut to 100
                // characters. LongText keeps the original HTML content.
                HybridResponseModel response = new HybridResponseModel
                {
                    ResultCode = ResultCode.OK,
                    Data = result.news.Select(x => new Models.App.Home.News
                    {
                        Id = x.id,
                        Image = x.img_url,
                        Title = x.title,
                        ShortText = FastHtmlTextExtractor.Extract(x.new_content.ToCharArray(), true).Truncate(100),
                        LongText = x.new_content
                    })
                };
                webView.ExecuteJSFunction("news.init", response);
            }
            catch (HttpRequestException ex)
            {
                webView.LogException(ex);
                webView.ExecuteJSFunction("news.init",
                    new HybridResponseModel { Data = null, ResultCode = ResultCode.BadGateway });
            }
        }
    }
}
