/*
 * Each test drives one job of the app end to end through a Device, which is either new, signed in
 * through SignedIn, or restarted on an existing data directory. A test invokes a controller action
 * by its "Controller/Action" path and reads the reply back by callback name through Js. Each reply
 * carries a Code (200, 204, 500 or 502) and a Data node. Tests also check lines in Output, the raw
 * Preferences text, and what the shared Backend records in its Outbox and Output. Backend.Without
 * runs a block with the backend taken away, or answering with a given body, to reach the failure
 * paths.
 */
using System.Text.Json.Nodes;
using Xunit;
using static Tests.Device;

namespace Tests;

/// <summary>One test for each job the app offers, through the app as MainActivity joins it.</summary>
[Collection("app")]
public class JobTests(Backend backend)
{
    [Fact]
    public void AppStart()
    {
        // A device with no stored user: launching alone registers the push channel and starts the
        // splash animation.
        using var device = new Device();
        device.Output.Take(l => l == "notification channel PushNotifications_V1 (Push notifications): Orders and deliveries");
        device.Output.Take(l => l == "animation TransitionAnim started: splash_1, splash_2");
        // No view line may exist yet; views change only once Login/Init runs below.
        Assert.False(device.Output.Has(l => l.StartsWith("view ")));

        device.Call("Login/Init");
        device.Output.Take(l => l == "view splashOverlay gone");
        device.Output.Take(l => l == "view mainview visible");
        // With nobody signed in, the session check answers 204; SessionCheck shows a signed-in
        // device getting 200.
        Assert.Equal(204, Code(device.Js("login.init")));
    }

    [Fact]
    public void SessionCheck()
    {
        using var device = SignedIn(backend);
        // One Login/Init sends several replies: the session, the language to both i18n callbacks,
        // and settings written into preferences.
        device.Call("Login/Init");
        var session = device.Js("login.init")!;
        Assert.Equal(200, Code(session));
        Assert.Equal(device.Email, (string?)session["Data"]!["email"]);
        // State 5 is the "Status":5 that AccountApprovalWait sees stored after approval; RuleTests
        // shows 1 while the mail link is pending and 0 after a refused token.
        Assert.Equal(5, (int)session["Data"]!["userState"]!);
        Assert.Equal("es", (string?)device.Js("i18n.setLanguage"));
        Assert.Equal("es", (string?)device.Js("i18n.setCountryLanguage"));
        // Preferences is the raw preferences text, so stored settings are checked as JSON
        // fragments inside it.
        Assert.Contains("\"gpsIntervalSeconds\":30", device.Preferences);
    }

    [Fact]
    public void AppVersion()
    {
        using var device = new Device();
        // The third argument names the callback that gets the reply, and Js reads the reply back
        // under that same name.
        device.Call("Login/CheckAppVersion", null, "version");
        var version = device.Js("version")!;
        Assert.Equal(200, Code(version));
        Assert.True((bool)version["Data"]!["canLogin"]!);
        // Both flags are true, so this check lets the user sign in and also asks for an update.
        Assert.True((bool)version["Data"]!["mustUpdate"]!);

        device.Call("Splash/AppVersion");
        // The version text reaches the page as a CSS rule that sets the :after content of the
        // .light element.
        device.Output.Take(l => l == @"js $$('head').append('<style>.light:after{content: \'v1.0.0\';}</style>')");

        // A refusal that names no versions.
        backend.Without(() =>
        {
            device.Call("Login/CheckAppVersion", null, "version");
            // A JSON refusal gives 500, whereas Home and Follows get 502 when the backend is gone
            // or sends no JSON.
            Assert.Equal(500, Code(device.Js("version")));
        }, "{\"success\":false}");
    }

