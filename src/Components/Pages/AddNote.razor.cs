/*
 * Renders a form for creating a note and keeps its unsent input as a draft in device preferences,
 * so leaving and reopening the page restores it. Fields start from preference keys prefixed
 * AddNote-, and the input handlers write changed values back to those keys. The title and note
 * handlers also recompute the length counters and the red or green validation state. Pressing the
 * create button runs AddNoteFunc, which, when both texts pass, either posts the note to a web API
 * or stores it in the local database, each with or without a calendar date. The API is used when a
 * nonzero user id is stored and online saving is chosen. A successful save sets saved, which lets
 * AddNoteFunc clear the title, note and color keys, and then navigates to the notes list.
 */
using CyvaTra.Models;
using CyvaTra.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace CyvaTra.Components.Pages
{
    /// <summary>
    /// Routable page at /create whose markup is built by hand in BuildRenderTree, so every element
    /// and attribute there carries an explicit sequence number.
    /// </summary>
    [Route("/create")]
    public class AddNote : ComponentBase
    {
        [Inject] IJSRuntime JSRuntime { get; set; } = default!;
        [Inject] DatabaseService Database { get; set; } = default!;
        [Inject] NavigationManager Navigation { get; set; } = default!;
        /// <summary>
        /// Used by both online save paths; their request URIs are relative, so this client needs a
        /// base address wherever it is registered.
        /// </summary>
        [Inject] HttpClient Http { get; set; } = default!;

        /// <summary>
        /// Note color as a hex string, restored from the draft with white as the default; the color
        /// input shows it and ColorChange stores each pick.
        /// </summary>
        private string Farbe
        {
            get; set;

        } = Preferences.Get("AddNote-Color", "#ffffff");
     
        /// <summary>
        /// Chosen topic, empty by default, which leaves the disabled placeholder option showing
        /// until one of Themen is picked.
        /// </summary>
        private string Thema
        {
            get; set;
        } = Preferences.Get("AddNote-Topic", "");

        /// <summary>
        /// Title and note text restored from the last unsent draft; OnInitialized validates both
        /// before the create button can use them.
        /// </summary>
        private string Title = Preferences.Get("AddNote-Title", "");
        private string Notiz = Preferences.Get("AddNote-Note", "");

        /// <summary>
        /// Validation text shown under each field; these starting values match the empty state and
        /// are overwritten by OnInitialized, CheckTitle and CheckNotiz.
        /// </summary>
        private string TitleMessage = "Titel darf nicht leer sein";
        private string NotizMessage = "Notiz darf nicht leer sein";

        /// <summary>
        /// Red for invalid and, once set by validation, green for valid; each color is used both
        /// for the field border and for its message.
        /// </summary>
        private string TitleMessageColor = "rgb(239 68 68)";
        private string NotizMessageColor = "rgb(239 68 68)";

        /// <summary>
        /// Whether the note gets a calendar date; it picks between the dated and undated save paths
        /// and hides the date input when false.
        /// </summary>
        private bool showDate = Preferences.Get("AddNote-ShowDate", false);
        /// <summary>
        /// Defaults to today at midnight when no date was stored.
        /// </summary>
        private DateTime Datum = Preferences.Get("AddNote-Date", DateTime.Today);

        /// <summary>
        /// True means save online, but it is consulted only when userId is nonzero; otherwise
        /// AddNoteFunc stores locally whatever this holds.
        /// </summary>
        private bool saveOnline = Preferences.Get("AddNote-OnlineLocal", true);

        /// <summary>
        /// Read once when the component is created; 0, which is also the default for a missing key,
        /// hides the online/local switch and forces local saving.
        /// </summary>
        private int userId = Preferences.Get("id", 0);

        private bool loading;
        /// <summary>
        /// Copy of the stored id, read again just before each online request and sent in its body.
        /// </summary>
        private int id;
        /// <summary>
        /// Set once a save path has stored the note; only then does AddNoteFunc clear the draft.
        /// </summary>
        private bool saved;

        /// <summary>
        /// AddNoteFunc saves nothing unless both flags are true.
        /// </summary>
        private bool TitleIsOk;
        private bool NotizIsOk;

        /// <summary>
        /// Lengths shown in the counters above the title and note fields.
        /// </summary>
        private int titleLength;
        private int noteLength;

        /// <summary>
        /// Set in OnInitialized for Android and iOS; only then is the spacer below the buttons
        /// rendered.
        /// </summary>
        private bool isMobile;

        /// <summary>
        /// Set while a text field has been clicked and not yet left, and used as the sign that an
        /// on-screen keyboard is visible.
        /// </summary>
        bool isKeyboardOpen = false;

        /// <summary>
        /// Topic choices for the select; each option's value and label are the same string, so
        /// Thema stores the visible text.
        /// </summary>
        private static readonly string[] Themen = { "Einfach eine Notiz", "Wichtig", "Info", "Termin", "Merken" };

        /// <summary>
        /// Builds the page in this order: color and topic, the calendar checkbox with its optional
        /// date, the online/local switch when userId is nonzero, the title and note fields with
        /// counters and messages, then the buttons and the mobile spacer.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "w-full flex flex-wrap flex-col items-center text-white login z-0");
            builder.AddMarkupContent(2, "<h1>Notiz Hinzufügen</h1>\r\n    ");

            // Farbe und Thema
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "flex p-0 m-0 mb-5 AddNote vhFlex");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "AddNote");
            builder.AddMarkupContent(7, "<p class=\"text-md p-0 m-0 text-start\">Farbe:</p>\r\n            ");
            // Each input pairs an oninput handler, which stores the value on every change, with an
            // onchange binder that writes the field; SetUpdatesAttributeName tells the renderer
            // which attribute that binder keeps in sync.
            builder.OpenElement(8, "input");
            builder.AddAttribute(9, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, ColorChange));
            builder.AddAttribute(10, "type", "color");
            builder.AddAttribute(11, "class", "mr-2 ml-0 p-1 rounded-md h-10");
            builder.AddAttribute(12, "style", "width: 100%;");
            builder.AddAttribute(13, "placeholder", "#ffffff");
            builder.AddAttribute(14, "value", BindConverter.FormatValue(Farbe));
            builder.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Farbe = value, Farbe));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(16, "\r\n        ");

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "AddNote");
            builder.AddMarkupContent(19, "<p class=\"text-md p-0 m-0\">Thema:</p>            \r\n            ");
            builder.OpenElement(20, "select");
            builder.AddAttribute(21, "id", "selectOption");
            builder.AddAttribute(22, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, SelectChange));
            builder.AddAttribute(23, "class", "p-2 h-10 rounded-md w-full");
            builder.AddAttribute(24, "value", BindConverter.FormatValue(Thema));
            builder.AddAttribute(25, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Thema = value, Thema));
            builder.SetUpdatesAttributeName("value");
            // Empty value plus disabled: the placeholder shows while Thema is empty but cannot be
            // chosen again.
            builder.OpenElement(26, "option");
            builder.AddAttribute(27, "value");
            builder.AddAttribute(28, "disabled");
            builder.AddMarkupContent(29, "Wähle eine Thema");
            builder.CloseElement();
            // Sequence numbers identify a position in this source, not an element, so every option
            // from the loop reuses 30 to 32 and the renderer matches them by order.
            foreach (var thema in Themen)
            {
                builder.OpenElement(30, "option");
                builder.AddAttribute(31, "value", thema);
                builder.AddContent(32, thema);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(50, "\r\n    ");

            // Kalender
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "flex items-center my-4 h-fit AddNote vhFlex");
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "flex h-8 items-center mb-5 AddNote");
            builder.AddMarkupContent(55, "<p class=\"text-md p-0 m-0\">Notiz im Kalender anzeigen:</p>\r\n            ");
            builder.OpenElement(56, "input");
            builder.AddAttribute(57, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, ShowDateChange));
            builder.AddAttribute(58, "type", "checkbox");
            builder.AddAttribute(59, "class", "h-5 w-5");
            builder.AddAttribute(60, "checked", BindConverter.FormatValue(showDate));
            builder.AddAttribute(61, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => showDate = value, showDate));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();

            // The date input exists only while the checkbox is ticked; unticking removes it but
            // keeps Datum and its stored key.
            if (showDate)
            {
                builder.OpenElement(62, "input");
                builder.AddAttribute(63, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, DateChange));
                builder.AddAttribute(64, "type", "date");
                builder.AddAttribute(65, "class", "mb-5 p-2 rounded-md AddNote");
                // Date inputs expect yyyy-MM-dd, so 3 May 2024 is written as 2024-05-03 whatever
                // the device culture is.
                builder.AddAttribute(66, "value", BindConverter.FormatValue(Datum, "yyyy-MM-dd", CultureInfo.InvariantCulture));
                builder.AddAttribute(67, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => Datum = value, Datum, "yyyy-MM-dd", CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            builder.CloseElement();

            // Lokal oder Online speichern
            if (userId != 0)
            {
                builder.OpenElement(68, "div");
                builder.AddAttribute(69, "class", "flex h-fit py-2 justify-start items-center mt-1 gap-1 vhFlex");
                builder.AddAttribute(70, "style", "width: 50%;");
                builder.AddMarkupContent(71, "<p>Notiz Lokal speichern</p>\r\n            ");
                builder.OpenElement(72, "label");
                builder.AddAttribute(73, "class", "switch");
                builder.OpenElement(74, "input");
                builder.AddAttribute(75, "type", "checkbox");
                // Checked means online; the text before the switch reads local and the text after
                // it reads online, so the switch points toward the chosen target.
                builder.AddAttribute(76, "checked", BindConverter.FormatValue(CheckLocal));
                builder.AddAttribute(77, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => CheckLocal = value, CheckLocal));
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.AddMarkupContent(78, "\r\n                <span class=\"slider round\"></span>");
                builder.CloseElement();
                builder.AddMarkupContent(79, "\r\n            ");
                builder.AddMarkupContent(80, "<p>Notiz Online speichern</p>");
                builder.CloseElement();
            }

            // Titel
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "text-md p-0 m-0 flex items-center justify-between AddNote");
            builder.AddAttribute(83, "style", "margin-bottom: -12px;");
            builder.AddMarkupContent(84, "<p>Titel:</p>\r\n        ");
            builder.OpenElement(85, "p");
            // Counter text such as 12 / 70 is built from two content frames instead of one joined
            // string.
            builder.AddContent(86, titleLength);
            builder.AddContent(87, " / 70");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(88, "\r\n    ");

            builder.OpenElement(89, "input");
            builder.AddAttribute(90, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, CheckTitle));
            builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ActivateKeyboard));
            builder.AddAttribute(92, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, DeactivateKeyboard));
            builder.AddAttribute(93, "type", "text");
            builder.AddAttribute(94, "class", "p-2 mb-1 rounded-md AddNote z-10");
            // The border uses the same color as the message below it, so both change together when
            // validation flips.
            builder.AddAttribute(95, "style", "border: 5px solid " + TitleMessageColor);
            builder.AddAttribute(96, "maxlength", "70");
            builder.AddAttribute(97, "value", BindConverter.FormatValue(Title));
            builder.AddAttribute(98, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Title = value, Title));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(99, "\r\n    ");

            builder.OpenElement(100, "p");
            builder.AddAttribute(101, "class", "text-md p-0 m-0 mb-5 AddNote");
            builder.AddAttribute(102, "style", "color: " + TitleMessageColor);
            builder.AddContent(103, TitleMessage);
            builder.CloseElement();
            builder.AddMarkupContent(104, "\r\n    ");

            // Notiz
            builder.OpenElement(105, "div");
            builder.AddAttribute(106, "class", "text-md p-0 m-0 flex items-center justify-between AddNote");
            builder.AddAttribute(107, "style", "margin-bottom: -12px;");
            builder.AddMarkupContent(108, "<p>Notiz:</p>\r\n        ");
            builder.OpenElement(109, "p");
            builder.AddContent(110, noteLength);
            builder.AddContent(111, " / 500");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(112, "\r\n    ");

            builder.OpenElement(113, "textarea");
            builder.AddAttribute(114, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, CheckNotiz));
            builder.AddAttribute(115, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ActivateKeyboard));
            builder.AddAttribute(116, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, DeactivateKeyboard));
            builder.AddAttribute(117, "class", "mb-1 p-2 rounded-md AddNote z-10");
            builder.AddAttribute(118, "style", "border: 5px solid " + NotizMessageColor);
            builder.AddAttribute(119, "maxlength", "500");
            builder.AddAttribute(120, "rows", "10");
            builder.AddAttribute(121, "value", BindConverter.FormatValue(Notiz));
            builder.AddAttribute(122, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Notiz = value, Notiz));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(123, "\r\n    ");

            builder.OpenElement(124, "p");
            builder.AddAttribute(125, "class", "text-md p-0 m-0 mb-5 AddNote");
            builder.AddAttribute(126, "style", "color: " + NotizMessageColor);
            builder.AddContent(127, NotizMessage);
            builder.CloseElement();
            builder.AddMarkupContent(128, "\r\n    ");

            // Buttons
            builder.OpenElement(129, "button");
            builder.AddAttribute(130, "class", "btn1 AddNote mb-2");
            // With an invalid title or note, AddNoteFunc stores nothing and the page stays as it
            // is.
            builder.AddAttribute(131, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNoteFunc));
            builder.AddContent(132, "Erstellen");
            builder.CloseElement();
            builder.AddMarkupContent(133, "\r\n    ");

            builder.OpenElement(134, "p");
            builder.AddAttribute(135, "class", "cursor-pointer");
            builder.AddAttribute(136, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetChanges));
            builder.AddMarkupContent(137, "Änderungen zurücksetzen");
            builder.CloseElement();

            if (isMobile)
            {
                builder.OpenElement(138, "div");
                // Adds 200px of bottom padding while a field is active, so the content can scroll
                // above an on-screen keyboard.
                builder.AddAttribute(139, "style", (isKeyboardOpen ? "padding-bottom: 200px;" : "padding-bottom: 0") + ";");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Detects a mobile platform and derives the counters and validation state from the
        /// restored draft, so a page reopened with text already present shows green borders and no
        /// messages.
        /// </summary>
        protected override void OnInitialized()
        {
            isMobile = DeviceInfo.Platform == DevicePlatform.Android || DeviceInfo.Platform == DevicePlatform.iOS;

            // The counters start at the lengths of a restored draft.
            titleLength = Title.Length;
            noteLength = Notiz.Length;

            // TrimStart makes whitespace-only text count as empty, so a title of three spaces gets
            // the red message and TitleIsOk false; CheckTitle and CheckNotiz use the same rule.
            if (Title.TrimStart() == "")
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

            if (Notiz.TrimStart() == "")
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

            StateHasChanged();
        }

        /// <summary>
        /// Runs on a click in either text field; the rerender adds the mobile spacer.
        /// </summary>
        private async Task ActivateKeyboard()
        {
            isKeyboardOpen = true;
            StateHasChanged();
        }

        /// <summary>
        /// Runs when either field loses focus; the rerender removes the spacer again.
        /// </summary>
        private void DeactivateKeyboard()
        {
            isKeyboardOpen = false;
            StateHasChanged();
        }

        /// <summary>
        /// Writes white to the color key and null to the other six draft keys; MAUI Preferences
        /// treats a null string value as removing the key.
        /// </summary>
        private void ResetChanges()
        {
            Preferences.Set("AddNote-Color", "#ffffff");
            Preferences.Set("AddNote-Topic", null);
            Preferences.Set("AddNote-Title", null);
            Preferences.Set("AddNote-Note", null);
            Preferences.Set("AddNote-Date", null);
            Preferences.Set("AddNote-ShowDate", null);
            Preferences.Set("AddNote-OnlineLocal", null);
            // OnInitialized only re-validates Title and Notiz as they are in memory; the fields
            // are not reloaded from the cleared keys. The reload that follows builds the page
            // again from those defaults.
            OnInitialized();
            Navigation.Refresh(true);
        }

        /// <summary>
        /// Runs on every keystroke and stores the draft at once, so text typed before the app
        /// closes is restored on the next visit.
        /// </summary>
        private void CheckTitle(ChangeEventArgs e)
        {
            Title = e.Value?.ToString();
            Preferences.Set("AddNote-Title", Title);
            // The counter shows characters, not words, against the maxlength of 70 on the input.
            titleLength = Title.Length;

            if (Title.TrimStart() == "")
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

            StateHasChanged();
        }

        /// <summary>
        /// Same steps as CheckTitle for the note text, with the counter measured against the
        /// textarea maxlength of 500.
        /// </summary>
        private void CheckNotiz(ChangeEventArgs e)
        {
            Notiz = e.Value?.ToString();
            Preferences.Set("AddNote-Note", Notiz);
            noteLength = Notiz.Length;

            if (Notiz.TrimStart() == "")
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

            StateHasChanged();
        }

        /// <summary>
        /// Stores each picked color in the draft; no rerender is requested here.
        /// </summary>
        private void ColorChange(ChangeEventArgs e)
        {
            Farbe = e.Value?.ToString();
            Preferences.Set("AddNote-Color", Farbe);
        }

        /// <summary>
        /// Stores the chosen topic text as the draft value.
        /// </summary>
        private void SelectChange(ChangeEventArgs e)
        {
            Thema = e.Value?.ToString();
            Preferences.Set("AddNote-Topic", Thema);
        }

        /// <summary>
        /// The checkbox event carries a bool, which is cast and stored here; the onchange binder
        /// then sets showDate too and rerenders, which shows or removes the date input.
        /// </summary>
        private void ShowDateChange(ChangeEventArgs e)
        {
            showDate = (bool)e.Value;
            Preferences.Set("AddNote-ShowDate", showDate);
        }

        /// <summary>
        /// Keeps only a value that parses; a cleared date input sends an empty string, which fails
        /// to parse and leaves both Datum and its key unchanged.
        /// </summary>
        private void DateChange(ChangeEventArgs e)
        {
            if (DateTime.TryParse(e.Value?.ToString(), out DateTime selectedDate))
            {
                Datum = selectedDate;
                Preferences.Set("AddNote-Date", Datum);
            }
        }

        /// <summary>
        /// Bound to the switch: the getter returns saveOnline, while the setter ignores the
        /// incoming value, flips saveOnline and stores it, so each change event from the checkbox
        /// toggles it once.
        /// </summary>
        private bool CheckLocal
        {
            get => saveOnline;
            set
            {
                saveOnline = !saveOnline;
                Preferences.Set("AddNote-OnlineLocal", saveOnline);
            }
        }

        /// <summary>
        /// Chooses one of four save methods from two questions: online when saveOnline holds and
        /// userId is nonzero, dated when showDate is true. For example, userId 5 with saveOnline
        /// true and showDate false leads to SaveOnline. Exceptions from any path are caught here,
        /// so the page stays open with the current input.
        /// </summary>
        async Task AddNoteFunc()
        {
            try
            {
                if(TitleIsOk && NotizIsOk) //Wenn schreiben überhaupt erlaubt ist
                {
                    if (saveOnline && userId != 0) //Online
                    { 
                        if(showDate == false)//Notiz ohne Datum eintragen
                            await SaveOnline();
                        else
                            await SaveOnlineWithDate();//Notiz mit Datum eintragen
                    }
                    else //Lokal
                    { 
                        if(showDate == false)
                            await SaveLocal();
                        else
                            await SaveLocalWithDate();
                    }
                }

                // These keys are cleared only after the note was stored, so a refused or failed
                // save keeps the draft. Topic, date, show-date and the online/local choice are kept.
                if (saved)
                {
                    Preferences.Set("AddNote-Title", "");
                    Preferences.Set("AddNote-Note", "");
                    Preferences.Set("AddNote-Color", "#FFFFFF");
                }
            }
            catch (Exception e)
            {
            }
        }

        private async Task SaveOnline()
        {
            loading = true;
            // Reads the id at send time instead of using userId, so the body carries whatever id
            // is stored now.
            id = Preferences.Get("id", 0); 
            // Anonymous object whose property names become the JSON keys Title, Notiz, Farbe,
            // Thema and id, in the casing written here, under default System.Text.Json settings.
            var note = new
            {
                Title,
                Notiz,
                Farbe,
                Thema,
                id
            };

            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Post, "api/ZalmeVel/CyvaTra/addNote");
                // The next line replaces the content type with plain application/json, which drops
                // the charset parameter that StringContent adds.
                request.Content = new StringContent(JsonSerializer.Serialize(note), encoding: Encoding.UTF8, mediaType: "application/json");
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                var response = await Http.SendAsync(request); //rufe die api auf

                // On a non-success status or an exception, the fields stay as typed and the page
                // stays open, so the user can press the button again. The draft keys are kept.
                if (response.IsSuccessStatusCode)
                {
                    // saved is set so that AddNoteFunc clears the draft keys once this method
                    // returns; the in-memory fields are blanked here before leaving the page.
                    saved = true;
                    Title = "";
                    Notiz = "";
                    Farbe = "";
                    Thema = "";
                    Navigation.NavigateTo("/notizen", forceLoad: false, replace: false);
                }

            }
            catch (Exception e)
            {
            }

            loading = false;
        }

        private async Task SaveOnlineWithDate()
        {
            loading = true;
            id = Preferences.Get("id", 0);
            // Same body as SaveOnline plus Datum. System.Text.Json writes it as an ISO 8601
            // string, for example 2024-05-03T00:00:00, with no zone because the date input yields
            // an unspecified kind.
            var note = new
            {
                Title,
                Notiz,
                Farbe,
                Thema,
                id,
                Datum
            };

            try
            {
                // Separate endpoint for dated notes; the response is handled the same way as in
                // SaveOnline.
                using var request = new HttpRequestMessage(HttpMethod.Post, "api/ZalmeVel/CyvaTra/addNote/withDate");
                request.Content = new StringContent(JsonSerializer.Serialize(note), encoding: Encoding.UTF8, mediaType: "application/json");
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");


                var response = await Http.SendAsync(request); //Rufe die api auf

                if (response.IsSuccessStatusCode)
                {
                    saved = true;
                    Title = "";
                    Notiz = "";
                    Farbe = "";
                    Thema = "";
                    Navigation.NavigateTo("/notizen", forceLoad: false, replace: false);
                }
            }
            catch (Exception e)
            {
            }

            loading = false;
        }
        /// <summary>
        /// Builds a Note for the local database from the current form values and the local creation
        /// time, without any calendar fields.
        /// </summary>
        private async Task SaveLocal()
        {
            var n = new Note
            {
                Title = Title,
                Notiz = Notiz,
                Color = Farbe,
                Topic = Thema,
                CreatedAt = DateTime.Now
            };

            // saved is set only after SaveNoteAsync returns; if the call throws, AddNoteFunc
            // catches it and the draft stays.
            await Database.SaveNoteAsync(n); //Trage ein
            saved = true;
            await Database.GetNotesAsync(); //Rufe eiun kram auf

            // Opens the notes list once the note is stored.
            Navigation.NavigateTo("/notizen", forceLoad: false, replace: false);
        }

        /// <summary>
        /// Local save for a dated note; Date holds Datum in the sortable s format, so 3 May 2024
        /// becomes 2024-05-03T00:00:00.
        /// </summary>
        private async Task SaveLocalWithDate()
        {
            // Same fields as SaveLocal plus DateTime and Date. Without them the note has no
            // calendar date, and that is the only difference between the two local paths.
            var n = new Note
            {
                Title = Title,
                Notiz = Notiz,
                Color = Farbe,
                Topic = Thema,
                DateTime = Datum,
                Date = Datum.ToString("s"),
                CreatedAt = DateTime.Now
            };

            // As in SaveLocal, saved follows a completed insert, and navigating to the list ends
            // the page.
            await Database.SaveNoteAsync(n); //trage den kram ein
            saved = true;
            await Database.GetNotesAsync(); //Rufe eiun kram auf

            Navigation.NavigateTo("/notizen", forceLoad: false, replace: false);
        }
    }
}
