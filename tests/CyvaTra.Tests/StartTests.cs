/*
 * Checks that the app starts and navigates correctly as a whole. It fetches the host page and its
 * scripts, styles and logo over HTTP from the app's own host. It walks every route through one
 * rendered Routes component inside MainLayout, and switches the top bar between login and logout.
 * A restarted AppFactory is used to test whether the stored user id survives, depending on the ab
 * flag.
 */
using Bunit;
using CyvaTra.Components;
using CyvaTra.Components.Layout;
using CyvaTra.Components.Pages;
using CyvaTra.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;

namespace CyvaTra.Tests;

public class StartTests : PageTest
{
    public StartTests(AppFixture fixture) : base(fixture)
    {
    }

    [Fact]
    public async Task HostPageServesItsScriptsStylesAndImages()
    {
        // Uses the app's own host rather than the notes server, so the real host page is served.
        var client = Fixture.App.CreateClient();

        var page = await client.GetStringAsync("/");
        foreach (var asset in new[] { "_framework/blazor.web.js", "js/app.js", "css/app.css" })
        {
            // Each asset must be referenced in quotes in the page and also return a success
            // status.
            Assert.Contains($"\"{asset}\"", page);
            Assert.True((await client.GetAsync("/" + asset)).IsSuccessStatusCode, asset);
        }
        Assert.True((await client.GetAsync("/images/jappslogo.svg")).IsSuccessStatusCode);
    }

    [Fact]
    public async Task EveryRouteOpensInsideMainLayout()
    {
        var note = new Note { Title = "Routennotiz", Notiz = "Text", Color = "#ffffff", Topic = "Info" };
        // Saving a local note gives the local detail and edit routes a real Id.
        await Database.SaveNoteAsync(note);
        var routes = new Dictionary<string, string>
        {
            ["/"] = "Lokale Notizen:",
            ["/login"] = "Angemeldet bleiben",
            ["/signup"] = "Passwort wiederholen",
            ["/notizen"] = "Themen:",
            ["/create"] = "Notiz Hinzufügen",
            ["/kalender"] = "calendar-days",
            ["/settings"] = "Settings",
            ["/info"] = "Was ist CyvaTra?",
            ["/faq"] = "Ist CyvaTra kostenlos",
            ["/profile"] = "Welcome to your new app.",
            [$"/notizen/local/{note.Id}"] = "Routennotiz",
            [$"/notizen/local/edit/{note.Id}"] = "Notiz Bearbeiten",
        };

        var cut = Render<Routes>();

        // All routes are visited in the same Routes instance, and each page must show its own text
        // alongside the logo and the signed-out top bar.
        foreach (var (route, text) in routes)
        {
            Navigation.NavigateTo(route);
            cut.WaitForAssertion(() =>
            {
                Assert.Contains(text, cut.Markup);
                Assert.Contains("images/jappslogo.svg", cut.Markup);
                Assert.Contains("Login / SignUp", cut.Markup);
            });
        }
    }

    [Fact]
    public void TopBarSwitchesBetweenLoginAndLogout()
    {
        var signedOut = Render<MainLayout>(p => p.Add(l => l.Body, (RenderFragment)(b => { })));
        signedOut.WaitForAssertion(() => Assert.Contains("Login / SignUp", signedOut.Markup));

        Preferences.Set("id", 4);
        var signedIn = Render<MainLayout>(p => p.Add(l => l.Body, (RenderFragment)(b => { })));
        signedIn.WaitForAssertion(() => Assert.Contains("Abmelden", signedIn.Markup));
        // Abmelden sets id to 0 rather than removing it, navigates to /login, and the same layout
        // switches back to Login / SignUp.
        signedIn.Find("p.abmeldenEffect").Click();

        Assert.Equal(0, Preferences.Get("id", -1));
        Assert.EndsWith("/login", Navigation.Uri);
        signedIn.WaitForAssertion(() => Assert.Contains("Login / SignUp", signedIn.Markup));
    }

    [Theory]
    [InlineData(false, 0)]
    [InlineData(true, 9)]
    public void StartHonoursStaySignedIn(bool stay, int idAfterStart)
    {
        Preferences.Set("ab", stay);
        Preferences.Set("id", 9);

        // Accessing Services starts the new app: with ab false the stored id becomes 0, and with
        // ab true it stays 9.
        using var restarted = new AppFactory(Fixture.Server.ClientOptions.BaseAddress);
        _ = restarted.Services;

        Assert.Equal(idAfterStart, Preferences.Get("id", -1));
    }

    [Fact]
    public void ProfileShowsWelcome()
    {
        var cut = Render<Profile>();

        Assert.Contains("Welcome to your new app.", cut.Markup);
    }
}
