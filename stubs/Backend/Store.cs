// Stand-in for the app's backend: its state, in memory, seeded from seed.json. Every answer is
// computed here from the requests and this state.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;

enum UserStatus { NotRegistered, VerificationEmailSent, EmailValidated, SmsSent, PhoneNumberValidated, FullyLogedIn }

class User
{
    public int UserId;
    public string Email = "", FirstName = "", LastName = "", Country = "", Company = "", Language = "en";
    public string? Phone, Token, SmsCode, PushToken;
    public UserStatus Status;
    public bool IsAdmin, Debug, Deleted, PopupDismissed;
    public JsonObject Settings = new();
    public HashSet<string> FollowJobsites = new(), FollowCustomers = new();
    public Dictionary<string, int> Permissions = new();
    public List<JsonObject> Inbox = new(), Pending = new();
    public HashSet<int> AnsweredSurveys = new();

    public object Dto(bool withToken = false) => new
    {
        userId = UserId, email = Email, firstName = FirstName, lastName = LastName, phone = Phone, country = Country,
        status = Status, isAdmin = IsAdmin, debug = Debug, token = withToken ? Token : null
    };
}

record Mail(string to, string subject, string text, DateTime date);

/// <summary>An open websocket; what is sent to it goes through one queue, in order.</summary>
class Client(WebSocket socket, User user)
{
    public User User => user;
    readonly Channel<string> outgoing = Channel.CreateUnbounded<string>();

    public void Send(string message) => outgoing.Writer.TryWrite(message);

    public async Task RunSender()
    {
        // The app's client (WebSocketSharp) stops delivering messages when one arrives while its
        // OnOpen handler still runs: it then calls Delegate.BeginInvoke, which .NET does not support
        // (Mono on a device does). So a new connection's first answers wait until OnOpen is done.
        await Task.Delay(TimeSpan.FromSeconds(1));
        await foreach (string message in outgoing.Reader.ReadAllAsync())
            await socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None);
    }

    public void Close() => outgoing.Writer.TryComplete();
}

