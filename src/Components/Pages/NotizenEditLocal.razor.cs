/*
 * Edits one stored note chosen by the route id, and keeps each unsaved change as a per-note draft
 * in device Preferences so it outlasts leaving the page. OnInitializedAsync loads the note through
 * DatabaseService, then lets any draft values replace the loaded fields. The input handlers write
 * each change both to the note and to its draft key, which is the note id followed by a field
 * suffix. ResetChanges removes the drafts and runs initialization again to show the stored values.
 * UpdateNoteFunc saves only when the title and text checks pass, writing a copy with or without a
 * date depending on the calendar checkbox, then returns to /notizen.
 */
using CyvaTra.Models;
using CyvaTra.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using System.Globalization;
using System.Net.Http;

namespace CyvaTra.Components.Pages
{
    /// <summary>
    /// The int constraint means a non-numeric id segment does not match this route at all.
    /// </summary>
    [Route("/notizen/local/edit/{id:int}")]
    public class NotizenEditLocal : ComponentBase
    {
        /// <summary>
        /// Each entry is both the option value and its visible label, so note.Topic holds exactly
        /// one of these strings once the user picks one.
        /// </summary>
        private static readonly string[] Topics = { "Einfach eine Notiz", "Wichtig", "Info", "Termin", "Merken" };