    [Fact]
    public void RegistrationEmailStep()
    {
        using var device = new Device();
        device.Call("Register/Register");
        // The register page is loaded from the bundled web assets.
        device.Output.Take(l => l == "load file:///android_asset/web/Views/Register/Register.html (Register)");
        device.Call("Register/GetFormInfo");
        var form = device.Js("register.prepareForm")!;
        Assert.Equal(200, Code(form));
        Assert.Contains(form["Data"]!["countries"]!.AsArray(), c => (string?)c!["name"] == "Spain");

        // Form() is the device's registration form, built from its own email and phone; the phone
        // step passes a code to it.
        device.Call("Register/CheckEmailAddress", device.Form());
        Assert.Equal(200, Code(device.Js("register.checkEmailAddress")));
        device.Call("Register/ResendEmail", device.Form());
        Assert.Equal(200, Code(device.Js("register.resendEmail")));
        // The check and the resend each mail a link to the back-office verify page, so exactly two
        // such mails must be present.
        Assert.Equal(2, backend.Outbox(device.Email).Count(m => m.Contains("/backoffice/verify?email=")));

        // The verify link is followed on the backend side, and only then does VerifyEmailAddress
        // answer with the address; the polling rule in RuleTests shows it waits for this.
        backend.BackOffice("verify", device.Email);
        device.Call("Register/VerifyEmailAddress", device.Form());
        Assert.Equal(device.Email, (string?)device.Js("register.verifyEmailAddress")!["Data"]!["EmailAddress"]);
        device.Call("Register/CancelEmailVerification");
        Assert.Equal(200, Code(device.Js("register.cancelEmailVerification")));
    }

    [Fact]
    public void RegistrationPhoneStep()
    {
        using var device = new Device();
        // VerifyEmail completes the email step for this device, so the phone step can start.
        device.VerifyEmail(backend);
        device.Call("Register/CheckPhoneNumber", device.Form());
        Assert.Equal(200, Code(device.Js("register.checkPhoneNumber")));
        device.Call("Register/ResendSMS", device.Form());
        Assert.Equal(200, Code(device.Js("register.resendSMS")));
        string[] sms = backend.Outbox(device.Phone);
        Assert.Equal(2, sms.Length);
        // The check and the resend send identical texts, so resending repeats the same code
        // instead of issuing a new one.
        Assert.Equal(sms[0], sms[1]);

        device.Call("Register/VerifyCode", device.Form("000-000"));
        // A wrong code answers 204 rather than an error status.
        Assert.Equal(204, Code(device.Js("register.verifyCode")));
        // A form without the phone number.
        device.Call("Register/VerifyCode", new { EmailAddress = device.Email, VerificationCode = "000-000" });
        Assert.Equal(204, Code(device.Js("register.verifyCode")));
        // The code is the last seven characters of the SMS, the same length as "000-000"; with it
        // the reply turns to 200.
        device.Call("Register/VerifyCode", device.Form(sms[0][^7..]));
        Assert.Equal(200, Code(device.Js("register.verifyCode")));

        device.Call("Register/CancelRegistration");
        Assert.Equal(200, Code(device.Js("register.cancelRegistration")));
        // Cancelling writes the literal null as the stored User, as logout does in Leave.
        Assert.Contains("<string name=\"User\">null</string>", device.Preferences);
    }

    [Fact]
    public void AccountApprovalWait()
    {
        using var device = new Device();
        device.VerifyEmail(backend);
        device.VerifyPhone(backend);
        // Approval is a back-office action, taken after both verification steps.
        backend.BackOffice("approve", device.Email);
        device.Call("Orders/InitAccountApprovalCheck");
        var approval = device.Js("home.initAccountApprovalCheck")!;
        Assert.Equal(200, Code(approval));
        // The approval check stores Status 5, the state that SessionCheck reads back as userState
        // 5.
        Assert.Contains("\"Status\":5", device.Preferences);
    }

    [Fact]
    public void Home()
    {
        using var device = SignedIn(backend);
        device.Call("Home/Init");
        // Home/Init sends two replies: home.init with the user, then home.checkPopup with the
        // message.
        Assert.Equal(device.Email, (string?)device.Js("home.init")!["Data"]!["EmailAddress"]);
        var popup = device.Js("home.checkPopup")!;
        Assert.Equal(200, Code(popup));
        Assert.Equal("Plants are closed on 25 December.", (string?)popup["Data"]!["message"]);

        device.Call("Home/DontShowPopupAgain");
        // No reply of DontShowPopupAgain is read, so the test sleeps half a second before calling
        // Init again.
        Thread.Sleep(500);
        device.Call("Home/Init");
        // Once dismissed, the popup answers 204 instead of a message.
        Assert.Equal(204, Code(device.Js("home.checkPopup")));

        // The popup's request fails.
        backend.Without(() =>
        {
            device.Call("Home/Init");
            // home.init is read without checks; the popup reply alone carries the failure.
            device.Js("home.init");
            Assert.Equal(502, Code(device.Js("home.checkPopup")));
        });
    }

