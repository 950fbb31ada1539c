/*
 * Renders the "/notizen" page as two lists of note cards: online notes fetched from a web API, and
 * local notes read through DatabaseService, both filtered by a topic dropdown. FetchNotes runs on
 * initialisation and from the reload button. It reads the stored user id from Preferences, posts
 * it to the API, and then loads the local notes. For every note it turns the date string into a
 * DateTime and works out a brightness from the hex colour. BuildRenderTree then picks what to show
 * from isConnected, id, loading and the lists, and RenderNoteCard uses each note's brightness to
 * choose black or white text. OnInitializedAsync subscribes to connectivity changes, and Dispose
 * removes that subscription.
 */
using System.Globalization;
using System.Text.Json;
using CyvaTra.Models;
using CyvaTra.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using System.Net.Http.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Primitives;
namespace CyvaTra.Components.Pages
{
    /// <summary>
    /// The component is reachable at "/notizen" because of this attribute, since the render tree is
    /// written by hand here.
    /// </summary>
    [Route("/notizen")]
    public class Notizen : ComponentBase, IDisposable
    {
        /// <summary>
        /// Shape of one online note as deserialised from the API response. DateTime and brightness
        /// are filled in by FetchNotes after loading, and any value the server sends for them is
        /// overwritten there.
        /// </summary>
        private class NoteClass
        {
            public int Id { get; set; }
            public int UserId { get; set; }
            public string Title { get; set; } = string.Empty;
            public string Note { get; set; } = string.Empty;
            public string Color { get; set; } = "#fff"; // Standardfarbe
            public DateTime CreatedAt { get; set; }
            public string? Topic { get; set; }
            public string? Date { get; set; }
            public DateTime DateTime { get; set; }
            public Double brightness { get; set; }
        }
        /// <summary>
        /// Wrapper for the response body, which carries the note list under "Data". A missing list
        /// becomes an empty one in FetchNotes.
        /// </summary>
        private class ResponseData
        {
            public List<NoteClass> Data { get; set; }
        }
        /// <summary>
        /// "Alle" means no filter. The other entries are compared with each note's Topic and are
        /// the cases GetTopicIcon knows.
        /// </summary>
        private static readonly string[] Themen = { "Alle", "Einfach eine Notiz", "Wichtig", "Info", "Termin", "Merken" };

        /// <summary>
        /// Stays null until the first fetch finishes, and the render shows "No data available"
        /// while it is null or empty.
        /// </summary>
        private List<NoteClass>? notes;
        private List<Note>? localNotes;
        private bool isConnected;
        private bool loading;
        private string Thema = "Alle";

        /// <summary>
        /// User id read from Preferences by FetchNotes. A value of 0 means no stored login, and the
        /// online section then shows a login link instead of notes.
        /// </summary>
        private int id;

        [Inject]
        private DatabaseService Database { get; set; }

        [Inject]
        private IConnectivity Connectivity { get; set; }

