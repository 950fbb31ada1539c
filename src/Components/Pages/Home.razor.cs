/*
 * Builds the start page by hand in BuildRenderTree: a greeting, a row of buttons, today's short
 * notes, notes loaded from a web API and notes from the local database, with both note lists drawn
 * as coloured cards. OnInitializedAsync runs FetchNotes, which fills the three lists, works out
 * each card's date and text brightness and sets the empty-state flags. It then builds the greeting
 * and only after that starts tracking network access. Rendering only reads these fields; the
 * reload button, short-note deletion and connectivity events change them and cause a new render.
 * After the first render a keyboard handler object is passed to JavaScript so that hotkeys stored
 * in preferences can navigate, and Dispose releases it along with the connectivity subscription.
 */
using CyvaTra.Models;
using CyvaTra.Services;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace CyvaTra.Components.Pages;

/// <summary>
/// The route and the render tree are both set in code; the injected services below are assigned
/// when the component is created, before OnInitializedAsync runs.
/// </summary>
[Route("/")]
public class Home: ComponentBase, IDisposable
{
    [Inject]
    private DatabaseService? Database { get; set; }
    [Inject]
    private IConnectivity Connectivity { get; set; }
    [Inject]
    private NavigationManager Navigation { get; set; }
    [Inject]
    private IJSRuntime JSRuntime { get; set; }
    [Inject]
    private HttpClient Http { get; set; }

    /// <summary>
    /// Greeting shown in the page heading; empty until getBegrüssung sets it after the notes have
    /// been fetched.
    /// </summary>
    private string statusMessage = "";
    /// <summary>
    /// Filled by TryGetUsername; getBegrüssung puts a space in front of a non-empty name so it can
    /// follow the greeting words directly.
    /// </summary>
    private string username = "";

    /// <summary>
    /// Null until FetchNotes sets them, which is why the render code checks for null before use.
    /// </summary>
    private List<NoteClass> notes;
    private List<Note> localNotes;
    private List<ShortNote> shortNotes;
    /// <summary>
    /// True while FetchNotes runs; when connected and logged in, the online section shows a loading
    /// line instead of cards during that time.
    /// </summary>
    private bool loading;
    /// <summary>
    /// Stays false until the end of OnInitializedAsync, so any render before that shows the offline
    /// icon and message.
    /// </summary>
    private bool isConnected;
    /// <summary>
    /// Set by FetchNotes when no note in the list matches the Home-Topic preference (for Alle, when
    /// the list is empty); they drive the empty hints.
    /// </summary>
    private bool noOnlineNotes;
    private bool noLocalNotes;
    /// <summary>
    /// User id from preferences; 0 means no login, and the online section then shows the login
    /// link.
    /// </summary>
    private int id;
    /// <summary>
    /// Created on the first render and disposed in Dispose; it keeps the KeyboardHandler reachable
    /// from JavaScript.
    /// </summary>
    private DotNetObjectReference<KeyboardHandler> _dotNetRef;

    /// <summary>
    /// Sequence numbers are fixed per source position so the diff can match elements between
    /// renders; reusing a number inside a loop is allowed, and note cards are wrapped in regions
    /// because RenderNoteCard starts its own numbering at 0.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // This outer div stays open until the last CloseElement of the method, so every section
        // below is its child.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex flex-col items-center text-white home");
        builder.OpenElement(2, "h1");
        builder.AddAttribute(3, "class", "text-4xl m-0 mb-8 mtResp");
        builder.AddAttribute(4, "style", "width: 75%");
        builder.AddContent(5, statusMessage);
        builder.CloseElement();
        builder.AddMarkupContent(6, "<div class=\"absolute top-16 right-0 m-6\"><a class=\"btn2\" href=\"/create\"><span class=\"rotating-icon\">+</span></a></div>");

