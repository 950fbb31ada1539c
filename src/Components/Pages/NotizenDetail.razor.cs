/*
 * Shows one note, chosen by the route id, and lets the user delete it, copy it into local storage,
 * or open its edit page. When the component starts, FetchNote posts the id and the stored user id
 * to a server endpoint and stores the result in the shared note field. It also works out a
 * brightness value from the note's hex color, and BuildRenderTree uses that value to pick white or
 * black text and to invert the icons. The render also draws a confirm overlay, which
 * showDeleteDialog opens and closes through the hide field. DeleteNote and DownloadNote each end
 * by navigating back to /notizen; DeleteNote does so only when the server reports success.
 */
using CyvaTra.Models;
using CyvaTra.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using System.Text.Json;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Http.Headers;
using Microsoft.Maui.Storage;
namespace CyvaTra.Components.Pages
{
    [Route("/notizen/{id:int}")]
    public class NotizenDetail : ComponentBase
    {
        [Inject]
        private NavigationManager Navigation { get; set; } = default!;

        [Inject]
        private DatabaseService Database { get; set; } = default!;

        [Inject]
        private HttpClient Http { get; set; } = default!;

        [Parameter]
        public int Id { get; set; }

        /// <summary>
        /// Stays null until FetchNote finishes. After that it is never null, because each path in
        /// FetchNote assigns either the server note or an "Error" or "Exception" placeholder.
        /// </summary>
        private NoteClass note;

        /// <summary>
        /// Set to true by FetchNote and DeleteNote before they send a request, and reset in their
        /// finally blocks. While it is true, the body shows only "Loading...".
        /// </summary>
        private bool loading;
        /// <summary>
        /// Read from Preferences under the key "id", falling back to 0, and sent along with Id on
        /// every request.
        /// </summary>
        private int idUser;
        /// <summary>
        /// Added to the overlay's class list. "hidden" hides the dialog and the empty string shows
        /// it; showDeleteDialog switches between exactly these two values.
        /// </summary>
        private string hide = "hidden";
        /// <summary>
        /// Shape of the note inside the response's Data property. If the JSON leaves out Color, the
        /// "#ffffff" initializer is kept.
        /// </summary>
        private class NoteClass
        {
            public int Id { get; set; }
            public string Title { get; set; } = string.Empty;
            public string Note { get; set; } = string.Empty;
            public string Color { get; set; } = "#ffffff";

            public string  Topic { get; set; }

            /// <summary>
            /// Perceived brightness from 0 to 1, set by FetchNote from Color. The render treats
            /// anything below 0.4 as a dark background.
            /// </summary>
            public double brightness { get; set; }