    [Fact]
    public void News()
    {
        using var device = SignedIn(backend);
        device.Call("Home/News");
        var news = device.Js("news.init")!;
        Assert.Equal(200, Code(news));
        var first = news["Data"]![0]!;
        // The expected ShortText stops mid-sentence at "need", so it is a cut of the full text,
        // while LongText keeps the HTML heading.
        Assert.Equal("From January Plant North opens at 6:00 & closes at 20:00, Monday to Saturday. Orders for Sunday need", (string?)first["ShortText"]);
        Assert.StartsWith("<h2>From January</h2>", (string?)first["LongText"]);
        Assert.Equal("Open a delivery to see where its truck is.", (string?)news["Data"]![1]!["ShortText"]);
    }

    [Fact]
    public void Translations()
    {
        using var device = SignedIn(backend);
        device.Call("I18n/Init");
        var init = device.Js("i18n.init")!;
        // The signed-in user's stored language is "es", and its dictionary comes with it.
        Assert.Equal("es", (string?)init["Data"]!["language"]);
        Assert.Equal("Inicio", (string?)init["Data"]!["dict"]!["home.title"]);

        device.Call("I18n/SetLanguage", new { language = "de" }, "language");
        // Switching to "de" sends back the German dictionary in the same reply.
        Assert.Equal("Start", (string?)device.Js("language")!["Data"]!["dict"]!["home.title"]);
    }

    [Fact]
    public void Settings()
    {
        using var device = SignedIn(backend);
        device.Call("Settings/Init", null, "settings");
        var settings = device.Js("settings")!;
        Assert.Equal(200, Code(settings));
        // The reported version adds " dev" to the "1.0.0" shown on the splash in AppVersion.
        Assert.Equal("1.0.0 dev", (string?)settings["Data"]!["AppVersion"]);
        Assert.True((bool)settings["Data"]!["confirmation_sms"]!);

        device.Call("Settings/Save", new { language = "de", firstName = "Ann", lastName = "Lee", confirmation_sms = false });
        // Saving a new language pushes it to i18n.setLanguage before settings.save answers.
        Assert.Equal("de", (string?)device.Js("i18n.setLanguage"));
        Assert.Equal(200, Code(device.Js("settings.save")));
        device.Call("Settings/Init", null, "settings");
        // The follow-up Init shows confirmation_sms false, so Save stores the flag and does not
        // just echo it.
        Assert.False((bool)device.Js("settings")!["Data"]!["confirmation_sms"]!);

        device.Call("Settings/DeleteAccount", null, "deletion");
        // The deletion reply's Data is a bare string holding the request id, which must appear in
        // a mail sent to the user.
        string requestId = (string)device.Js("deletion")!["Data"]!;
        Assert.Contains(backend.Outbox(device.Email), m => m.Contains(requestId));
    }

    [Fact]
    public void Push()
    {
        using var device = SignedIn(backend);
        // Send passes a device event; "token ..." delivers a new push token, and after the pause
        // the token is stored as a JSON string.
        device.Send("token push-token-1");
        Thread.Sleep(300);
        Assert.Contains("<string name=\"FirebaseToken\">\"push-token-1\"</string>", device.Preferences);
        device.Call("Settings/SendPushToken");
        // SendPushToken delivers the stored token to the backend, which logs it against the user's
        // email.
        backend.Output.Take(l => l == $"push token of {device.Email}: push-token-1");
        // Offline the send fails without ending the app; a data-only message shows nothing.
        backend.Without(() =>
        {
            device.Call("Settings/SendPushToken");
            // Exited with a count of 3 must be false, so a failed token send leaves the app
            // running.
            Assert.False(device.Exited(3));
        });

        // The data-only message shows nothing, so the next notification line matched comes from
        // the push, whose title and text are split at "|".
        device.Send("data");
        device.Send("push Truck on its way|Delivery 80000001 left the plant");
        device.Output.Take(l => l.StartsWith("notification ") && l.EndsWith(" Truck on its way: Delivery 80000001 left the plant"));
    }

