/*
 * Connects the orders screens of the hybrid web view to the orders API, local storage and
 * background pollers. Public methods are invoked from the page. Most of them answer by running a
 * JavaScript function, which is either a fixed name or the Callback carried by the request. Each
 * awaited OrdersService call follows one pattern: map the result's success flag to OK or Error,
 * and on HttpRequestException log it and reply BadGateway with no data. Favorites and the date
 * range are kept through dataAccess under KeysDict keys. The two Init methods start timer services
 * and register them on the web view, so a later call can look them up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Portable.ApiServices;
using Portable.Config;
using Portable.Helper;
using Portable.Models.API;
using Portable.Models.API.Orders;
using Portable.Models.App.Orders;
using Portable.Services;

namespace Portable.Controller
{
  public class OrdersController : IHybridController
  {
    /// <summary>
    /// The page host. It runs the JS callbacks, logs exceptions, supplies device info and keeps the
    /// registry of running services.
    /// </summary>
    private IHybridWebViewPortable webView;
    /// <summary>
    /// Local key-value store that holds the favorites list and the orders date range between calls.
    /// </summary>
    private IDataAccess dataAccess;

    public string ControllerName { get { return "Orders"; } }

    public OrdersController(IHybridWebViewPortable webView, IDataAccess dataAccess)
    {
      this.webView = webView;
      this.dataAccess = dataAccess;
    }

    /**
     * Since this is implemented as WebSocket, these function only trigger a request to the websocket handler
     * which then usually calls the corresponding JS function in the HV with results
     */
    public void GetJobSites()
    {
      WebsocketClient.UpdateJobsites();
    }

    public void GetOrders(HybridRequestModel<object> hybrid)
    {
      // The request argument is not read, because the update call takes no parameters.
      WebsocketClient.UpdateOrders();      
    }
    
    public void GetCustomers()
    {
      WebsocketClient.UpdateCustomers();
    }
 
    /// <summary>
    /// Async void: only HttpRequestException is caught, which JsonClient throws for every call that
    /// fails, times out or brings back no readable reply; any other failure escapes with no JS
    /// callback at all.
    /// </summary>
    public async void SaveFollows(HybridRequestModel<JobSitesRequest> hybrid)
    {
      try
      {
        // Only the result's success flag is used, and the reply echoes the request data rather
        // than anything the server returned.
        Response result = await OrdersService.SetFollowJobsitesAsync(hybrid.Data);
      

        ResultCode resultCode = ResultCode.OK;
        if (!result.success)
        {
          resultCode = ResultCode.Error;
        }


        HybridResponseModel response = new HybridResponseModel
        {
          ResultCode = resultCode,
          Data = hybrid.Data
        };

        // The reply goes to a fixed JS function name, not to hybrid.Callback, so the page's
        // handler must exist under that name.
        webView.ExecuteJSFunction("shipTos.saveFollows", response);

      } catch (HttpRequestException e)
      {
        webView.LogException(e);
        webView.ExecuteJSFunction("shipTos.saveFollows",
            new HybridResponseModel
            {
              Data = null,
              ResultCode = ResultCode.BadGateway
            });
      }

    }

    public async void SetCustomers(HybridRequestModel<CustomerFollowRequest> hybrid)
    {

      try
      {
        // As in SaveFollows, the reply carries the request data unchanged, with OK or Error taken
        // from the server's success flag.
        Response result = await OrdersService.SetFollowCustomerAsync(hybrid.Data);
      


        ResultCode resultCode = ResultCode.OK;
        if (!result.success)
        {
          resultCode = ResultCode.Error;
        }

        HybridResponseModel response = new HybridResponseModel
        {
          ResultCode = resultCode,
          Data = hybrid.Data
        };

        webView.ExecuteJSFunction("orders.setCustomers", response);
      }
      catch (HttpRequestException e)
      {
        webView.LogException(e);
        webView.ExecuteJSFunction("orders.setCustomers",
            new HybridResponseModel
            {
              Data = null,
              ResultCode = ResultCode.BadGateway
            });
      }
    }

    public async void GetContractItems(HybridRequestModel<ContractItemsReq> hybrid)
    {
      try
      {
        // Contract and jobsite are read from hybrid.Data. If Data is null, the
        // NullReferenceException is not an HttpRequestException and leaves this async void method
        // without a reply.
        ContractItemsResponse result = await OrdersService.GetContractItemsAsync(hybrid.Data.contract, hybrid.Data.jobsite);


        ResultCode resultCode = ResultCode.OK;
        if (!result.success)
        {
          resultCode = ResultCode.Error;
        }


        // Items and productExtras are forwarded even when success is false, so the page gets
        // whatever the server sent alongside Error. Details echoes the original request so the
        // page can tell which lookup this reply answers.
        var response = new HybridResponseModel
        {
          ResultCode = resultCode,
          Data = new
          {
            details = hybrid.Data,
            result.items,
            result.productExtras
          }
        };
        webView.ExecuteJSFunction("orders.getContractItems", response);
      }
      catch (HttpRequestException e)
      {
        webView.LogException(e);
        webView.ExecuteJSFunction("orders.getContractItems",
            new HybridResponseModel
            {
              Data = null,
              ResultCode = ResultCode.BadGateway
            });
      }
    }

    public async void GetAlternativeContract(HybridRequestModel<ContractReq> hybrid)
    {
      try
      {
        ContractResponse result = await OrdersService.GetAlternativeContract(hybrid.Data);


        ResultCode resultCode = ResultCode.OK;
        if (!result.success)
        {
          resultCode = ResultCode.Error;
        }


        HybridResponseModel response = new HybridResponseModel
        {
          ResultCode = resultCode,
          Data = result.contract
        };
        // The contract is sent as Data with both OK and Error, to whichever callback the request
        // named.
        webView.ExecuteJSFunction(hybrid.Callback, response);
      }
      catch (HttpRequestException e)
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

    public void AddOrderFavorite(HybridRequestModel<Favorite> hybrid)
    {
      try
      {
        // A missing list is read as an empty one, so the first favorite creates the stored list.
        List<Favorite> storedFavorites = dataAccess.Get<List<Favorite>>(KeysDict.OrdersFavoriteList) ??
                                         new List<Favorite>();
        
        // The favorite is appended without checking for one with the same name, so duplicates can
        // be stored, and DeleteOrderFavorite later removes all of them at once.
        storedFavorites.Add(hybrid.Data);
        dataAccess.Save(KeysDict.OrdersFavoriteList, storedFavorites);
      }
      catch (Exception e)
      {
        // Failures here are only logged, and this method never calls back into the page, even on
        // success.
        webView.LogException(e);
      }
    }

    public void LoadFavorites(HybridRequestModel<object> hybrid)
    {
      // Unlike GetOrderFavorites, this sends the bare list, not a HybridResponseModel, to a fixed
      // function name.
      List<Favorite> storedFavorites = dataAccess.Get<List<Favorite>>(KeysDict.OrdersFavoriteList);
      if (storedFavorites == null)
      {
        storedFavorites = new List<Favorite>();
        // Saving the empty list means later reads find a list instead of nothing.
        dataAccess.Save(KeysDict.OrdersFavoriteList, storedFavorites);
      }
      
      webView.ExecuteJSFunction("orders.favorites.loadFavorites", storedFavorites);
    }

    public void GetOrderFavorites(HybridRequestModel<object> hybrid)
    {
      try
      {

        List<Favorite> storedFavorites = dataAccess.Get<List<Favorite>>(KeysDict.OrdersFavoriteList);
        if (storedFavorites == null)
        {
          storedFavorites = new List<Favorite>();
          dataAccess.Save(KeysDict.OrdersFavoriteList, storedFavorites);
        }


        // The result code is always OK here, and the list may be empty.
        HybridResponseModel response = new HybridResponseModel
        {
          ResultCode = ResultCode.OK,
          Data = storedFavorites
        };
        webView.ExecuteJSFunction(hybrid.Callback, response);
      }
      catch (HttpRequestException e)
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

    public void DeleteOrderFavorite(HybridRequestModel<Favorite> hybrid)
    {
      try
      {
        List<Favorite> storedFavorites = dataAccess.Get<List<Favorite>>(KeysDict.OrdersFavoriteList) ??
                                         new List<Favorite>();
        // Favorites are matched on Name only, so every stored favorite with that name is removed.
        // A name not in the list leaves it unchanged, but the list is still saved and reported OK.
        storedFavorites = storedFavorites.Where(x => x.Name != hybrid.Data.Name).ToList();
        
        dataAccess.Save(KeysDict.OrdersFavoriteList, storedFavorites);

        // The page receives the remaining list, so it can redraw without another load.
        HybridResponseModel response = new HybridResponseModel
        {
          ResultCode = ResultCode.OK,
          Data = storedFavorites
        };

        webView.ExecuteJSFunction(hybrid.Callback, response);
      }
      catch (HttpRequestException e)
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

    public void DeleteOrderFavorites()
    {
      // This stores null, not an empty list. The readers above treat null as empty, and
      // LoadFavorites and GetOrderFavorites write a fresh empty list on their next call.
      dataAccess.Save<List<Favorite>>(KeysDict.OrdersFavoriteList, null);
    }

    public async void CreateOrderRequest(HybridRequestModel<NewOrder> hybrid)
    {
      try
      {
        NewOrderResponse result = await OrdersService.MakeOrderRequest(hybrid.Data);


        ResultCode resultCode = ResultCode.OK;
        if (!result.success)
        {
          resultCode = ResultCode.Error;
        }


        // The orderRequestId is forwarded whatever the success flag says.
        HybridResponseModel response = new HybridResponseModel
        {
          ResultCode = resultCode,
          Data = result.orderRequestId
        };
        webView.ExecuteJSFunction(hybrid.Callback, response);
      }
      catch (HttpRequestException e)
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

    public async void SignDelivery(HybridRequestModel<object> hybrid)
    {
      try
      {
        // The untyped request data is passed straight through, and this class never inspects it.
        Response result = await OrdersService.SignDelivery(hybrid.Data);


        ResultCode resultCode = ResultCode.OK;
        if (!result.success)
        {
          resultCode = ResultCode.Error;
        }


        HybridResponseModel response = new HybridResponseModel
        {
          ResultCode = resultCode
        };
        // The reply has no Data, so the page learns only OK, Error or BadGateway. RejectDelivery,
        // CancelOrder, ExportOrderList and SendMessageToPlant reply the same way.
        webView.ExecuteJSFunction(hybrid.Callback, response);
      }
      catch (HttpRequestException e)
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

    public async void RejectDelivery(HybridRequestModel<object> hybrid)
    {
      try
      {
        Response result = await OrdersService.RejectDelivery(hybrid.Data);


        ResultCode resultCode = ResultCode.OK;
        if (!result.success)
        {
          resultCode = ResultCode.Error;
        }


        HybridResponseModel response = new HybridResponseModel
        {
          ResultCode = resultCode
        };
        webView.ExecuteJSFunction(hybrid.Callback, response);
      }
      catch (HttpRequestException e)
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

    public void InitAccountApprovalCheck()
    {
      // Any approval checker already registered is stopped first, so repeated calls leave one
      // running instance rather than several.
      webView.GetService<AccountApprovalService>()?.Stop();
      AccountApprovalService accountApprovalService = new AccountApprovalService();
      accountApprovalService.AutoReset = true;
      accountApprovalService.IntervalSeconds = 10; //costmoer profile is synced on startup, no need to start immediatly
      accountApprovalService.DataAccess = dataAccess;
      accountApprovalService.WebView = webView;
      accountApprovalService.Start();
      // The service is registered after Start, so the next call to this method finds it through
      // GetService and stops it.
      webView.RegisterService(accountApprovalService);
    }

    public void InitGetOrdersService()
    {
      //No need to do it again, base load rutine from customerstart always only loads stack (1) view which does not kill this service (takes place in scope app.switched2App())
      if (webView.GetService<GetOrdersService>() != null) return;

      webView.GetService<GetOrdersService>()?.Stop();
      // This runs only when no GetOrdersService is registered, because of the early return above.
      // The new poller then gets a 45-second interval with AutoReset and is registered on the web
      // view.
      GetOrdersService getOrdersService = new GetOrdersService();
      getOrdersService.AutoReset = true;
      getOrdersService.IntervalSeconds = 45;
      getOrdersService.DataAccess = dataAccess;
      getOrdersService.WebView = webView;
      getOrdersService.Start();
      webView.RegisterService(getOrdersService);
    }

    public void SetDateRange(HybridRequestModel<int> hybrid)
    {
      // Shifts the stored range by one week. The page sends a positive number to go forward, and
      // zero or a negative number to go back.
      DateRange dateRange = GetOrdersDateRange();
      
      // Example: a stored range S to S+7 with Data 1 becomes S+7 to S+14, and with Data 0 or -1
      // becomes S-7 to S. The new range is always seven days long, even if the stored one was not.
      if (hybrid.Data > 0)
      {
        dateRange.StartDate = dateRange.EndDate;
        dateRange.EndDate = dateRange.EndDate.AddDays(7);
      }
      else
      {
        dateRange.EndDate = dateRange.StartDate;
        dateRange.StartDate = dateRange.EndDate.AddDays(-7);
      }

      dataAccess.Save(KeysDict.OrdersDateRange, dateRange);
      // Re-reads and sends the saved range, so the page gets it through the same
      // orders.getDateRange function that GetDateRange uses.
      GetDateRange();
    }

    public void GetDateRange()
    {
      DateRange dateRange = GetOrdersDateRange();
      webView.ExecuteJSFunction("orders.getDateRange", new HybridResponseModel
      {
        Data = dateRange,
        ResultCode = ResultCode.OK
      });
    }

    private DateRange GetOrdersDateRange()
    {
      // The range is created lazily: the first read with nothing stored starts it at the current
      // UTC time, ends it seven days later, and saves it so that later shifts build on it.
      DateRange dateRange = dataAccess.Get<DateRange>(KeysDict.OrdersDateRange);
      if (dateRange == null)
      {
        DateTime startDate = DateTime.UtcNow;
        DateTime endDate = startDate.AddDays(7);

        dateRange = new DateRange
        {
          StartDate = startDate,
          EndDate = endDate
        };
        dataAccess.Save(KeysDict.OrdersDateRange, dateRange);
      }

      return dateRange;
    }


    public async void CancelOrder(HybridRequestModel<Models.API.Orders.Order> hybrid)
    {
      try
      {
        // The order object from the page is passed as is, and the reply carries only a result
        // code.
        Response result = await OrdersService.CancelOrderAsync(hybrid.Data);
      

        ResultCode resultCode = ResultCode.OK;
        if (!result.success)
        {
          resultCode = ResultCode.Error;
        }


        HybridResponseModel response = new HybridResponseModel
        {
          ResultCode = resultCode
        };
        webView.ExecuteJSFunction(hybrid.Callback, response);
      }
      catch (HttpRequestException e)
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

    public async void ExportOrderList(HybridRequestModel<object> hybrid)
    {
      try
      {
        // The page's export parameters are passed untyped to the service, and no exported data
        // comes back through this reply.
        Response result = await OrdersService.ExportOrderList(hybrid.Data);
      
        ResultCode resultCode = ResultCode.OK;
        if (!result.success)
        {
          resultCode = ResultCode.Error;
        }

        HybridResponseModel response = new HybridResponseModel
        {
          ResultCode = resultCode
        };
        webView.ExecuteJSFunction(hybrid.Callback, response);
      }
      catch (HttpRequestException e)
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
    
    public async void SendMessageToPlant(HybridRequestModel<DeliveryMessage> hybrid)
    {
      try
      {
        // The DeliveryMessage is forwarded unchanged, and the page only learns whether the server
        // accepted it.
        Response result = await OrdersService.SendMessageToPlant(hybrid.Data);
      
        ResultCode resultCode = ResultCode.OK;
        if (!result.success)
        {
          resultCode = ResultCode.Error;
        }

        HybridResponseModel response = new HybridResponseModel
        {
          ResultCode = resultCode
        };
        webView.ExecuteJSFunction(hybrid.Callback, response);
      }
      catch (HttpRequestException e)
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