        [Inject]
        private HttpClient Http { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex flex-col items-center text-white note");
            builder.AddMarkupContent(2, "<h1 class=\"text-4xl m-0 mb-8 mtResp\">Notizen:</h1>");
            builder.AddMarkupContent(3, "<div class=\"absolute top-16 right-0 m-6\"><a class=\"btn2\" href=\"/create\"><span class=\"rotating-icon\">+</span></a></div>");

            // Neu laden
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "absolute top-16 right-16 m-6");
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "btn2");
            builder.AddAttribute(8, "style", "padding-left: 0.36em; padding-right: 0.31em;");
            // Clicking reloads both lists. Blazor re-renders after the handler's first await and
            // again when it finishes, so "Loading..." can appear in between.
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FetchNotes));
            builder.AddMarkupContent(10, "<span class=\" reload rotating-icon\"></span>");
            builder.CloseElement();
            builder.CloseElement();

            // Small offline marker next to the buttons. The full offline message is in the online
            // section further down.
            if (!isConnected)
            {
                builder.AddMarkupContent(11, "<div class=\"absolute top-16 right-32 m-6\"><span class=\"btn3\" style=\"padding-left: 0.2em; padding-right: 0.2em;\" href=\"/create\"><span class=\"noInternetIcon\"></span></span></div>");
            }

            // Themenauswahl
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "flex flex-col h-8 items-center mt-3 mb-12");
            builder.AddMarkupContent(14, "<p class=\"mb-0\">Themen:</p>");
            builder.OpenElement(15, "select");
            builder.AddAttribute(16, "id", "selectOption");
            // Both oninput, through SelectChange, and the onchange binder write Thema. The list is
            // therefore filtered as soon as an option is picked.
            builder.AddAttribute(17, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, SelectChange));
            builder.AddAttribute(18, "class", "p-2 h-fit rounded-md w-full");
            builder.AddAttribute(19, "value", BindConverter.FormatValue(Thema));
            builder.AddAttribute(20, "onchange", EventCallback.Factory.CreateBinder(this, value => Thema = value, Thema));
            // Tells the renderer that the onchange binder updates the "value" attribute, so the
            // diff keeps the select's value in step with Thema.
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(21, "option");
            // Empty, disabled placeholder option that labels the list but can't be chosen again.
            builder.AddAttribute(22, "value");
            builder.AddAttribute(23, "disabled");
            builder.AddContent(24, "Thema");
            builder.CloseElement();
            foreach (var thema in Themen)
            {
                builder.OpenElement(25, "option");
                builder.AddAttribute(26, "value", thema);
                builder.AddContent(27, thema);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Online Notizen
            builder.AddMarkupContent(30, "<h2 class=\"text-2xl m-0 mt-2 mb-2 w-full text-center\">Online Notizen:</h2>");
            // The checks are nested in this order: network first, then a stored user id, then the
            // loading flag, then whether any notes arrived.
            if (isConnected)
            {
                if (id != 0)
                {
                    if (loading)
                    {
                        builder.AddMarkupContent(31, "<p>Loading...</p>");
                    }
                    else if (notes != null && notes.Any())
                    {
                        builder.OpenElement(32, "div");
                        builder.AddAttribute(33, "class", "h-full flex flex-wrap justify-center notesMLW");
                        foreach (var note in notes)
                        {
                            // Only the unfiltered view shortens the text through GetPreviewLines.
                            // Topic-filtered cards and local cards show every line and pass 0 as
                            // usedChars to GetFontSize.
                            if (Thema == "Alle")
                            {
                                var allLines = note.Note.Split('\n');
                                var lines = GetPreviewLines(allLines, out int usedChars);
                                string fontSize = GetFontSize(note.Note.Length, allLines.Length, usedChars);

                                // A region gives RenderNoteCard its own sequence-number space, so
                                // its numbers 0 to 30 don't clash with this method's. Each call
                                // site uses a different region number.
                                builder.OpenRegion(34);
                                RenderNoteCard(builder, $"/notizen/{note.Id}", note.Title, note.Topic, note.Color, note.brightness, note.Date, note.DateTime, lines, fontSize, false);
                                builder.CloseRegion();
                            }
                            else if (note.Topic == Thema)
                            {
                                var lines = note.Note.Split('\n');
                                string fontSize = GetFontSize(note.Note.Length, lines.Length, 0);

                                builder.OpenRegion(35);
                                RenderNoteCard(builder, $"/notizen/{note.Id}", note.Title, note.Topic, note.Color, note.brightness, note.Date, note.DateTime, lines, fontSize, false);
                                builder.CloseRegion();
                            }
                        }
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.AddMarkupContent(36, "<p>No data available</p>");
                    }
                }
                else
                {
                    builder.AddMarkupContent(37, "<a href=\"/login\" class=\"p-2 px-4 rounded-sm bg-akzent text-Text-Dunkel cursor-pointer\">Anmelden, um Online Notizen anzuzeigen.</a>");
                }
            }
            else
            {
                builder.AddMarkupContent(38, "<div class=\"w-full h-full flex flex-col justify-center items-center\"><span class=\"noInternet\"></span>\r\n            <p class=\"mlResp\">Gerät ist nicht mit einem Netzwerk verbunden</p></div>");
            }

            // Lokale Notizen
            builder.AddMarkupContent(39, "<h2 class=\"text-2xl m-0 mt-4 mb-2 w-full text-center\">Lokale Notizen:</h2>");
            if (localNotes != null && localNotes.Any())
            {
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "h-full flex flex-wrap justify-center notesMLW");
                foreach (var note in localNotes)
                {
                    // Local notes use one condition for both cases, so they are never cut to a
                    // preview.
                    if (Thema == "Alle" || note.Topic == Thema)
                    {
                        var lines = note.Notiz.Split('\n');
                        string fontSize = GetFontSize(note.Notiz.Length, lines.Length, 0);

                        builder.OpenRegion(42);
                        RenderNoteCard(builder, $"/notizen/local/{note.Id}", note.Title, note.Topic, note.Color, note.brightness, note.Date, note.DateTime, lines, fontSize, true);
                        builder.CloseRegion();
                    }
                }
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(43, "<p class=\"p-2 px-4 rounded-sm bg-akzent text-Text-Dunkel\">Keine Lokale Wichtige Notizen.</p>");
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Builds one card as a link to href, which is the detail page for an online or a local
        /// note. isLocal only switches a few spacing classes.
        /// </summary>
        private static void RenderNoteCard(RenderTreeBuilder builder, string href, string title, string? topic, string color, double brightness, string? date, DateTime dateTime, IEnumerable<string> lines, string fontSize, bool isLocal)
        {
            // Threshold on the value from CalculateBrightness. White "#fff" gives 1.0, so the text
            // is black, and "#333" gives 0.2, so the text is white.
            string textColor = brightness < 0.4 ? "white" : "black";

            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "href", href);
            builder.AddAttribute(2, "class", "relative");

            // Datumsanzeige
            if (dateTime == DateTime.Today)
            {
                builder.AddMarkupContent(3, isLocal
                    ? "<div class=\"absolute m-1 rounded-3xl h-6 w-fit px-5 text-black font-bold text-sm flex items-center bg-heute\"><p>Heute</p></div>"
                    : "<div class=\"absolute m-1 rounded-3xl h-6 w-fit px-4 text-black font-bold text-sm flex items-center bg-heute\"><p>Heute</p></div>");
            }
            else if (date != null)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", isLocal
                    ? "absolute m-1 rounded-3xl h-6 w-fit px-5 text-black font-bold text-sm flex items-center bg-heute"
                    : "absolute m-1 rounded-3xl h-8 w-fit px-5 text-black font-bold text-sm flex items-center bg-heute");
                builder.OpenElement(6, "p");
                builder.AddContent(7, dateTime.ToString("d"));
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(8, "div");
            // The colour string goes into the inline style exactly as stored.
            builder.AddAttribute(9, "style", "background-color: " + color + "; color: " + textColor + ";");
            builder.AddAttribute(10, "class", "border border-t-2 border-gray-300 rounded-2xl m-1 noteNote");

            // Kopfzeile mit Titel und Themen-Symbol
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", isLocal ? "flex flex-row items-center" : "flex flex-row m-0 p-0");
            builder.OpenElement(13, "h1");
            builder.AddAttribute(14, "class", isLocal
                ? "text-left font-bold text-4xl px-1 pt-1 m-0 break-words grow ml-2"
                : "text-left font-bold text-4xl p-1 mb-0 pb-0 break-words grow ml-2");
            // Titles of seven or more characters are cut to seven plus "...", so "Einkauf" becomes
            // "Einkauf..." even though it fits exactly.
            builder.AddContent(15, title.Length >= 7 ? title.Substring(0, 7) + "..." : title);
            builder.CloseElement();
            builder.AddMarkupContent(16, "<div class=\"flex-grow\"></div>");
            builder.OpenElement(17, "p");
            builder.AddAttribute(18, "class", "text-4xl m-2  pt-4");
            builder.OpenElement(19, "span");
            // The topic icon is inverted on dark cards so that it stays visible, using the same
            // 0.4 threshold as the text.
            builder.AddAttribute(20, "style", "filter: " + (brightness < 0.4 ? "invert(1)" : "none") + ";");
            builder.AddAttribute(21, "class", GetTopicIcon(topic));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(22, "hr");
            builder.AddAttribute(23, "class", "border-t-1");
            builder.AddAttribute(24, "style", "border-color: " + textColor + ";");
            builder.CloseElement();

            // Notiztext
            builder.OpenElement(25, "p");
            builder.AddAttribute(26, "class", "p-1 break-words");
            builder.AddAttribute(27, "style", "font-size: " + fontSize + ";");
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
        /// Maps each topic from Themen except "Alle" to icon classes. A null or unknown topic falls
        /// back to the sticky-note icon.
        /// </summary>
        private static string GetTopicIcon(string? topic)
        {
            switch (topic)
            {
                case "Wichtig":
                    return "bi notification-important";
                case "Einfach eine Notiz":
                    return "bi notes";
                case "Info":
                    return "bi info-circle";
                case "Termin":
                    return "bi date-range";
                case "Merken":
                    return "bi remember-me";
                default:
                    return "bi sticky-note";
            }
        }

        /// <summary>
        /// Keeps whole lines until 15 lines or 300 counted characters are reached, with each kept
        /// line counting its length plus one for the newline. For three lines of 100 characters,
        /// the first two bring usedChars to 202. The third has only 98 characters left, so it is
        /// cut to 98 plus "...", the loop stops, and 202 is returned.
        /// </summary>
        private static List<string> GetPreviewLines(string[] lines, out int usedChars)
        {
            const int maxLines = 15;
            const int maxChars = 300;

            var preview = new List<string>();
            usedChars = 0;

            foreach (var line in lines)
            {
                if (preview.Count >= maxLines || usedChars >= maxChars)
                {
                    break;
                }

                int remaining = maxChars - usedChars;
                if (line.Length > remaining)
                {
                    preview.Add(line.Substring(0, remaining) + "...");
                    break;
                }

                preview.Add(line);
                usedChars += line.Length + 1;
            }

            return preview;
        }

        /// <summary>
        /// Short notes of at most 200 characters and 8 lines get 20px. Longer ones get 15px unless
        /// they have more than 15 lines or used more than 200 preview characters, in which case
        /// they get 10px. For example, 250 characters on 5 lines with usedChars 0 give 15px, and
        /// the preview example with 202 gives 10px.
        /// </summary>
        private static string GetFontSize(int textLength, int lineCount, int usedChars)
        {
            if (textLength > 200 || lineCount > 8)
            {
                return lineCount > 15 || usedChars > 200 ? "10px" : "15px";
            }

            return "20px";
        }

        protected override async Task OnInitializedAsync()
        {

            // isConnected is set only after the fetch finishes. The handler is attached
            // afterwards, so changes during the fetch are not seen by it.
            await FetchNotes();

            isConnected = Connectivity.NetworkAccess == NetworkAccess.Internet;


            Connectivity.ConnectivityChanged += OnConnectivityChanged;
        }


        /// <summary>
        /// Expects six hex digits, or the three-digit short form, after an optional '#'. Any other
        /// length throws ArgumentException. For example, "#1E90FF" gives (30, 144, 255).
        /// </summary>
        static (int r, int g, int b) HexToRgb(string hex)
        {
            // Entfernen Sie das '#' Zeichen, falls vorhanden
            if (hex.StartsWith("#"))
            {
                hex = hex.Substring(1);
            }

            // Kurzform mit drei Ziffern auf sechs erweitern, "fff" wird "ffffff"
            if (hex.Length == 3)
            {
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            }

            // Stellen Sie sicher, dass der Hex-Wert 6 Zeichen hat
            if (hex.Length != 6)
            {
                throw new ArgumentException("Hex-Farbwert muss 6 Zeichen lang sein.");
            }

            // Konvertieren Sie die Hex-Zeichenfolgen in ihre Ganzzahlwerte
            int r = int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
            int g = int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
            int b = int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);

            // Rückgabe als Tupel (r, g, b)
            return (r, g, b);
        }
        /// <summary>
        /// Weights each channel by the relative-luminance coefficients, applied directly to the 0
        /// to 1 channel values. For "#1E90FF", 0.2126 * 0.118 + 0.7152 * 0.565 + 0.0722 * 1.0 comes
        /// to about 0.50, which gives black text.
        /// </summary>
        static double CalculateBrightness(int r, int g, int b)
        {
            // Normalisierung der RGB-Werte
            double normalizedR = r / 255.0;
            double normalizedG = g / 255.0;
            double normalizedB = b / 255.0;

            // Berechnung der Helligkeit nach WCAG
            double brightness = 0.2126 * normalizedR + 0.7152 * normalizedG + 0.0722 * normalizedB;

            return brightness;
        }
        private async Task FetchNotes()
        {
            // The result is visible only through a render that happens during the awaits below.
            loading = true;

            id = Preferences.Get("id", 0);

            // Serialises as {"Id":<id>} with the property name unchanged. The request is sent even
            // when id is 0.
            var IdObject = new
            {
                Id = id,
            };

            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, "api/ZalmeVel/CyvaTra/getAllNotes")
                {
                    Content = new StringContent(JsonSerializer.Serialize(IdObject))
                };


                // StringContent defaults to text/plain, so the JSON media type is set here
                // explicitly.
                request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                var response = await Http.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    // ReadFromJsonAsync uses web defaults, so property names match
                    // case-insensitively against the lower-case JSON names.
                    var data = await response.Content.ReadFromJsonAsync<ResponseData>();
                    notes = data?.Data ?? [];
                    foreach (var note in notes)
                    {
                        // Sicherstellung, dass Date nicht null ist
                        var dateRaw = note.Date;
                        // Notes without a date string keep DateTime at its default value, so they
                        // match neither badge branch in RenderNoteCard.
                        if (dateRaw != null)
                        {
                            // Umwandlung in ein kompatibles Format
                            DateTime date = DateTime.Parse(dateRaw, null, DateTimeStyles.RoundtripKind);
                            note.DateTime = date;

                        }
                        // This runs inside the try, so a bad colour or date on any online note
                        // sends control to the catch, and the whole list becomes the single
                        // exception note.
                        var (r, g, b) = HexToRgb(note.Color);
                        note.brightness = CalculateBrightness(r, g, b);
                    }



                }
                else
                {
                    // Failures are shown as a single pseudo-note with the reason as its text. Its
                    // brightness is that of its white default colour, so the text is black.
                    notes = new List<NoteClass>
                {
                    new NoteClass { Title = "Error", Note = response.ReasonPhrase ?? "Unknown error", brightness = 1 }
                };
                }
            }

            catch (Exception ex)
            {
                // Network errors and parse errors from the loop above both end here. Like the
                // error note, this note keeps the white default colour, and brightness 1 gives it
                // black text.
                notes = new List<NoteClass>
            {
                new NoteClass { Title = "Exception", Note = ex.Message, brightness = 1 }
            };
            }

            // Laden Sie die lokalen Notizen aus der SQLite-Datenbank
            localNotes = await Database.GetNotesAsync();

            // Same conversion as for online notes, but outside the try, so a parse error here
            // leaves FetchNotes with the exception.
            foreach (var note in localNotes)
            {
                // Sicherstellung, dass Date nicht null ist
                var dateRaw = note.Date;
                if (dateRaw != null)
                {
                    // Umwandlung in ein kompatibles Format
                    DateTime date = DateTime.Parse(dateRaw, null, DateTimeStyles.RoundtripKind);
                    note.DateTime = date;

                }
                var (r, g, b) = HexToRgb(note.Color);
                note.brightness = CalculateBrightness(r, g, b);
            }

            // Reset only on the normal path through the method.
            loading = false;
        }

        private void OnConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
        {
            // The event may arrive off the UI thread, so the render goes through the dispatcher.
            // It is needed because this is not a component event, so no re-render happens on its
            // own.
            isConnected = e.NetworkAccess == NetworkAccess.Internet;
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Removes the handler added in OnInitializedAsync. Without this, connectivity changes
        /// would keep calling into the page after it has been removed.
        /// </summary>
        public void Dispose()
        {
            Connectivity.ConnectivityChanged -= OnConnectivityChanged;
        }

        private void SelectChange(ChangeEventArgs e)
        {
            // Runs on every input event. A null value leaves Thema null, which matches no entry of
            // Themen.
            Thema = e.Value?.ToString();
        }
    }
}