    [Fact]
    public void LiveData()
    {
        using var device = SignedIn(backend);
        // Opening the live connection pushes customers, job sites, the orders list wrapped in
        // app.methods.start() and end(), and then notifications, in that order of reads.
        device.Call("App/InitWebsocketConnection");
        Assert.Contains(device.Js("orders.getCustomers")!["Data"]!.AsArray(), c => (string?)c!["customer_sap_id"] == "C-1001");
        // jsonsitesAll lists every job site; Follows shows that jobsites holds only the followed
        // ones.
        Assert.Equal(3, device.Js("orders.getJobSites")!["Data"]!["jobsitesAll"]!.AsArray().Count);
        device.Output.Take(l => l == "js app.methods.start()");
        Assert.Equal(200, Code(device.Js("orders.getOrders")));
        device.Output.Take(l => l == "js app.methods.end()");
        Assert.Equal(200, Code(device.Js("notifications.setNotifications")));

        // The single-list calls are only run and their replies read; their contents were already
        // checked above.
        device.Call("Orders/GetJobSites");
        device.Js("orders.getJobSites");
        device.Call("Orders/GetCustomers");
        device.Js("orders.getCustomers");
        device.Call("Orders/GetOrders", new { });
        device.Js("orders.getOrders");
    }

    [Fact]
    public void Follows()
    {
        using var device = SignedIn(backend);
        device.Call("App/InitWebsocketConnection");
        // Before anything is followed, the followed list jobsites is empty.
        Assert.Empty(device.Js("orders.getJobSites")!["Data"]!["jobsites"]!.AsArray());
        device.Js("orders.getCustomers");

        device.Call("Orders/SaveFollows", new { follows = new[] { "S-7002" } });
        Assert.Equal(200, Code(device.Js("shipTos.saveFollows")));
        var followed = device.Js("orders.getJobSites")!["Data"]!["jobsites"]!.AsArray();
        // Following ship-to S-7002 leaves exactly one followed job site, whose contract is K-5002.
        Assert.Equal("K-5002", (string?)Assert.Single(followed)!["contract_number"]);

        device.Call("Orders/SetCustomers", new { follows = new[] { "C-1002" } });
        Assert.Equal(200, Code(device.Js("orders.setCustomers")));
        var customers = device.Js("orders.getCustomers")!["Data"]!.AsArray();
        // The predicate form of Single demands that exactly one customer, C-1002, has follow set.
        Assert.Equal("C-1002", (string?)Assert.Single(customers, c => (bool)c!["follow"]!)!["customer_sap_id"]);

        // A reply that is no JSON, such as a proxy's error page.
        backend.Without(() =>
        {
            device.Call("Orders/SaveFollows", new { follows = new[] { "S-7002" } });
            // A body that is not JSON gives 502, like a missing backend, rather than the 500 a
            // JSON refusal gives.
            Assert.Equal(502, Code(device.Js("shipTos.saveFollows")));
        }, "<html>Service unavailable</html>");
    }

    [Fact]
    public void OrderFormData()
    {
        using var device = SignedIn(backend);
        device.Call("Orders/GetContractItems", new { contract = "K-5001", jobsite = "S-7001" });
        var items = device.Js("orders.getContractItems")!;
        Assert.Equal(200, Code(items));
        // The contract's items come in order, M-200 then M-210.
        Assert.Equal(new[] { "M-200", "M-210" }, items["Data"]!["items"]!.AsArray().Select(i => (string?)i!["number"]));

        device.Call("Orders/GetAlternativeContract", new { jobsite_number = "S-7001", material_number = "M-210", date = "2026-12-20" }, "contract");
        Assert.Equal("K-5001", (string?)device.Js("contract")!["Data"]!["contract_number"]);
        device.Call("Orders/GetAlternativeContract", new { jobsite_number = "S-7002", material_number = "M-210", date = "2026-12-20" }, "contract");
        // For S-7002 no contract covers M-210 on that date, and the answer is 500.
        Assert.Equal(500, Code(device.Js("contract")));
    }

