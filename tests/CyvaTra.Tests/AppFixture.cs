using System.Text.Json;
using Bunit;
using CyvaTra.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;

// Preferences are one global store, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyvaTra.Tests;

/// <summary>
/// The notes server stand-in on a free port of this machine.
/// </summary>
public sealed class NotesServer : WebApplicationFactory<NotesApi.Program>
{
    public NotesServer()
    {
        UseKestrel(0);
        StartServer();
    }
}

/// <summary>
/// The app as Program wires it, with its SQLite file in a temporary folder, talking to the given
/// notes server.
/// </summary>
public sealed class AppFactory(Uri apiBaseAddress) : WebApplicationFactory<Program>
{
    public string DatabasePath { get; } = Path.Combine(Path.GetTempPath(), $"cyvatra-{Guid.NewGuid():N}.db3");

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("DatabasePath", DatabasePath);
        builder.UseSetting("ApiBaseAddress", apiBaseAddress.ToString());
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        File.Delete(DatabasePath);
    }
}

public sealed class AppFixture : IDisposable
{
    public AppFixture()
    {
        App = new AppFactory(Server.ClientOptions.BaseAddress);
    }

    public NotesServer Server { get; } = new();

    public AppFactory App { get; }

    public void Dispose()
    {
        App.Dispose();
        Server.Dispose();
    }
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture>
{
}

/// <summary>
/// Renders pages with the services the program registers; bUnit adds its own NavigationManager
/// and JS runtime. Each test starts with no preferences and no local notes.
/// </summary>
[Collection("app")]
public abstract class PageTest : BunitContext
{
    protected PageTest(AppFixture fixture)
    {
        Fixture = fixture;
        // Pages wait on the notes server and SQLite; a cold first request can take over a second.
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        Preferences.Clear();
        var app = fixture.App.Services.CreateScope().ServiceProvider;
        Services.AddFallbackServiceProvider(app);
        // bUnit registers a placeholder HttpClient, which would hide the one Program registers.
        Services.AddSingleton(app.GetRequiredService<HttpClient>());
        JSInterop.Mode = JSRuntimeMode.Loose;
        Database.DeleteAllNotesAsync().Wait();
        Database.ShortDeleteAllNotesAsync().Wait();
    }

    protected AppFixture Fixture { get; }

    protected DatabaseService Database => Fixture.App.Services.GetRequiredService<DatabaseService>();

    protected BunitNavigationManager Navigation => Services.GetRequiredService<BunitNavigationManager>();

    /// <summary>
    /// Sends a key press as js/app.js does: to the reference most recently given to
    /// keyListener.initialize, with the same JSON body.
    /// </summary>
    protected Task PressKey(string key, bool ctrl = true)
    {
        var reference = JSInterop.Invocations["keyListener.initialize"].Last().Arguments[0]!;
        var handler = reference.GetType().GetProperty("Value")!.GetValue(reference)!;
        var onKeyPressed = handler.GetType().GetMethod("OnKeyPressed")!;
        var args = JsonSerializer.Deserialize(JsonSerializer.Serialize(new { ctrl, shift = false, alt = false, key }),
            onKeyPressed.GetParameters()[0].ParameterType, JsonSerializerOptions.Web);
        return Renderer.Dispatcher.InvokeAsync(() => onKeyPressed.Invoke(handler, [args]));
    }
}
