/*
 * Keeps one static websocket connection that pushes server data into the hybrid page. Connect
 * stores the web view and data store and opens the socket only if none exists yet. On open, the
 * client requests customers, jobsites, orders and notifications and starts a 30-second ping.
 * Incoming text messages of the form "Action:payload" either trigger new requests or have their
 * JSON payload sent to page functions. After a close it waits 5 seconds and builds a new socket.
 * PclTimer drives both the ping and the retry loop that waits for an open socket before each send.
 */
using System;
using Newtonsoft.Json;
using Portable.Models.API;
using Portable.Models.API.Notifications;
using Portable.Models.API.Orders;
using Portable.Models.App;
using Portable.Models.App.Orders;
using WebSocketSharp;

namespace Portable.Helper
{
	public static class WebsocketClient
	{
		/// <summary>
		/// There is one shared socket. Connect starts it only when this is null, so later calls
		/// just replace the web view and data store used by the handlers.
		/// </summary>
		private static WebSocket connection;
		/// <summary>
		/// The URL is read once, when the class is first used.
		/// </summary>
		private static string _websocketUrl = ConfigHelper.GetWebsocketUri();
		private static PclTimer _pingTimer;
		private static IHybridWebViewPortable _webView { get; set; }
		private static IDataAccess _dataAccess { get; set; }

		public static void Connect(IDataAccess dataAccess, IHybridWebViewPortable webView)
		{
			_webView = webView;
			_dataAccess = dataAccess;
			if (connection == null)
				Start();
		}

		private static void Start()
		{
			connection = new WebSocket(_websocketUrl);
			// The cookie is built from the token current at each Start, so a reconnect uses the
			// latest token that was set.
			connection.SetCookie(new WebSocketSharp.Net.Cookie("Authorization", $"Bearer {JsonClient.AuthorizationToken}"));
			connection.OnMessage += OnMessage;
			connection.OnClose += OnClose;
			connection.OnError += OnError;
			connection.OnOpen += OnOpen;
			connection.Connect();
		}

		private static WebSocket GetConnection() => connection;

		/// <summary>
		/// Each message gets its own timer. Its first tick runs at once and then every 2 seconds
		/// until the socket is open. The message is then sent once and the timer stops. PclTimer
		/// swallows exceptions thrown by the tick.
		/// </summary>
		private static void SendMessage(string message)
		{
			PclTimer pclTimer = new PclTimer(TimeSpan.FromSeconds(2), null, false);
			pclTimer.Tick += (timer, args) =>
			{
				WebSocket socket = GetConnection();
				if (socket.ReadyState == WebSocketState.Open)
				{
					socket.Send(message);
					((PclTimer)timer).Stop();
				}
			};
			pclTimer.Start();
		}

		/// <summary>
		/// The ping timer is stopped first, so pings are not sent to a closed socket. Start then
		/// creates a new socket object in place of the old one.
		/// </summary>
		private static void OnClose(object sender, CloseEventArgs e)
		{
			_pingTimer?.Stop();
			System.Threading.Tasks.Task.Delay(5000).ContinueWith(
				(task) => Start()
				);
		}

		/// <summary>
		/// The four data requests are queued first. Because PclTimer fires on Start, the first ping
		/// is also sent right away and then every 30 seconds.
		/// </summary>
		private static void OnOpen(object sender, EventArgs e)
		{
			UpdateCustomers();
			UpdateJobsites();
			UpdateOrders();
			UpdateNotifications();

			_pingTimer = new PclTimer(TimeSpan.FromSeconds(30), null, false);
			_pingTimer.Tick += (timer, args) => {
				SendMessage("ping");
			};
			_pingTimer.Start();
		}

		/// <summary>
		/// The socket is closed on error, and any exception from Close is discarded.
		/// </summary>
		private static void OnError(object sender, WebSocketSharp.ErrorEventArgs e)
		{
			try
			{
				((WebSocket)sender).Close();
			}
			catch(Exception ex)
			{
				ex.ToString();
			}
		}

		/// <summary>
		/// The split stops at the first colon so that colons inside the JSON survive. For example,
		/// "Orders:{...}" gives action "Orders" and the JSON as payload, while "Status" gives a
		/// null payload. Unknown actions and binary frames are ignored.
		/// </summary>
		private static void OnMessage(object sender, MessageEventArgs e)
		{
			if (e.IsText)
			{
				string[] data = e.Data.Split(new char[] { ':' }, 2);
				string action = data[0];
				string payload = data.Length > 1 ? data[1] : null;

				switch (action)
				{
					// A status change reloads the login state and then requests customers,
					// jobsites and orders again.
					case "Status":
						// Update the status of the user in the App
						UpdateUserStatus();

						// Update all the data again.
						UpdateCustomers();
						UpdateJobsites();
						UpdateOrders();
						break;

					case "UpdateOrders":
						UpdateOrders();
						break;

					case "Orders":
						SetOrders(payload);
						break;

					case "UpdateJobsites":
						UpdateJobsites();
						break;

					case "Jobsites":
						SetJobsites(payload);
						break;

					case "UpdateCustomers":
						UpdateCustomers();
						break;

					case "Customers":
						SetCustomers(payload);
						break;
					case "UpdateNotifications":
						UpdateNotifications();
						break;

					case "Notifications":
						SetNotifications(payload);
						break;
				}
			}
		}

		public static void UpdateUserStatus()
		{
			_webView.ExecuteJSFunction("login.init");
		}