    [Fact]
    public void Favourites()
    {
        // A plain device stores favourites, so no sign-in is needed.
        using var device = new Device();
        // Duplicate names are kept; there is no reply to wait for, so each add is followed by a
        // pause.
        foreach (string name in new[] { "Tower", "Pier", "Tower" })
        {
            device.Call("Orders/AddOrderFavorite", new { Name = name, Order = NewOrder() });
            Thread.Sleep(300);
        }
        device.Call("Orders/LoadFavorites", new { });
        // LoadFavorites replies with a bare array rather than a Code and Data object, and keeps
        // the order in which favourites were added.
        Assert.Equal(new[] { "Tower", "Pier", "Tower" }, device.Js("orders.favorites.loadFavorites")!.AsArray().Select(f => (string?)f!["Name"]));

        // A call that throws is written to the log.
        device.Call("Orders/DeleteOrderFavorite", null, "favorites");
        // The thrown exception is logged and the app goes on, unlike CrashLog, where a null
        // request ends it.
        device.Output.Take(l => l.Contains("NullReferenceException"));
        device.Call("Orders/DeleteOrderFavorite", new { Name = "Tower" }, "favorites");
        // Deleting "Tower" removes both entries with that name, leaving Pier as the only one.
        Assert.Equal("Pier", (string?)Assert.Single(device.Js("favorites")!["Data"]!.AsArray())!["Name"]);
        device.Call("Orders/GetOrderFavorites", null, "favorites");
        // The stored order keeps productNumber M-200, the material CreateOrder also yields.
        Assert.Equal("M-200", (string?)Assert.Single(device.Js("favorites")!["Data"]!.AsArray())!["Order"]!["productNumber"]);

        device.Call("Orders/DeleteOrderFavorites");
        // Deleting everything has no reply to read, so the test pauses before listing again.
        Thread.Sleep(300);
        device.Call("Orders/GetOrderFavorites", null, "favorites");
        Assert.Empty(device.Js("favorites")!["Data"]!.AsArray());
    }

    [Fact]
    public void OrderRequests()
    {
        using var device = SignedIn(backend);
        // CreateOrder returns the new request id and the order as listed; the ship-to name and the
        // plant come from backend data.
        var (id, order) = device.CreateOrder();
        Assert.Equal("M-200", (string?)order["material_number"]);
        Assert.Equal("North Tower", (string?)order["shipto_name"]);
        Assert.Equal("P100", (string?)order["plant"]);

        // Sending an existing id updates that request instead of adding one, and the reply's Data
        // is the same id.
        device.Call("Orders/CreateOrderRequest", NewOrder(id, "M-210"), "updated");
        Assert.Equal(id, (string?)device.Js("updated")!["Data"]);
        // The second Js argument is text the wanted reply must contain; here it picks the orders
        // list that already shows M-210.
        var updated = device.Js("orders.getOrders", "\"material_number\":\"M-210\"")!["Data"]!.AsArray().Single(o => (string?)o!["order_request_id"] == id)!;
        // The update keeps the previous version in order_request_original, which still has M-200.
        Assert.Equal("M-200", (string?)updated["order_request_original"]!["material_number"]);

        device.Call("Orders/CancelOrder", new { order_request_id = id, cancellation_comment = "Rain" }, "cancelled");
        Assert.Equal(200, Code(device.Js("cancelled")));
        var cancelled = device.Js("orders.getOrders", "\"request_action\":\"cancel\"")!["Data"]!.AsArray().Single(o => (string?)o!["order_request_id"] == id)!;
        // Cancelling sets request_action to cancel and stores the comment on the request.
        Assert.Equal("Rain", (string?)cancelled["cancellation_comment"]);
    }

