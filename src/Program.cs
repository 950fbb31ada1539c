using CyvaTra.Components;
using CyvaTra.Services;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

// The start, in place of MAUI's MauiProgram: hosts the same components in ASP.NET Core.
var builder = WebApplication.CreateBuilder(args);

builder.Services.AddRazorComponents().AddInteractiveServerComponents();

// The pages [Inject] these. The SQLite file and the server address come from appsettings.json.
builder.Services.AddSingleton(sp => new DatabaseService(
    Path.Combine(sp.GetRequiredService<IWebHostEnvironment>().ContentRootPath, sp.GetRequiredService<IConfiguration>()["DatabasePath"]!)));
builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(sp.GetRequiredService<IConfiguration>()["ApiBaseAddress"]!) });
builder.Services.AddSingleton(Connectivity.Current);

var app = builder.Build();

// "Angemeldet bleiben" off: every start begins signed out.
if (!Preferences.Get("ab", true))
{
    Preferences.Set("id", 0);
}

app.MapStaticAssets();
app.UseAntiforgery();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();

public partial class Program
{
}
