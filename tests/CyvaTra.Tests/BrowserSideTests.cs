/*
 * Drives the layout, menu, home, settings, calendar, FAQ, info and create pages through bUnit with
 * the app fixture's services, and checks what ends up in Preferences, in SQLite and in the
 * navigation URI. Hotkeys are sent with PressKey, which calls the handler the page last passed to
 * keyListener.initialize, so a page has to be rendered before keys are pressed. Each test starts
 * from the cleared preferences and empty note tables that the PageTest constructor sets up. Tests
 * write preferences directly to set the state a page reads.
 */
using Bunit;
using CyvaTra.Components.Layout;
using CyvaTra.Components.Pages;
using CyvaTra.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;

namespace CyvaTra.Tests;

/// <summary>
/// Jobs that rest on js/app.js, the menu, hotkeys, settings, the calendar and the static pages.
/// </summary>
public class BrowserSideTests : PageTest
{
    public BrowserSideTests(AppFixture fixture) : base(fixture)
    {
    }

    /// <summary>
    /// Renders MainLayout with Home as its Body fragment, so a test sees the layout and the page
    /// together, as the router combines them.
    /// </summary>
    private IRenderedComponent<MainLayout> RenderLayoutWithHome() =>
        Render<MainLayout>(p => p.Add(l => l.Body, (RenderFragment)(b =>
        {
            b.OpenComponent<Home>(0);
            b.CloseComponent();
        })));

    [Fact]
    public void NavMenuOpensByLogoAndByHoverWhenEnabled()
    {
        var menu = Render<NavMenu>();
        // Nothing has been toggled yet, so the menu is closed and the Kalender link is absent.
        Assert.DoesNotContain("Kalender", menu.Markup);

        menu.Find("img").Click();
        // When open, the menu shows three nav-item entries, while its six anchors also include
        // info, faq and settings outside those entries. The home link's href is the empty string.
        Assert.Equal(new[] { "Home", "Notizen", "Kalender" }, menu.FindAll("div.nav-item a").Select(a => a.TextContent.Trim()));
        Assert.Equal(new[] { "", "notizen", "kalender", "info", "faq", "settings" }, menu.FindAll("a").Select(a => a.GetAttribute("href")));
        menu.Find("img").Click();
        Assert.Empty(menu.FindAll("div.nav-item"));

        menu.Find("div.flex-grow").MouseOver();
        Assert.Empty(menu.FindAll("div.nav-item"));
        // The hover checks SwitchPreference when it happens, not when the menu rendered: the same
        // hover opened nothing before this line and shows the three entries after it.
        Preferences.Set("SwitchPreference", true);
        menu.Find("div.flex-grow").MouseOver();
        Assert.Equal(3, menu.FindAll("div.nav-item").Count);
    }

    [Fact]
    public async Task HomeHotkeysOpenTheirPages()
    {
        Render<Home>();
        var keys = new Dictionary<string, string>
        {
            ["n"] = "/create", ["2"] = "/notizen", ["3"] = "/kalender", ["4"] = "/settings",
            ["5"] = "/info", ["6"] = "/faq", ["7"] = "/login", ["1"] = "/",
        };

        // In bUnit, navigating only changes the URI and leaves Home rendered, so Home's one key
        // listener handles every press in the loop. PressKey sends each key with Ctrl held.
        foreach (var (key, path) in keys)
        {
            await PressKey(key);
            // bUnit's base URI is the localhost root, so each expected path follows the host
            // directly.
            Assert.Equal("http://localhost" + path, Navigation.Uri);
        }
    }