        /// <summary>
        /// Stays null until FetchNote completes; BuildRenderTree shows only the loading text until
        /// then.
        /// </summary>
        private Models.Note note;
        private bool loading;
        [Inject] private DatabaseService Database { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private HttpClient Http { get; set; }
        [Parameter] public int Id { get; set; }
        private int idUser;
        /// <summary>
        /// Controls both whether the date picker is rendered and which save method UpdateNoteFunc
        /// calls.
        /// </summary>
        private bool showDate = false;
        /// <summary>
        /// Live character counts shown next to the title and text fields; set at initialization and
        /// on every input event.
        /// </summary>
        private int titleLength;
        private int noteLength;
        private string TitleMessage = "";
        private string NotizMessage = "";
        /// <summary>
        /// Green while the field is valid, red after an empty entry; the same colour drives the
        /// border and the message text.
        /// </summary>
        private string TitleMessageColor = "rgb(34 197 94)";
        private string NotizMessageColor = "rgb(34 197 94)";
        /// <summary>
        /// These flags start true and change only in CheckTitle and CheckNotiz, so they reflect the
        /// last edit of each field.
        /// </summary>
        private bool TitleIsOk = true;
        private bool NotizIsOk = true;
        private bool isMobile;
        private bool isKeyboardOpen;

        /// <summary>
        /// Sequence numbers are fixed per source position so the renderer's diff can match frames
        /// between renders; they must not be computed at runtime.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The whole form reads note fields, so nothing else may be emitted before the note is
            // loaded.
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
            // oninput stores the draft on every change, while the onchange binder below also
            // writes note.Color; both end with the same value.
            builder.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, ColorChange));
            builder.AddAttribute(11, "type", "color");
            builder.AddAttribute(12, "class", "mr-2 ml-0 p-1 rounded-md h-10");
            builder.AddAttribute(13, "style", "width: 100%");
            builder.AddAttribute(14, "placeholder", "#fff");
            builder.AddAttribute(15, "value", BindConverter.FormatValue(note.Color));
            builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, value => note.Color = value, note.Color));
            // Tells the renderer the binder owns the value attribute, so a re-render does not
            // overwrite what the user is picking.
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
            builder.AddAttribute(26, "onchange", EventCallback.Factory.CreateBinder(this, value => note.Topic = value, note.Topic));
            builder.SetUpdatesAttributeName("value");
            // An empty, disabled first option acts as a prompt and cannot be chosen again once a
            // topic is set.
            builder.OpenElement(27, "option");
            builder.AddAttribute(28, "value");
            builder.AddAttribute(29, "disabled");
            builder.AddMarkupContent(30, "Wähel eine Thema");
            builder.CloseElement();
            // The loop reuses sequence numbers 31 to 34 for every option; that is allowed because
            // each pass emits the same frame shape.
            foreach (string topic in Topics)
            {
                builder.AddMarkupContent(31, "\r\n                    ");
                builder.OpenElement(32, "option");
                builder.AddAttribute(33, "value", topic);
                builder.AddContent(34, topic);
                builder.CloseElement();
            }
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
            // For a checkbox the event value arrives as a bool, which ShowDateChange relies on
            // when it casts it.
            builder.AddAttribute(61, "checked", BindConverter.FormatValue(showDate));
            builder.AddAttribute(62, "onchange", EventCallback.Factory.CreateBinder(this, value => showDate = value, showDate));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();
            // The date input exists only while the checkbox is ticked, so unticking removes it and
            // its handlers from the page.
            if (showDate)
            {
                builder.OpenElement(63, "input");
                builder.AddAttribute(64, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, DateChange));
                builder.AddAttribute(65, "type", "date");
                builder.AddAttribute(66, "class", "mb-5 p-2 rounded-md AddNote");
                // The HTML date input only accepts the yyyy-MM-dd form, hence the invariant
                // culture and explicit pattern.
                builder.AddAttribute(67, "value", BindConverter.FormatValue(note.DateTime, "yyyy-MM-dd", CultureInfo.InvariantCulture));
                builder.AddAttribute(68, "onchange", EventCallback.Factory.CreateBinder(this, value => note.DateTime = value, note.DateTime, "yyyy-MM-dd", CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            builder.CloseElement();

            // Title
            builder.AddMarkupContent(69, " \r\n        ");
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "text-md p-0 m-0 flex items-center justify-between AddNote");
            builder.AddAttribute(72, "style", "margin-bottom: -12px;");
            builder.AddMarkupContent(73, "<p>Titel:</p>\r\n            ");
            builder.OpenElement(74, "p");
            // Together with maxlength below, the counter shows how many of the 70 allowed
            // characters are used.
            builder.AddContent(75, titleLength);
            builder.AddContent(76, " / 70");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(77, "\r\n        ");
            builder.OpenElement(78, "input");
            builder.AddAttribute(79, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, CheckTitle));
            // Clicking a field marks the keyboard as open and leaving it marks it closed; only the
            // mobile spacer at the end reads this state.
            builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ActivateKeyboard));
            builder.AddAttribute(81, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, DeactivateKeyboard));
            builder.AddAttribute(82, "type", "text");
            builder.AddAttribute(83, "class", "mb-1 p-2 rounded-md AddNote");
            // The border colour follows validation, turning red when the title is blank.
            builder.AddAttribute(84, "style", "border: 5px solid " + TitleMessageColor);
            builder.AddAttribute(85, "maxlength", "70");
            builder.AddAttribute(86, "value", BindConverter.FormatValue(note.Title));
            builder.AddAttribute(87, "onchange", EventCallback.Factory.CreateBinder(this, value => note.Title = value, note.Title));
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
            builder.AddAttribute(103, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, CheckNotiz));
            builder.AddAttribute(104, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ActivateKeyboard));
            builder.AddAttribute(105, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, DeactivateKeyboard));
            builder.AddAttribute(106, "class", "mb-1 p-2 rounded-md AddNote");
            builder.AddAttribute(107, "style", "border: 5px solid " + NotizMessageColor);
            builder.AddAttribute(108, "maxlength", "500");
            builder.AddAttribute(109, "rows", "10");
            builder.AddAttribute(110, "value", BindConverter.FormatValue(note.Notiz));
            builder.AddAttribute(111, "onchange", EventCallback.Factory.CreateBinder(this, value => note.Notiz = value, note.Notiz));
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
            // Submits through UpdateNoteFunc, which does nothing while either field is marked
            // invalid.
            builder.AddAttribute(120, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateNoteFunc));
            builder.AddContent(121, "Bearbeiten");
            builder.CloseElement();
            builder.AddMarkupContent(122, "\r\n        ");
            builder.OpenElement(123, "p");
            builder.AddAttribute(124, "class", "cursor-pointer");
            // Discards all drafts for this note and reloads it from the database.
            builder.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetChanges));
            builder.AddMarkupContent(126, "Änderungen zurücksetzen");
            builder.CloseElement();

            // On phones a bottom padding of 200px while a field has focus keeps the inputs
            // scrollable above the on-screen keyboard.
            if (isMobile)
            {
                builder.OpenElement(127, "div");
                builder.AddAttribute(128, "style", (isKeyboardOpen ? "padding-bottom: 200px;" : "padding-bottom: 0") + ";");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Order matters: the note must be fetched before any Preferences key can be built from its
        /// id, and counters are taken after draft values overwrite the fields.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await FetchNote();
            // A date applies if the note has one or a draft date was stored; an empty draft, left by
            // a cleared date field, counts as none. Otherwise the picker defaults to today.
            if (note.Date != "" && note.Date != null || Preferences.Get(note.Id.ToString() + "EditNote-local-Date", "") != "")
            {
                // A non-empty draft date wins over the stored one; RoundtripKind keeps any Z or
                // offset in the string, and a plain yyyy-MM-dd or sortable string without one
                // parses with an unspecified kind.
                DateTime dateTime = DateTime.Parse(Preferences.Get(note.Id.ToString() + "EditNote-local-Date", "") is { Length: > 0 } draft ? draft : note.Date,
                    null, System.Globalization.DateTimeStyles.RoundtripKind);
                note.DateTime = dateTime;
                showDate = Preferences.Get(note.Id.ToString() + "EditNote-ShowDate", true);
            }
            else
            {
                // Gives the picker a starting value in case the user ticks the checkbox later.
                note.DateTime = DateTime.Today;
            }
            // Preferences.Get returns the given default when the key is absent, so each field
            // keeps its database value unless a draft exists.
            note.Color = Preferences.Get(note.Id.ToString() + "EditNote-local-Color", note.Color);
            note.Topic = Preferences.Get(note.Id.ToString() + "EditNote-local-Topic", note.Topic);
            note.Title = Preferences.Get(note.Id.ToString() + "EditNote-local-Title", note.Title);
            note.Notiz = Preferences.Get(note.Id.ToString() + "EditNote-local-Note", note.Notiz);
            // With no saved draft the date section starts open only for a note that has a date.
            showDate = Preferences.Get(note.Id.ToString() + "EditNote-local-ShowDate", !string.IsNullOrEmpty(note.Date));
            // Counters come from the fields as shown, drafts included.
            titleLength = note.Title.Length;
            noteLength = note.Notiz.Length;
        }
        protected override void OnInitialized()
        {
            // Blazor runs OnInitialized before OnInitializedAsync, so the platform check is done
            // before the first render, including the loading render.
            isMobile = DeviceInfo.Platform == DevicePlatform.Android || DeviceInfo.Platform == DevicePlatform.iOS;
        }
        private async Task ResetChanges()
        {
            // Setting a string preference to null removes the key, so the later Get calls fall
            // back to their defaults.
            Preferences.Set(note.Id.ToString() + "EditNote-local-Color", null);
            Preferences.Set(note.Id.ToString() + "EditNote-local-Topic", null);
            Preferences.Set(note.Id.ToString() + "EditNote-local-Title", null);
            Preferences.Set(note.Id.ToString() + "EditNote-local-Note", null);
            Preferences.Set(note.Id.ToString() + "EditNote-local-Date", null);
            Preferences.Set(note.Id.ToString() + "EditNote-local-ShowDate", null);
            // Re-running initialization fetches the note from the database again, dropping any
            // in-memory edits along with the drafts.
            await OnInitializedAsync();
            // The handler's own completion would also trigger a render; this makes the reset
            // visible immediately.
            StateHasChanged();
        }
        private async Task ActivateKeyboard()
        {
            // No await is used, so this runs synchronously despite the Task return type.
            isKeyboardOpen = true;
            StateHasChanged();
        }
        private void DeactivateKeyboard()
        {
            isKeyboardOpen = false;
            StateHasChanged();
        }
        private void CheckTitle(ChangeEventArgs e)
        {
            // The raw input replaces the title on every keystroke, not only when focus leaves the
            // field.
            note.Title = e.Value?.ToString();
            titleLength = note.Title.Length;
            // TrimStart means a title of only spaces, such as "   ", becomes "" and is rejected
            // like an empty one.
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
            // The draft is stored whether or not the title is valid, so an empty draft can be
            // restored on the next visit.
            Preferences.Set(note.Id.ToString() + "EditNote-local-Title", note.Title);
        }
        private void CheckNotiz(ChangeEventArgs e)
        {
            note.Notiz = e.Value?.ToString();
            noteLength = note.Notiz.Length;
            if (note.Notiz.TrimStart() == "")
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
            Preferences.Set(note.Id.ToString() + "EditNote-local-Note", note.Notiz);
        }
        private async Task UpdateNoteFunc()
        {
            // Both checks must pass; otherwise the click is ignored and the red message stays
            // shown.
            if (TitleIsOk && NotizIsOk)
            {
                // The checkbox alone decides whether a date is saved; an earlier picked date is
                // dropped when it is unticked.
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
        private void ColorChange(ChangeEventArgs e)
        {
            note.Color = e.Value?.ToString();
            Preferences.Set(note.Id.ToString() + "EditNote-local-Color", note.Color);
        }
        private void SelectChange(ChangeEventArgs e)
        {
            note.Topic = e.Value?.ToString();
            Preferences.Set(note.Id.ToString() + "EditNote-local-Topic", note.Topic);
        }
        private void ShowDateChange(ChangeEventArgs e)
        {
            // Direct cast: this handler expects the bool that a checkbox event carries.
            showDate = (bool)e.Value;
            Preferences.Set(note.Id.ToString() + "EditNote-local-ShowDate", showDate);
        }
        private void DateChange(ChangeEventArgs e)
        {
            // The raw string is kept in note.Date and the draft even when empty, for example after
            // the field is cleared.
            note.Date = e.Value?.ToString();
            Preferences.Set(note.Id.ToString() + "EditNote-local-Date", note.Date);
            // If parsing fails, as with an empty string, note.DateTime keeps its previous value.
            if (DateTime.TryParse(e.Value?.ToString(), out DateTime parsedDate))
            {
                note.DateTime = parsedDate;
            }
        }

        private async Task FetchNote()
        {
            loading = true;
            // The loaded note is stored as returned and becomes the object every handler edits.
            note = await Database.GetNoteAsync(Id);
            loading = false;
        }
        private async Task UpdateNotes()
        {
            // A fresh object is built from the edited fields with the same Id; Date and DateTime
            // are not assigned here.
            Models.Note noteSav = new Models.Note()
            {
                Id = note.Id,
                Title = note.Title,
                Notiz = note.Notiz,
                Color = note.Color,
                Topic = note.Topic,
                CreatedAt = DateTime.Now
            };
            await Database.SaveNoteAsync(noteSav);
            // Navigates within the app without a full reload and without replacing the history
            // entry.
            Navigation.NavigateTo("/notizen", false, false);
        }
        private async Task UpdateNoteswithDate()
        {
            Models.Note noteSav = new Models.Note()
            {
                Id = note.Id,
                Title = note.Title,
                Notiz = note.Notiz,
                Color = note.Color,
                Topic = note.Topic,
                DateTime = note.DateTime,
                Date = note.DateTime.ToString("s"),
                CreatedAt = DateTime.Now
            };
            await Database.SaveNoteAsync(noteSav);
            await Database.GetNotesAsync();
            Navigation.NavigateTo("/notizen", false, false);
        }
    }
}