            /// <summary>
            /// Optional. DownloadNote copies it only when it is non-null.
            /// </summary>
            public string Date { get; set; } 
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The overlay comes first in the tree. Clicking its backdrop calls showDeleteDialog,
            // which closes the dialog.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "absolute w-full flex justify-center items-center inset-0 bg-black bg-opacity-100 z-50 " + hide + " YesNo");
            builder.AddAttribute(2, "style", "height: 85%;");
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, showDeleteDialog));
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "bg-white p-6 rounded-lg shadow-xl text-center");
            // Stops clicks inside the white panel from bubbling to the backdrop, so they do not
            // toggle the dialog shut.
            builder.AddEventStopPropagationAttribute(6, "onclick", true);
            builder.AddMarkupContent(7, "<h2 class=\"text-xl font-bold mb-4\">Willst du die Notiz löschen</h2>\r\n\r\n        ");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "flex justify-center space-x-4");
            builder.OpenElement(10, "button");
            // "Ja" starts the server delete. The dialog stays open until the page navigates away.
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteNote));
            builder.AddAttribute(12, "class", "text-white px-4 py-2 rounded cursor-pointer mr-4");
            builder.AddAttribute(13, "style", "background-color: rgb(239 68 68);");
            builder.AddMarkupContent(14, "\r\n                Ja\r\n            ");
            builder.CloseElement();
            builder.AddMarkupContent(15, "\r\n            ");
            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, showDeleteDialog));
            builder.AddAttribute(18, "class", "text-white px-4 py-2 rounded cursor-pointer");
            builder.AddAttribute(19, "style", "background-color: rgb(34 197 94);");
            builder.AddMarkupContent(20, "\r\n                Nein\r\n            ");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(21, "\r\n\r\n");

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "flex flex-col items-center text-white home");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "flex justify-around detailbar");
            builder.AddMarkupContent(26, "<a class=\"mb-4 text-white text-4xl\" style=\"transform: rotate(180deg);\" href=\"/notizen\">&#10140;</a>\r\n        <div class=\"flex-grow\"></div> \r\n        ");
            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "bi download mx-8 mt-2 cursor-pointer");
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadNote));
            builder.CloseElement();
            builder.AddMarkupContent(30, "\r\n        ");
            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "class", "bi trash mx-8 mt-2 cursor-pointer");
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, showDeleteDialog));
            builder.CloseElement();
            builder.AddMarkupContent(34, "\r\n        ");
            builder.OpenElement(35, "a");
            // The edit link is built from the route Id, not note.Id, so it works even while the
            // note is loading.
            builder.AddAttribute(36, "href", $"/notizen/edit/{Id}");
            builder.AddMarkupContent(37, "<span class=\"bi edit mx-8 mt-2\"></span>");
            builder.CloseElement();
            builder.CloseElement();

            if (loading)
            {
                builder.AddMarkupContent(38, "<p>Loading...</p>");
            }
            else if (note != null)
            {
                // Example: navy "#000080" has only blue at 128, giving 0.0722 × 0.502 ≈ 0.036, so
                // the text is white. Yellow "#ffff00" gives 0.2126 + 0.7152 = 0.9278, so the text
                // is black.
                bool dark = note.brightness < 0.4;

                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "w-full h-full flex flex-wrap justify-end");
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "style", "background-color: " + note.Color + "; color: " + (dark ? "white" : "black") + ";height: fit-content; margin-right: 5dvw;");
                builder.AddAttribute(43, "class", "border border-t-2 border-gray-300 rounded-2xl m-1 pl-2 noteDetail");
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "flex flex-row m-0 p-0");
                builder.OpenElement(46, "h1");
                builder.AddAttribute(47, "class", "text-left font-bold text-4xl p-1 mb-0 pb-0 break-words grow ml-2");
                builder.AddContent(48, note.Title);
                builder.CloseElement();
                builder.AddMarkupContent(49, "\r\n                    <div class=\"flex-grow\"></div>");

                // Each branch starts its sequence numbers 5 apart because AddTopicIcon uses five
                // numbers, from sequence to sequence+4. Any topic not listed, including null,
                // falls to the sticky-note icon.
                switch (note.Topic)
                {
                    case "Wichtig":
                        AddTopicIcon(builder, 50, "bi notification-important", dark);
                        break;
                    case "Einfach eine Notiz":
                        AddTopicIcon(builder, 55, "bi notes", dark);
                        break;
                    case "Info":
                        AddTopicIcon(builder, 60, "bi info-circle", dark);
                        break;
                    case "Termin":
                        AddTopicIcon(builder, 65, "bi date-range", dark);
                        break;
                    case "Merken":
                        AddTopicIcon(builder, 70, "bi remember-me", dark);
                        break;
                    default:
                        AddTopicIcon(builder, 75, "bi sticky-note", dark);
                        break;
                }

                builder.CloseElement();
                builder.AddMarkupContent(80, "\r\n                ");
                builder.OpenElement(81, "hr");
                builder.AddAttribute(82, "class", "border-t-1");
                builder.AddAttribute(83, "style", "border-color: " + (dark ? "white" : "black") + ";");
                builder.CloseElement();
                builder.AddMarkupContent(84, "\r\n                ");
                builder.OpenElement(85, "p");
                builder.AddAttribute(86, "class", "p-1 break-words fontDetail");
                // Each line of the note becomes its own span followed by a <br>. If the text has
                // CRLF line endings, the "\r" stays at the end of each line.
                foreach (string line in note.Note.Split('\n'))
                {
                    // Only lines that contain an http or https link go through RenderTextWithLinks
                    // as raw markup. Other lines use AddContent, which Blazor HTML-encodes.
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
        /// Writes a &lt;p&gt; with an icon span inside, numbering them from sequence. On a dark
        /// note, invert(1) flips the icon colors so the icon stays visible.
        /// </summary>
        private static void AddTopicIcon(RenderTreeBuilder builder, int sequence, string iconClass, bool dark)
        {
            builder.OpenElement(sequence, "p");
            builder.AddAttribute(sequence + 1, "class", "text-4xl m-2  pt-4");
            builder.OpenElement(sequence + 2, "span");
            builder.AddAttribute(sequence + 3, "style", "filter: " + (dark ? "invert(1)" : "none") + ";");
            builder.AddAttribute(sequence + 4, "class", iconClass);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Called by the trash icon, the overlay backdrop and the "Nein" button. Each call flips
        /// the dialog between shown and hidden.
        /// </summary>
        private void showDeleteDialog()
        {
            if (hide == "hidden" )
            {
                hide = "";
            }
            else
            {
                hide = "hidden";
            }
        }
        /// <summary>
        /// The note is fetched once, when the component is first initialized.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await FetchNote();
        }

        // Methode zur Konvertierung von HEX zu RGB
        private (int r, int g, int b) HexToRgb(string hex)
        {
            // A leading "#" is optional.
            if (hex.StartsWith("#"))
            {
                hex = hex.Substring(1);
            }

            // The three-digit short form is widened to six digits, "fff" becomes "ffffff".
            if (hex.Length == 3)
            {
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            }

            // Then only six digits are accepted, with or without "#". Any other length throws.
            // Inside FetchNote that exception lands in its catch and is shown as an "Exception"
            // note.
            if (hex.Length != 6)
            {
                throw new ArgumentException("Hex-Farbwert muss 6 Zeichen lang sein.");
            }

            // Example: "#1a2b3c" gives r=26, g=43, b=60. A character that is not a hex digit makes
            // int.Parse throw a FormatException, which also ends up in FetchNote's catch.
            int r = int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
            int g = int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
            int b = int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);

            return (r, g, b);
        }

        // Methode zur Berechnung der wahrgenommenen Helligkeit
        private static double CalculateBrightness(int r, int g, int b)
        {
            // Konvertiere RGB-Werte in den Bereich [0, 1]
            double normalizedR = r / 255.0;
            double normalizedG = g / 255.0;
            double normalizedB = b / 255.0;

            // Wende die gewichtete Helligkeitsformel an
            double brightness = (0.2126 * normalizedR) + (0.7152 * normalizedG) + (0.0722 * normalizedB);

            // Uses the Rec. 709 luma weights directly on the 0–1 values, without linearizing them.
            // White gives 1.0, and "#808080" gives about 0.502.
            return brightness;
        }

        private async Task FetchNote()
        {
            // Set before the first await, so the render that happens while the request is in
            // flight shows "Loading...".
            loading = true;
            idUser = Preferences.Get("id",0);
            // Serialized as {"Id":…,"idUser":…}, using the property names exactly as written.
            var jsonObject = new { Id, idUser };
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, "api/ZalmeVel/CyvaTra/detailNote")
                {
                    Content = new StringContent(JsonSerializer.Serialize(jsonObject))
                };
                // Replaces StringContent's default text/plain content type with JSON, as the
                // endpoint is posted JSON.
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                var response = await Http.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    // ReadFromJsonAsync uses the web defaults, so the Data property is matched
                    // without regard to case.
                    var responseData = await response.Content.ReadFromJsonAsync<ResponseData>();
                    note = responseData?.Data;
                    if (note == null)
                    {
                        // The placeholder then goes through HexToRgb using its default "#ffffff".
                        note = new NoteClass { Title = "Error", Note = "No note found in response" };
                    }
                    // Konvertiere die Hex-Farben in (r, g, b)
                    var (r, g, b) = HexToRgb(note.Color);

                    // Berechne die Helligkeit für jede Farbe
                    note.brightness = CalculateBrightness(r, g, b);
                }
                else
                {
                    // A non-success status shows its reason phrase as the body of an "Error" note.
                    note = new NoteClass { Title = "Error", Note = response.ReasonPhrase ?? "Unknown error" };
                }
            }
            catch (Exception ex)
            {
                // Network failures, JSON errors and bad color values all end up here and are shown
                // as an "Exception" note containing the message.
                note = new NoteClass { Title = "Exception", Note = ex.Message };
            }
            finally
            {
                loading = false;
            }
        }
        /// <summary>
        /// Posts the same Id and idUser body that FetchNote sends, but to the delete endpoint.
        /// </summary>
        private async Task DeleteNote()
        {
            loading = true;
            idUser = Preferences.Get("id", 0);
            var jsonObject = new { Id, idUser };
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, "api/ZalmeVel/CyvaTra/deleteNote")
                {
                    Content = new StringContent(JsonSerializer.Serialize(jsonObject))
                };
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                var response = await Http.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    // Navigates only when the status is a success. On failure, or when an
                    // exception is swallowed, the page stays and the dialog remains visible.
                    Navigation.NavigateTo($"/notizen", false, false);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                loading = false;
            }
        }

        private async Task DownloadNote()
        {
            // The icon is shown while the note is still loading; there is nothing to save yet.
            if (note == null)
                return;
            // Copies the fetched note into a local Note, with CreatedAt set to the moment of
            // saving rather than the note's own date.
            Note download = new Note();
            download.Title = note.Title;
            download.Notiz = note.Note;
            download.Color = note.Color;
            download.Topic = note.Topic;
            download.CreatedAt = DateTime.Now;
            // When the note has a Date, the object is rebuilt with the same fields plus Date.
            if (note.Date != null)
            {
                download = new Note { Title = note.Title, Notiz = note.Note, Color = note.Color,Topic = note.Topic,Date = note.Date, CreatedAt = DateTime.Now };
            }
            // Writes the copy through DatabaseService and then returns to the list.
            await Database.SaveNoteAsync(download);

            // Optional: Aktualisiere die Notizliste
            await Database.GetNotesAsync();
            Navigation.NavigateTo($"/notizen", false, false);

        }

        private bool ContainsLink(string text)
        {
            var linkRegex = new Regex(@"https?:\/\/[^\s]+");
            return linkRegex.IsMatch(text);
        }

        /// <summary>
        /// Builds markup in which only the matched URLs become anchors that open in a new tab.
        /// </summary>
        private MarkupString RenderTextWithLinks(string text)
        {
            var linkRegex = new Regex(@"(https?:\/\/[^\s]+)");
            var encodedText = WebUtility.HtmlEncode(text);
            // A match runs to the next whitespace, so punctuation right after a URL becomes part
            // of the link.
            var replacedText = linkRegex.Replace(encodedText, match =>
            {
                return $"<a href='{match.Value}' target='_blank' rel='noopener noreferrer'>{match.Value}</a>";
            });

            return new MarkupString(replacedText);
        }

            /// <summary>
            /// Wrapper for the response body, which carries the note under Data.
            /// </summary>
            private class ResponseData
        {
            public NoteClass Data { get; set; }
        }
    }
}
