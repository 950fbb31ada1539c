/*
 * Drives the app's Blazor pages through bUnit against a notes server reached by the HttpClient in
 * the test services, covering sign-up, login, home, the note list, detail, edit and calendar
 * pages. Helpers create a fresh account over the HTTP API and mark it signed in by writing its id
 * to Preferences. They also seed and read notes through the same API, so a test can compare what a
 * page shows or sends with the server's own data. Local notes go through Database, which lets
 * tests mix online and local notes. Two nested fakes replace the network: one raises connectivity
 * changes from a thread-pool thread, and one never answers a request.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Bunit;
using CyvaTra.Components.Layout;
using CyvaTra.Components.Pages;
using CyvaTra.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace CyvaTra.Tests;

/// <summary>
/// Pages that talk to the notes server stand-in through the app's own HttpClient.
/// </summary>
public class OnlineTests : PageTest
{
    /// <summary>
    /// Passes the sign-up form's password check; SignUpChecksEmailPasswordAndRepeat shows that the
    /// same text with a lowercase first letter is rejected.
    /// </summary>
    private const string Password = "Geheim_Passwort1";

    public OnlineTests(AppFixture fixture) : base(fixture)
    {
    }

    /// <summary>
    /// Resolved on every access, so when a test registers another HttpClient, the helpers use the
    /// latest registration from then on.
    /// </summary>
    private HttpClient Api => Services.GetRequiredService<HttpClient>();

    /// <summary>
    /// The "N" format gives 32 hex digits with no dashes, and the first 8 are appended, so each
    /// test signs up a name no earlier run has used.
    /// </summary>
    private static string NewName() => "nutzer" + Guid.NewGuid().ToString("N")[..8];

    private async Task<(string Name, int Id)> CreateUser()
    {
        var name = NewName();
        // The sign-up response is not checked; a failed sign-up surfaces below, when the login
        // body has no id property.
        await Api.PostAsJsonAsync("api/auth/SignUp", new { usernameInput = name, emailInput = name + "@example.org", passwordInput = Password, passwordRepeatInput = Password });
        var login = await Api.PostAsJsonAsync("api/auth/Login", new { UserName = name, Password });
        // The login body is parsed as a JSON object, and its numeric id is the user id that every
        // other helper sends.
        return (name, (await login.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32());
    }

    private async Task<(string Name, int Id)> SignIn()
    {
        var user = await CreateUser();
        // The pages treat a stored id as signed in; LoginStoresIdAndTopBarShowsLogout checks that
        // the login page writes this same key.
        Preferences.Set("id", user.Id);
        return user;
    }

    private async Task<int> AddOnlineNote(int user, string title, string topic, string? date = null, string color = "#ffffff")
    {
        // With no date argument, Datum is sent as JSON null, which gives an undated note.
        var response = await Api.PostAsJsonAsync("api/ZalmeVel/CyvaTra/addNote/withDate",
            new { Title = title, Notiz = "Text zu " + title, Farbe = color, Thema = topic, id = user, Datum = date });
        // The server replies with the new note's id, and tests look for the matching /notizen/{id}
        // link.
        return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();
    }

    private async Task<JsonElement[]> OnlineNotes(int user)
    {
        var response = await Api.PostAsJsonAsync("api/ZalmeVel/CyvaTra/getAllNotes", new { Id = user });
        // Notes arrive under a data array and stay JsonElements, so tests read the server's
        // lowercase properties such as title, date and color directly.
        return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("data").EnumerateArray().ToArray();
    }

    [Fact]
    public async Task SignUpCreatesAccountAndClearsTheStoredForm()
    {
        var name = NewName();
        var form = Render<SignUp>();
        form.Find("input").Input(name);
        form.WaitForAssertion(() => Assert.Contains("Username ist noch frei", form.Markup));
        form.Find("input[type=email]").Input(name + "@example.org");
        form.FindAll("input[type=password]")[0].Input(Password);
        form.FindAll("input[type=password]")[1].Input(Password);
        // Waiting until the repeat field shows the password ensures the form state was stored
        // before a second instance is rendered.
        form.WaitForAssertion(() => Assert.Equal(Password, form.FindAll("input[type=password]")[1].GetAttribute("value")));

        // A fresh render restores name, email and both passwords, so typed input survives leaving
        // the page.
        var reopened = Render<SignUp>();
        reopened.WaitForAssertion(() => Assert.Equal(Password, reopened.FindAll("input[type=password]")[1].GetAttribute("value")));
        Assert.Equal(name, reopened.Find("input").GetAttribute("value"));
        Assert.Equal(name + "@example.org", reopened.Find("input[type=email]").GetAttribute("value"));
        reopened.WaitForAssertion(() => Assert.Contains("Username ist noch frei", reopened.Markup));
        // Submitting from the restored instance shows that the stored values alone are enough to
        // sign up.
        await reopened.Find("button.btn1").ClickAsync(new());

        Assert.EndsWith("/login", Navigation.Uri);
        // After a successful sign-up, the stored username and email are cleared and the password
        // is removed from SecureStorage.
        Assert.Equal(("", ""), (Preferences.Get("username", "x"), Preferences.Get("email", "x")));
        Assert.Null(await SecureStorage.Default.GetAsync("pw"));
        // The same name is now reported as taken, which confirms the account exists on the server.
        var again = Render<SignUp>();
        again.Find("input").Input(name);
        again.WaitForAssertion(() => Assert.Contains("Username ist bereits vergeben", again.Markup));
    }

    [Fact]
    public async Task SignUpChecksEmailPasswordAndRepeat()
    {
        var form = Render<SignUp>();

        form.Find("input[type=email]").Input("name@server.de");
        form.WaitForAssertion(() => Assert.Contains("Email ist Gültig", form.Markup));
        // An address with no dot after the @ is rejected as the user types.
        form.Find("input[type=email]").Input("name@server");
        form.WaitForAssertion(() => Assert.Contains("Email muss diese Vorgaben", form.Markup));
        form.FindAll("input[type=password]")[0].Input(Password);
        form.WaitForAssertion(() => Assert.Contains("Passwort ist Gültig", form.Markup));
        form.FindAll("input[type=password]")[0].Input("geheim_passwort1");
        form.WaitForAssertion(() => Assert.Contains("Passwort muss: min 12 Zeichen", form.Markup));
        form.FindAll("input[type=password]")[1].Input("anders");
        form.WaitForAssertion(() => Assert.Contains("Passwort müssen übereinstimmen", form.Markup));
        // The email, password and repeat fields are still invalid, so submitting must not navigate
        // to /login.
        form.Find("input").Input(NewName());
        await form.Find("button.btn1").ClickAsync(new());
        Assert.DoesNotContain("/login", Navigation.Uri);
    }

    [Fact]
    public async Task LoginStoresIdAndTopBarShowsLogout()
    {
        var (name, id) = await CreateUser();

        var login = Render<Login>();
        login.Find("input").Change(name);
        login.Find("input[type=password]").Change(Password);
        await login.Find("button.btn1").ClickAsync(new());

        // A plain login stores the server's id and sets ab to true, then returns to the root page.
        Assert.Equal((id, true), (Preferences.Get("id", 0), Preferences.Get("ab", false)));
        Assert.Equal("http://localhost/", Navigation.Uri);
        // Body is an empty fragment because only the top bar is inspected.
        var layout = Render<MainLayout>(p => p.Add(l => l.Body, (RenderFragment)(b => { })));
        layout.WaitForAssertion(() => Assert.Contains("Abmelden", layout.Markup));
    }

    [Fact]
    public async Task WrongPasswordShowsServerMessageAndStoresNothing()
    {
        var (name, _) = await CreateUser();

        var login = Render<Login>();
        login.Find("input").Change(name);
        login.Find("input[type=password]").Change("Falsch_Passwort1");
        await login.Find("button.btn1").ClickAsync(new());

        // The server's rejection text is shown as-is, and neither the id nor the ab key is
        // written.
        Assert.Contains("Username oder Passwort ist falsch", login.Find("p.bg-red-500").TextContent);
        Assert.False(Preferences.ContainsKey("id") || Preferences.ContainsKey("ab"));
    }

    [Fact]
    public async Task ServerWithoutNotesApiFailsVisibly()
    {
        // The app's own host answers the notes routes with an error and no JSON body.
        Services.AddSingleton(Fixture.App.CreateClient());

        var login = Render<Login>();
        login.Find("input").Change("nutzer");
        login.Find("input[type=password]").Change(Password);
        await login.Find("button.btn1").ClickAsync(new());
        // No server message can be read, so the page shows its generic failure text.
        Assert.Contains("Login fehlgeschlagen", login.Find("p.bg-red-500").TextContent);

        // A stored id makes Notizen request online notes, which fail the same way and render as a
        // single Error entry drawn in black.
        Preferences.Set("id", 1);
        var list = Render<Notizen>();
        list.WaitForAssertion(() => Assert.Contains("Error", list.Find("a.relative").TextContent));
        Assert.Contains("color: black", list.Find("a.relative div").GetAttribute("style"));
    }

    [Fact]
    public async Task HomeGreetsAndShowsNotesOfTheHomeTopic()
    {
        var (name, id) = await SignIn();
        var important = await AddOnlineNote(id, "Arzt", "Wichtig");
        var info = await AddOnlineNote(id, "Rezept", "Info");

        // With no Home-Topic stored, home lists only Wichtig notes and greets the user by name.
        var home = Render<Home>();
        home.WaitForAssertion(() => Assert.Contains(name, home.Find("h1").TextContent));
        Assert.Single(home.FindAll($"a[href='/notizen/{important}']"));
        Assert.Empty(home.FindAll($"a[href='/notizen/{info}']"));

        // Setting Home-Topic to Alle widens the list to every topic.
        Preferences.Set("Home-Topic", "Alle");
        var all = Render<Home>();
        all.WaitForAssertion(() => Assert.Single(all.FindAll($"a[href='/notizen/{info}']")));
    }

    [Fact]
    public async Task HomeWithoutImportantNotesSaysSoAndReloadFetchesAgain()
    {
        var (_, id) = await SignIn();
        var home = Render<Home>();
        // A user with no Wichtig notes gets the empty-list message.
        home.WaitForAssertion(() => Assert.Contains("Keine Online Wichtige Notizen", home.Markup));

        var note = await AddOnlineNote(id, "Zahnarzt", "Wichtig");
        // The reload span fetches again, so a note added after the first render appears without
        // rendering a new component.
        await home.Find("span.btn2").ClickAsync(new());

        home.WaitForAssertion(() => Assert.Single(home.FindAll($"a[href='/notizen/{note}']")));
        Assert.DoesNotContain("Keine Online Wichtige Notizen", home.Markup);
    }

    [Fact]
    public void HomeSignedOutOffersLogin()
    {
        var home = Render<Home>();

        // With no stored id, the page's accent link points to /login.
        home.WaitForAssertion(() => Assert.Equal("/login", home.Find("a.bg-akzent").GetAttribute("href")));
    }

    [Fact]
    public async Task NotizenFiltersOnlineAndLocalNotesByTopic()
    {
        var (_, id) = await SignIn();
        var onlineImportant = await AddOnlineNote(id, "Arzt", "Wichtig");
        var onlineInfo = await AddOnlineNote(id, "Rezept", "Info", color: "#fff");
        var localImportant = new Note { Title = "Pass", Notiz = "Verlängern", Color = "#ffffff", Topic = "Wichtig" };
        var localInfo = new Note { Title = "Zug", Notiz = "Gleis 4", Color = "#ffffff", Topic = "Info" };
        await Database.SaveNoteAsync(localImportant);
        await Database.SaveNoteAsync(localInfo);
        // Online notes link to /notizen/{id} and local notes to /notizen/local/{Id}, with Id read
        // after SaveNoteAsync.
        string[] links = [$"/notizen/{onlineImportant}", $"/notizen/{onlineInfo}", $"/notizen/local/{localImportant.Id}", $"/notizen/local/{localInfo.Id}"];

        var list = Render<Notizen>();
        list.WaitForAssertion(() => Assert.All(links, l => Assert.Single(list.FindAll($"a[href='{l}']"))));
        // Choosing Wichtig leaves one online link and one local link, and line order is asserted
        // below: online first.
        list.Find("select").Input("Wichtig");

        list.WaitForAssertion(() => Assert.Equal(new[] { links[0], links[2] }, list.FindAll("a.relative").Select(a => a.GetAttribute("href"))));
    }

    /// <summary>
    /// A network whose changes arrive on a thread-pool thread, as the platform's do.
    /// </summary>
    private sealed class SwitchingNetwork : IConnectivity
    {
        /// <summary>
        /// Starts online, so the page first renders its normal online state.
        /// </summary>
        public NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;

        public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;

        /// <summary>
        /// Task.Run sets the state and raises the event off the render thread, so the test passes
        /// only if the page handles a change raised from another thread.
        /// </summary>
        public Task Switch(NetworkAccess access) => Task.Run(() =>
        {
            NetworkAccess = access;
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(access));
        });
    }

    [Fact]
    public async Task NotizenFollowsNetworkChangesFromAnyThread()
    {
        var network = new SwitchingNetwork();
        // Registered before rendering, so Notizen receives this network instead of the default
        // one.
        Services.AddSingleton<IConnectivity>(network);
        var list = Render<Notizen>();
        // Online but signed out, the page asks the user to log in.
        list.WaitForAssertion(() => Assert.Contains("Anmelden, um Online Notizen anzuzeigen.", list.Markup));

        await network.Switch(NetworkAccess.None);

        list.WaitForAssertion(() => Assert.Contains("Gerät ist nicht mit einem Netzwerk verbunden", list.Markup));
    }

    [Fact]
    public async Task AddNoteSavesOnlineForSignedInUser()
    {
        var (_, id) = await SignIn();

        var create = Render<AddNote>();
        create.Find("input[type=text]").Input("Online");
        create.Find("textarea").Input("Auf dem Server");
        // When signed in, AddNote posts the note to the server and leaves the local database
        // untouched.
        await create.Find("button.btn1").ClickAsync(new());

        var note = Assert.Single(await OnlineNotes(id));
        // The calendar box was left unticked, so the stored note has a null date.
        Assert.Equal(("Online", JsonValueKind.Null), (note.GetProperty("title").GetString(), note.GetProperty("date").ValueKind));
        Assert.Empty(await Database.GetNotesAsync());
        var list = Render<Notizen>();
        list.WaitForAssertion(() => Assert.Single(list.FindAll($"a[href='/notizen/{note.GetProperty("id").GetInt32()}']")));
    }

    [Fact]
    public async Task AddNoteWithCalendarDateSendsTheDate()
    {
        var (_, id) = await SignIn();

        var create = Render<AddNote>();
        // Ticking the checkbox enables the date input; the server returns the chosen day as
        // midnight in ISO form.
        create.Find("input[type=checkbox]").Input(new ChangeEventArgs { Value = true });
        create.Find("input[type=date]").Input("2026-12-24");
        create.Find("input[type=text]").Input("Bescherung");
        create.Find("textarea").Input("Abends");
        await create.Find("button.btn1").ClickAsync(new());

        var note = Assert.Single(await OnlineNotes(id));
        Assert.Equal("2026-12-24T00:00:00", note.GetProperty("date").GetString());
    }

    [Fact]
    public async Task OnlineDetailDownloadsAndDeletes()
    {
        var (_, id) = await SignIn();
        var note = await AddOnlineNote(id, "Feier", "Termin", "2026-12-24T00:00:00");

        var detail = Render<NotizenDetail>(p => p.Add(d => d.Id, note));
        detail.WaitForAssertion(() => Assert.Equal("Feier", detail.Find("h1").TextContent));
        // Download copies the title, text and date of the loaded note into the local database.
        await detail.Find("span.download").ClickAsync(new());
        var copy = Assert.Single(await Database.GetNotesAsync());
        Assert.Equal(("Feier", "Text zu Feier", "2026-12-24T00:00:00"), (copy.Title, copy.Notiz, copy.Date));

        // Trash opens a yes/no prompt, and the first button confirms, which deletes the note
        // online and returns to /notizen.
        await detail.Find("span.trash").ClickAsync(new());
        await detail.FindAll("div.YesNo button")[0].ClickAsync(new());

        Assert.Empty(await OnlineNotes(id));
        Assert.EndsWith("/notizen", Navigation.Uri);
    }

    /// <summary>
    /// A notes server that never answers, so a page stays loading.
    /// </summary>
    private sealed class SilentServer : HttpMessageHandler
    {
        /// <summary>
        /// The TaskCompletionSource is never completed, so every request hangs without throwing.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            new TaskCompletionSource<HttpResponseMessage>().Task;
    }

    [Fact]
    public async Task DownloadWhileTheNoteLoadsSavesNothing()
    {
        // Keeps the real base address, so the only difference is the missing answer.
        Services.AddSingleton(new HttpClient(new SilentServer()) { BaseAddress = Fixture.Server.ClientOptions.BaseAddress });

        var detail = Render<NotizenDetail>(p => p.Add(d => d.Id, 1));
        Assert.Contains("Loading...", detail.Markup);
        // Download is clicked while the note is still loading and must not save anything locally.
        await detail.Find("span.download").ClickAsync(new());

        Assert.Empty(await Database.GetNotesAsync());
    }

    [Fact]
    public async Task LocalDetailUploadsTheNote()
    {
        var (_, id) = await SignIn();
        var local = new Note { Title = "Hochladen", Notiz = "Lokal", Color = "#336699", Topic = "Merken" };
        await Database.SaveNoteAsync(local);

        var detail = Render<NotizenDetailLocal>(p => p.Add(d => d.Id, local.Id));
        detail.WaitForAssertion(() => Assert.Equal("Hochladen", detail.Find("h1").TextContent));
        // Upload sends the local note's title, color and topic to the signed-in user's account,
        // then returns to the list.
        await detail.Find("span.upload").ClickAsync(new());

        var online = Assert.Single(await OnlineNotes(id));
        Assert.Equal(("Hochladen", "#336699", "Merken"),
            (online.GetProperty("title").GetString(), online.GetProperty("color").GetString(), online.GetProperty("topic").GetString()));
        Assert.EndsWith("/notizen", Navigation.Uri);
    }

    [Fact]
    public async Task OnlineEditChangesShowOnDetail()
    {
        var (_, id) = await SignIn();
        var note = await AddOnlineNote(id, "Alt", "Info", "2026-12-24T00:00:00");

        var edit = Render<NotizenEdit>(p => p.Add(e => e.Id, note));
        // WaitForElement holds off until the loaded note has rendered its form.
        await edit.WaitForElement("input[type=text]").InputAsync("Neu");
        edit.Find("textarea").Input("Geändert");
        // The date input is cleared but the calendar box stays ticked, and the reopened form still
        // shows the old day.
        edit.Find("input[type=date]").Input("");
        await edit.Find("button.btn1").ClickAsync(new());
        var reopened = Render<NotizenEdit>(p => p.Add(e => e.Id, note));
        Assert.Equal("2026-12-24", reopened.WaitForElement("input[type=date]").GetAttribute("value"));

        // Saving navigated to the note's detail route, where the new title and text appear.
        Assert.EndsWith($"/notizen/{note}", Navigation.Uri);
        var detail = Render<NotizenDetail>(p => p.Add(d => d.Id, note));
        detail.WaitForAssertion(() => Assert.Equal("Neu", detail.Find("h1").TextContent));
        Assert.Contains("Geändert", detail.Find("p.fontDetail").TextContent);
    }

    [Fact]
    public async Task OnlineEditWithoutCalendarClearsTheDate()
    {
        var (_, id) = await SignIn();
        var note = await AddOnlineNote(id, "Termin", "Termin", "2026-12-24T00:00:00");

        var edit = Render<NotizenEdit>(p => p.Add(e => e.Id, note));
        // Unticking the calendar box and saving sends a null date to the server.
        await edit.WaitForElement("input[type=checkbox]").InputAsync(new ChangeEventArgs { Value = false });
        await edit.Find("button.btn1").ClickAsync(new());

        Assert.Equal(JsonValueKind.Null, Assert.Single(await OnlineNotes(id)).GetProperty("date").ValueKind);
        // Saving an undated note without touching the box keeps its date null, so every note ends
        // undated.
        var undated = await AddOnlineNote(id, "Ohne", "Info");
        var unchanged = Render<NotizenEdit>(p => p.Add(e => e.Id, undated));
        await unchanged.WaitForElement("button.btn1").ClickAsync(new());
        Assert.All(await OnlineNotes(id), n => Assert.Equal(JsonValueKind.Null, n.GetProperty("date").ValueKind));
    }

    [Fact]
    public async Task KalenderShowsOnlineNoteOnItsDay()
    {
        var (_, id) = await SignIn();
        // Every month has a day 15; the "s" format sends that day as a sortable timestamp with no
        // offset.
        var day = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 15);
        var note = await AddOnlineNote(id, "Feier", "Termin", day.ToString("s"), "#fff");

        var calendar = Render<Kalender>();
        // The calendar registers a resize callback through JS interop, and waiting for that call
        // lets the first render finish before a day is clicked.
        calendar.WaitForAssertion(() => Assert.NotEmpty(JSInterop.Invocations["registerResizeCallback"]));
        // Days from neighbouring months also show numbers, so excluding other-month picks exactly
        // one cell labelled 15.
        calendar.FindAll("div.calendar-day").Single(d => d.TextContent == "15" && !d.ClassList.Contains("other-month")).Click();

        calendar.WaitForAssertion(() => Assert.Single(calendar.FindAll($"a[href='/notizen/{note}']")));
    }
}
