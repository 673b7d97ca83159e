/*
 * Exposes app-level actions that the hybrid page can call. These are logging out, starting the
 * notifications poller, opening the websocket, closing the app and loading either of two Home
 * views. Every action works through the shared web view and the local data store that are passed
 * into the constructor.
 */
using Portable.Controller;
using Portable.DAO;
using Portable.Services;

namespace Portable.Controller
{
	public class AppController : IHybridController
	{
		private IHybridWebViewPortable webView;
		private IDataAccess dataAccess;

		public string ControllerName => "App";

		public AppController(IHybridWebViewPortable webView, IDataAccess dataAccess)
		{
			this.webView = webView;
			this.dataAccess = dataAccess;
		}

		/// <summary>
		/// Clearing the current user also wipes the stored settings (see UserDao.SetCurrentUser).
		/// The approval service is stopped and the cache is cleared before the Splash view loads.
		/// </summary>
		public void logout()
        {
			UserDao userDao = new UserDao(dataAccess);
			userDao.SetCurrentUser(null);
			webView.GetService<AccountApprovalService>()?.Stop();
			webView.ClearCache();
			webView.LoadView("", "Splash");
		}

		/// <summary>
		/// The service is started and then registered on the web view, so that later GetService
		/// lookups can find it and stop it. It repeats every 10 seconds.
		/// </summary>
		public void InitNotificationsService()
		{
			NotificationsService notificationsService = new NotificationsService();
			notificationsService.AutoReset = true;
			notificationsService.IntervalSeconds = 10;
			notificationsService.DataAccess = dataAccess;
			notificationsService.WebView = webView;
			notificationsService.Start();
			webView.RegisterService(notificationsService);
		}

		public void InitWebsocketConnection()
        {
			Helper.WebsocketClient.Connect(dataAccess, webView);
		}
		
		public void closeApp()
        {
			webView.CloseApp();
		}
		public void Vista1()
        {
			webView.LoadView("Home", "Index");
		}
		
		public void Vista2()
        {
			webView.LoadView("Home", "Boton");
		}
	}
}
