// Stand-in for the app's backend, which can't be had here: one process with the REST API under
// /v1/ and the websocket at /ws, on http://localhost:5080 (set another address with --urls).
// State is in memory (Store.cs), seeded from seed.json. The /backoffice/ endpoints do what the
// back office and the user's mailbox or phone would.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://localhost:5080");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
var store = new Store(Path.Combine(AppContext.BaseDirectory, "seed.json"));

// What the app calls before it has a token; everything else under /v1/ needs one.
string[] open = ["checkEmail", "sendEmail", "CheckStatus", "sendSMS", "ResendSMSCode", "validateSMS", "countries", "languages", "checkappversion"];

app.Use(async (ctx, next) =>
{
    ctx.Request.Path = Regex.Replace(ctx.Request.Path.Value ?? "", "/{2,}", "/");
    string[] path = ctx.Request.Path.Value!.Trim('/').Split('/');
    if (path[0] == "v1" && !(path.Length > 2 && path[1] == "usersService" && open.Contains(path[2], StringComparer.OrdinalIgnoreCase)))
    {
        var user = store.ByToken(Bearer(ctx.Request.Headers.Authorization));
        if (user == null)
        {
            ctx.Response.StatusCode = 401;
            return;
        }
        ctx.Items["user"] = user;
    }
    await next();
});
app.UseRouting();
app.UseWebSockets();

static string? Bearer(string? header) => header != null && header.StartsWith("Bearer ") ? header.Substring(7).Trim() : null;

static object Fail(string code, string description) => new { success = false, errorCode = code, errorDescription = description };

static JsonObject Succeeded(JsonNode answer)
{
    answer["success"] = true;
    return answer.AsObject();
}

// Maps a JSON endpoint: the handler gets the caller (null on open endpoints), the JSON body (an
// empty object when there is none) and the context, and runs under the store's lock.
void Api(string method, string pattern, Func<User, JsonObject, HttpContext, object> handler) =>
    app.MapMethods("/v1/" + pattern, [method], async (HttpContext ctx) =>
    {
        JsonObject body = new();
        if (ctx.Request.HasJsonContentType()) body = (await JsonNode.ParseAsync(ctx.Request.Body)) as JsonObject ?? new JsonObject { ["value"] = null };
        object answer;
        lock (store) answer = handler((User)ctx.Items["user"]!, body, ctx);
        return Results.Json(answer, Store.Json);
    });

string Route(HttpContext ctx, string name) => (string)ctx.Request.RouteValues[name]!;

// usersService: registration

Api("POST", "usersService/checkEmail", (_, body, ctx) =>
{
    var user = store.ByEmail((string?)body["email"]);
    if (user != null && user.Status > UserStatus.NotRegistered)
        return new { success = false, errorCode = "EmailKnown", errorDescription = "The email address is registered already.", info = user.Dto() };
    user ??= store.AddUser((string)body["email"]!);
    user.FirstName = (string?)body["firstName"] ?? "";
    user.LastName = (string?)body["lastName"] ?? "";
    user.Country = (string?)body["country"] ?? "";
    user.Language = (string?)body["language"] ?? user.Language;
    user.Status = UserStatus.VerificationEmailSent;
    SendVerification(user, ctx);
    return new { success = true, info = user.Dto() };
});

void SendVerification(User user, HttpContext ctx) => store.Send(user.Email, "Verify your email address",
    $"Open http://{ctx.Request.Host}/backoffice/verify?email={Uri.EscapeDataString(user.Email)}");

Api("POST", "usersService/sendEmail", (_, body, ctx) =>
{
    var user = store.ByEmail((string?)body["email"]);
    if (user?.Status != UserStatus.VerificationEmailSent) return Fail("NoVerificationPending", "No verification mail is pending for this address.");
    SendVerification(user, ctx);
    return new { success = true };
});

Api("POST", "usersService/CheckStatus", (_, body, ctx) =>
{
    var user = store.ByEmail((string?)body["email"]);
    if (user == null) return Fail("UnknownUser", "The email address is not registered.");
    string? token = Bearer(ctx.Request.Headers.Authorization);
    if (!string.IsNullOrEmpty(token) && token != user.Token) return Fail("SessionClosed", "The session is no longer valid.");
    return new { success = true, User = user.Dto() };
});