		/// <summary>
		/// Both dates are cut to midnight before conversion to epoch time and sent as strings.
		/// app.methods.start is paired with the app.methods.end call in SetOrders.
		/// </summary>
		public static void UpdateOrders()
		{
			DateRange range = GetOrdersDateRange();
			double start = range.StartDate.Date.GetEpochTime();
			double end = range.EndDate.Date.GetEpochTime();

			ItemDTO<string, string> param = new ItemDTO<string, string>(start.ToString(), end.ToString());
			string strparam = JsonConvert.SerializeObject(param);

			SendMessage("GetOrders:" + strparam);

			_webView.ExecuteJSFunction("app.methods.start");
		}

		/// <summary>
		/// The payload JSON is deserialized and only its orders list is forwarded to the page.
		/// </summary>
		internal static void SetOrders(string ordersJson)
		{
			OrdersResponse orderReponse = JsonConvert.DeserializeObject<OrdersResponse>(ordersJson);
			HybridResponseModel response = new HybridResponseModel
			{
				ResultCode = ResultCode.OK,
				Data = orderReponse.orders
			};
			_webView.ExecuteJSFunction("orders.getOrders", response);
			_webView.ExecuteJSFunction("app.methods.end");
		}

		public static void UpdateJobsites()
		{
			SendMessage("GetJobsites");
		}

		internal static void SetJobsites(string jobsitesJson)
		{
			// The response is repackaged with the key productsExtra for the productExtras field;
			// the other six fields keep their names.
			JobSitesResponse jobsitesResonse = JsonConvert.DeserializeObject<JobSitesResponse>(jobsitesJson);
			HybridResponseModel response = new HybridResponseModel
			{
				ResultCode = ResultCode.OK,
				Data = new
				{
					jobsites = jobsitesResonse.jobsites,
					jobsitesAll = jobsitesResonse.jobsitesAll,
					productsExtra = jobsitesResonse.productExtras,
					pumping = jobsitesResonse.pumping,
					materialApplications = jobsitesResonse.materialApplications,
					materialApplicationConfig = jobsitesResonse.materialApplicationConfig,
					pendingSurveys = jobsitesResonse.pendingSurveys
				}
			};
			_webView.ExecuteJSFunction("orders.getJobSites", response);
		}

		public static void UpdateCustomers()
		{
			SendMessage("GetCustomers");
		}

		public static void UpdateNotifications()
		{
			SendMessage("GetNotifications");
		}

		internal static void SetCustomers(string customersJson)
		{
			CustomerResponse customerResponse = JsonConvert.DeserializeObject<CustomerResponse>(customersJson);
			HybridResponseModel response = new HybridResponseModel
			{
				ResultCode = ResultCode.OK,
				Data = customerResponse.customers
			};
			_webView.ExecuteJSFunction("orders.getCustomers", response);
		}

		internal static void SetNotifications(string notificationsJson)
		{
			UserNotificationsResponse notificationsResponse = JsonConvert.DeserializeObject<UserNotificationsResponse>(notificationsJson);
			HybridResponseModel response = new HybridResponseModel
			{
				ResultCode = ResultCode.OK,
				Data = notificationsResponse.notifications
			};
			_webView.ExecuteJSFunction("notifications.setNotifications", response);
		}

		/// <summary>
		/// With no saved range, the default is now (UTC) through 7 days later, and it is saved so
		/// that later requests reuse it. LoginController.Init clears the saved range, so the window
		/// starts fresh on each login init.
		/// </summary>
		private static DateRange GetOrdersDateRange()
		{
			DateRange dateRange = _dataAccess.Get<DateRange>(KeysDict.OrdersDateRange);

			if (dateRange == null)
			{
				DateTime start = DateTime.UtcNow;
				DateTime end = start.AddDays(7);
				dateRange = new DateRange { StartDate = start, EndDate = end };
				_dataAccess.Save(KeysDict.OrdersDateRange, dateRange);
			}

			return dateRange;
		}
	}

	/// <summary>
	/// Start runs the tick at once and then after every Interval while IsRunning is true. RunOnce
	/// stops the timer after the first delayed tick, and Stop only clears the flag.
	/// </summary>
	public class PclTimer
	{
		public bool IsRunning { get; private set; }
		public TimeSpan Interval { get; set; }
		public EventHandler Tick { get; set; }

		public bool RunOnce { get; set; }

		public PclTimer(TimeSpan interval, EventHandler tick=null, bool runOnce=false)
		{
			 Interval = interval;
			Tick = tick;
			RunOnce = runOnce;
		}

		/// <summary>
		/// A call while the timer is running does nothing and returns the same instance. The loop
		/// task is not awaited.
		/// </summary>
		public PclTimer Start()
		{
			if (!IsRunning)
			{
				IsRunning = true;
				InvokeAction();
				var task = RunTimer();
			}

			return this;
		}

		public void Stop()
		{
			IsRunning = false;
		}

		async System.Threading.Tasks.Task RunTimer()
		{
			while (IsRunning)
			{
				// The flag is checked again after the delay so that a Stop during the wait
				// prevents one more tick.
				await System.Threading.Tasks.Task.Delay(Interval);

				if (IsRunning)
				{
					InvokeAction();

					if (RunOnce)
					{
						Stop();
					}
				}
			}
		}

		/// <summary>
		/// Exceptions from the handler are caught and discarded, so a failing tick never ends the
		/// timer loop.
		/// </summary>
		void InvokeAction()
		{
			try
			{
				Tick?.Invoke(this, null);
			}
			catch (Exception ex)
			{
				ex.ToString();
			}
		}
	}
}