    [Fact]
    public async Task ShortNoteHotkeySavesNoteForTodayShownOnHome()
    {
        var layout = RenderLayoutWithHome();
        // Ctrl + x is the short-note default that the reset test restores for sh_s. Pressing it
        // opens a form whose title field takes at most 100 characters.
        await PressKey("x");
        layout.WaitForAssertion(() => Assert.Contains("Kurznotiz:", layout.Markup));
        layout.Find("input[maxlength='100']").Input("Milch");
        // The counter shows the typed length against the limit: "Milch" has 5 characters, hence 5
        // / 100.
        layout.WaitForAssertion(() => Assert.Contains("5 / 100", layout.Markup));
        // The save button has type button, not submit, so a click saves through its own handler.
        // The Enter path through the form's submit is checked further down.
        Assert.Equal("button", layout.Find("form button.btn1").GetAttribute("type"));
        var before = Navigation.History.First();
        await layout.Find("form button.btn1").ClickAsync(new());
        // History.First() is no longer the same entry after the click, so saving navigated.
        Assert.NotSame(before, Navigation.History.First());

        var shortNote = Assert.Single(await Database.ShortGetNotesAsync());
        // The short note is stamped with DateTime.Today, which is today's date at midnight, not
        // the current time.
        Assert.Equal(("Milch", DateTime.Today), (shortNote.Title, shortNote.DateTime));
        // Enter in the field submits the form.
        await PressKey("x");
        await layout.WaitForElement("input[maxlength='100']").InputAsync("Brot");
        await layout.Find("form").SubmitAsync();
        Assert.Equal(2, (await Database.ShortGetNotesAsync()).Count);
        // Removes the second listed note and leaves the one that Home is expected to show in its
        // short-note box.
        await Database.ShortDeleteNoteAsync((await Database.ShortGetNotesAsync())[1]);
        var home = Render<Home>();
        home.WaitForAssertion(() => Assert.Contains("Milch", home.Find("div.w-shortNoteHome").TextContent));
        await home.Find("div.w-shortNoteHome span.trashRed").ClickAsync(new());
        Assert.Empty(await Database.ShortGetNotesAsync());
    }

    [Fact]
    public void SettingsSwitchesAndTopicAreStored()
    {
        var settings = Render<Einstellungen>();
        // With no preferences stored, the third switch already renders checked, so its default is
        // on and Change(true) keeps it on.
        Assert.True(settings.FindAll("input[type=checkbox]")[2].HasAttribute("checked"));
        for (var i = 0; i < 3; i++)
        {
            settings.FindAll("input[type=checkbox]")[i].Change(true);
        }
        settings.Find("select").Input("Info");

        // All three keys are read with false as the default, so reading true proves the switches
        // wrote them.
        Assert.True(Preferences.Get("SwitchPreference", false) && Preferences.Get("ab", false) && Preferences.Get("KurzNotiz-Home", false));
        Assert.Equal("Info", Preferences.Get("Home-Topic", ""));
    }

    [Fact]
    public async Task RecordedHotkeyIsStoredAndHomeObeysIt()
    {
        var settings = Render<Einstellungen>();
        settings.Find("div.group-hotkeys").Click();
        // Each keyboard button starts recording the key for one hotkey; the second button is
        // chosen first here.
        settings.FindAll("button.keyboard")[1].Click();
        await PressKey("2");
        // The 2 that was pressed has not been written to hk_1, which still reads as its default.
        Assert.Equal("Ctrl + 1", Preferences.Get("hk_1", "Ctrl + 1"));
        settings.FindAll("button.keyboard")[0].Click();
        await PressKey("b");
        // While a key is being recorded, hk_aktive is stored as false, which pauses the page's
        // hotkeys.
        Assert.False(Preferences.Get("hk_aktive", true));
        settings.Find("button.w-32").Click();

        // Saving stores the recorded Ctrl + b under hk_n and switches hotkeys back on.
        Assert.Equal(("Ctrl + b", true), (Preferences.Get("hk_n", ""), Preferences.Get("hk_aktive", false)));
        var reference = JSInterop.Invocations["keyListener.initialize"].Last().Arguments[0]!;
        await DisposeComponentsAsync();
        // The DotNetObjectReference handed to js/app.js was disposed along with the page. Reading
        // its Value through reflection wraps the resulting ObjectDisposedException in a
        // TargetInvocationException.
        Assert.Throws<System.Reflection.TargetInvocationException>(() => reference.GetType().GetProperty("Value")!.GetValue(reference));
        Render<Home>();
        await PressKey("b");
        // A fresh Home uses the stored hk_n, so Ctrl + b now opens the create page.
        Assert.EndsWith("/create", Navigation.Uri);
    }