Api("POST", "usersService/sendSMS", (_, body, _) =>
{
    var user = store.ByEmail((string?)body["email"]);
    if (user == null || (user.Status != UserStatus.EmailValidated && user.Status != UserStatus.SmsSent))
        return Fail("EmailNotValidated", "The email address is not verified.");
    user.Phone = (string?)body["phone"];
    user.SmsCode = Random.Shared.Next(0, 1000000).ToString("D6");
    user.Status = UserStatus.SmsSent;
    SendCode(user);
    return new { success = true };
});

void SendCode(User user) => store.Send(user.Phone!, "Verification code", $"Your code is {user.SmsCode![..3]}-{user.SmsCode[3..]}");

Api("POST", "usersService/ResendSMSCode", (_, body, _) =>
{
    var user = store.ByEmail((string?)body["email"]);
    if (user?.Status != UserStatus.SmsSent || user.Phone != (string?)body["number"]) return Fail("NoCodePending", "No code was sent to this number.");
    SendCode(user);
    return new { success = true };
});

Api("POST", "usersService/validateSMS", (_, body, _) =>
{
    var user = store.ByEmail((string?)body["email"]);
    if (user?.Status != UserStatus.SmsSent || user.Phone != (string?)body["number"] || user.SmsCode != (string?)body["code"])
        return Fail("WrongCode", "The code is not the one sent to this number.");
    user.Status = UserStatus.PhoneNumberValidated;
    user.Token = Guid.NewGuid().ToString("N");
    return new { success = true, User = user.Dto(withToken: true) };
});

// usersService: open reference data

Api("GET", "usersService/countries", (_, _, _) => new { success = true, countries = store.Countries() });
Api("GET", "usersService/languages", (_, _, _) => new { success = true, languages = store.Languages() });
Api("GET", "usersService/languages/{lang}", (_, _, ctx) =>
    store.Translations(Route(ctx, "lang")) is JsonNode translations ? new { success = true, translations } : Fail("UnknownLanguage", "No translations for that language."));
Api("GET", "usersService/checkappversion", (_, _, _) => Succeeded(store.AppVersions()));

// usersService: the signed-in user

Api("GET", "usersService/settings", (user, _, _) => new { success = true, settings = store.SettingsOf(user) });
Api("POST", "usersService/settings", (user, body, _) =>
{
    store.SaveSettings(user, body);
    return new { success = true, settings = store.SettingsOf(user) };
});
Api("POST", "usersService/settings/deleteAccount", (user, _, _) => new { success = true, requestId = store.DeletionRequest(user) });
Api("POST", "usersService/savePushToken", (user, body, _) =>
{
    user.PushToken = (string?)body["PushToken"];
    Console.WriteLine($"push token of {user.Email}: {user.PushToken}");
    return new { success = user.PushToken != null };
});
Api("GET", "usersService/notifications", (user, _, _) => new { success = true, notifications = store.TakePending(user) });
Api("GET", "usersService/user_notifications", (user, _, _) => store.UserNotifications(user));
Api("PUT", "usersService/user_notifications", (user, body, _) =>
{
    store.MarkNotifications(user, body["notifications"], "seen");
    return new { success = true };
});
Api("DELETE", "usersService/user_notifications", (user, body, _) =>
{
    store.MarkNotifications(user, body["notifications"], "deleted");
    return new { success = true };
});
Api("POST", "usersService/Survey", (user, body, _) =>
{
    if (body["id"] is JsonValue id) user.AnsweredSurveys.Add((int)id);
    Console.WriteLine($"survey from {user.Email}: {body.ToJsonString()}");
    return new { success = true };
});
app.MapPost("/v1/usersService/log", async (HttpContext ctx) =>
{
    var user = (User)ctx.Items["user"]!;
    var file = (await ctx.Request.ReadFormAsync()).Files.FirstOrDefault();
    if (file == null) return Results.Json(Fail("NoFile", "No log file was sent."), Store.Json);
    using var reader = new StreamReader(file.OpenReadStream());
    string log = await reader.ReadToEndAsync();
    lock (store) user.Debug = false;
    Console.WriteLine($"log from {user.Email}: {log.Split('\n').Length} lines");
    return Results.Json(new { success = true }, Store.Json);
});

// usersService: the company's users