class Store
{
    public static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = null };

    readonly JsonObject seed;
    readonly List<User> users = new();
    readonly List<JsonObject> orders = new();
    readonly List<Mail> outbox = new();
    readonly List<Client> clients = new();
    int nextUserId = 1, nextOrderId = 1000, nextDn = 80000001, nextNotification = 1, nextRequest = 1, nextTruck;

    public Store(string seedFile) => seed = JsonNode.Parse(File.ReadAllText(seedFile))!.AsObject();

    JsonNode Seed(string name) => seed[name]!.DeepClone();

    IEnumerable<JsonObject> Contracts => seed["jobsites"]!.AsArray().Select(c => c!.AsObject());

    // Users

    public User? ByEmail(string? email) => users.FirstOrDefault(u => !u.Deleted && string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));

    public User? ByToken(string? token) => string.IsNullOrEmpty(token) ? null : users.FirstOrDefault(u => !u.Deleted && u.Token == token);

    public User? ById(string? id) => users.FirstOrDefault(u => !u.Deleted && u.UserId.ToString() == id);

    public User AddUser(string email)
    {
        var user = new User { UserId = nextUserId++, Email = email, Company = (string)seed["company"]!["id"]! };
        foreach (var flag in seed["defaultSettings"]!.AsObject()) user.Settings[flag.Key] = flag.Value?.DeepClone();
        users.Add(user);
        return user;
    }

    public IEnumerable<User> CompanyUsers(User user) => users.Where(u => !u.Deleted && u.Company == user.Company);

    public void Approve(User user)
    {
        user.Status = UserStatus.FullyLogedIn;
        // The company's first approved user administers it.
        user.IsAdmin = user.IsAdmin || !CompanyUsers(user).Any(u => u.IsAdmin);
        Push(user, "Status");
    }

    // Mail and SMS

    public void Send(string to, string subject, string text)
    {
        outbox.Add(new Mail(to, subject, text, DateTime.UtcNow));
        Console.WriteLine($"outbox to {to}: {subject}: {text}");
    }

    public IEnumerable<Mail> Outbox(string? to) => outbox.Where(m => m.to == to);

    // Websockets

    public void Connect(Client client) => clients.Add(client);

    public void Disconnect(Client client) => clients.Remove(client);

    public void Push(User user, string message)
    {
        foreach (var client in clients.Where(c => c.User == user)) client.Send(message);
    }

    void PushCompany(User user, string message)
    {
        foreach (var client in clients.Where(c => c.User.Company == user.Company)) client.Send(message);
    }

    // Settings, countries, languages

    public JsonObject SettingsOf(User user)
    {
        var settings = user.Settings.DeepClone().AsObject();
        settings["language"] = user.Language;
        settings["firstName"] = user.FirstName;
        settings["lastName"] = user.LastName;
        settings["email"] = user.Email;
        settings["languages"] = Seed("languages");
        settings["countryDefaultLanguage"] = Country(user.Country)?["defaultLanguage"]?.DeepClone();
        return settings;
    }

    /// <summary>The user's own choices: language, name and the notification flags.</summary>
    public void SaveSettings(User user, JsonObject body)
    {
        user.Language = (string?)body["language"] ?? user.Language;
        user.FirstName = (string?)body["firstName"] ?? user.FirstName;
        user.LastName = (string?)body["lastName"] ?? user.LastName;
        foreach (var field in body.Where(f => f.Key.EndsWith("_sms") || f.Key.EndsWith("_email") || f.Key.EndsWith("_push") || f.Key == "email_list"))
            user.Settings[field.Key] = field.Value?.DeepClone();
    }

    JsonNode? Country(string id) => seed["countries"]!.AsArray().FirstOrDefault(c => (string?)c!["id"] == id);

    public JsonNode Countries() => new JsonArray(seed["countries"]!.AsArray().Select(c => (JsonNode)new JsonObject { ["id"] = (string?)c!["id"], ["name"] = (string?)c["name"] }).ToArray());

    public JsonNode Languages() => Seed("languages");

    public JsonNode? Translations(string language) =>
        seed["translations"]![language] is JsonObject words
            ? new JsonArray(words.Select(w => (JsonNode)new JsonObject { ["code"] = w.Key, ["translation"] = w.Value!.DeepClone() }).ToArray())
            : null;

    public JsonNode AppVersions() => Seed("appVersions");

    public JsonNode News() => Seed("news");

    public JsonNode Popup() => Seed("popup");

    // Ship-tos, jobsites and customers

    int PermissionOf(User user, string shipto, int contractDefault) => user.Permissions.TryGetValue(shipto, out int p) ? p : contractDefault;

    public JsonArray Shiptos(User user) => new(Contracts.SelectMany(c => c["ship_tos"]!.AsArray())
        .GroupBy(s => (string)s!["shipto_number"]!).Select(g => (JsonNode)new JsonObject
        {
            ["shipto_number"] = g.Key,
            ["shipto_name"] = g.First()!["shipto_name"]!.DeepClone(),
            ["permission"] = PermissionOf(user, g.Key, (int)g.First()!["permission"]!)
        }).ToArray());

    public void SetPermissions(User user, JsonArray shiptos)
    {
        foreach (var shipto in shiptos) user.Permissions[(string)shipto!["shipto_number"]!] = (int)shipto["permission"]!;
        Push(user, "UpdateJobsites");
    }

    /// <summary>The contracts of the ship-tos the user may see (permission above 0), with the user's follows.</summary>
    IEnumerable<JsonObject> VisibleContracts(User user) => Contracts
        .Where(c => PermissionOf(user, (string)c["shipto_number"]!, (int)c["permission"]!) > 0)
        .Select(c =>
        {
            var contract = c.DeepClone().AsObject();
            contract["permission"] = PermissionOf(user, (string)c["shipto_number"]!, (int)c["permission"]!);
            contract["follow"] = user.FollowJobsites.Contains((string)c["shipto_number"]!);
            return contract;
        });

    public object Jobsites(User user) => new
    {
        success = true,
        jobsites = VisibleContracts(user).Where(c => (bool)c["follow"]!),
        jobsitesAll = VisibleContracts(user),
        productExtras = Seed("productExtras"),
        pumping = Seed("pumping"),
        materialApplications = Seed("materialApplications"),
        materialApplicationConfig = Seed("materialApplicationConfig"),
        pendingSurveys = seed["surveys"]!.AsArray().Where(s => (string?)s!["country"] == user.Country
            && !user.AnsweredSurveys.Contains((int)s["id"]!)
            && (DateTime)s["start_date"]! <= DateTime.UtcNow && DateTime.UtcNow <= (DateTime)s["end_date"]!)
    };

    public void FollowJobsites(User user, IEnumerable<string> follows)
    {
        user.FollowJobsites = follows.ToHashSet();
        Push(user, "UpdateJobsites");
    }

    public object Customers(User user) => new
    {
        success = true,
        customers = seed["customers"]!.AsArray().Select(c =>
        {
            var customer = c!.DeepClone().AsObject();
            customer["follow"] = user.FollowCustomers.Contains((string)c["customer_sap_id"]!);
            return customer;
        })
    };

    public void FollowCustomers(User user, IEnumerable<string> follows)
    {
        user.FollowCustomers = follows.ToHashSet();
        Push(user, "UpdateCustomers");
    }

    public JsonObject? Contract(string id) => Contracts.FirstOrDefault(c => c["id"]!.ToString() == id || (string?)c["contract_number"] == id);

    static bool ServesShipto(JsonObject contract, string shipto) =>
        (string?)contract["shipto_number"] == shipto || contract["ship_tos"]!.AsArray().Any(s => (string?)s!["shipto_number"] == shipto);

    public JsonArray? ContractItems(JsonObject contract, string shipto) =>
        !ServesShipto(contract, shipto) ? null : new JsonArray(Items(contract).Select(i =>
        {
            var item = i.DeepClone().AsObject();
            item["contract_number"] = contract["contract_number"]!.DeepClone();
            return (JsonNode)item;
        }).ToArray());

    IEnumerable<JsonObject> Items(JsonObject contract) => seed["contractItems"]![(string)contract["contract_number"]!]?.AsArray().Select(i => i!.AsObject()) ?? [];

    public JsonNode ProductExtras() => Seed("productExtras");

    /// <summary>A contract in force on that date for the ship-to that holds the material.</summary>
    public JsonObject? FutureContract(string shipto, string material, DateTime date) => Contracts.FirstOrDefault(c =>
        ServesShipto(c, shipto) && !(bool)c["expired"]! && Items(c).Any(i => (string?)i["number"] == material)
        && (DateTime)c["valid_from"]! <= date && date <= (DateTime)c["valid_to"]!);

    // Orders

    public const int Planned = 1, Cancelled = 4;

    static double Epoch(string date) => (DateTime.Parse(date + "T00:00:00Z").ToUniversalTime() - DateTime.UnixEpoch).TotalSeconds;

    /// <summary>The company's orders with a delivery date from start to end, in seconds since 1970.</summary>
    public object Orders(User user, double start, double end) => new
    {
        success = true,
        orders = orders.Where(o => (string?)o["company"] == user.Company)
            .Where(o => start <= Epoch((string)o["order_delivery_date"]!) && Epoch((string)o["order_delivery_date"]!) <= end)
    };

    JsonObject? Order(string? id) => orders.FirstOrDefault(o => (string?)o["order_request_id"] == id);

    /// <summary>The delivery with that number and its order; nulls when there is none.</summary>
    (JsonObject? Order, JsonObject? Delivery) Delivery(string? dn) => orders
        .SelectMany(o => o["deliveries"]!.AsArray().Select(d => ((JsonObject?)o, (JsonObject?)d!.AsObject())))
        .FirstOrDefault(x => (string?)x.Item2!["dn_number"] == dn);

    /// <summary>A new order: contract, ship-to, plant and material from the seed, and one planned delivery with a truck.</summary>
    public string? CreateOrder(User user, JsonObject request)
    {
        var contract = Contract(request["contractId"]?.ToString() ?? "") ?? Contract((string?)request["contractNumber"] ?? "");
        if (contract == null) return null;
        string shipto = (string?)request["jobSiteNumber"] ?? (string)contract["shipto_number"]!;
        if (!ServesShipto(contract, shipto)) return null;

        var order = new JsonObject { ["order_request_id"] = (nextOrderId++).ToString(), ["company"] = user.Company, ["system_requester_id"] = user.UserId.ToString() };
        foreach (string field in new[] { "contract_number", "contract_type", "contract_type_description", "shipto_name", "shipto_address_street",
            "shipto_address_number", "shipto_address_postalcode", "shipto_address_city", "plant", "plant_description", "soldto_number",
            "soldto_name", "country", "legalentity_id", "customer_sap_id", "customer_sap_name", "permission", "incoterm" })
            order[field] = contract[field]?.DeepClone();
        order["contract_no_sap"] = order["contract_number"]!.DeepClone();
        order["plant_no_sap"] = order["plant"]!.DeepClone();
        order["shipto_number"] = shipto;
        order["status"] = Planned;
        order["request_status"] = Planned;
        order["request_action"] = "create";
        order["request_date"] = DateTime.UtcNow;
        order["status_datetime"] = DateTime.UtcNow;
        order["orderer_person_name"] = $"{user.FirstName} {user.LastName}";
        order["orderer_person_phone"] = user.Phone;
        order["orderer_person_email"] = user.Email;

        var truck = seed["trucks"]!.AsArray()[nextTruck++ % seed["trucks"]!.AsArray().Count]!;
        order["deliveries"] = new JsonArray(new JsonObject
        {
            ["order_request_id"] = order["order_request_id"]!.DeepClone(), ["status"] = Planned, ["dn_number"] = (nextDn++).ToString(),
            ["plant_no_sap"] = order["plant"]!.DeepClone(), ["truck"] = truck["truck"]!.DeepClone(), ["trailer"] = truck["trailer"]!.DeepClone(),
            ["telephone"] = truck["telephone"]!.DeepClone(), ["gps"] = true, ["position_available"] = true, ["status_available"] = true
        });
        Fill(order, contract, request);
        orders.Add(order);
        OrderChanged(user, order, "created");
        return (string)order["order_request_id"]!;
    }

    /// <summary>Replaces the order's requested date, times, material and details; the old ones stay in order_request_original.</summary>
    public string? UpdateOrder(User user, JsonObject request)
    {
        var order = Order((string?)request["update_order_request_id"]);
        if (order == null || (int)order["request_status"]! == Cancelled) return null;
        var original = order.DeepClone().AsObject();
        original.Remove("order_request_original");
        order["order_request_original"] = original;
        order["request_action"] = "update";
        order["status_datetime"] = DateTime.UtcNow;
        Fill(order, Contract((string)order["contract_number"]!)!, request);
        OrderChanged(user, order, "updated");
        return (string)order["order_request_id"]!;
    }

    void Fill(JsonObject order, JsonObject contract, JsonObject request)
    {
        string material = (string?)request["productNumber"] ?? "";
        string date = DateTime.Parse(request["date"]!.ToString()).ToString("yyyy-MM-dd");
        double quantity = (double?)request["orderQuantity"] ?? 0;
        order["material_number"] = material;
        order["material_name"] = (string?)request["productName"] ?? (string?)Items(contract).FirstOrDefault(i => (string?)i["number"] == material)?["name"];
        order["material_quantity"] = quantity.ToString(System.Globalization.CultureInfo.InvariantCulture);
        order["material_uom"] = "m3";
        order["remaining_quantity"] = quantity;
        order["delivered_quantity"] = 0;
        order["order_delivery_date"] = date;
        order["time_delivery_min"] = request["timeFrom"]?.DeepClone();
        order["time_delivery_max"] = request["timeTo"]?.DeepClone();
        order["info_order"] = request["orderInfo"]?.DeepClone();
        order["info_dn"] = request["dnInfo"]?.DeepClone();
        order["info_dispatcher_pump"] = request["pumping"]?.DeepClone();
        order["info_dispatcher_json"] = request["productExtrasJson"]?.DeepClone();
        order["info_dispatcher_material_application"] = request["materialApplications"]?.DeepClone();
        order["contact_person_name"] = request["contactPersonName"]?.DeepClone();
        order["contact_person_phone"] = request["contactPersonPhone"]?.DeepClone();
        order["contact_person_email"] = request["contactPersonEmail"]?.DeepClone();
        var delivery = order["deliveries"]![0]!;
        delivery["date"] = date;
        delivery["time"] = request["timeFrom"]?.DeepClone();
        delivery["material_number"] = material;
        delivery["material_name"] = order["material_name"]!.DeepClone();
        delivery["material_quantity"] = quantity;
        delivery["material_uom"] = "m3";
    }

    public bool CancelOrder(User user, JsonObject request)
    {
        var order = Order((string?)request["order_request_id"]);
        if (order == null) return false;
        order["status"] = Cancelled;
        order["request_status"] = Cancelled;
        order["request_action"] = "cancel";
        order["cancellation_comment"] = request["cancellation_comment"]?.DeepClone();
        foreach (var delivery in order["deliveries"]!.AsArray()) delivery!["status"] = Cancelled;
        OrderChanged(user, order, "cancelled");
        return true;
    }

    /// <summary>The customer signs or rejects a delivery.</summary>
    public bool AcceptDelivery(User user, JsonObject request, string acceptance)
    {
        var (order, delivery) = Delivery((string?)request["dn_number"]);
        if (order == null || delivery == null) return false;
        delivery["customer_acceptance"] = acceptance;
        delivery["other_info"] = request.DeepClone();
        if (acceptance == "rejected") order["rejection_comment"] = request["comment"]?.DeepClone();
        OrderChanged(user, order, $"delivery {delivery["dn_number"]} {acceptance}");
        return true;
    }

    /// <summary>A message about a delivery, to the plant that loads it.</summary>
    public bool MessageToPlant(User user, JsonObject request)
    {
        var (order, delivery) = Delivery((string?)request["dn_number"]);
        if (order == null || delivery == null) return false;
        Send((string)order["plant"]!, $"Message about delivery {delivery["dn_number"]}", $"{user.FirstName} {user.LastName} ({user.Email}): {request["message"]}");
        return true;
    }

    /// <summary>The company's orders, a line each, mailed to the user.</summary>
    public void Export(User user, JsonNode? request)
    {
        var lines = orders.Where(o => (string?)o["company"] == user.Company).Select(o =>
            $"{o["order_request_id"]};{o["order_delivery_date"]};{o["shipto_name"]};{o["material_name"]};{o["material_quantity"]};{o["request_action"]}");
        Send((string?)request?["email"] ?? user.Email, "Order list", string.Join("\n", lines.Prepend("order;date;ship-to;material;quantity;action")));
    }

    public JsonObject? Position(string dn)
    {
        var (_, delivery) = Delivery(dn);
        if (delivery == null) return null;
        var truck = seed["trucks"]!.AsArray().First(t => (string?)t!["truck"] == (string?)delivery["truck"])!;
        return new JsonObject { ["success"] = true, ["latitude"] = truck["latitude"]!.DeepClone(), ["longitude"] = truck["longitude"]!.DeepClone(), ["truck"] = truck["truck"]!.DeepClone() };
    }

    // Notifications

    void OrderChanged(User user, JsonObject order, string what)
    {
        int id = nextNotification++;
        string title = $"Order {order["order_request_id"]}", body = $"Order {order["order_request_id"]} for {order["shipto_name"]} on {order["order_delivery_date"]}: {what}";
        user.Inbox.Add(new JsonObject { ["id"] = id, ["title"] = title, ["body"] = body, ["creation_date"] = DateTime.UtcNow, ["seen"] = false, ["deleted"] = false, ["order_request_id"] = int.Parse((string)order["order_request_id"]!) });
        user.Pending.Add(new JsonObject { ["id"] = id, ["title"] = title, ["body"] = body, ["date"] = DateTime.UtcNow, ["action"] = "orders" });
        PushCompany(user, "UpdateOrders");
        Push(user, "UpdateNotifications");
    }

    public object UserNotifications(User user) => new { success = true, notifications = user.Inbox.Where(n => !(bool)n["deleted"]!) };

    public void MarkNotifications(User user, JsonNode? ids, string field)
    {
        var chosen = ids?.AsArray().Select(i => (int)i!).ToHashSet() ?? new HashSet<int>();
        foreach (var notification in user.Inbox.Where(n => chosen.Contains((int)n["id"]!))) notification[field] = true;
        Push(user, "UpdateNotifications");
    }

    /// <summary>The notifications not fetched yet: each one is answered once.</summary>
    public JsonObject[] TakePending(User user)
    {
        var pending = user.Pending.ToArray();
        user.Pending.Clear();
        return pending;
    }

    public string DeletionRequest(User user)
    {
        string id = $"DR-{nextRequest++}";
        Send(user.Email, "Account deletion", $"We received your request {id} to delete your account.");
        return id;
    }
}
