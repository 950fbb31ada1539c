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
/// The app as Program wires it, with its SQLite file in a temporary folder.
/// </summary>
public sealed class AppFactory : WebApplicationFactory<Program>
{
    public string DatabasePath { get; } = Path.Combine(Path.GetTempPath(), $"cyvatra-{Guid.NewGuid():N}.db3");

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("DatabasePath", DatabasePath);
    }
}

public sealed class AppFixture : IDisposable
{
    public AppFactory App { get; } = new();

    public void Dispose() => App.Dispose();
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
        Preferences.Clear();
        Services.AddFallbackServiceProvider(fixture.App.Services.CreateScope().ServiceProvider);
        JSInterop.Mode = JSRuntimeMode.Loose;
        Database.DeleteAllNotesAsync().Wait();
        Database.ShortDeleteAllNotesAsync().Wait();
    }

    protected AppFixture Fixture { get; }

    protected DatabaseService Database => Fixture.App.Services.GetRequiredService<DatabaseService>();

    protected BunitNavigationManager Navigation => Services.GetRequiredService<BunitNavigationManager>();
}