    [Fact]
    public void Deliveries()
    {
        using var device = SignedIn(backend);
        var (_, order) = device.CreateOrder();
        string dn = (string)order["deliveries"]![0]!["dn_number"]!;

        device.Call("Orders/SignDelivery", new { dn_number = dn, name = "Ann Lee" }, "signed");
        Assert.Equal(200, Code(device.Js("signed")));
        Assert.Equal("signed", (string?)device.Js("orders.getOrders", "\"customer_acceptance\":\"signed\"")!["Data"]!.AsArray()
            .Single(o => (string?)o!["deliveries"]![0]!["dn_number"] == dn)!["deliveries"]![0]!["customer_acceptance"]);
        device.Call("Orders/RejectDelivery", new { dn_number = "1", comment = "Wrong material" }, "rejected");
        // A delivery number that matches no delivery is refused with 500.
        Assert.Equal(500, Code(device.Js("rejected")));

        device.Call("Orders/SendMessageToPlant", new { dn_number = dn, message = "Use gate 2" }, "message");
        Assert.Equal(200, Code(device.Js("message")));
        // The message lands in the outbox of P100, the order's plant, tagged with the sender's
        // email.
        Assert.Contains(backend.Outbox("P100"), m => m.EndsWith($"({device.Email}): Use gate 2"));
    }

    [Fact]
    public void OrdersWindow()
    {
        using var device = SignedIn(backend);
        var (id, _) = device.CreateOrder();
        device.Call("Orders/GetDateRange");
        var range = device.Js("orders.getDateRange")!["Data"]!;
        var start = (DateTime)range["StartDate"]!;
        // The window always spans seven days from StartDate.
        Assert.Equal(start.AddDays(7), (DateTime)range["EndDate"]!);

        // A week on, then back twice, then on again: the weeks join end to start.
        foreach (var (move, from) in new[] { (1, 7), (-1, 0), (0, -7), (1, 0) })
        {
            device.Call("Orders/SetDateRange", move);
            var moved = device.Js("orders.getDateRange")!["Data"]!;
            Assert.Equal(start.AddDays(from), (DateTime)moved["StartDate"]!);
            Assert.Equal(start.AddDays(from + 7), (DateTime)moved["EndDate"]!);
        }
        device.Call("Orders/InitGetOrdersService");
        // The orders service pushes a list that includes the order created above; the id passed to
        // Js picks that reply.
        Assert.Contains(device.Js("orders.getOrders", id)!["Data"]!.AsArray(), o => (string?)o!["order_request_id"] == id);
    }

    [Fact]
    public void Export()
    {
        using var device = SignedIn(backend);
        var (id, _) = device.CreateOrder();
        device.Call("Orders/ExportOrderList", new { }, "exported");
        Assert.Equal(200, Code(device.Js("exported")));
        // The export is mailed as semicolon-separated text that starts with an "order;date;"
        // header and has a line beginning with the new id.
        Assert.Contains(backend.Outbox(device.Email), m => m.StartsWith("order;date;") && m.Contains($"\n{id};"));
    }

    [Fact]
    public void CompanyUsers()
    {
        using var device = SignedIn(backend);
        device.Call("Users/GetCompanyUsers");
        var me = device.Js("users.getCompanyUsers")!["Data"]!.AsArray().Single(u => (string?)u!["email"] == device.Email)!;
        // userId is kept as text because GetUser takes it that way, while SaveUser below takes it
        // as a number.
        string userId = me["userId"]!.ToString();

        string invited = "invited-" + device.Email;
        device.Call("Users/InviteUsers", new[] { new { email = invited, firstName = "Bo", lastName = "Ray" } });
        Assert.Equal(200, Code(device.Js("users.inviteUsers")));
        // An invitation sends exactly one mail to the invited address.
        Assert.Single(backend.Outbox(invited));

        device.Call("Users/SaveUser", new { userId = int.Parse(userId), firstName = "Anna", lastName = "Lee", isAdmin = true }, "saved");
        Assert.Equal(200, Code(device.Js("saved")));
        device.Call("Users/GetUser", userId);
        // GetUser shows the saved first name, so SaveUser persists the change.
        Assert.Equal("Anna", (string?)device.Js("users.getUser")!["Data"]!["firstName"]);
        device.Call("Users/GetCompanyUsers");
        // The invited address now appears in the company's user list.
        Assert.Contains(device.Js("users.getCompanyUsers")!["Data"]!.AsArray(), u => (string?)u!["email"] == invited);
    }

