/*
 * Shows one locally stored note, picked by the integer in the route, with buttons to go back,
 * upload it to a server, delete it or open its edit page. OnInitializedAsync runs FetchNote, which
 * loads the note from DatabaseService and stores a brightness value computed from its hex colour.
 * BuildRenderTree reads that value to choose white or black text and to invert the topic icon. The
 * hide field holds the CSS class of the delete confirmation overlay, and showDeleteDialog toggles
 * it. The page shows "Loading...", the note, or "No data available" depending on the loading flag
 * and whether a note was found.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using CyvaTra.Models;
using CyvaTra.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Maui.Storage;
using System.Text.Json;

namespace CyvaTra.Components.Pages
{
    /// <summary>
    /// The int constraint means a path such as /notizen/local/abc does not match this page.
    /// </summary>
    [Route("/notizen/local/{id:int}")]
    public class NotizenDetailLocal : ComponentBase
    {
        [Parameter]
        public int Id { get; set; }

        /// <summary>
        /// Stays null before loading finishes and when no note is stored under Id.
        /// </summary>
        private Note? note;
        private bool loading;
        private int idUser;

        [Inject]
        private DatabaseService Database { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; }

        [Inject]
        private HttpClient Http { get; set; }

        /// <summary>
        /// Holds either "hidden" or an empty string and is appended to the overlay's class list, so
        /// an empty value makes the overlay visible.
        /// </summary>
        private string hide = "hidden";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Bestätigungsdialog zum Löschen
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "absolute w-full flex justify-center items-center inset-0 bg-black bg-opacity-100 z-20 " + hide + " YesNo");
            builder.AddAttribute(2, "style", "height: 85%;");
            // A click on the dark backdrop toggles hide again, which closes the dialog.
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, showDeleteDialog));
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "bg-white p-6 rounded-lg shadow-xl text-center z-20");
            // Stops clicks inside the white card from reaching the backdrop handler, so they do
            // not close the dialog.
            builder.AddEventStopPropagationAttribute(6, "onclick", true);
            builder.AddMarkupContent(7, "<h2 class=\"text-xl font-bold mb-4\">Willst du die Notiz löschen</h2>\r\n\r\n        ");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "flex justify-center space-x-4");

            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteNote));
            builder.AddAttribute(12, "class", "text-white px-4 py-2 rounded cursor-pointer mr-4");
            builder.AddAttribute(13, "style", "background-color: rgb(239 68 68);");
            builder.AddMarkupContent(14, "\r\n                Ja\r\n            ");
            builder.CloseElement();

            builder.AddMarkupContent(15, "\r\n            ");

            builder.OpenElement(16, "button");
            // "Nein" only toggles the dialog closed and leaves the note untouched.
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, showDeleteDialog));
            builder.AddAttribute(18, "class", "text-white px-4 py-2 rounded cursor-pointer");
            builder.AddAttribute(19, "style", "background-color: rgb(34 197 94);");
            builder.AddMarkupContent(20, "\r\n                Nein\r\n            ");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(21, "\r\n\r\n");

            // Hauptbereich
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "flex flex-col items-center text-white home");

            // Leiste mit Zurück, Hochladen, Löschen und Bearbeiten
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "flex justify-around detailbar");
            builder.AddMarkupContent(26, "<a class=\"mb-4 text-white text-4xl\" style=\"transform: rotate(180deg);\" href=\"/notizen\">&#10140;</a>\r\n        <div class=\"flex-grow\"></div> \r\n        ");

            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "bi upload mx-8 mt-2 cursor-pointer");
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, uploadNote));
            builder.CloseElement();

            builder.AddMarkupContent(30, "\r\n        ");

            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "class", "bi trash mx-8 mt-2 cursor-pointer");
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, showDeleteDialog));
            builder.CloseElement();

            builder.AddMarkupContent(34, "\r\n        ");

            builder.OpenElement(35, "a");
            // The edit link is built from the route Id, so it works even while the note is still
            // loading.
            builder.AddAttribute(36, "href", $"/notizen/local/edit/{Id}");
            builder.AddMarkupContent(37, "<span class=\"bi edit mx-8 mt-2\"></span>");
            builder.CloseElement();

            builder.CloseElement();

            // Blazor renders once when OnInitializedAsync first awaits, so this branch is what
            // appears while the database call is pending.
            if (loading)
            {
                builder.AddMarkupContent(38, "<p>Loading...</p>");
            }
            else if (note != null)
            {
                // Example: colour #336699 gives 0.2126·0.2 + 0.7152·0.4 + 0.0722·0.6 ≈ 0.372,
                // which is below 0.4, so the note gets white text and an inverted icon.
                bool dark = note.brightness < 0.4;

                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "w-full h-full flex flex-wrap justify-end");

                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "style", "background-color: " + note.Color + "; color: " + (dark ? "white" : "black") + "; height: fit-content; margin-right: 5dvw;");
                builder.AddAttribute(43, "class", "border border-t-2 border-gray-300 rounded-2xl m-1 pl-2 noteDetail");

                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "flex flex-row m-0 p-0");

                builder.OpenElement(46, "h1");
                builder.AddAttribute(47, "class", "text-left font-bold text-4xl p-1 mb-0 pb-0 break-words grow ml-2");
                builder.AddContent(48, note.Title);
                builder.CloseElement();

                builder.AddMarkupContent(49, "\r\n                    <div class=\"flex-grow\"></div>");

                // Symbol je nach Thema
                var (iconSequence, iconClass) = note.Topic switch
                {
                    "Wichtig" => (50, "bi notification-important"),
                    "Einfach eine Notiz" => (55, "bi notes"),
                    "Info" => (60, "bi info-circle"),
                    "Termin" => (65, "bi date-range"),
                    "Merken" => (70, "bi remember-me"),
                    _ => (75, "bi sticky-note")
                };

                builder.OpenElement(iconSequence, "p");
                builder.AddAttribute(iconSequence + 1, "class", "text-4xl m-2  pt-4");
                builder.OpenElement(iconSequence + 2, "span");
                builder.AddAttribute(iconSequence + 3, "style", "filter: " + (dark ? "invert(1)" : "none") + ";");
                builder.AddAttribute(iconSequence + 4, "class", iconClass);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();

                builder.AddMarkupContent(80, "\r\n                ");

                builder.OpenElement(81, "hr");
                builder.AddAttribute(82, "class", "border-t-1");
                builder.AddAttribute(83, "style", "border-color: " + (dark ? "white" : "black") + ";");
                builder.CloseElement();

                builder.AddMarkupContent(84, "\r\n                ");

                builder.OpenElement(85, "p");
                builder.AddAttribute(86, "class", "p-1 break-words fontDetail");
                // Splitting on '\n' with StringSplitOptions.None keeps empty lines, so each one
                // still renders as a <br>. Text saved with "\r\n" keeps a trailing '\r' on each
                // line.
                foreach (string line in note.Notiz.Split('\n', StringSplitOptions.None))
                {
                    // Only lines containing a URL go through RenderTextWithLinks as raw markup.
                    // Other lines go through AddContent, which Blazor encodes as plain text.
                    if (ContainsLink(line))
                    {
                        builder.OpenElement(87, "span");
                        builder.AddContent(88, RenderTextWithLinks(line));
                        builder.AddMarkupContent(89, "<br>");
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(90, "span");
                        builder.AddContent(91, line);
                        builder.AddMarkupContent(92, "<br>");
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(93, "<p>No data available</p>");
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Because it runs as an EventCallback, Blazor re-renders after each call, and the overlay
        /// class changes at once.
        /// </summary>
        private void showDeleteDialog()
        {
            if (hide == "hidden")
            {
                hide = "";
            }
            else
            {
                hide = "hidden";
            }
        }

        /// <summary>
        /// Runs only when the component is first initialised. If Id changes on the same component
        /// instance, the note is not fetched again.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await FetchNote();
        }

        /// <summary>
        /// Example: "#0a3" loses its '#', expands to "00aa33" and returns (0, 170, 51). A non-hex
        /// character makes int.Parse throw a FormatException.
        /// </summary>
        private (int, int, int) HexToRgb(string hex)
        {
            // Entferne das "#"-Symbol, falls vorhanden
            if (hex.StartsWith("#"))
            {
                hex = hex.Substring(1);
            }

            // Kurzform mit drei Ziffern auf sechs erweitern, "fff" wird "ffffff"
            if (hex.Length == 3)
            {
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            }

            // Überprüfen, ob die Hex-Zeichenkette die richtige Länge hat
            if (hex.Length != 6)
            {
                // Eight-digit colours with alpha are rejected here; the exception propagates out
                // of FetchNote, so loading stays true.
                throw new ArgumentException("Hex-Farbwert muss 6 Zeichen lang sein.");
            }

            // Konvertiere die Hex-Werte in RGB
            int r = int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
            int g = int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
            int b = int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);

            return (r, g, b);
        }

        /// <summary>
        /// Weights the channels with green counting most. The weights add up to 1, so black gives 0
        /// and white gives 1. No gamma correction is applied before weighting.
        /// </summary>
        static double CalculateBrightness(int r, int g, int b)
        {
            double red = r / 255.0;
            double green = g / 255.0;
            double blue = b / 255.0;

            return 0.2126 * red + 0.7152 * green + 0.0722 * blue;
        }

        /// <summary>
        /// The computed brightness is written onto the loaded note object itself, and
        /// BuildRenderTree reads it from there.
        /// </summary>
        private async Task FetchNote()
        {
            loading = true;
            note = await Database.GetNoteAsync(Id);
            if (note != null)
            {
                var (r, g, b) = HexToRgb(note.Color);
                note.brightness = CalculateBrightness(r, g, b);
            }
            loading = false;
        }

        /// <summary>
        /// Deletes the note from the local database and returns to the list. The overlay is not
        /// reset, because the page is left.
        /// </summary>
        private async Task DeleteNote()
        {
            // No note is stored under this id, so there is nothing to delete.
            if (note == null)
                return;
            await Database.DeleteNoteAsync(note);
            Navigation.NavigateTo("/notizen", forceLoad: false, replace: false);
        }

        private async Task uploadNote()
        {
            // No note is stored under this id, so there is nothing to upload.
            if (note == null)
                return;
            // Falls back to 0 when no "id" preference has been stored.
            int idUser = Preferences.Get("id", 0);
            // The anonymous type's property names become the JSON field names the endpoint
            // receives. Datum is added only when the note has a date.
            object newNote = new { Title = note.Title, Notiz = note.Notiz, Farbe = note.Color, Thema = note.Topic, id = idUser };
            if (note.Date != null)
            {
                newNote = new { Title = note.Title, Notiz = note.Notiz, Farbe = note.Color, Thema = note.Topic, id = idUser, Datum = note.Date };
            }

            try
            {
                // The relative URI is resolved against the injected HttpClient's BaseAddress.
                var request = new HttpRequestMessage(HttpMethod.Post, "api/ZalmeVel/CyvaTra/addNote");
                // The body is plain JSON from System.Text.Json, so property names keep the case
                // written above.
                request.Content = new StringContent(JsonSerializer.Serialize(newNote));

                // A dated note replaces the first request with one to the withDate endpoint,
                // carrying the body that includes Datum.
                if (note.Date != null)
                {
                    request = new HttpRequestMessage(HttpMethod.Post, "api/ZalmeVel/CyvaTra/addNote/withDate");
                    request.Content = new StringContent(JsonSerializer.Serialize(newNote));
                }

                // StringContent defaults to text/plain, so the header is replaced here to mark the
                // body as JSON.
                request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                var response = await Http.SendAsync(request);
                // On a non-success status the page stays open and shows nothing. Exceptions from
                // the send are caught and discarded in the same way.
                if (response.IsSuccessStatusCode)
                {
                    Navigation.NavigateTo("/notizen", forceLoad: false, replace: false);
                }
            }
            catch (Exception)
            {
            }
        }

        bool ContainsLink(string text)
        {
            // Einfache Überprüfung auf einen HTTP-Link im Text (kann angepasst werden)
            return System.Text.RegularExpressions.Regex.IsMatch(text, @"https?:\/\/[^\s]+");
        }

        /// <summary>
        /// The whole line is HTML-encoded first, so tags typed in the note appear as text. Only the
        /// anchors added below are markup. Trailing punctuation directly after a URL becomes part
        /// of the link.
        /// </summary>
        MarkupString RenderTextWithLinks(string text)
        {
            // Regex, um HTTP-Links im Text zu finden und zu rendern
            string encodedText = System.Net.WebUtility.HtmlEncode(text);
            // The pattern runs on the already-encoded text, so an '&' in a URL appears as "&amp;"
            // inside href, and an HTML attribute resolves that back to '&'.
            string linkedText = System.Text.RegularExpressions.Regex.Replace(encodedText, @"(https?:\/\/[^\s]+)", match =>
            {
                return $"<a href='{match.Value}' target='_blank' rel='noopener noreferrer'>{match.Value}</a>";
            });

            return new MarkupString(linkedText);
        }
    }
}