    [Fact]
    public void HotkeyResetRestoresDefaults()
    {
        Preferences.Set("hk_n", "Ctrl + q");
        Preferences.Set("sh_s", "Ctrl + y");

        var settings = Render<Einstellungen>();
        settings.Find("div.group-hotkeys").Click();
        // The reset button writes the defaults back, Ctrl + n for hk_n and Ctrl + x for sh_s, and
        // the shown list updates without a new render.
        settings.Find("button.w-48").Click();

        Assert.Equal(("Ctrl + n", "Ctrl + x"), (Preferences.Get("hk_n", ""), Preferences.Get("sh_s", "")));
        Assert.Contains("Ctrl + x", settings.Markup);
    }

    [Fact]
    public async Task ResetAllClearsPreferencesAndKeepsNotes()
    {
        Preferences.Set("Home-Topic", "Info");
        await Database.SaveNoteAsync(new Note { Title = "Bleibt", Notiz = "Da", Color = "#ffffff" });

        var settings = Render<Einstellungen>();
        settings.Find("p.reset").Click();
        // The first YesNo button confirms. The reset clears Preferences but keeps the SQLite
        // notes, and the dialog closes.
        settings.FindAll("div.YesNo button")[0].Click();

        Assert.False(Preferences.ContainsKey("Home-Topic"));
        Assert.Single(await Database.GetNotesAsync());
        Assert.Empty(settings.FindAll("div.YesNo"));
    }

    [Fact]
    public void KalenderShowsSixWeeksAndChangesMonth()
    {
        var calendar = Render<Kalender>();
        // Waits until the page has registered its resize callback with JavaScript before the grid
        // is inspected.
        calendar.WaitForAssertion(() => Assert.NotEmpty(JSInterop.Invocations["registerResizeCallback"]));
        var month = DateTime.Today;

        // 42 cells make six rows of seven days, with days of the neighbouring months filling the
        // grid whatever the month's length.
        Assert.Equal(42, calendar.FindAll("div.calendar-day").Count);
        Assert.Equal(month.ToString("MMMM yyyy"), calendar.Find("div.calendar-header h2").TextContent);
        // Button 1 moves a month forward and button 0 a month back. From month M, one step forward
        // and two back end at M − 1, as the last check expects, with headers formatted as "MMMM
        // yyyy" in the current culture.
        calendar.FindAll("div.calendar-header button")[1].Click();
        calendar.WaitForAssertion(() => Assert.Equal(month.AddMonths(1).ToString("MMMM yyyy"), calendar.Find("div.calendar-header h2").TextContent));
        calendar.FindAll("div.calendar-header button")[0].Click();
        calendar.FindAll("div.calendar-header button")[0].Click();
        calendar.WaitForAssertion(() => Assert.Equal(month.AddMonths(-1).ToString("MMMM yyyy"), calendar.Find("div.calendar-header h2").TextContent));
    }

    [Fact]
    public async Task KalenderDayShowsItsNotesAndTakesShortNotes()
    {
        // In Loose mode an unset getWindowWidth call would answer 0, so the test fixes it at 1200
        // for the page's width-dependent rendering.
        JSInterop.Setup<int>("getWindowWidth").SetResult(1200);
        // Day 15 exists in every month, so the test works on any run date.
        var day = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 15);
        // The model's default colour is the three-digit "#fff".
        var note = new Note { Title = "Friseur", Notiz = "10 Uhr", Topic = "Termin", DateTime = day };
        await Database.SaveNoteAsync(note);
        await Database.ShortSaveNoteAsync(new ShortNote { Title = "Schirm", DateTime = day });

