/*
 * Renders the settings page and saves each choice straight to the platform's key-value preference
 * store rather than to component fields. Three switches read and write their preference on every
 * access; the theme dropdown saves on input, and a confirm dialog can wipe the whole store. On
 * platforms other than Android and iOS a collapsible editor lets the user pick one of nine hotkey
 * slots and then press a key combination, which a script-side key listener reports through a .NET
 * object reference created after the first render. RecordHotkey writes each accepted combination
 * at once, so "Save Hotkeys" only ends recording and Dispose releases the interop reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace CyvaTra.Components.Pages
{
    /// <summary>
    /// Routed at /settings; IDisposable is implemented so the interop reference created after the
    /// first render can be released when the component is torn down.
    /// </summary>
    [Route("/settings")]
    public class Einstellungen : ComponentBase, IDisposable
    {
        /// <summary>
        /// Both services are filled in by the framework's injection before lifecycle methods run,
        /// so they are usable in OnInitialized and OnAfterRenderAsync.
        /// </summary>
        [Inject]
        private NavigationManager Navigation { get; set; }
        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Controls only whether the hotkey editor below the "Hotkeys:" header is rendered; it
        /// starts collapsed and is never saved.
        /// </summary>
        private bool showHotkeySettings = false;


        /// <summary>
        /// Read once when the component is created; an empty default leaves the dropdown on its
        /// disabled placeholder option until the user picks a theme.
        /// </summary>
        private string? Thema { get; set; } = Preferences.Get("Home-Topic", "");
        /// <summary>
        /// Slot armed for recording: 1 to 9 select a hotkey in RecordHotkey, and 0 (the start value
        /// and the value after saving) makes every key press a no-op.
        /// </summary>
        private int active = 0;

        /// <summary>
        /// Decided once in OnInitialized; when true the whole hotkey section is left out of the
        /// render tree.
        /// </summary>
        private bool isMobile;

        /// <summary>
        /// The three switch properties have no backing field: each get reads the stored value and
        /// each set writes it, so a flipped switch is persisted at once and a cleared store shows
        /// the default here on the next render.
        /// </summary>
        private bool CheckHover
        {
            get => Preferences.Get("SwitchPreference", false);
            set => Preferences.Set("SwitchPreference", value);
        }
        private bool CheckAB
        {
            get => Preferences.Get("ab", false);
            set => Preferences.Set("ab", value);
        }
        /// <summary>
        /// Unlike the other two switches, this one defaults to on when nothing is stored.
        /// </summary>
        private bool CheckShortNotesHome
        {
            get => Preferences.Get("KurzNotiz-Home", true);
            set => Preferences.Set("KurzNotiz-Home", value);
        }

        /// <summary>
        /// Toggled by showDeleteDialog; while true the confirmation overlay is rendered ahead of
        /// the page content.
        /// </summary>
        private bool deleteDialogOpen = false;

        /// <summary>
        /// Display copies of the nine hotkeys, loaded once at construction with the shown defaults.
        /// RecordHotkey and reset keep each copy in step with its stored value.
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
        /// Snapshot of the nine current combinations, used only for the duplicate test in
        /// RecordHotkey; it is rebuilt after every render and in reset.
        /// </summary>
        private List<string> hotkeys = new List<string>();



        /// <summary>
        /// Chooses which hotkey slot the next key press fills (1 to 9, see RecordHotkey). It
        /// clears "hk_aktive" while recording, and hk_Active_ChangeState sets it back to true.
        /// </summary>
        private void setActive(int newActive)
        {
            active = newActive;
            Preferences.Set("hk_aktive", false);
            StateHasChanged();
    } 
        /// <summary>
        /// Confirmed by the "Ja" button: removes every stored key, not just the ones this page
        /// writes, then closes the dialog through the same toggle that opened it.
        /// </summary>
        private void ResetPreferences()
        {
            // Fields loaded at construction (theme and hotkey strings) keep their current values
            // here; only the switch properties, which read the store live, show defaults on the
            // next render.
            Preferences.Clear();
            showDeleteDialog();
        }
        /// <summary>
        /// Open and close share this toggle, so each call flips the state; it is wired to the reset
        /// link, the overlay background and the "Nein" button.
        /// </summary>
        private void showDeleteDialog()
        {
            deleteDialogOpen = !deleteDialogOpen;
        }
        /// <summary>
        /// Bound to oninput, so the theme is saved as soon as a new option is chosen; the value is
        /// stringified and may be null if the event carries no value.
        /// </summary>
        private void SelectChange(ChangeEventArgs e)
        {
            Thema = e.Value?.ToString();
            Preferences.Set("Home-Topic", Thema);

        }

        /// <summary>
        /// Each builder call carries a fixed sequence number that the renderer uses to match frames
        /// between renders, so a new element needs its own unused number rather than one borrowed
        /// from another branch. Every OpenElement must be paired with a CloseElement in the same
        /// branch.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The dialog is emitted as a sibling before the page container; its fixed,
            // full-screen, high z-index classes put it over the content.
            if (deleteDialogOpen)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "fixed w-full h-full top-0 flex justify-center items-center inset-0 bg-black bg-opacity-100 z-50 YesNo");
                // Clicking the dark background outside the box toggles the dialog closed.
                builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, showDeleteDialog));
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "bg-white p-6 rounded-lg shadow-xl text-center");
                // Stops clicks inside the white box from bubbling to the overlay, so a click on
                // the text or padding does not close the dialog.
                builder.AddEventStopPropagationAttribute(5, "onclick", true);
                builder.AddMarkupContent(6, "<h2 class=\"text-xl font-bold mb-4\">Willst du die Einstellungen zurücksetzen?</h2>\r\n\r\n            ");
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "flex justify-center space-x-4");
                builder.OpenElement(9, "button");
                // Only this button calls ResetPreferences; the other paths into showDeleteDialog
                // merely toggle the dialog.
                builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetPreferences));
                builder.AddAttribute(11, "class", "text-white px-4 py-2 rounded cursor-pointer mr-4");
                builder.AddAttribute(12, "style", "background-color: rgb(239 68 68);");
                builder.AddMarkupContent(13, "\r\n                    Ja\r\n                ");
                builder.CloseElement();
                builder.AddMarkupContent(14, "\r\n                ");
                builder.OpenElement(15, "button");
                // Same toggle as the overlay, so "Nein" just closes the dialog.
                builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, showDeleteDialog));
                builder.AddAttribute(17, "class", "text-white px-4 py-2 rounded cursor-pointer");
                builder.AddAttribute(18, "style", "background-color: rgb(34 197 94);");
                builder.AddMarkupContent(19, "\r\n                    Nein\r\n                ");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            // The 55px left margin and the reduced width leave room along the left edge of the
            // page.
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "flex flex-col items-center text-white text-arial");
            builder.AddAttribute(22, "style", "width: calc(100% - 55px); margin-left: 55px;");
            builder.AddMarkupContent(23, "<h1>Settings</h1>\r\n    ");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "flex h-8 items-center mt-3 gap-1");
            builder.AddMarkupContent(26, "<p>Nav Hover ein/aus</p>\r\n        ");
            builder.OpenElement(27, "label");
            builder.AddAttribute(28, "class", "switch");
            builder.OpenElement(29, "input");
            builder.AddAttribute(30, "type", "checkbox");
            // Two-way binding by hand: "checked" is formatted from the property and the binder
            // writes the new bool back through the setter, which saves it. SetUpdatesAttributeName
            // tells the renderer that onchange updates "checked".
            builder.AddAttribute(31, "checked", BindConverter.FormatValue(CheckHover));
            builder.AddAttribute(32, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => CheckHover = value, CheckHover));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(33, "\r\n            <span class=\"slider round\"></span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(34, " \r\n    ");
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "flex h-8 items-center mt-3 gap-1");
            builder.AddMarkupContent(37, "<p>Angemeldet bleiben, beim Neustart</p>\r\n        ");
            builder.OpenElement(38, "label");
            builder.AddAttribute(39, "class", "switch");
            builder.OpenElement(40, "input");
            builder.AddAttribute(41, "type", "checkbox");
            builder.AddAttribute(42, "checked", BindConverter.FormatValue(CheckAB));
            builder.AddAttribute(43, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => CheckAB = value, CheckAB));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(44, "\r\n            <span class=\"slider round\"></span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(45, "\r\n    ");
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "flex h-8 items-center mt-3 gap-1");
            builder.AddMarkupContent(48, "<p>Kurznotizen auf der Home Seite anzeigen</p>\r\n        ");
            builder.OpenElement(49, "label");
            builder.AddAttribute(50, "class", "switch");
            builder.OpenElement(51, "input");
            builder.AddAttribute(52, "type", "checkbox");
            builder.AddAttribute(53, "checked", BindConverter.FormatValue(CheckShortNotesHome));
            builder.AddAttribute(54, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => CheckShortNotesHome = value, CheckShortNotesHome));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(55, "\r\n            <span class=\"slider round\"></span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(56, "\r\n\r\n    ");
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "flex flex-col h-8 items-center mt-3 mb-12");
            builder.AddMarkupContent(59, "<p class=\"mb-0\">Thema auf der Homeseite anzeigen</p>\r\n        ");
            builder.OpenElement(60, "select");
            builder.AddAttribute(61, "id", "selectOption");
            // Both oninput and the onchange binder assign Thema, but only SelectChange on oninput
            // also saves the value.
            builder.AddAttribute(62, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, SelectChange));
            builder.AddAttribute(63, "class", "p-2 h-fit rounded-md w-full");
            builder.AddAttribute(64, "value", BindConverter.FormatValue(Thema));
            // The binder assigns the field only; the store is already updated by the oninput
            // handler above.
            builder.AddAttribute(65, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Thema = value, Thema));
            builder.SetUpdatesAttributeName("value");
            // Disabled placeholder with an empty value; it matches the empty default of Thema, so
            // it shows until a real theme is picked and cannot be chosen again.
            builder.OpenElement(66, "option");
            builder.AddAttribute(67, "value");
            builder.AddAttribute(68, "disabled");
            builder.AddContent(69, "Thema");
            builder.CloseElement();
            builder.AddMarkupContent(70, "\r\n            ");
            builder.OpenElement(71, "option");
            builder.AddAttribute(72, "value", "Alle");
            builder.AddContent(73, "Alle");
            builder.CloseElement();
            builder.AddMarkupContent(74, "\r\n            ");
            builder.OpenElement(75, "option");
            builder.AddAttribute(76, "value", "Einfach eine Notiz");
            builder.AddContent(77, "Einfach eine Notiz");
            builder.CloseElement();
            builder.AddMarkupContent(78, "\r\n            ");
            builder.OpenElement(79, "option");
            builder.AddAttribute(80, "value", "Wichtig");
            builder.AddContent(81, "Wichtig");
            builder.CloseElement();
            builder.AddMarkupContent(82, "\r\n            ");
            builder.OpenElement(83, "option");
            builder.AddAttribute(84, "value", "Info");
            builder.AddContent(85, "Info");
            builder.CloseElement();
            builder.AddMarkupContent(86, "\r\n            ");
            builder.OpenElement(87, "option");
            builder.AddAttribute(88, "value", "Termin");
            builder.AddContent(89, "Termin");
            builder.CloseElement();
            builder.AddMarkupContent(90, "\r\n            ");
            builder.OpenElement(91, "option");
            builder.AddAttribute(92, "value", "Merken");
            builder.AddContent(93, "Merken");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // The script listener is still attached on mobile, but without this section no slot
            // can be armed, so active stays 0 and key presses change nothing.
            if (!isMobile)
            {
                builder.OpenElement(94, "div");
                builder.AddAttribute(95, "class", "w-full flex flex-wrap justify-center items-center mt-4 group-hotkeys cursor-pointer");
                // Clicking anywhere on the header row flips the collapse state, and the arrow
                // below reflects it.
                builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showHotkeySettings = !showHotkeySettings));
                builder.AddMarkupContent(97, "<p class=\"child-hotkeys m-0 p-0 mr-1\">Hotkeys:</p>\r\n            ");
                builder.AddMarkupContent(98, "<p class=\"child-hotkeys  m-0 p-0 mr-2\"> (Veränderungne werden beim Wechseln der Seite Aktiv)</p>\r\n            ");
                builder.OpenElement(99, "span");
                builder.AddAttribute(100, "class", "child-hotkeys");
                builder.AddContent(101, showHotkeySettings ? "▲" : "▼");
                builder.CloseElement();
                builder.CloseElement();
                // The editor is shown only while expanded. Recorded keys still reach RecordHotkey
                // when it is collapsed, but they change nothing while active is 0.
                if (showHotkeySettings)
                {
                    builder.OpenElement(102, "div");
                    builder.AddAttribute(103, "class", "flex flex-col m-0 p-0 mt-4");
                    builder.OpenElement(104, "div");
                    builder.AddAttribute(105, "class", "flex items-center h-6 my-2 mt-6");
                    builder.AddMarkupContent(106, "<p class=\"mr-2\">Neue Notiz:</p>\r\n                    ");
                    builder.OpenElement(107, "p");
                    builder.AddAttribute(108, "class", "p-1 bg-Text-Hell text-Text-Dunkel rounded-md");
                    // Shows the in-memory copy, which RecordHotkey updates together with the
                    // store, so a new combination appears after the rerender it triggers.
                    builder.AddContent(109, hk_n);
                    builder.CloseElement();
                    builder.AddMarkupContent(110, "\r\n                    ");
                    builder.OpenElement(111, "button");
                    builder.AddAttribute(112, "class", "keyboard cursor-pointer");
                    // Slot numbers are offset from the field names: slot 1 is hk_n, slot 2 is
                    // hk_1, and so on up to slot 8 for hk_7. For example, this row's button arms
                    // slot 1, so the next key press is stored under "hk_n".
                    builder.AddAttribute(113, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => setActive(1)));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(114, "\r\n                ");
                    builder.OpenElement(115, "div");
                    builder.AddAttribute(116, "class", "flex items-center h-6 my-2");
                    builder.AddMarkupContent(117, "<p class=\"mr-2\">zu Home wechseln:</p>\r\n                    ");
                    builder.OpenElement(118, "p");
                    builder.AddAttribute(119, "class", "p-1 bg-Text-Hell text-Text-Dunkel rounded-md");
                    builder.AddContent(120, hk_1);
                    builder.CloseElement();
                    builder.AddMarkupContent(121, "\r\n                    ");
                    builder.OpenElement(122, "button");
                    builder.AddAttribute(123, "class", "keyboard cursor-pointer");
                    // Slot 2 maps to hk_1, the field shown in this row.
                    builder.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => setActive(2)));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(125, "\r\n                ");
                    builder.OpenElement(126, "div");
                    builder.AddAttribute(127, "class", "flex items-center h-6 my-2");
                    builder.AddMarkupContent(128, "<p class=\"mr-2\">zu Notizen wechseln</p>\r\n                    ");
                    builder.OpenElement(129, "p");
                    builder.AddAttribute(130, "class", "p-1 bg-Text-Hell text-Text-Dunkel rounded-md");
                    builder.AddContent(131, hk_2);
                    builder.CloseElement();
                    builder.AddMarkupContent(132, "\r\n                    ");
                    builder.OpenElement(133, "button");
                    builder.AddAttribute(134, "class", "keyboard cursor-pointer");
                    builder.AddAttribute(135, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => setActive(3)));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(136, "\r\n                ");
                    builder.OpenElement(137, "div");
                    builder.AddAttribute(138, "class", "flex items-center h-6 my-2");
                    builder.AddMarkupContent(139, "<p class=\"mr-2\">zum Kalender wechseln</p>\r\n                    ");
                    builder.OpenElement(140, "p");
                    builder.AddAttribute(141, "class", "p-1 bg-Text-Hell text-Text-Dunkel rounded-md");
                    builder.AddContent(142, hk_3);
                    builder.CloseElement();
                    builder.AddMarkupContent(143, "\r\n                    ");
                    builder.OpenElement(144, "button");
                    builder.AddAttribute(145, "class", "keyboard cursor-pointer");
                    builder.AddAttribute(146, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => setActive(4)));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(147, "\r\n                ");
                    builder.OpenElement(148, "div");
                    builder.AddAttribute(149, "class", "flex items-center h-6 my-2");
                    builder.AddMarkupContent(150, "<p class=\"mr-2\">zu den Einstellungen wechseln</p>\r\n                    ");
                    builder.OpenElement(151, "p");
                    builder.AddAttribute(152, "class", "p-1 bg-Text-Hell text-Text-Dunkel rounded-md");
                    builder.AddContent(153, hk_4);
                    builder.CloseElement();
                    builder.AddMarkupContent(154, "\r\n                    ");
                    builder.OpenElement(155, "button");
                    builder.AddAttribute(156, "class", "keyboard cursor-pointer");
                    builder.AddAttribute(157, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => setActive(5)));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(158, "\r\n                ");
                    builder.OpenElement(159, "div");
                    builder.AddAttribute(160, "class", "flex items-center h-6 my-2");
                    builder.AddMarkupContent(161, "<p class=\"mr-2\">zur Infoseite wechseln</p>\r\n                    ");
                    builder.OpenElement(162, "p");
                    builder.AddAttribute(163, "class", "p-1 bg-Text-Hell text-Text-Dunkel rounded-md");
                    builder.AddContent(164, hk_5);
                    builder.CloseElement();
                    builder.AddMarkupContent(165, "\r\n                    ");
                    builder.OpenElement(166, "button");
                    builder.AddAttribute(167, "class", "keyboard cursor-pointer");
                    builder.AddAttribute(168, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => setActive(6)));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(169, "\r\n                ");
                    builder.OpenElement(170, "div");
                    builder.AddAttribute(171, "class", "flex items-center h-6 my-2");
                    builder.AddMarkupContent(172, "<p class=\"mr-2\">zu den FAQ wechseln</p>\r\n                    ");
                    builder.OpenElement(173, "p");
                    builder.AddAttribute(174, "class", "p-1 bg-Text-Hell text-Text-Dunkel rounded-md");
                    builder.AddContent(175, hk_6);
                    builder.CloseElement();
                    builder.AddMarkupContent(176, "\r\n                    ");
                    builder.OpenElement(177, "button");
                    builder.AddAttribute(178, "class", "keyboard cursor-pointer");
                    builder.AddAttribute(179, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => setActive(7)));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(180, "\r\n                ");
                    builder.OpenElement(181, "div");
                    builder.AddAttribute(182, "class", "flex items-center h-6 my-2");
                    builder.AddMarkupContent(183, "<p class=\"mr-2\">zum Login wechseln</p>\r\n                    ");
                    builder.OpenElement(184, "p");
                    builder.AddAttribute(185, "class", "p-1 bg-Text-Hell text-Text-Dunkel rounded-md");
                    builder.AddContent(186, hk_7);
                    builder.CloseElement();
                    builder.AddMarkupContent(187, "\r\n                    ");
                    builder.OpenElement(188, "button");
                    builder.AddAttribute(189, "class", "keyboard cursor-pointer");
                    builder.AddAttribute(190, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => setActive(8)));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(191, "\r\n                ");
                    builder.OpenElement(192, "div");
                    builder.AddAttribute(193, "class", "flex items-center h-6 my-2");
                    builder.AddMarkupContent(194, "<p class=\"mr-2\">Kurznotiz erstellen</p> \r\n                    ");
                    builder.OpenElement(195, "p");
                    builder.AddAttribute(196, "class", "p-1 bg-Text-Hell text-Text-Dunkel rounded-md");
                    builder.AddContent(197, sh_s);
                    builder.CloseElement();
                    builder.AddMarkupContent(198, "\r\n                    ");
                    builder.OpenElement(199, "button");
                    builder.AddAttribute(200, "class", "keyboard cursor-pointer");
                    // Slot 9 is the last one RecordHotkey handles and maps to sh_s.
                    builder.AddAttribute(201, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => setActive(9)));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(202, "\r\n                ");
                    builder.OpenElement(203, "div");
                    builder.AddAttribute(204, "class", "flex");
                    builder.OpenElement(205, "button");
                    builder.AddAttribute(206, "class", "bg-Text-Hell text-Text-Dunkel py-2 w-32 rounded-md mr-3");
                    // Nothing is written here beyond the flag: every accepted combination was
                    // already stored by RecordHotkey, and this only sets active back to 0 to stop
                    // recording.
                    builder.AddAttribute(207, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, hk_Active_ChangeState));
                    builder.AddContent(208, "Save Hotkeys");
                    builder.CloseElement();
                    builder.AddMarkupContent(209, "\r\n                    ");
                    builder.OpenElement(210, "button");
                    builder.AddAttribute(211, "class", "bg-Text-Hell text-Text-Dunkel py-2 w-48 rounded-md");
                    // Restores all nine defaults; it does not change active, so an armed slot
                    // keeps recording after a reset.
                    builder.AddAttribute(212, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, reset));
                    builder.AddMarkupContent(213, "Hotkey zurücksetzen");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            // Plain link to the external profile page; it is not routed through NavigationManager.
            builder.AddMarkupContent(214, "<a href=\"https://notes-profile.example/profile\" class=\"my-6 link flex items-center group\">\r\n        Profileinstellungen \r\n        <span class=\"extern\"></span></a>\r\n    ");
            builder.OpenElement(215, "p");
            builder.AddAttribute(216, "class", "cursor-pointer reset");
            // Opens the confirmation dialog instead of clearing at once.
            builder.AddAttribute(217, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, showDeleteDialog));
            builder.AddMarkupContent(218, "Alle Einstellungen zurücksetzen (Dabei gehen auch alle gespeicherten änderungen verloren; Notizen bleiben bestehen)");
            builder.CloseElement();
            builder.CloseElement();
        }
        protected override void OnInitialized()
        {
            // Only Android and iOS count as mobile; every other platform gets the hotkey editor.
            isMobile = DeviceInfo.Platform == DevicePlatform.Android || DeviceInfo.Platform == DevicePlatform.iOS;
        }
        /// <summary>
        /// Interop calls are not possible before the first render, so the listener is started here
        /// rather than in OnInitialized.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // The handler wraps RecordHotkey, so every key event the script reports goes
                // through the recording logic. The reference is kept so Dispose can release it.
                _dotNetRef = DotNetObjectReference.Create(new KeyboardHandler(RecordHotkey));
                // Passes the reference to the script so it can call OnKeyPressed; the call is
                // awaited once, on the first render only.
                await JSRuntime.InvokeVoidAsync("keyListener.initialize", _dotNetRef);
            }
            // The order here matches no slot number; only membership matters, because
            // RecordHotkey uses this list just to test whether a combination is already taken.
            hotkeys = new List<string>();
            hotkeys.Add(hk_n);
            hotkeys.Add(hk_1);
            hotkeys.Add(hk_2);
            hotkeys.Add(hk_3);
            hotkeys.Add(hk_4);
            hotkeys.Add(hk_5);
            hotkeys.Add(hk_6);
            hotkeys.Add(hk_7);
            hotkeys.Add(sh_s);
        }


        /// <summary>
        /// Each default is written first and then read back, so the store and the displayed fields
        /// end up with the same values.
        /// </summary>
        private void reset()
        {
            Preferences.Set("hk_n", "Ctrl + n");
            Preferences.Set("hk_1", "Ctrl + 1");
            Preferences.Set("hk_2", "Ctrl + 2");
            Preferences.Set("hk_3", "Ctrl + 3");
            Preferences.Set("hk_4", "Ctrl + 4");
            Preferences.Set("hk_5", "Ctrl + 5");
            Preferences.Set("hk_6", "Ctrl + 6");
            Preferences.Set("hk_7", "Ctrl + 7");
            Preferences.Set("sh_s", "Ctrl + x");
            hk_n = Preferences.Get("hk_n", "Ctrl + n");
            hk_1 = Preferences.Get("hk_1", "Ctrl + 1");
            hk_2 = Preferences.Get("hk_2", "Ctrl + 2");
            hk_3 = Preferences.Get("hk_3", "Ctrl + 3");
            hk_4 = Preferences.Get("hk_4", "Ctrl + 4");
            hk_5 = Preferences.Get("hk_5", "Ctrl + 5");
            hk_6 = Preferences.Get("hk_6", "Ctrl + 6");
            hk_7 = Preferences.Get("hk_7", "Ctrl + 7");
            sh_s = Preferences.Get("sh_s", "Ctrl + x");
            // Rebuilt here as well because RecordHotkey may run before the next render rebuilds
            // the list.
            hotkeys = new List<string>();
            hotkeys.Add(hk_n);
            hotkeys.Add(hk_1);
            hotkeys.Add(hk_2);
            hotkeys.Add(hk_3);
            hotkeys.Add(hk_4);
            hotkeys.Add(hk_5);
            hotkeys.Add(hk_6);
            hotkeys.Add(hk_7);
            hotkeys.Add(sh_s);

            // Needed because this may run outside a framework event, and the hotkey fields
            // changed.
            StateHasChanged();
        }

        /// <summary>
        /// Ends recording by setting active back to 0 and restores the "hk_aktive" flag that
        /// setActive cleared.
        /// </summary>
        private void hk_Active_ChangeState()
        {
            Preferences.Set("hk_aktive", true);
            active = 0;
            StateHasChanged();
        }
        /// <summary>
        /// Runs for every key event the script reports, armed or not. A combination already held by
        /// any slot, including the armed one, is rejected, so no two slots share one. Example: with
        /// slot 1 armed and hk_1 set to "Ctrl + 1", pressing Ctrl+1 finds a match, writes hk_n back
        /// unchanged and leaves isnew false. A new combination is stored and shown in the armed
        /// slot. active is not reset, so each further press overwrites that slot until Save
        /// Hotkeys.
        /// </summary>
        private void RecordHotkey(KeyboardEventArgs args)
        {
            // Turned into the same "Ctrl + Shift + key" text used by the stored values, so the
            // comparison below is an exact string match and letter case counts.
            string keyCombination = ConvertKeyToString(args);
            bool isnew = true;

            // The loop does not stop at the first match; each matching entry repeats the rewrite
            // below.
            foreach (var key in hotkeys)
            {
                if(key == keyCombination)
                {
                    isnew = false;
                    // Rejected input still writes the armed slot's key, but with its current
                    // in-memory value, so the stored value stays the same; with active 0 or any
                    // value outside 1 to 9 nothing is written.
                    switch (active)
                    {
                        case 1:
                            Preferences.Set("hk_n", hk_n);
                            break;
                        case 2:
                            Preferences.Set("hk_1", hk_1);
                            break;
                        case 3:
                            Preferences.Set("hk_2", hk_2);
                            break;
                        case 4:
                            Preferences.Set("hk_3", hk_3);
                            break;
                        case 5:
                            Preferences.Set("hk_4", hk_4);
                            break;
                        case 6:
                            Preferences.Set("hk_5", hk_5);
                            break;
                        case 7:
                            Preferences.Set("hk_6", hk_6);
                            break;
                        case 8:
                            Preferences.Set("hk_7", hk_7);
                            break;
                        case 9:
                            Preferences.Set("sh_s", sh_s);
                            break;

                    }
                }
            }
            if (isnew)
            {
                // Writes both the store and the display field so they stay equal; active 0 falls
                // through every case and ignores the key.
                switch (active)
                {
                    case 1:
                        
                        Preferences.Set("hk_n", keyCombination);
                        hk_n = keyCombination;

                        break;
                    case 2:
                        Preferences.Set("hk_1", keyCombination);
                        hk_1 = keyCombination;
                        break;
                    case 3:
                        Preferences.Set("hk_2", keyCombination);
                        hk_2 = keyCombination;
                        break;
                    case 4:
                        Preferences.Set("hk_3", keyCombination);
                        hk_3 = keyCombination;
                        break;
                    case 5:
                        Preferences.Set("hk_4", keyCombination);
                        hk_4 = keyCombination;
                        break;
                    case 6:
                        Preferences.Set("hk_5", keyCombination);
                        hk_5 = keyCombination;
                        break;
                    case 7:
                        Preferences.Set("hk_6", keyCombination);
                        hk_6 = keyCombination;
                        break;
                    case 8:
                        Preferences.Set("hk_7", keyCombination);
                        hk_7 = keyCombination;
                        break;
                    case 9:
                        Preferences.Set("sh_s", keyCombination);
                        sh_s = keyCombination;
                        break;

                }
            }

            // Rerenders to show the new value; the render then runs OnAfterRenderAsync, which
            // rebuilds the duplicate list with it.
            StateHasChanged();
            
        }

        /// <summary>
        /// Builds the text form of a key event: pressed modifiers in the fixed order Ctrl, Shift,
        /// Alt, then the key itself, joined by " + ". Example: Alt and Ctrl held with Key "k" gives
        /// "Ctrl + Alt + k", whatever order the modifiers were pressed in.
        /// </summary>
        private string ConvertKeyToString(KeyboardEventArgs args)
        {
            List<string> keys = new List<string>();


            if (args.Ctrl)
                keys.Add("Ctrl");
            if (args.Shift)
                keys.Add("Shift");
            if (args.Alt)
                keys.Add("Alt");


            // A null or empty key is left out, so the result then holds only the modifier names.
            if (!string.IsNullOrEmpty(args.Key))
                keys.Add(args.Key);

            return string.Join(" + ", keys);
        }

        /// <summary>
        /// Releases the interop reference so script calls no longer reach this component after it
        /// leaves the page; the null check covers disposal before the first render has created it.
        /// </summary>
        public void Dispose()
        {
            _dotNetRef?.Dispose();
        }


        /// <summary>
        /// Set on the first render and kept for the component's lifetime; null until then.
        /// </summary>
        private DotNetObjectReference<KeyboardHandler>? _dotNetRef;

        /// <summary>
        /// Thin forwarder: the script calls OnKeyPressed on this wrapper, which passes the event to
        /// the callback given at construction, here RecordHotkey.
        /// </summary>
        private class KeyboardHandler
        {
            private readonly Action<KeyboardEventArgs> _callback;

            public KeyboardHandler(Action<KeyboardEventArgs> callback)
            {
                _callback = callback;
            }

            /// <summary>
            /// The attribute makes this method callable from script through the object reference;
            /// the script-reported event is converted to the nested KeyboardEventArgs below.
            /// </summary>
            [JSInvokable]
            public void OnKeyPressed(KeyboardEventArgs args)
            {
                _callback(args);
            }
        }







        /// <summary>
        /// Declared inside the component, so within this class the name means this type, not the
        /// KeyboardEventArgs imported with Microsoft.AspNetCore.Components.Web. It holds only the
        /// three modifier flags and the key that ConvertKeyToString reads.
        /// </summary>
        private class KeyboardEventArgs
        {
            public bool Ctrl { get; set; }
            public bool Shift { get; set; }
            public bool Alt { get; set; }
            /// <summary>
            /// Starts empty rather than null, so an event without a key yields modifiers only.
            /// </summary>
            public string Key { get; set; } = string.Empty;
        }
    }
}