    [Fact]
    public void ShiptoPermissions()
    {
        using var device = SignedIn(backend);
        device.Call("Users/GetCompanyUsers");
        int userId = (int)device.Js("users.getCompanyUsers")!["Data"]!.AsArray().Single(u => (string?)u!["email"] == device.Email)!["userId"]!;
        device.Call("Users/GetUserPermissions", userId.ToString());
        var shiptos = device.Js("users.getShiptosPermissions")!["Data"]!.AsArray();
        // The signed-in user starts with permission 1 on S-7002.
        Assert.Equal(1, (int)shiptos.Single(s => (string?)s!["shipto_number"] == "S-7002")!["permission"]!);

        device.Call("Users/SaveShiptoPermissions", new { userId, shiptos = new[] { new { shipto_number = "S-7002", permission = 0 } } });
        Assert.Equal(200, Code(device.Js("users.savePermissions")));
        device.Call("Users/GetUserPermissions", userId.ToString());
        // Saving permission 0 for that ship-to is what the next GetUserPermissions returns.
        Assert.Equal(0, (int)device.Js("users.getShiptosPermissions")!["Data"]!.AsArray().Single(s => (string?)s!["shipto_number"] == "S-7002")!["permission"]!);
    }

    [Fact]
    public void Notifications()
    {
        using var device = SignedIn(backend);
        var (id, _) = device.CreateOrder();
        device.Call("Users/GetNotifications", new { }, "notifications");
        // Creating an order makes exactly one notification; its order_request_id is a number,
        // whereas CreateOrder's id is text.
        var notification = device.Js("notifications")!["Data"]!.AsArray().Single()!;
        Assert.Equal(int.Parse(id), (int)notification["order_request_id"]!);
        int notificationId = (int)notification["id"]!;

        device.Call("Users/SeeNotifications", new { notifications = new[] { notificationId } }, "seen");
        Assert.Equal(200, Code(device.Js("seen")));
        device.Call("Users/GetNotifications", new { }, "notifications");
        // Marking the notification seen shows up as seen true on the next fetch.
        Assert.True((bool)device.Js("notifications")!["Data"]![0]!["seen"]!);
        device.Call("Users/DeleteNotifications", new { notifications = new[] { notificationId } }, "deleted");
        Assert.Equal(200, Code(device.Js("deleted")));
        device.Call("Users/GetNotifications", new { }, "notifications");
        Assert.Empty(device.Js("notifications")!["Data"]!.AsArray());

        device.Call("App/InitNotificationsService");
        // Even after deletion, the notifications service pushes a notification with the same id.
        Assert.Equal(notificationId, (int)device.Js("users.showNotification")!["Data"]!["id"]!);
        device.Send("pause");
        device.Call("Orders/CancelOrder", new { order_request_id = id }, "cancelled");
        device.Js("cancelled");
        // With the app paused, cancelling the order raises a system notification numbered one
        // above the last id, naming the order and ending in "cancelled".
        device.Output.Take(l => l.StartsWith($"notification {notificationId + 1} Order {id}: ") && l.EndsWith("cancelled"), 15);
    }

    [Fact]
    public void Surveys()
    {
        using var device = SignedIn(backend);
        device.Call("Users/SendSurveyResults", new { id = 1, answers = new[] { 5, 4, 5, 5 } }, "survey");
        Assert.Equal(200, Code(device.Js("survey")));
        // The answers reach the backend as JSON, in the order they were sent; the doubled braces
        // are literal braces in the interpolated string.
        backend.Output.Take(l => l == $"survey from {device.Email}: {{\"id\":1,\"answers\":[5,4,5,5]}}");
    }

    [Fact]
    public void TruckLocation()
    {
        using var device = SignedIn(backend);
        var (_, order) = device.CreateOrder();
        string dn = (string)order["deliveries"]![0]!["dn_number"]!;
        string truck = (string)order["deliveries"]![0]!["truck"]!;

        // The location is looked up by delivery number, and the reply names the truck assigned to
        // that delivery.
        device.Call("Gps/GetLocation", dn, "position");
        var position = device.Js("position")!;
        Assert.Equal(200, Code(position));
        Assert.Equal(truck, (string?)position["Data"]!["truck"]);
        device.Call("Gps/GetLocation", "1", "position");
        // An unknown delivery number answers 500.
        Assert.Equal(500, Code(device.Js("position")));

        device.Call("Gps/InitTruckLocationService", dn, "tracked");
        Assert.Equal(truck, (string?)device.Js("tracked")!["Data"]!["truck"]);
        // No reply to the stop is read.
        device.Call("Gps/StopTruckLocationService");
    }

