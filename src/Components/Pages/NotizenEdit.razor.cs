/*
 * Edits one stored note. The component posts the route id and the stored user id to a detail
 * endpoint, fills a form from the reply, and then overlays any unsaved draft kept in MAUI
 * Preferences under keys that start with the note's id. Each input handler writes its value both
 * to the note object and to the matching draft key, so reopening the page restores a half-finished
 * edit. Title and text are checked for blank content as the user types, and the save button posts
 * only while both checks pass. The post carries either a date or null, depending on the calendar
 * checkbox; a successful save navigates to the note's page, and ResetChanges clears the drafts and
 * loads the note again.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using System;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace CyvaTra.Components.Pages
{
    /// <summary>
    /// The int constraint means only numeric path segments reach this page; the segment is bound to
    /// Id.
    /// </summary>
    [Route("/notizen/edit/{id:int}")]
    public class NotizenEdit : ComponentBase
    {
        /// <summary>
        /// Validation state for the two text fields. The message strings are shown under each
        /// field, and the colour strings are used both for that text and for the field's border.
        /// The flags gate UpdateNoteFunc and change only in CheckTitle and CheckNotiz, so they
        /// start as true and stay true until the user types.
        /// </summary>
        private string TitleMessage = "";
        private string NotizMessage = "";
        private string TitleMessageColor = "rgb(34 197 94)";
        private string NotizMessageColor = "rgb(34 197 94)";
        private bool TitleIsOk = true;
        private bool NotizIsOk = true;

        /// <summary>
        /// Stays null until FetchNote finishes; while it is null the render shows only the loading
        /// text. After the fetch it is never null again, because every path in FetchNote assigns an
        /// object.
        /// </summary>
        private NoteClass note;
        private bool loading = false;
        private int idUser;
        /// <summary>
        /// Decides whether the date picker is rendered and whether the save posts a date. It is
        /// finally set from the draft key or from whether the server sent a date.
        /// </summary>
        private bool showDate = true;
        /// <summary>
        /// Character counters shown as "n / 70" and "n / 500". They are set after the draft overlay
        /// on load and are updated by the input handlers.
        /// </summary>
        private int titleLength = 0;
        private int noteLength = 0;
        /// <summary>
        /// Set once in OnInitialized. When true, an extra spacer div is rendered at the end of the
        /// form.
        /// </summary>
        private bool isMobile;
        /// <summary>
        /// True from a click on the title or text field until that field loses focus. On mobile it
        /// switches the spacer's bottom padding between 200px and 0.
        /// </summary>
        private bool isKeyboardOpen = false;

        [Parameter]
        public int Id { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // OnInitializedAsync awaits the fetch, and Blazor renders once while that await is
            // pending, so this branch is what appears during loading.
            if (note == null)
            {
                builder.AddMarkupContent(0, "<p>Loading...</p>");
                return;
            }

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "w-full flex flex-col items-center text-white login");
            builder.AddMarkupContent(3, "<h1>Notiz Bearbeiten</h1>\r\n        ");

            // Colour and topic
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "flex p-0 m-0 mb-5 AddNote vhFlex");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "AddNote");
            builder.AddMarkupContent(8, "<p class=\"text-md p-0 m-0 text-start\">Farbe:</p>\r\n                ");
            builder.OpenElement(9, "input");
            // Each input carries two handlers. The oninput callback runs on every keystroke and
            // also stores the draft, while the onchange binder assigns the committed value.
            // SetUpdatesAttributeName tells the renderer which attribute the binder keeps in sync.
            builder.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, ColorChange));
            builder.AddAttribute(11, "type", "color");
            builder.AddAttribute(12, "class", "mr-2 ml-0 p-1 rounded-md h-10");
            builder.AddAttribute(13, "style", "width: 100%");
            builder.AddAttribute(14, "placeholder", "#fff");
            builder.AddAttribute(15, "value", BindConverter.FormatValue(note.Color));
            builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => note.Color = value, note.Color));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(17, "\r\n            ");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "AddNote");
            builder.AddMarkupContent(20, "<p class=\"text-md p-0 m-0\">Thema:</p>            \r\n                ");
            builder.OpenElement(21, "select");
            builder.AddAttribute(22, "id", "selectOption");
            builder.AddAttribute(23, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, SelectChange));
            builder.AddAttribute(24, "class", "p-2 h-10 rounded-md w-full");
            builder.AddAttribute(25, "value", BindConverter.FormatValue(note.Topic));
            builder.AddAttribute(26, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => note.Topic = value, note.Topic));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(27, "option");
            // An empty, disabled first option acts as the prompt, so a topic cannot be picked back
            // to an empty value.
            builder.AddAttribute(28, "value");
            builder.AddAttribute(29, "disabled");
            builder.AddMarkupContent(30, "Wähel eine Thema");
            builder.CloseElement();
            builder.AddMarkupContent(31, "\r\n                    ");
            builder.OpenElement(32, "option");
            builder.AddAttribute(33, "value", "Einfach eine Notiz");
            builder.AddContent(34, "Einfach eine Notiz");
            builder.CloseElement();
            builder.AddMarkupContent(35, "\r\n                    ");
            builder.OpenElement(36, "option");
            builder.AddAttribute(37, "value", "Wichtig");
            builder.AddContent(38, "Wichtig");
            builder.CloseElement();
            builder.AddMarkupContent(39, "\r\n                    ");
            builder.OpenElement(40, "option");
            builder.AddAttribute(41, "value", "Info");
            builder.AddContent(42, "Info");
            builder.CloseElement();
            builder.AddMarkupContent(43, "\r\n                    ");
            builder.OpenElement(44, "option");
            builder.AddAttribute(45, "value", "Termin");
            builder.AddContent(46, "Termin");
            builder.CloseElement();
            builder.AddMarkupContent(47, "\r\n                    ");
            builder.OpenElement(48, "option");
            builder.AddAttribute(49, "value", "Merken");
            builder.AddContent(50, "Merken");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Calendar date
            builder.AddMarkupContent(51, "\r\n        ");
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "flex items-center my-4 h-fit AddNote vhFlex");
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "flex h-8 items-center mb-5 AddNote");
            builder.AddMarkupContent(56, "<p class=\"text-md p-0 m-0\">Notiz im Kalender anzeigen:</p>\r\n                ");
            builder.OpenElement(57, "input");
            builder.AddAttribute(58, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, ShowDateChange));
            builder.AddAttribute(59, "type", "checkbox");
            builder.AddAttribute(60, "class", "h-5 w-5");
            // The checkbox's oninput handler stores the choice as a draft. Unchecking it both
            // hides the date input below and makes the save send a null date.
            builder.AddAttribute(61, "checked", BindConverter.FormatValue(showDate));
            builder.AddAttribute(62, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => showDate = value, showDate));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();
            if (showDate)
            {
                builder.OpenElement(63, "input");
                builder.AddAttribute(64, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, DateChange));
                builder.AddAttribute(65, "type", "date");
                builder.AddAttribute(66, "class", "mb-5 p-2 rounded-md AddNote");
                // Formatting and parsing both use yyyy-MM-dd with the invariant culture, which is
                // the value format an HTML date input reads and writes regardless of the device
                // culture.
                builder.AddAttribute(67, "value", BindConverter.FormatValue(note.DateTime, "yyyy-MM-dd", CultureInfo.InvariantCulture));
                builder.AddAttribute(68, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => note.DateTime = value, note.DateTime, "yyyy-MM-dd", CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            builder.CloseElement();

            // Title
            builder.AddMarkupContent(69, " \r\n        ");
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "text-md p-0 m-0 flex items-center justify-between AddNote");
            builder.AddAttribute(72, "style", " margin-bottom: -12px;");
            builder.AddMarkupContent(73, "<p>Titel:</p>\r\n            ");
            builder.OpenElement(74, "p");
            // Shows the current length against the fixed limit, for example a five-letter title
            // renders as "5 / 70". The maxlength attribute below enforces the same 70 in the
            // browser.
            builder.AddContent(75, titleLength);
            builder.AddContent(76, " / 70");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(77, "\r\n        ");
            builder.OpenElement(78, "input");
            builder.AddAttribute(79, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, CheckTitle));
            builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ActivateKeyboard));
            builder.AddAttribute(81, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, DeactivateKeyboard));
            builder.AddAttribute(82, "type", "text");
            builder.AddAttribute(83, "class", "mb-1 p-2 rounded-md AddNote");
            // The border colour follows the validation state, so a blank title shows its message
            // colour both here and in the text under the field.
            builder.AddAttribute(84, "style", "border: 5px solid " + TitleMessageColor);
            builder.AddAttribute(85, "maxlength", "70");
            builder.AddAttribute(86, "value", BindConverter.FormatValue(note.Title));
            builder.AddAttribute(87, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => note.Title = value, note.Title));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(88, "\r\n        ");
            builder.OpenElement(89, "p");
            builder.AddAttribute(90, "class", "text-md p-0 m-0 mb-5");
            builder.AddAttribute(91, "style", "width: 250px; color: " + TitleMessageColor);
            builder.AddContent(92, TitleMessage);
            builder.CloseElement();

            // Note text
            builder.AddMarkupContent(93, "\r\n        ");
            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "text-md p-0 m-0 flex items-center justify-between AddNote");
            builder.AddAttribute(96, "style", "margin-bottom: -12px;");
            builder.AddMarkupContent(97, "<p>Notiz:</p>\r\n            ");
            builder.OpenElement(98, "p");
            builder.AddContent(99, noteLength);
            builder.AddContent(100, " / 500");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(101, "\r\n        ");
            builder.OpenElement(102, "textarea");
            // Mirrors the title input: live validation and draft saving on input, the keyboard
            // flag on click and focus loss, and a 500-character limit that matches the counter.
            builder.AddAttribute(103, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, CheckNotiz));
            builder.AddAttribute(104, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ActivateKeyboard));
            builder.AddAttribute(105, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, DeactivateKeyboard));
            builder.AddAttribute(106, "class", "mb-1 p-2 rounded-md AddNote");
            builder.AddAttribute(107, "style", "border: 5px solid " + NotizMessageColor);
            builder.AddAttribute(108, "maxlength", "500");
            builder.AddAttribute(109, "rows", "10");
            builder.AddAttribute(110, "value", BindConverter.FormatValue(note.Note));
            builder.AddAttribute(111, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => note.Note = value, note.Note));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(112, "\r\n        ");
            builder.OpenElement(113, "p");
            builder.AddAttribute(114, "class", "text-md p-0 m-0 mb-5 AddNote");
            builder.AddAttribute(115, "style", "color: " + NotizMessageColor);
            builder.AddContent(116, NotizMessage);
            builder.CloseElement();

            // Actions
            builder.AddMarkupContent(117, "\r\n        ");
            builder.OpenElement(118, "button");
            builder.AddAttribute(119, "class", "btn1 AddNote");
            builder.AddAttribute(120, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateNoteFunc));
            builder.AddContent(121, "Bearbeiten");
            builder.CloseElement();
            builder.AddMarkupContent(122, "\r\n        ");
            builder.OpenElement(123, "p");
            builder.AddAttribute(124, "class", "cursor-pointer");
            builder.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetChanges));
            builder.AddMarkupContent(126, "Änderungen zurücksetzen");
            builder.CloseElement();
            // The spacer exists only on Android and iOS. Its padding grows while a text field is
            // being edited.
            if (isMobile)
            {
                builder.OpenElement(127, "div");
                builder.AddAttribute(128, "style", (isKeyboardOpen ? "padding-bottom: 200px;" : "padding-bottom: 0") + ";");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            // Blazor calls OnInitialized before OnInitializedAsync, so the platform is known
            // before the first render.
            isMobile = DeviceInfo.Platform == DevicePlatform.Android || DeviceInfo.Platform == DevicePlatform.iOS;
        }

        protected override async Task OnInitializedAsync()
        {
            // FetchNote leaves note non-null on every path, including errors, so the lines below
            // can use note.Id and its fields without checks.
            await FetchNote();
            // A date is restored when the server sent one or a local draft date exists for this
            // note; an empty draft, left by a cleared date field, counts as none. Otherwise the
            // picker starts at today.
            if (note.Date != "" && note.Date != null || Preferences.Get(note.Id + "EditNote-Date", "") != "")
            {
                // A non-empty draft wins over the server's date string. The null provider means
                // the current culture is used, and RoundtripKind keeps a trailing Z or offset as
                // the DateTime kind rather than converting to local time.
                note.DateTime = DateTime.Parse(
                    Preferences.Get(note.Id + "EditNote-Date", "") is { Length: > 0 } draft ? draft : note.Date,
                    null,
                    DateTimeStyles.RoundtripKind
                );
                showDate = Preferences.Get(note.Id + "EditNote-ShowDate", true);
            }
            else
            {
                // Today's date at midnight, so an opened date section starts on the current day.
                note.DateTime = DateTime.Today;
            }
            // Each field takes its draft if one is stored and otherwise keeps the server value.
            // Keys are the note id followed by a suffix, so for note id 7 the title draft lives
            // under "7EditNote-Title".
            note.Color = Preferences.Get(note.Id + "EditNote-Color", note.Color);
            note.Topic = Preferences.Get(note.Id + "EditNote-Topic", note.Topic);
            note.Title = Preferences.Get(note.Id + "EditNote-Title", note.Title);
            note.Note = Preferences.Get(note.Id + "EditNote-Note", note.Note);
            // Without a stored choice the date section is open only for a note that has a date.
            showDate = Preferences.Get(note.Id + "EditNote-ShowDate", !string.IsNullOrEmpty(note.Date));
            // The counters are taken after the draft overlay, so they match the fields.
            titleLength = note.Title.Length;
            noteLength = note.Note.Length;
        }

        /// <summary>
        /// Writes null to all six draft keys for this note, then reruns the whole load: a new
        /// fetch, the date choice and the draft overlay. This brings the form back to what the
        /// server holds, and StateHasChanged then renders the refetched values.
        /// </summary>
        private async Task ResetChanges()
        {
            Preferences.Set(note.Id + "EditNote-Color", null);
            Preferences.Set(note.Id + "EditNote-Topic", null);
            Preferences.Set(note.Id + "EditNote-Title", null);
            Preferences.Set(note.Id + "EditNote-Note", null);
            Preferences.Set(note.Id + "EditNote-Date", null);
            Preferences.Set(note.Id + "EditNote-ShowDate", null);
            await OnInitializedAsync();
            StateHasChanged();
        }

        private async Task ActivateKeyboard()
        {
            isKeyboardOpen = true;
            StateHasChanged();
        }

        private void DeactivateKeyboard()
        {
            isKeyboardOpen = false;
            StateHasChanged();
        }

        /// <summary>
        /// The title is updated on every keystroke. TrimStart makes whitespace-only input count as
        /// empty, so "   " sets the error message, the error colour and TitleIsOk false. The value
        /// is saved as a draft whether or not it is valid.
        /// </summary>
        private void CheckTitle(ChangeEventArgs e)
        {
            note.Title = e.Value?.ToString();
            titleLength = note.Title.Length;
            if (note.Title.TrimStart() == "")
            {
                TitleMessage = "Titel darf nicht leer sein";
                TitleMessageColor = "rgb(239 68 68)";
                TitleIsOk = false;
            }
            else
            {
                TitleMessage = "";
                TitleMessageColor = "rgb(34 197 94)";
                TitleIsOk = true;
            }
            Preferences.Set(note.Id + "EditNote-Title", note.Title);
        }

        /// <summary>
        /// Works the same way as CheckTitle for the note text: whitespace-only text is rejected,
        /// the counter is updated, and the draft is stored regardless of the result.
        /// </summary>
        private void CheckNotiz(ChangeEventArgs e)
        {
            note.Note = e.Value?.ToString();
            noteLength = note.Note.Length;
            if (note.Note.TrimStart() == "")
            {
                NotizMessage = "Notiz darf nicht leer sein";
                NotizMessageColor = "rgb(239 68 68)";
                NotizIsOk = false;
            }
            else
            {
                NotizMessage = "";
                NotizMessageColor = "rgb(34 197 94)";
                NotizIsOk = true;
            }
            Preferences.Set(note.Id + "EditNote-Note", note.Note);
        }

        private void ColorChange(ChangeEventArgs e)
        {
            note.Color = e.Value?.ToString();
            Preferences.Set(note.Id + "EditNote-Color", note.Color);
        }

        private void SelectChange(ChangeEventArgs e)
        {
            note.Topic = e.Value?.ToString();
            Preferences.Set(note.Id + "EditNote-Topic", note.Topic);
        }

        private void ShowDateChange(ChangeEventArgs e)
        {
            // For a checkbox, Blazor delivers the oninput value as a bool, which is cast directly.
            showDate = (bool)e.Value;
            Preferences.Set(note.Id + "EditNote-ShowDate", showDate);
        }

        private void DateChange(ChangeEventArgs e)
        {
            // The raw input string is kept in note.Date and in the draft. A cleared picker
            // therefore stores an empty string, which the load then treats as no draft.
            note.Date = e.Value?.ToString();
            Preferences.Set(note.Id + "EditNote-Date", note.Date);
            // TryParse uses the current culture. An empty or unreadable value fails, and in that
            // case DateTime keeps its previous value.
            if (DateTime.TryParse(e.Value?.ToString(), out var parsedDate))
            {
                note.DateTime = parsedDate;
            }
        }

        private async Task UpdateNoteFunc()
        {
            // If either text field currently fails its blank check, the click does nothing and no
            // message is shown. Otherwise showDate chooses between sending null and sending the
            // picked date.
            if (TitleIsOk && NotizIsOk)
            {
                if (!showDate)
                {
                    await UpdateNotes();
                }
                else
                {
                    await UpdateNoteswithDate();
                }
            }
        }

        /// <summary>
        /// Posts the route Id together with the user id and takes the note from the reply's Data
        /// property. Any failure becomes a placeholder note whose Title and Note fields hold the
        /// error text, and it is rendered in the form like a real note.
        /// </summary>
        private async Task FetchNote()
        {
            loading = true;
            // The user id comes from the "id" preference and is 0 when that preference is not
            // stored.
            idUser = Preferences.Get("id", 0);
            var req = new
            {
                id = Id,
                user = idUser,
            };
            try
            {
                var httpReq = new HttpRequestMessage
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri("api/ZalmeVel/CyvaTra/detailNote", UriKind.Relative),
                    Content = new StringContent(JsonSerializer.Serialize(req))
                };
                // StringContent defaults to text/plain, so the content type is replaced to mark
                // the body as JSON.
                httpReq.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                // The relative URI is resolved against the injected HttpClient's BaseAddress.
                var response = await Http.SendAsync(httpReq);
                if (response.IsSuccessStatusCode)
                {
                    // ReadFromJsonAsync uses the web serializer defaults, which match property
                    // names case-insensitively, so both a "data" and a "Data" key fill the Data
                    // property.
                    var resObj = await response.Content.ReadFromJsonAsync<ResponseData>();
                    note = resObj?.Data;
                    if (note == null)
                    {
                        // A successful reply without note data still gets a placeholder. Its Id is
                        // 0, so its drafts live under keys starting with "0".
                        note = new NoteClass { Title = "Error", Note = "No note found in response" };
                    }
                }
                else
                {
                    note = new NoteClass { Title = "Error", Note = response.ReasonPhrase ?? "Unknown error" };
                }
            }
            catch (Exception error)
            {
                // The exception message is shown as the note text, so the form displays it in
                // place of the content.
                note = new NoteClass { Title = "Exception", Note = error.Message };
            }
            finally
            {
                loading = false;
            }
        }

        /// <summary>
        /// Saves the note with its date cleared. UpdateNoteswithDate posts to the same path, and
        /// the two requests differ only in the date field.
        /// </summary>
        private async Task UpdateNotes()
        {
            loading = true;
            idUser = Preferences.Get("id", 0);
            // The anonymous object's property names become the JSON keys exactly as written. The
            // date is serialized as a JSON null.
            var req = new
            {
                title = note.Title,
                note = note.Note,
                id = note.Id,
                color = note.Color,
                topic = note.Topic,
                user = idUser,
                date = (DateTime?)null,
            };
            // Only a success status leads anywhere. A non-success reply or an exception leaves the
            // user on the form with no message.
            try
            {
                var httpReq = new HttpRequestMessage
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri("api/ZalmeVel/CyvaTra/editNote/withDate", UriKind.Relative),
                    Content = new StringContent(JsonSerializer.Serialize(req))
                };
                httpReq.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                var response = await Http.SendAsync(httpReq);
                if (response.IsSuccessStatusCode)
                {
                    // The detail page is addressed by the route Id, not by note.Id.
                    Navigation.NavigateTo($"/notizen/{Id}", forceLoad: false);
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

        private async Task UpdateNoteswithDate()
        {
            loading = true; 
            idUser = Preferences.Get("id", 0);
            // Same body as in UpdateNotes, except that the picked DateTime is sent and serialized
            // in ISO 8601 form.
            var req = new
            {
                title = note.Title,
                note = note.Note,
                id = note.Id,
                color = note.Color,
                topic = note.Topic,
                user = idUser,
                date = note.DateTime,
            };
            try
            {
                var httpReq = new HttpRequestMessage
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri("api/ZalmeVel/CyvaTra/editNote/withDate", UriKind.Relative),
                    Content = new StringContent(JsonSerializer.Serialize(req))
                };
                httpReq.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                var response = await Http.SendAsync(httpReq);
                if (response.IsSuccessStatusCode)
                {
                    Navigation.NavigateTo($"/notizen/{Id}", forceLoad: false);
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

        /// <summary>
        /// Both services are supplied by Blazor's dependency injection before any lifecycle method
        /// runs.
        /// </summary>
        [Inject]
        private NavigationManager Navigation { get; set; }

        [Inject]
        private HttpClient Http { get; set; }

        /// <summary>
        /// The shape of the detail reply, whose note sits under a single Data property.
        /// </summary>
        private class ResponseData
        {
            public NoteClass Data { get; set; }
        }

        /// <summary>
        /// Holds both the server's fields and the form state. The defaults give a white colour and
        /// the first real topic whenever the server omits those fields or a placeholder note is
        /// built.
        /// </summary>
        private class NoteClass
        {
            public int Id { get; set; }
            public string Title { get; set; } = string.Empty;
            public string Note { get; set; } = string.Empty;
            public string Color { get; set; } = "#FFFFFF";
            public string Topic { get; set; } = "Einfach eine Notiz";
            /// <summary>
            /// The date exactly as the server or the date input supplied it. It can be null, empty
            /// or a date string, and it is parsed into DateTime when the note is loaded.
            /// </summary>
            public string Date { get; set; }
            /// <summary>
            /// The parsed date that the picker binds to. UpdateNoteswithDate sends this value, not
            /// the Date string.
            /// </summary>
            public DateTime DateTime { get; set; }
        }
    }
}
