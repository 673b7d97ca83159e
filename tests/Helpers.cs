using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>The lines a process prints; each is taken once, by the first wait that matches it.</summary>
public sealed class Lines
{
    private readonly List<string> lines = new();
    private readonly HashSet<int> taken = new();

    public void Add(string line)
    {
        lock (lines)
        {
            lines.Add(line);
            Monitor.PulseAll(lines);
        }
    }

    public string Take(Func<string, bool> match, int seconds = 15)
    {
        DateTime until = DateTime.UtcNow.AddSeconds(seconds);
        lock (lines)
        {
            while (true)
            {
                for (int i = 0; i < lines.Count; i++)
                {
                    if (!taken.Contains(i) && match(lines[i]))
                    {
                        taken.Add(i);
                        return lines[i];
                    }
                }
                TimeSpan left = until - DateTime.UtcNow;
                if (left <= TimeSpan.Zero || !Monitor.Wait(lines, left))
                    Assert.Fail($"No such line within {seconds} s. Printed:\n" + string.Join("\n", lines));
            }
        }
    }

    public bool Has(Func<string, bool> match)
    {
        lock (lines) return lines.Where((line, i) => !taken.Contains(i)).Any(match);
    }

    /// <summary>Starts the program a project builds, from its own output folder, capturing what it prints.</summary>
    public static Process Start(string project, string dll, string? dataDir, Lines output)
    {
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Hybrid.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/'))!;
        string config = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/')))!;
        var info = new ProcessStartInfo("dotnet", Path.Combine(root, project, "bin", config, "net10.0", dll))
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
        };
        if (dataDir != null) info.Environment["ANDROID_DATA_DIR"] = dataDir;
        var process = Process.Start(info)!;
        process.OutputDataReceived += (_, e) => { if (e.Data != null) output.Add(e.Data); };
        process.ErrorDataReceived += (_, e) => { if (e.Data != null) output.Add(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }
}

/// <summary>The backend stand-in on its configured port, started once for all the tests.</summary>
public sealed class Backend : IDisposable
{
    public static readonly HttpClient Http = new() { BaseAddress = new Uri("http://localhost:5080/") };
    public Lines Output { get; private set; } = new();
    private Process? process;

    public Backend() => Start();

    public void Start()
    {
        Output = new Lines();
        process = Lines.Start("stubs/Backend", "Backend.dll", null, Output);
        for (int attempt = 0; attempt < 150; attempt++)
        {
            try
            {
                Http.GetAsync("v1/usersService/countries").Result.EnsureSuccessStatusCode();
                return;
            }
            catch (Exception)
            {
                Thread.Sleep(200);
            }
        }
        Assert.Fail("The backend did not start.");
    }

    public void Stop()
    {
        process?.Kill();
        process?.WaitForExit();
    }

    public void Dispose() => Stop();

    /// <summary>Runs the action with the backend stopped: nothing answers on its port, or, given a
    /// reply, every request gets that reply (HTTP 200) in its place.</summary>
    public void Without(Action action, string? reply = null)
    {
        Stop();
        var listener = new System.Net.HttpListener();
        try
        {
            if (reply != null)
            {
                listener.Prefixes.Add(Http.BaseAddress!.ToString());
                listener.Start();
                Task.Run(async () =>
                {
                    while (true) (await listener.GetContextAsync()).Response.Close(System.Text.Encoding.UTF8.GetBytes(reply), false);
                });
            }
            action();
        }
        finally
        {
            listener.Close();
            Start();
        }
    }

    /// <summary>The texts of the mails and SMS sent to that address.</summary>
    public string[] Outbox(string to) =>
        JsonNode.Parse(Http.GetStringAsync("backoffice/outbox?to=" + Uri.EscapeDataString(to)).Result)!.AsArray()
            .Select(mail => (string)mail!["text"]!).ToArray();

    /// <summary>What the back office does: "verify" (the mail's link), "approve" or "debug".</summary>
    public void BackOffice(string action, string email)
    {
        var method = action == "verify" ? HttpMethod.Get : HttpMethod.Post;
        Http.Send(new HttpRequestMessage(method, $"backoffice/{action}?email={Uri.EscapeDataString(email)}")).EnsureSuccessStatusCode();
    }
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<Backend>
{
}

/// <summary>The app launched on the device stand-in, as README's start command does.</summary>
public sealed class Device : IDisposable
{
    public readonly string DataDir;
    public readonly Lines Output = new();
    public readonly string Email = Guid.NewGuid().ToString("N")[..12] + "@example.com";
    public readonly string Number = "6" + Random.Shared.Next(10000000, 99999999);
    private readonly Process process;

