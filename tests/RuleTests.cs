/*
 * Checks the rules that several jobs share: a missing backend gives 502 in any controller; the
 * session check answers 204 with states 1 and 0 for a pending user and a refused token; hybrid
 * data is accepted percent-encoded or plain; and polling answers once its condition holds, then
 * stops.
 */
using Xunit;
using static Tests.Device;

namespace Tests;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
[Collection("app")]
public class RuleTests(Backend backend)
{
    [Fact]
    public void BackendUnreachableGivesBadGateway()
    {
        backend.Without(() =>
        {
            using var device = new Device();
            device.Call("Login/CheckAppVersion", null, "version");
            Assert.Equal(502, Code(device.Js("version")));
            device.Call("Register/GetFormInfo");
            // Registration form info also answers 502 without a backend, like the version check.
            Assert.Equal(502, Code(device.Js("register.prepareForm")));
        });
    }

    [Fact]
    public void SessionCheckWhileWaitingForTheMailLinkAndWithARefusedToken()
    {
        using (var waiting = new Device())
        {
            waiting.Call("Register/CheckEmailAddress", waiting.Form());
            waiting.Js("register.checkEmailAddress");
            waiting.Call("Login/Init");
            var session = waiting.Js("login.init")!;
            Assert.Equal(204, Code(session));
            Assert.Equal(waiting.Email, (string?)session["Data"]!["email"]);
            // Waiting for the mail link gives 204 with the email and userState 1.
            Assert.Equal(1, (int)session["Data"]!["userState"]!);
        }

        string dataDir;
        using (var signedIn = SignedIn(backend))
        {
            dataDir = signedIn.DataDir;
            // The app is quit first, so the edited preferences are what the next start reads.
            signedIn.Send("quit");
            Assert.True(signedIn.Exited(10));
        }
        string preferences = Path.Combine(dataDir, "shared_prefs", "com.example.hybridorders_preferences.xml");
        // The stored AuthToken is replaced with "stale", which the backend refuses on the next
        // session check.
        File.WriteAllText(preferences, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(preferences), "\"AuthToken\":\"\\w+\"", "\"AuthToken\":\"stale\""));
        using var refused = new Device(dataDir);
        refused.Call("Login/Init");
        // A refused token makes the app call login.sessionClosed(), and the session check answers
        // with userState 0.
        refused.Output.Take(l => l == "js login.sessionClosed()");
        var closed = refused.Js("login.init")!;
        Assert.Equal(204, Code(closed));
        Assert.Equal(0, (int)closed["Data"]!["userState"]!);
    }

    [Fact]
    public void HybridDataPercentEncodedOrPlain()
    {
        using var device = new Device();
        device.Call("Orders/AddOrderFavorite", new { Name = "Pier 3 & Tower? 100%" });
        Thread.Sleep(300);
        // The name with &, ? and % goes through Call, while this one is typed as a raw hybrid: URL
        // with plain JSON after the "?"; both come back unchanged, in order.
        device.Send("hybrid:Orders/AddOrderFavorite?{\"Data\":{\"Name\":\"Typed by hand?\"}}");
        Thread.Sleep(300);
        device.Call("Orders/LoadFavorites", new { });
        Assert.Equal(new[] { "Pier 3 & Tower? 100%", "Typed by hand?" },
            device.Js("orders.favorites.loadFavorites")!.AsArray().Select(f => (string?)f!["Name"]));
    }

    [Fact]
    public void PollingAnswersWhenItsConditionIsMetThenStops()
    {
        using var device = new Device();
        device.Call("Register/CheckEmailAddress", device.Form());
        device.Js("register.checkEmailAddress");
        device.Call("Register/VerifyEmailAddress", device.Form());
        Thread.Sleep(2000);
        // Before verification, no verifyEmailAddress reply has arrived after two seconds.
        Assert.False(device.Output.Has(l => l.StartsWith("js register.verifyEmailAddress(")));

        backend.BackOffice("verify", device.Email);
        // Once verified, the reply comes within the 12 seconds given to Js.
        Assert.Equal(200, Code(device.Js("register.verifyEmailAddress", seconds: 12)));
        Thread.Sleep(11000);
        // Eleven seconds later Output holds no further verifyEmailAddress reply, so polling
        // stopped after answering.
        Assert.False(device.Output.Has(l => l.StartsWith("js register.verifyEmailAddress(")));
    }
}