        var calendar = Render<Kalender>();
        calendar.WaitForAssertion(() => Assert.NotEmpty(JSInterop.Invocations["registerResizeCallback"]));
        calendar.WaitForAssertion(() => Assert.Contains("Kurznotiz für den heutigen Tag erstellen!", calendar.Find("span.btn1").TextContent));
        // Only the current month's 15 is clicked, because cells of neighbouring months carry the
        // other-month class.
        calendar.FindAll("div.calendar-day").Single(d => d.TextContent == "15" && !d.ClassList.Contains("other-month")).Click();
        calendar.WaitForAssertion(() => Assert.Single(calendar.FindAll($"a[href='/notizen/local/{note.Id}']")));
        Assert.Contains("Schirm", calendar.Find("div.shortNotes").TextContent);

        // With the 15th selected, the short-note form saves under that day rather than today, both
        // through the button and through submit.
        calendar.Find("span.btn1").Click();
        await calendar.WaitForElement("input[maxlength='100']").InputAsync("Brief");
        await calendar.Find("form button.btn1").ClickAsync(new());
        Assert.Contains(await Database.ShortGetNotesAsync(), n => n.Title == "Brief" && n.DateTime == day);
        calendar.Find("span.btn1").Click();
        await calendar.WaitForElement("input[maxlength='100']").InputAsync("Karte");
        await calendar.Find("form").SubmitAsync();
        Assert.Contains(await Database.ShortGetNotesAsync(), n => n.Title == "Karte" && n.DateTime == day);
        await Database.ShortDeleteNoteAsync((await Database.ShortGetNotesAsync()).Last());

        // The first trash icon in the day's list is expected to belong to Schirm, which leaves
        // Brief.
        await calendar.FindAll("div.shortNotes span.trashRed")[0].ClickAsync(new());
        Assert.Equal("Brief", Assert.Single(await Database.ShortGetNotesAsync()).Title);
    }

    [Fact]
    public void FaqAndInfoShowTheirTexts()
    {
        var faq = Render<FAQ>();
        var info = Render<Info>();

        // Each QA entry renders one h2, so five headings mean five entries.
        Assert.Equal(5, faq.FindAll("h2").Count);
        Assert.Contains("ZalmeVel ist vollumfänglich Kostenlos.", faq.Markup);
        Assert.Contains("Was ist CyvaTra?", info.Markup);
        Assert.Contains("App Version: first (Build 2)", info.Markup);
    }

    /// <summary>
    /// Records the kind of refresh a page asks for; bUnit's own NavigationManager always reloads.
    /// </summary>
    private sealed class RefreshRecorder : NavigationManager
    {
        /// <summary>
        /// Starts at the create page so AddNote sees a current URI; Initialize has to run before
        /// the manager is used.
        /// </summary>
        public RefreshRecorder() => Initialize("http://localhost/", "http://localhost/create");

        public bool? ForceReload { get; private set; }

        /// <summary>
        /// Stores the flag instead of reloading, so the test can check which kind of refresh was
        /// requested.
        /// </summary>
        public override void Refresh(bool forceReload = false) => ForceReload = forceReload;
    }

    [Fact]
    public void AddNoteResetReloadsWithEmptyTitleAndNote()
    {
        var navigation = new RefreshRecorder();
        // Registered before the first Render, so AddNote gets this recorder in place of bUnit's
        // manager.
        Services.AddSingleton<NavigationManager>(navigation);
        Preferences.Set("AddNote-Title", "Alt");
        Preferences.Set("AddNote-Note", "Alter Text");
        var create = Render<AddNote>();
        Assert.Equal("Alt", create.Find("input[type=text]").GetAttribute("value"));

        // The reset link asks for a forced reload and clears both drafts, so a fresh AddNote
        // renders its fields empty.
        create.Find("p.cursor-pointer").Click();

        Assert.True(navigation.ForceReload);
        var reloaded = Render<AddNote>();
        Assert.Equal(("", ""), (reloaded.Find("input[type=text]").GetAttribute("value"), reloaded.Find("textarea").GetAttribute("value")));
    }
}
