/*
 * Renders the app shell: the NavMenu sidebar, a top row and an article that wraps the routed Body.
 * The top row shows a login link or a clickable log-out paragraph, depending on showLogo.
 * UpdateLogoVisibility sets showLogo from the stored "id" preference. It runs after the first
 * render and on every navigation, through a LocationChanged subscription made in OnInitialized and
 * removed in Dispose. While the "shortNotesShow" preference is true, an overlay form collects a
 * title. OnInputShortNote tracks the title on each keystroke, and AddShortNote saves it with
 * today's date through DatabaseService, clears the preference and reloads.
 */
using System;
using System.Threading.Tasks;

using CyvaTra.Models;
using CyvaTra.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.Storage;

namespace CyvaTra.Components.Layout
{
    public class MainLayout : LayoutComponentBase, IDisposable
    {
        /// <summary>
        /// Used only by AddShortNote to persist a ShortNote.
        /// </summary>
        [Inject] private DatabaseService Database { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        /// <summary>
        /// True means no user id is stored, so the top row offers the login link rather than the
        /// abmelden paragraph.
        /// </summary>
        bool showLogo = true;
        /// <summary>
        /// ShortTitle holds the overlay input's current text. ShortTitleLength mirrors its length
        /// for the counter and the border color. AddShortNote resets both after saving.
        /// </summary>
        private string ShortTitle = "";
        private int ShortTitleLength = 0;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "page");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "h-dvh z-50");
            builder.OpenComponent<NavMenu>(4);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(5, "main");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "top-row pr-2 py-1 z-40");
            if (showLogo)
            {
                builder.OpenComponent<NavLink>(8);
                builder.AddComponentParameter(9, "class", "text-decoration-none");
                builder.AddComponentParameter(10, "href", "login");
                builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(linkContent =>
                    linkContent.AddMarkupContent(12, "<p class=\"text-xl text-Text-Dunkel text-decoration-none cursor-pointer abmeldenEffect\">Login / SignUp</p>")));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(13, "p");
                builder.AddAttribute(14, "class", "text-xl text-Text-Dunkel cursor-pointer abmeldenEffect");
                // Clicking the paragraph calls abmelden, which clears the stored id and leaves for
                // the login page.
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, abmelden));
                builder.AddContent(16, "Abmelden");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(17, "article");
            builder.AddAttribute(18, "class", "content bg-dunkel z-40");
            // The preference is read on every render, so a change only appears after a re-render;
            // AddShortNote and disableShortNote therefore follow their Set with a
            // Navigation.Refresh.
            if (Preferences.Get("shortNotesShow", false))
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "absolute top-0 w-full h-vh z-10 m-0 p-0 flex flex-col justify-center items-center bg-Text-Dunkel");
                builder.AddAttribute(21, "style", "opacity: 0.95;");
                builder.AddMarkupContent(22, "<h2 class=\"text-white\">Kurznotiz:</h2>");

                builder.OpenElement(23, "form");
                builder.AddAttribute(24, "class", "w-full flex flex-col items-center");
                // Enter in the field submits the form; the handler keeps that submission in Blazor,
                // so the page is not reloaded.
                builder.AddAttribute(24, "onsubmit", EventCallback.Factory.Create(this, AddShortNote));

                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "flex w-full justify-center items-center p-0");
                builder.AddAttribute(27, "style", "margin-left: 10%;");

                // The border is red while the field is empty and green from the first character
                // on; typing "a" makes the length 1, which turns it green.
                string borderColor = ShortTitleLength > 0 ? "border-color: rgb(34 197 94)" : "border-color: rgb(239 68 68)";
                builder.OpenElement(28, "input");
                builder.AddAttribute(29, "type", "text");
                builder.AddAttribute(30, "class", "px-2 h-8 rounded-md border border-4");
                builder.AddAttribute(31, "style", borderColor + "; width: 50%;");
                // oninput fires on each keystroke and keeps the counter live, while the
                // value/onchange binder below writes ShortTitle when the field commits its change.
                builder.AddAttribute(32, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInputShortNote));
                builder.AddAttribute(33, "maxlength", "100");
                builder.AddAttribute(34, "autofocus", "true");
                builder.AddAttribute(35, "value", BindConverter.FormatValue(ShortTitle));
                builder.AddAttribute(36, "onchange", EventCallback.Factory.CreateBinder(this, value => ShortTitle = value, ShortTitle));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();

                builder.OpenElement(37, "p");
                builder.AddAttribute(38, "class", "ml-2 text-white text-2xl");
                // Shows, for example, "12 / 100"; maxlength on the input keeps typed text from
                // passing 100.
                builder.AddContent(39, ShortTitleLength);
                builder.AddContent(40, " / 100");
                builder.CloseElement();

                builder.CloseElement();

                builder.OpenElement(41, "button");
                builder.AddAttribute(42, "class", "btn1 mt-4");
                // Type button keeps a click from also submitting the form, which would call
                // AddShortNote a second time through onsubmit.
                builder.AddAttribute(42, "type", "button");
                builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddShortNote));
                builder.AddMarkupContent(44, "Kurz Notiz hinzufügen");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
            // Body is the routed page, rendered after the overlay inside the same article so the
            // absolutely positioned overlay sits on top of it.
            builder.AddContent(45, Body);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        private void abmelden()
        {
            // An id of 0 is what UpdateLogoVisibility treats as signed out. showLogo is set here
            // as well, so the top row switches even before the navigation handler runs.
            Preferences.Set("id", 0);
            showLogo = true;
            // This navigation raises LocationChanged, which runs UpdateLogoVisibility again with
            // the cleared id.
            Navigation.NavigateTo("/login", forceLoad: false);
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Only the first render triggers this check; later changes arrive through
            // OnLocationChanged. Until it runs, the page paints with the default showLogo of true.
            if (firstRender)
            {
                await UpdateLogoVisibility();
            }
        }

        protected override void OnInitialized()
        {
            // Subscribed once per component instance and removed in Dispose, so the
            // NavigationManager holds no reference to a disposed layout.
            Navigation.LocationChanged += OnLocationChanged;
        }

        private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
        {
            // UpdateLogoVisibility contains no await, so its work completes before this call
            // returns.
            UpdateLogoVisibility();
        }

        private async Task UpdateLogoVisibility()
        {
            // A missing key yields the default 0. Any other value, including negatives, counts as
            // signed in.
            if (Preferences.Get("id", 0) != 0)
            {
                showLogo = false;
            }
            else
            {
                showLogo = true;
            }
            // Needed because neither OnAfterRenderAsync nor the LocationChanged handler re-renders
            // the component on its own.
            StateHasChanged();
        }

        public void Dispose()
        {
            Navigation.LocationChanged -= OnLocationChanged;
        }

        private async Task AddShortNote()
        {

            // The title is taken as typed; with nothing entered it is the empty string.
            // DateTime.Today stores the current date at midnight.
            ShortNote shortNote = new ShortNote();
            shortNote.Title = ShortTitle;
            shortNote.DateTime = DateTime.Today;
            await Database.ShortSaveNoteAsync(shortNote);
            ShortTitle = "";
            ShortTitleLength = 0;
            // Clearing the preference hides the overlay on the next render. Refresh(true) forces a
            // full reload, so the whole page is drawn again without it.
            Preferences.Set("shortNotesShow", false);
            Navigation.Refresh(true);
        }
        private void OnInputShortNote(ChangeEventArgs e)
        {
            // The input event carries the full current text, not just the new character; after
            // typing "abc", ShortTitle is "abc" and the length is 3.
            ShortTitle = e.Value?.ToString();
            ShortTitleLength = ShortTitle.Length;
            StateHasChanged();
        }

        private void disableShortNote()
        {
            // Flips the overlay preference. The refresh is needed because BuildRenderTree reads
            // the preference only while rendering.
            bool shortNotesShow = Preferences.Get("shortNotesShow", false);
            Preferences.Set("shortNotesShow", !shortNotesShow);
            Navigation.Refresh();
        }
    }
}