    public Device(string? dataDir = null)
    {
        DataDir = dataDir ?? Directory.CreateTempSubdirectory("device").FullName;
        process = Lines.Start("001_Android", "Android.dll", DataDir, Output);
        Output.Take(line => line.StartsWith("load file:///android_asset/web/Views/Splash.html"));
    }

    /// <summary>What the registration form holds, for the Register calls.</summary>
    public object Form(string? code = null) => new
    {
        EmailAddress = Email, FirstName = "Ann", LastName = "Lee", Country = "ES", Language = "es", Company = "Example Builders",
        Prefix = "+34", PhoneNumber = Number, VerificationCode = code
    };

    public string Phone => "+34 " + Number;

    public void Send(string line) => process.StandardInput.WriteLine(line);

    /// <summary>The page navigates to hybrid:path, with its data percent-encoded as the pages send it.</summary>
    public void Call(string path, object? data = null, string? callback = null) =>
        Send("hybrid:" + path + (data == null && callback == null ? "" : "?" + Uri.EscapeDataString(JsonSerializer.Serialize(new { Data = data, Callback = callback }))));

    /// <summary>The argument of the next call of that JS function in the page (that holds the text, when given).</summary>
    public JsonNode? Js(string function, string? holding = null, int seconds = 15)
    {
        string line = Output.Take(l => l.StartsWith("js " + function + "(") && (holding == null || l.Contains(holding)), seconds);
        return JsonNode.Parse("[" + line[(function.Length + 4)..^1] + "]")![0];
    }

    public static int Code(JsonNode? response) => (int)response!["ResultCode"]!;

    public string Preferences => File.ReadAllText(Path.Combine(DataDir, "shared_prefs", "com.example.hybridorders_preferences.xml"));

    public bool Exited(int seconds) => process.WaitForExit(seconds * 1000);

    /// <summary>The email step: the address sent, the mail's link followed, the verification polled.</summary>
    public void VerifyEmail(Backend backend)
    {
        Call("Register/CheckEmailAddress", Form());
        Assert.Equal(200, Code(Js("register.checkEmailAddress")));
        backend.BackOffice("verify", Email);
        Call("Register/VerifyEmailAddress", Form());
        Assert.Equal(200, Code(Js("register.verifyEmailAddress")));
    }

    /// <summary>The phone step with the code the SMS brought.</summary>
    public void VerifyPhone(Backend backend)
    {
        Call("Register/CheckPhoneNumber", Form());
        Assert.Equal(200, Code(Js("register.checkPhoneNumber")));
        string sms = backend.Outbox(Phone).Last();
        Call("Register/VerifyCode", Form(sms[^7..]));
        Assert.Equal(200, Code(Js("register.verifyCode")));
    }

    /// <summary>A new device whose user is registered, approved and in session.</summary>
    public static Device SignedIn(Backend backend)
    {
        var device = new Device();
        device.VerifyEmail(backend);
        device.VerifyPhone(backend);
        backend.BackOffice("approve", device.Email);
        device.Call("Login/Init");
        Assert.Equal(200, Code(device.Js("login.init")));
        device.Js("i18n.setLanguage");
        device.Js("i18n.setCountryLanguage");
        return device;
    }

    public static object NewOrder(string? updating = null, string product = "M-200") => new
    {
        update_order_request_id = updating, contractId = 1, contractNumber = "K-5001", date = DateTime.UtcNow.ToString("yyyy-MM-ddT00:00:00"),
        timeFrom = "08:00:00", timeTo = "10:00:00", jobSiteNumber = "S-7001", productNumber = product, orderQuantity = 12.5
    };

    /// <summary>Orders one, with the live data connected: its id and the order as the orders list shows it.</summary>
    public (string Id, JsonNode Order) CreateOrder()
    {
        Call("App/InitWebsocketConnection");
        Js("orders.getOrders");
        Call("Orders/CreateOrderRequest", NewOrder(), "created");
        var created = Js("created");
        Assert.Equal(200, Code(created));
        string id = (string)created!["Data"]!;
        var order = Js("orders.getOrders", $"\"order_request_id\":\"{id}\"")!["Data"]!.AsArray().First(o => (string?)o!["order_request_id"] == id)!;
        return (id, order);
    }

    public void Dispose()
    {
        if (!process.HasExited) process.Kill();
        process.WaitForExit();
    }
}