        // Neu laden
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "absolute top-16 right-16 m-6");
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "btn2");
        builder.AddAttribute(11, "style", "padding-left: 0.36em; padding-right: 0.31em;");
        // As an event callback, FetchNotes causes one render when it first awaits, showing the
        // loading state, and another when it finishes.
        builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FetchNotes));
        builder.AddMarkupContent(13, "<span class=\" reload rotating-icon\"></span>");
        builder.CloseElement();
        builder.CloseElement();

        if (!isConnected)
        {
            builder.AddMarkupContent(14, "<div class=\"absolute top-16 right-32 m-6\"><span class=\"btn3\" style=\"padding-left: 0.2em; padding-right: 0.2em;\" href=\"/create\"><span class=\"noInternetIcon\"></span></span></div>");
        }

        // Kurz Notizen von heute
        if (Preferences.Get("KurzNotiz-Home", true) && shortNotes != null && shortNotes.Any())
        {
            // The heading appears whenever the list is non-empty and the KurzNotiz-Home preference
            // (default true) is on; FetchNotes and DeleteShortNote have already cut the list to
            // today's notes.
            builder.AddMarkupContent(15, "<h2 class=\"text-2xl m-0 mt-2 mb-2 w-full text-center\">Kurz Notizen:</h2>");
            foreach (var shortNote in shortNotes)
            {
                // Equality with DateTime.Today holds only when the stored value is exactly today
                // at midnight, so a stored time of day other than 00:00 hides the note.
                if (shortNote.DateTime == DateTime.Today)
                {
                    builder.OpenElement(16, "div");
                    builder.AddAttribute(17, "class", "h-fit bg-white text-black p-2 rounded-sm text-md mb-2 flex justify-between w-shortNoteHome");
                    builder.AddContent(18, shortNote.Title);
                    builder.OpenElement(19, "span");
                    builder.AddAttribute(20, "class", "trashRed cursor-pointer");
                    // Each loop pass has its own shortNote variable, so every delete icon deletes
                    // the note it was rendered next to.
                    builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteShortNote(shortNote)));
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
        }

        // Online Notizen
        builder.AddMarkupContent(22, "<h2 class=\"text-2xl m-0 mt-2 mb-2 w-full text-center\">Online Notizen:</h2>");
        // Order of cases: offline shows the no-network message, connected with id 0 shows the
        // login link, and a logged-in user sees either the loading line or the cards.
        if (isConnected)
        {
            if (id != 0)
            {
                if (loading)
                {
                    builder.AddMarkupContent(23, "<p>Loading...</p>");
                }
                else if (notes != null && notes.Any())
                {
                    builder.OpenElement(24, "div");
                    builder.AddAttribute(25, "class", "w-full h-full flex flex-wrap justify-center");
                    foreach (var note in notes)
                    {
                        // Home-Topic defaults to Wichtig. With Alle, every online note is shown in
                        // full, at 20px above 200 characters and 25px otherwise; any other value
                        // shows only notes of that topic, shortened by ShortenNote.
                        if (Preferences.Get("Home-Topic", "Wichtig") == "Alle")
                        {
                            builder.OpenRegion(26);
                            RenderNoteCard(builder, $"/notizen/{note.Id}", note.Title, note.Color, note.brightness, note.Topic, note.Date, note.DateTime,
                                note.Note.Split('\n'), note.Note.Length > 200 ? "20px" : "25px");
                            builder.CloseRegion();
                        }
                        else if (note.Topic == Preferences.Get("Home-Topic", "Wichtig"))
                        {
                            var (lines, fontSize) = ShortenNote(note.Note);
                            builder.OpenRegion(27);
                            RenderNoteCard(builder, $"/notizen/{note.Id}", note.Title, note.Color, note.brightness, note.Topic, note.Date, note.DateTime,
                                lines, fontSize);
                            builder.CloseRegion();
                        }
                    }
                    builder.CloseElement();
                }
                // Placeholder notes from a failed request have no topic, so with a topic other
                // than Alle this hint appears next to an error.
                if (noOnlineNotes)
                {
                    builder.AddMarkupContent(28, "<p class=\"p-2 px-4 rounded-sm bg-akzent\">Keine Online Wichtige Notizen</p>");
                }
            }
            else
            {
                // Shown only when connected and no user id is stored.
                builder.AddMarkupContent(29, "<a href=\"/login\" class=\"p-2 px-4 rounded-sm bg-akzent text-Text-Dunkel cursor-pointer\">Anmelden, um Online Notizen anzuzeigen.</a>");
            }
        }
        else
        {
            builder.AddMarkupContent(30, "<div class=\"w-full h-full flex flex-col justify-center items-center\"><span class=\"noInternet\"></span><p class=\"mlResp\">Gerät ist nicht mit einem Netzwerk verbunden</p></div>");
        }

        // Lokale Notizen
        builder.AddMarkupContent(31, "<h2 class=\"text-2xl m-0 mt-4 mb-2 w-full text-center\">Lokale Notizen:</h2>");
        // Local notes do not depend on connectivity or login and show their full text without
        // ShortenNote.
        if (localNotes != null && localNotes.Any())
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "w-full h-full flex flex-wrap justify-center");
            foreach (var note in localNotes)
            {
                if (Preferences.Get("Home-Topic", "Wichtig") == "Alle")
                {
                    builder.OpenRegion(34);
                    RenderNoteCard(builder, $"/notizen/local/{note.Id}", note.Title, note.Color, note.brightness, note.Topic, note.Date, note.DateTime,
                        note.Notiz.Split('\n'), note.Notiz.Length > 200 ? "20px" : "25px");
                    builder.CloseRegion();
                }
                if (note.Topic == Preferences.Get("Home-Topic", "Wichtig"))
                {
                    builder.OpenRegion(35);
                    RenderNoteCard(builder, $"/notizen/local/{note.Id}", note.Title, note.Color, note.brightness, note.Topic, note.Date, note.DateTime,
                        note.Notiz.Split('\n'), note.Notiz.Length > 200 ? "20px" : "25px");
                    builder.CloseRegion();
                }
            }
            builder.CloseElement();
        }
        if (noLocalNotes)
        {
            builder.AddMarkupContent(36, "<p class=\"p-2 px-4 rounded-sm bg-akzent text-Text-Dunkel\">Keine Lokale Wichtige Notizen</p>");
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Draws one note as a link to href holding a date badge, a coloured card with title and topic
    /// icon, a rule and the text lines. Below brightness 0.4 the card counts as dark and gets white
    /// text, a white rule and an inverted icon; for example pure red, at 0.2126, is dark, and pure
    /// green, at 0.7152, is light.
    /// </summary>
    private static void RenderNoteCard(RenderTreeBuilder builder, string href, string title, string color, double brightness,
        string topic, string? date, DateTime dateTime, IEnumerable<string> lines, string fontSize)
    {
        var dark = brightness < 0.4;

        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "href", href);
        builder.AddAttribute(2, "class", "relative");
        // A note dated today gets a fixed Heute badge, other dated notes show DateTime in the
        // current culture's short date format, and a null Date gives no badge.
        if (dateTime == DateTime.Today)
        {
            builder.AddMarkupContent(3, "<div class=\"absolute m-1 rounded-3xl h-6 w-fit px-5 text-black font-bold text-sm flex items-center bg-heute\"><p>Heute</p></div>");
        }
        else if (date != null)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "absolute m-1 rounded-3xl h-6 w-fit px-5 text-black font-bold text-sm flex items-center bg-heute");
            builder.OpenElement(6, "p");
            builder.AddContent(7, dateTime.ToString("d"));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(8, "div");
        // The note's Color string is used directly as the CSS background colour.
        builder.AddAttribute(9, "style", "background-color: " + color + "; color: " + (dark ? "white" : "black") + ";");
        builder.AddAttribute(10, "class", "border border-t-2 border-gray-300 rounded-2xl m-1 homeNote");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "flex flex-row items-center");
        builder.OpenElement(13, "h1");
        builder.AddAttribute(14, "class", "text-left font-bold text-4xl px-1 pt-1 m-0 break-words grow ml-2");
        // A title of 15 characters or more keeps its first 15 characters followed by "...", so a
        // 20-character title shows 15 characters plus the ellipsis.
        builder.AddContent(15, title.Length >= 15 ? title.Substring(0, 15) + "..." : title);
        builder.CloseElement();
        builder.AddMarkupContent(16, "<div class=\"flex-grow\"></div>");
        builder.OpenElement(17, "p");
        builder.AddAttribute(18, "class", "text-4xl m-2  pt-4");
        builder.OpenElement(19, "span");
        builder.AddAttribute(20, "style", "filter: " + (dark ? "invert(1)" : "none") + ";");
        builder.AddAttribute(21, "class", TopicIcon(topic));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(22, "hr");
        builder.AddAttribute(23, "class", "border-t-1");
        builder.AddAttribute(24, "style", "border-color: " + (dark ? "white" : "black") + ";");
        builder.CloseElement();

        builder.OpenElement(25, "p");
        builder.AddAttribute(26, "class", "p-1 break-words");
        builder.AddAttribute(27, "style", "font-size: " + fontSize + ";");
        // Each line gets its own span ending in a br, which keeps the note's line breaks;
        // AddContent encodes text, so markup inside a note appears as plain text.
        foreach (var line in lines)
        {
            builder.OpenElement(28, "span");
            builder.AddContent(29, line);
            builder.AddMarkupContent(30, "<br>");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Maps the five known topic names to icon classes; any other topic, null included, falls
    /// through to the sticky-note icon.
    /// </summary>
    private static string TopicIcon(string topic) => topic switch
    {
        "Wichtig" => "bi notification-important",
        "Einfach eine Notiz" => "bi notes",
        "Info" => "bi info-circle",
        "Termin" => "bi date-range",
        "Merken" => "bi remember-me",
        _ => "bi sticky-note"
    };

    // Kürzt eine Notiz auf höchstens 15 Zeilen bzw. 300 Zeichen und wählt die Schriftgröße
    private static (List<string> Lines, string FontSize) ShortenNote(string text)
    {
        const int maxLines = 15;
        const int maxChars = 300;

        // An empty text still gives one empty line; each kept line adds its length plus one for
        // its newline to usedChars.
        var allLines = text.Split('\n');
        var shownLines = new List<string>();
        var usedChars = 0;

        foreach (var line in allLines)
        {
            // Once usedChars reaches 300, no further line is shown, even a short one.
            if (shownLines.Count >= maxLines || usedChars >= maxChars)
            {
                break;
            }
            // remaining is at least 1 here because the check above stops the loop as soon as
            // usedChars reaches 300.
            var remaining = maxChars - usedChars;
            if (line.Length > remaining)
            {
                // The line that crosses the limit is cut to exactly the remaining characters and
                // marked with "...". Example: three 100-character lines keep two whole lines
                // (usedChars 202), then the third is cut to 98 characters.
                shownLines.Add(line.Substring(0, remaining) + "...");
                break;
            }
            shownLines.Add(line);
            usedChars += line.Length + 1;
        }

        // Short texts (at most 200 characters and 8 lines) get 20px. Longer ones get 15px if they
        // have more than 15 lines or more than 200 counted characters were kept, else 17px. Three
        // 100-character lines (length 302, usedChars 202) give 15px; ten 10-character lines
        // (length 109, 10 lines, usedChars 110) give 17px.
        var fontSize = text.Length > 200 || allLines.Length > 8
            ? (allLines.Length > 15 || usedChars > 200 ? "15px" : "17px")
            : "20px";

        return (shownLines, fontSize);
    }

    /// <summary>
    /// Notes and greeting are awaited before isConnected is read and the event subscribed, so the
    /// page shows the offline state until then, and a connectivity change during that time does not
    /// reach the handler.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await FetchNotes();
        await getBegrüssung();
        isConnected = Connectivity.NetworkAccess == NetworkAccess.Internet;
        Connectivity.ConnectivityChanged += OnConnectivityChanged;
    }

    /// <summary>
    /// Passed to JavaScript through a DotNetObjectReference; its JSInvokable method forwards the
    /// key data it receives to the callback given at construction, here HandleHotkey.
    /// </summary>
    private class KeyboardHandler
    {
        private readonly Action<KeyboardEventArgs> _callback;

        public KeyboardHandler(Action<KeyboardEventArgs> callback)
        {
            _callback = callback;
        }

        [JSInvokable]
        public void OnKeyPressed(KeyboardEventArgs args)
        {
            _callback(args);
        }
    }

    /// <summary>
    /// Inside Home this nested type shadows the Blazor KeyboardEventArgs; Key defaults to empty, so
    /// a missing key adds no part to the hotkey string.
    /// </summary>
    private class KeyboardEventArgs
    {
        public bool Ctrl { get; set; }
        public bool Shift { get; set; }
        public bool Alt { get; set; }
        public string Key { get; set; } = string.Empty;
    }

    /// <summary>
    /// Turns the pressed combination into a string such as "Ctrl + 2" and looks it up among the
    /// hotkey fields; with the defaults, Ctrl + 2 goes to /notizen. The lookup is ordinal and
    /// case-sensitive, so "Ctrl + N" does not match "Ctrl + n".
    /// </summary>
    private void HandleHotkey(KeyboardEventArgs args)
    {
        var keyString = ConvertKeyToString(args);
        // Both dictionaries are built with Add, so two hotkey preferences holding the same string
        // make building them throw ArgumentException. Navigation and the toggle run only while
        // hk_aktive (default true) is on.
        if (
            new Dictionary<string, string>
            {
                {hk_n, "/create"},
                {hk_1, "/"},
                {hk_2, "/notizen"},
                {hk_3, "/kalender"},
                {hk_4, "/settings"},
                {hk_5, "/info"},
                {hk_6, "/faq"},
                {hk_7, "/login"},
            }.ContainsKey(keyString) && Preferences.Get("hk_aktive", true)
        )
        {
            Navigation.NavigateTo(
                new Dictionary<string, string>
                {
                    {hk_n, "/create"},
                    {hk_1, "/"},
                    {hk_2, "/notizen"},
                    {hk_3, "/kalender"},
                    {hk_4, "/settings"},
                    {hk_5, "/info"},
                    {hk_6, "/faq"},
                    {hk_7, "/login"},
                }[keyString]
            );
        }
        else if (keyString == sh_s && Preferences.Get("hk_aktive", true))
        {
            // Flips the stored shortNotesShow flag, then refreshes the current route.
            var shortNotesShow = Preferences.Get("shortNotesShow", false);
            Preferences.Set("shortNotesShow", !shortNotesShow);
            Navigation.Refresh();
        }
        else
        {
            _message = "Unbekannter Hotkey: " + keyString;
        }
        StateHasChanged();
    }

    /// <summary>
    /// Modifiers always come in the order Ctrl, Shift, Alt before the key, joined by " + ": Ctrl
    /// and Shift with key s give "Ctrl + Shift + s". With an empty Key only the modifiers remain,
    /// and with nothing set the result is an empty string.
    /// </summary>
    private string ConvertKeyToString(KeyboardEventArgs args)
    {
        var parts = new List<string>();
        if (args.Ctrl) parts.Add("Ctrl");
        if (args.Shift) parts.Add("Shift");
        if (args.Alt) parts.Add("Alt");
        if (!string.IsNullOrEmpty(args.Key)) parts.Add(args.Key);
        // Kombiniere alle Teile, um den Ausdruck zu erstellen
        return string.Join(" + ", parts);
    }

    private string _message = "Drücke eine Taste!";
    /// <summary>
    /// Hotkey strings are read from preferences once, when the instance is created, so later
    /// changes apply to the next Home instance; they must match ConvertKeyToString's output
    /// exactly.
    /// </summary>
    private string hk_n = Preferences.Get("hk_n", "Ctrl + n");
    private string hk_1 = Preferences.Get("hk_1", "Ctrl + 1");
    private string hk_2 = Preferences.Get("hk_2", "Ctrl + 2");
    private string hk_3 = Preferences.Get("hk_3", "Ctrl + 3");
    private string hk_4 = Preferences.Get("hk_4", "Ctrl + 4");
    private string hk_5 = Preferences.Get("hk_5", "Ctrl + 5");
    private string hk_6 = Preferences.Get("hk_6", "Ctrl + 6");
    private string hk_7 = Preferences.Get("hk_7", "Ctrl + 7");
    private string sh_s = Preferences.Get("sh_s", "Ctrl + x");

    /// <summary>
    /// _dotNetRef is null if the component goes away before its first render; removing the handler
    /// stops the Connectivity service from keeping this instance alive.
    /// </summary>
    public void Dispose()
    {
        _dotNetRef?.Dispose();
        Connectivity.ConnectivityChanged -= OnConnectivityChanged;
    }

    /// <summary>
    /// JS interop is done after rendering, and only on the first render, so each instance creates
    /// one reference, which Dispose releases.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // DotNetObjectReference erstellen und JS-Funktions-Callback registrieren
            _dotNetRef = DotNetObjectReference.Create(new KeyboardHandler(HandleHotkey));
            await JSRuntime.InvokeVoidAsync("keyListener.initialize", _dotNetRef);
        }
    }
    private static (int R, int G, int B) HexToRgb(string hex)
    {
        // Entferne alle Zeichen außer der eigentlichen Farbe
        if (hex.StartsWith("#"))
        {
            hex = hex.Substring(1);
        }

        // Kurzform mit drei Ziffern auf sechs erweitern, "fff" wird "ffffff"
        if (hex.Length == 3)
        {
            // Each of the three digits is doubled: "#fa0" becomes "ffaa00", which gives (255, 170,
            // 0).
            hex = string.Concat(hex.Select(c => new string(c, 2)));
        }

        if (hex.Length != 6)
        {
            // Any other length, such as "#abcd" or an empty string, ends here; non-hex characters
            // make int.Parse below throw FormatException.
            throw new ArgumentException("Hex-Farbwert muss 6 Zeichen lang sein.");
        }

        // Konvertiere die Hex-Zeichen in RGB-Werte
        int r = int.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        int g = int.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        int b = int.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);

        return (r, g, b);
    }
    /// <summary>
    /// Weights sum to 1, so white gives 1.0 and black 0.0; #808080 gives about 0.502 in every
    /// channel and overall, a light card.
    /// </summary>
    private static double CalculateBrightness(int r, int g, int b)
    {
        // Normalisiere RGB-Werte auf Bereich [0, 1]
        double rNorm = r / 255.0;
        double gNorm = g / 255.0;
        double bNorm = b / 255.0;

        // Berechne Helligkeit mit dem ITU-R BT.709 Standard
        return 0.2126 * rNorm + 0.7152 * gNorm + 0.0722 * bNorm;
    }

    /// <summary>
    /// Refreshes all data the page shows, in a fixed order: local notes, online notes, empty flags,
    /// then today's short notes, with loading true in between.
    /// </summary>
    private async Task FetchNotes()
    {
        loading = true;
        // Local notes are prepared before the online request, so they are filled in even when that
        // request fails.
        localNotes = await Database.GetNotesAsync();

        foreach (var note in localNotes)
        {
            if (note.Date != null)
            {
                // RoundtripKind keeps the kind an ISO string carries; for example a trailing Z
                // gives a UTC value.
                DateTime dateTime = DateTime.Parse(note.Date, null, System.Globalization.DateTimeStyles.RoundtripKind);

                note.DateTime = dateTime;
            }
            var (r, g, b) = HexToRgb(note.Color);
            note.brightness = CalculateBrightness(r, g, b);
        }

        // Re-read on every fetch; the request is sent even when id is 0 or the device is offline,
        // and any failure becomes a placeholder note.
        id = Preferences.Get("id", 0);
        try
        {
            // Body is the JSON object {"Id": id}; the relative path is resolved against Http's
            // BaseAddress.
            var request = new HttpRequestMessage(HttpMethod.Post, "api/ZalmeVel/CyvaTra/getAllNotes")
            {
                Content = new StringContent(JsonSerializer.Serialize(new { Id = id }))
            };
            request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            var response = await Http.SendAsync(request);

            if (response.IsSuccessStatusCode)
            {
                // ReadFromJsonAsync uses web defaults, so property names match case-insensitively;
                // a null body or missing Data gives an empty list.
                var responseData = await response.Content.ReadFromJsonAsync<ResponseData>();
                notes = responseData?.Data ?? new List<NoteClass>();
                foreach (var note in notes)
                {
                    if (note.Date != null)
                    {
                        DateTime dateTime = DateTime.Parse(note.Date, null, System.Globalization.DateTimeStyles.RoundtripKind);

                        note.DateTime = dateTime;
                    }
                    var (r, g, b) = HexToRgb(note.Color);
                    note.brightness = CalculateBrightness(r, g, b);
                }
            }
            else
            {
                // Both failure paths replace the list with one placeholder note that has no topic,
                // date or computed brightness, so it renders black with white text and only
                // appears when the topic preference is Alle.
                notes = new List<NoteClass> { new NoteClass { Title = "Error", Note = response.ReasonPhrase ?? "Unknown error" } };
            }
        }
        catch (Exception ex)
        {
            notes = new List<NoteClass> { new NoteClass { Title = "Exception", Note = ex.Message } };
        }
    // The empty-state hints follow the topic that the lists above show; "Alle" shows every note.
    noOnlineNotes = true;
    foreach (var note in notes)
    {
        if (note.Topic == Preferences.Get("Home-Topic", "Wichtig") || Preferences.Get("Home-Topic", "Wichtig") == "Alle")
        {
            noOnlineNotes = false;
        }
    }
    noLocalNotes = true;
    foreach (var note in localNotes)
    {
        if (note.Topic == Preferences.Get("Home-Topic", "Wichtig") || Preferences.Get("Home-Topic", "Wichtig") == "Alle")
        {
            noLocalNotes = false;
        }
    }

    // Notes from other days are dropped only from the in-memory list, not from the database; they
    // are collected first because removing from a List while enumerating it throws
    // InvalidOperationException.
    shortNotes = await Database.ShortGetNotesAsync();
    var deleteShortNotesList = new List<ShortNote>();
    foreach (var note in shortNotes)
    {
        if (note.DateTime != DateTime.Today)
        {
            deleteShortNotesList.Add(note);
        }
    }
    foreach (var note in deleteShortNotesList)
    {
        shortNotes.Remove(note);
    }

    loading = false;
}
    /// <summary>
    /// Asks the server for the name belonging to the stored id; a successful reply with a body sets
    /// username, a non-success status keeps the previous value, and an exception clears it.
    /// </summary>
    private async Task TryGetUsername()
    {
        var request = new
        {
            Id = Preferences.Get("id", 0)
        };

        try
        {
            var message = new HttpRequestMessage(HttpMethod.Post, "api/auth/getUsername")
            {
                Content = new StringContent(JsonSerializer.Serialize(request))
            };
            message.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            var response = await Http.SendAsync(message);

            if (response.IsSuccessStatusCode)
            {
                var responseData = await response.Content.ReadFromJsonAsync<ResponseDataUserId>();

                if (responseData != null)
                {
                    username = responseData.username;
                }
            }
        }
        catch (Exception)
        {
            username = "";
        }
    }
    /// <summary>
    /// Picks a greeting by local hour: 6–11 morning, 12–17 day, 18–21 evening, 22–5 night; for
    /// example 21:59 is evening and 22:00 is night.
    /// </summary>
    private async Task getBegrüssung()
    {
        await TryGetUsername();
        if (username != "")
        {
            // The leading space separates the name from the word before it; without a name the
            // text reads "Guten Morgen!".
            username = " " + username;
        }
        var currentTime = DateTime.Now;

        if (currentTime.Hour >= 6 && currentTime.Hour < 12)
        {
            statusMessage = $"Guten Morgen{username}! Erstelle die erste Notiz des Tages!";
        }
        else if (currentTime.Hour >= 12 && currentTime.Hour < 18)
        {
            statusMessage = $"Guten Tag{username}! Arbeite deine Notizen ab!";
        }
        else if (currentTime.Hour >= 18 && currentTime.Hour < 22)
        {
            statusMessage = $"Guten Abend{username}! Noch schnell die letzten Notizen erstellen!";
        }
        else
        {
            statusMessage = $"Es ist spät in der Nacht.{username} immer noch am Arbeiten?";
        }
    }

    // NoteClass für die API-Antwort
    private class NoteClass
    {
        public string Title { get; set; } = string.Empty;
        public string Note { get; set; } = string.Empty;
        /// <summary>
        /// The black default gives brightness 0, so such a card counts as dark.
        /// </summary>
        public string Color { get; set; } = "#000000";
        public int Id { get; set; }
        public int UserId { get; set; }
        public DateTime CreatedAt { get; set; }
        public string Topic { get; set; }
        public string? Date { get; set; }
        /// <summary>
        /// DateTime and brightness are filled in by FetchNotes after deserialization; DateTime
        /// keeps its default when Date is null.
        /// </summary>
        public DateTime DateTime { get; set; }
        public double brightness { get; set; }
    }

    /// <summary>
    /// Reply of getAllNotes, with the notes under a Data property.
    /// </summary>
    private class ResponseData
    {
        public List<NoteClass> Data { get; set; }
    }
    /// <summary>
    /// Reply of getUsername, read into a lowercase username property.
    /// </summary>
    private class ResponseDataUserId
    {
        public string username { get; set; }
    }

    /// <summary>
    /// Only the flag changes and the notes are not refetched, so after reconnecting the online
    /// section shows what the last FetchNotes loaded.
    /// </summary>
    private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
    {
        isConnected = e.NetworkAccess == NetworkAccess.Internet;
        // The event may come from another thread, so the render goes through the dispatcher.
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Deletes in the database, then reloads and keeps only today's notes, the same filter
    /// FetchNotes applies; the render after the click comes from the event callback.
    /// </summary>
    private async Task DeleteShortNote(ShortNote note)
    {
        await Database.ShortDeleteNoteAsync(note);
        shortNotes = (await Database.ShortGetNotesAsync()).Where(n => n.DateTime == DateTime.Today).ToList();
    }

}