Api("GET", "usersService", (user, _, _) => new { success = true, users = store.CompanyUsers(user).Select(u => u.Dto()) });
Api("GET", "usersService/user/{id}", (user, _, ctx) =>
    store.ById(Route(ctx, "id")) is User found && found.Company == user.Company ? new { success = true, user = found.Dto() } : Fail("UnknownUser", "No such user."));
Api("POST", "usersService/user/{id}", (user, body, ctx) =>
{
    var found = store.ById(Route(ctx, "id"));
    if (found == null || found.Company != user.Company) return Fail("UnknownUser", "No such user.");
    found.FirstName = (string?)body["firstName"] ?? found.FirstName;
    found.LastName = (string?)body["lastName"] ?? found.LastName;
    found.IsAdmin = (bool?)body["isAdmin"] ?? found.IsAdmin;
    found.Deleted = (bool?)body["deleted"] ?? false;
    return new { success = true };
});
Api("POST", "usersService/addUsers", (user, body, _) =>
{
    foreach (var invite in body["users"]?.AsArray() ?? [])
    {
        string email = (string)invite!["email"]!;
        var invited = store.ByEmail(email) ?? store.AddUser(email);
        invited.FirstName = (string?)invite["firstName"] ?? invited.FirstName;
        invited.LastName = (string?)invite["lastName"] ?? invited.LastName;
        invited.Country = user.Country;
        store.Send(email, "You are invited", $"{user.FirstName} {user.LastName} invites you to order with the app. Register with this address.");
    }
    return new { success = true };
});
Api("GET", "usersService/permissions/{userId}", (user, _, ctx) =>
    store.ById(Route(ctx, "userId")) is User found && found.Company == user.Company ? new { success = true, shiptos = store.Shiptos(found) } : Fail("UnknownUser", "No such user."));
Api("POST", "usersService/permissions/{userId}", (user, body, ctx) =>
{
    var found = store.ById(Route(ctx, "userId"));
    if (found == null || found.Company != user.Company) return Fail("UnknownUser", "No such user.");
    store.SetPermissions(found, body["permissions"]?["shiptos"]?.AsArray() ?? []);
    return new { success = true };
});

// ordersService

Api("GET", "ordersService/jobsites", (user, _, _) => store.Jobsites(user));
Api("PUT", "ordersService/jobsites", (user, body, _) =>
{
    store.FollowJobsites(user, body["follows"]?.AsArray().Select(f => (string)f!) ?? []);
    return new { success = true };
});
Api("GET", "ordersService/customer", (user, _, _) => store.Customers(user));
Api("PUT", "ordersService/customer", (user, body, _) =>
{
    store.FollowCustomers(user, body["follows"]?.AsArray().Select(f => (string)f!) ?? []);
    return new { success = true };
});
Api("POST", "ordersService/message", (user, body, _) =>
    store.MessageToPlant(user, body) ? new { success = true } : Fail("UnknownDelivery", "No such delivery."));
Api("GET", "ordersService/contract/items/{contractId}/{shipto}", (_, _, ctx) =>
    store.Contract(Route(ctx, "contractId")) is JsonObject contract && store.ContractItems(contract, Route(ctx, "shipto")) is JsonArray items
        ? new { success = true, items, productExtras = store.ProductExtras() }
        : Fail("UnknownContract", "No such contract for that ship-to."));
Api("GET", "ordersService/contract/future/{jobsite}/{material}/{date}", (_, _, ctx) =>
    DateTime.TryParse(Route(ctx, "date"), out var date) && store.FutureContract(Route(ctx, "jobsite"), Route(ctx, "material"), date) is JsonObject contract
        ? new { success = true, contract }
        : Fail("NoContract", "No contract holds that material for that ship-to on that date."));
Api("GET", "ordersService/{start:double}/{end:double}", (user, _, ctx) =>
    store.Orders(user, double.Parse(Route(ctx, "start")), double.Parse(Route(ctx, "end"))));
Api("POST", "ordersService/request", (user, body, _) =>
    store.CreateOrder(user, body) is string id ? new { success = true, orderRequestId = id } : Fail("UnknownContract", "No such contract for that ship-to."));
Api("PUT", "ordersService/request", (user, body, _) =>
    store.UpdateOrder(user, body) is string id ? new { success = true, orderRequestId = id } : Fail("UnknownOrder", "No open order with that id."));
Api("DELETE", "ordersService/request", (user, body, _) =>
    store.CancelOrder(user, body) ? new { success = true } : Fail("UnknownOrder", "No order with that id."));