    [Fact]
    public void Leave()
    {
        using var device = SignedIn(backend);
        device.Call("App/Vista1");
        // Vista1 and Vista2 load the Home/Index page and the Home/Boton page.
        device.Output.Take(l => l == "load file:///android_asset/web/Views/Home/Index.html (Home)");
        device.Call("App/Vista2");
        device.Output.Take(l => l == "load file:///android_asset/web/Views/Home/Boton.html (Boton)");

        device.Call("App/logout");
        // Logout clears the cache, goes back to the splash page and stores User as null.
        device.Output.Take(l => l == "cache cleared");
        device.Output.Take(l => l == "load file:///android_asset/web/Views/Splash.html (Splash)");
        Assert.Contains("<string name=\"User\">null</string>", device.Preferences);
        device.Call("Login/Init");
        // After logout the session check answers 204 again, as on a fresh device.
        Assert.Equal(204, Code(device.Js("login.init")));

        device.Call("App/closeApp");
        // closeApp ends the app's process.
        Assert.True(device.Exited(10));
    }

    [Fact]
    public void DeviceInput()
    {
        using var device = new Device();
        // hybrid: URLs with no controller, a method that is not public, or no data for the method's
        // parameter are not routed.
        device.Send("hybrid:Init");
        device.Send("back");
        // "back" is handed to the page's goBack, whose output line is the first to arrive after
        // the unrouted line.
        device.Output.Take(l => l == "js app.methods.goBack()");
        device.Send("hybrid:Orders/GetOrdersDateRange");
        device.Send("alert Saved");
        // An alert opens a dialog with one button, and "ok" answers it with confirm.
        device.Output.Take(l => l == "dialog Saved [Ok]");
        device.Send("ok");
        device.Output.Take(l => l == "jsresult confirm");
        device.Send("hybrid:Settings/Init");
        device.Send("confirm Cancel the order?");
        // A confirm dialog has two buttons, and pressing "cancel" answers cancel.
        device.Output.Take(l => l == "dialog Cancel the order? [Ok] [Cancel]");
        device.Send("cancel");
        device.Output.Take(l => l == "jsresult cancel");
        device.Send("tel:+34600000011");
        // tel: and https links are opened outside the web view.
        device.Output.Take(l => l == "open tel:+34600000011");
        device.Send("https://example.com/news/holidays");
        device.Output.Take(l => l == "open https://example.com/news/holidays");
    }

    [Fact]
    public void CrashLog()
    {
        string dataDir;
        string email;
        using (var device = SignedIn(backend))
        {
            // The data directory and email are kept so the app can be restarted on the same data
            // after it exits.
            dataDir = device.DataDir;
            email = device.Email;
            // The controller throws on a request without its data.
            device.Call("Orders/GetContractItems", null, "items");
            // Unlike the logged exception in Favourites, this one ends the app.
            Assert.True(device.Exited(10));
        }
        // The crash leaves exactly one trace_*.stack file under the logs folder of the data
        // directory.
        string log = Assert.Single(Directory.GetFiles(Path.Combine(dataDir, "logs"), "trace_*.stack"));
        Assert.Contains("NullReferenceException", File.ReadAllText(log));

        // The back office turns on debug for the user, so the next start sends the stored log to
        // the backend.
        backend.BackOffice("debug", email);
        using var restarted = new Device(dataDir);
        restarted.Call("Login/Init");
        // The restart on the same data keeps the session, which answers 200.
        Assert.Equal(200, Code(restarted.Js("login.init")));
        backend.Output.Take(l => l.StartsWith($"log from {email}: "));
        // Waits up to 50 times 100 ms, five seconds in all, for the uploaded log to be removed.
        for (int wait = 0; wait < 50 && Directory.GetFiles(Path.Combine(dataDir, "logs")).Length > 0; wait++) Thread.Sleep(100);
        Assert.Empty(Directory.GetFiles(Path.Combine(dataDir, "logs")));
    }
}