Api("POST", "ordersService/delivery/sign", (user, body, _) =>
    store.AcceptDelivery(user, body, "signed") ? new { success = true } : Fail("UnknownDelivery", "No such delivery."));
Api("POST", "ordersService/delivery/reject", (user, body, _) =>
    store.AcceptDelivery(user, body, "rejected") ? new { success = true } : Fail("UnknownDelivery", "No such delivery."));
Api("POST", "ordersService/export", (user, body, _) =>
{
    store.Export(user, body);
    return new { success = true };
});

// news and gpsService

Api("GET", "news", (_, _, _) => new { success = true, news = store.News() });
Api("GET", "news/popup", (user, _, _) => Succeeded(user.PopupDismissed ? new JsonObject() : store.Popup()));
Api("DELETE", "news/popup", (user, _, _) =>
{
    user.PopupDismissed = true;
    return new { success = true };
});
Api("GET", "gpsService/GetPositions/{dn}", (_, _, ctx) => (object?)store.Position(Route(ctx, "dn")) ?? Fail("UnknownDelivery", "No such delivery."));

// The websocket: the Authorization cookie names the user.

app.Map("/ws", async (HttpContext ctx) =>
{
    string? cookie = ctx.Request.Headers.Cookie.ToString().Split(';').Select(c => c.Trim())
        .FirstOrDefault(c => c.StartsWith("Authorization="))?.Substring("Authorization=".Length).Trim('"');
    User? user;
    lock (store) user = store.ByToken(Bearer(cookie));
    if (!ctx.WebSockets.IsWebSocketRequest || user == null)
    {
        ctx.Response.StatusCode = user == null ? 401 : 400;
        return;
    }
    using var socket = await ctx.WebSockets.AcceptWebSocketAsync();
    var client = new Client(socket, user);
    lock (store) store.Connect(client);
    var sender = client.RunSender();
    var buffer = new byte[64 * 1024];
    try
    {
        while (true)
        {
            var text = new StringBuilder();
            WebSocketReceiveResult received;
            do
            {
                received = await socket.ReceiveAsync(buffer, ctx.RequestAborted);
                text.Append(Encoding.UTF8.GetString(buffer, 0, received.Count));
            } while (!received.EndOfMessage);
            if (received.MessageType == WebSocketMessageType.Close) break;
            string[] message = text.ToString().Split(':', 2);
            lock (store)
            {
                switch (message[0])
                {
                    case "GetCustomers": client.Send("Customers:" + JsonSerializer.Serialize(store.Customers(user), Store.Json)); break;
                    case "GetJobsites": client.Send("Jobsites:" + JsonSerializer.Serialize(store.Jobsites(user), Store.Json)); break;
                    case "GetNotifications": client.Send("Notifications:" + JsonSerializer.Serialize(store.UserNotifications(user), Store.Json)); break;
                    case "GetOrders":
                        var range = JsonNode.Parse(message[1])!;
                        client.Send("Orders:" + JsonSerializer.Serialize(store.Orders(user, double.Parse((string)range["Item1"]!), double.Parse((string)range["Item2"]!)), Store.Json));
                        break;
                }
            }
        }
        await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
    }
    catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)
    {
    }
    lock (store) store.Disconnect(client);
    client.Close();
    await sender;
});

// The back office, and the user's mailbox and phone

app.MapGet("/backoffice/outbox", (string to) => { lock (store) return Results.Json(store.Outbox(to).ToArray(), Store.Json); });
app.MapGet("/backoffice/verify", (string email) => Backoffice(email, UserStatus.VerificationEmailSent, user => user.Status = UserStatus.EmailValidated));
app.MapPost("/backoffice/approve", (string email) => Backoffice(email, UserStatus.PhoneNumberValidated, store.Approve));
app.MapPost("/backoffice/debug", (string email) => Backoffice(email, null, user => user.Debug = true));

// Acts on the user with that email, when the user is in the expected state.
IResult Backoffice(string email, UserStatus? expected, Action<User> action)
{
    lock (store)
    {
        var user = store.ByEmail(email);
        if (user == null) return Results.NotFound($"No user {email}");
        if (expected != null && user.Status != expected) return Results.Conflict($"{email} is {user.Status}, not {expected}");
        action(user);
        return Results.Text($"{email} is {user.Status}\n");
    }
}

app.Run();
