/*
 * Draws a fixed sidebar in one of two forms. Collapsed, it shows icon-only links; expanded, it
 * shows labelled Home, Notizen and Kalender links plus a brand text. ToggleNav flips navOpen and
 * sets the CSS class, brand visibility, logo margin and showLabels together. It runs when the logo
 * or the empty spacer below the links is clicked, and when the pointer moves over that spacer
 * while the "SwitchPreference" preference is true. The info, FAQ and settings anchors at the
 * bottom are drawn in both forms.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.Storage;

namespace CyvaTra.Components.Layout
{
    /// <summary>
    /// Takes no parameters; all of its state is private and starts in the collapsed form.
    /// </summary>
    public class NavMenu : ComponentBase
    {
        [Inject] private NavigationManager Navigation { get; set; }
        /// <summary>
        /// navClass, hidden, mt and showLabels are four views of one open or closed state and are
        /// always set together in ToggleNav.
        /// </summary>
        private string navClass = "sidebar-close";
        private string hidden = "hidden";
        private string mt = "0.35rem";
        private bool showLabels = false;
        /// <summary>
        /// Holds the open or closed state. Its starting value of false matches the collapsed
        /// defaults above, so the first ToggleNav opens the sidebar.
        /// </summary>
        private bool navOpen = false;
        /// <summary>
        /// Caches the preference as last read; mouseHover reads it again on every hover.
        /// </summary>
        private bool SwitchPreference = false;

        private const string LinkClass = "bg-white text-Text-Dunkel";
        /// <summary>
        /// NavLink adds this class alongside LinkClass while its href matches the current URL.
        /// </summary>
        private const string ActiveLinkClass = "border-4 border-solid border-akzent";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "h-dvh bg-Karten-bg fixed z-50");

            builder.OpenElement(2, "nav");
            // navClass swaps between the "sidebar" and "sidebar-close" CSS classes.
            builder.AddAttribute(3, "class", "flex flex-column h-dvh  " + navClass);

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "flex flex-row items-center m-0 p-0");

            builder.OpenElement(6, "img");
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleNav));
            builder.AddAttribute(8, "class", "cursor-pointer ml-1");
            // The logo gets a 0.35rem top margin when collapsed. When expanded, mt is empty and
            // the style is left without a value.
            builder.AddAttribute(9, "style", "margin-top: " + mt);
            builder.AddAttribute(10, "src", "images/jappslogo.svg");
            builder.AddAttribute(11, "width", "45");
            builder.AddAttribute(12, "height", "45");
            builder.AddAttribute(13, "alt", "test");
            builder.CloseElement();

            builder.OpenElement(14, "p");
            // The "hidden" class hides the brand text while collapsed.
            builder.AddAttribute(15, "class", "navbar-brand text-white font-orbitron " + hidden + " m-0 p-0");
            builder.AddContent(16, "ZalmeVel");
            builder.CloseElement();

            builder.CloseElement();

            if (showLabels)
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "nav-item my-5");
                builder.OpenComponent<NavLink>(19);
                builder.AddComponentParameter(20, "class", LinkClass);
                builder.AddComponentParameter(21, "ActiveClass", ActiveLinkClass);
                builder.AddComponentParameter(22, "href", "");
                // An empty href under the default prefix match would match every URL and keep Home
                // always active; NavLinkMatch.All limits it to the base URL exactly.
                builder.AddComponentParameter(23, "Match", NavLinkMatch.All);
                builder.AddComponentParameter(24, "ChildContent", (RenderFragment)(linkContent =>
                    linkContent.AddMarkupContent(25, "<span class=\"bi bi-house-door-fill-nav-menu\" aria-hidden=\"true\"></span> Home")));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "nav-item");
                builder.OpenComponent<NavLink>(28);
                builder.AddComponentParameter(29, "class", LinkClass);
                builder.AddComponentParameter(30, "ActiveClass", ActiveLinkClass);
                // Without a Match parameter, NavLink uses prefix matching, so this link stays
                // active on sub-paths under notizen as well.
                builder.AddComponentParameter(31, "href", "notizen");
                builder.AddComponentParameter(32, "ChildContent", (RenderFragment)(linkContent =>
                    linkContent.AddMarkupContent(33, "<span class=\"bi bi-plus-square-fill-nav-menu\" aria-hidden=\"true\"></span> Notizen")));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "nav-item");
                builder.OpenComponent<NavLink>(36);
                builder.AddComponentParameter(37, "class", LinkClass);
                builder.AddComponentParameter(38, "ActiveClass", ActiveLinkClass);
                builder.AddComponentParameter(39, "href", "kalender");
                builder.AddComponentParameter(40, "ChildContent", (RenderFragment)(linkContent =>
                    linkContent.AddMarkupContent(41, "<span class=\"bi date-range\" aria-hidden=\"true\"></span> Kalender")));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class");

                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "mt-8 ml-3");
                // The collapsed links pass no ActiveClass, so NavLink falls back to its default
                // "active" class for the current page.
                builder.OpenComponent<NavLink>(46);
                builder.AddComponentParameter(47, "class", "");
                builder.AddComponentParameter(48, "href", "");
                builder.AddComponentParameter(49, "Match", NavLinkMatch.All);
                builder.AddComponentParameter(50, "ChildContent", (RenderFragment)(linkContent =>
                    linkContent.AddMarkupContent(51, "<span class=\"bi bi-house-door-fill-nav-menu-white\" aria-hidden=\"true\"></span>")));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "class", "mt-7 ml-3");
                builder.OpenComponent<NavLink>(54);
                builder.AddComponentParameter(55, "class", "");
                builder.AddComponentParameter(56, "href", "notizen");
                builder.AddComponentParameter(57, "ChildContent", (RenderFragment)(linkContent =>
                    linkContent.AddMarkupContent(58, "<span class=\"bi bi-plus-square-fill-nav-menu-white\" aria-hidden=\"true\"></span>")));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(59, "div");
                builder.AddAttribute(60, "class", "mt-6 ml-3");
                builder.OpenComponent<NavLink>(61);
                builder.AddComponentParameter(62, "class", "");
                builder.AddComponentParameter(63, "href", "kalender");
                builder.AddComponentParameter(64, "ChildContent", (RenderFragment)(linkContent =>
                    linkContent.AddMarkupContent(65, "<span class=\"kalender\" style=\"left: -0.5rem;\" aria-hidden=\"true\"></span>")));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
            }

            // The spacer grows to fill the height between the links and the bottom icons. Its
            // minimum width keeps it a usable click and hover target in the collapsed form.
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "flex-grow");
            builder.AddAttribute(68, "style", "min-width: 55px");
            builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleNav));
            // Hovering toggles only through mouseHover, which checks the preference first.
            builder.AddAttribute(70, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, mouseHover));
            builder.CloseElement();

            // Plain anchors rather than NavLink components, so no active class is ever applied to
            // these three links.
            builder.AddMarkupContent(71, "<a class=\"pb-0 m-0 mb-2 ml-3\" href=\"info\"><span class=\"info-circle-white\" aria-hidden=\"true\"></span></a>");
            builder.AddMarkupContent(72, "<a class=\"pb-0 m-0 mb-4 ml-3\" href=\"faq\"><span class=\"faq\" aria-hidden=\"true\"></span></a>");
            builder.AddMarkupContent(73, "<a class=\"pb-0 mb-1 ml-2\" href=\"settings\"><span class=\"bi-settings\" aria-hidden=\"true\"></span></a>");

            builder.CloseElement();
            builder.CloseElement();
        }

        private void mouseHover()
        {
            // The preference is read on every hover, so a change made elsewhere takes effect at
            // the next hover without a reload.
            SwitchPreference = Preferences.Get("SwitchPreference", false);
            if (SwitchPreference)
            {
                // Each entry of the pointer into the spacer flips the state: the first entry opens
                // the sidebar and the next one closes it again.
                ToggleNav();
            }
        }

        /// <summary>
        /// No StateHasChanged is needed, because this runs inside EventCallback handlers, which
        /// re-render the component afterwards.
        /// </summary>
        private void ToggleNav()
        {
            // For example, with navOpen false, the else branch applies "sidebar", clears hidden
            // and mt, and shows labels; navOpen then becomes true.
            if (navOpen)
            {
                navClass = "sidebar-close";
                hidden = "hidden";
                mt = "0.35rem";
                showLabels = false;
            }
            else
            {
                navClass = "sidebar";
                hidden = "";
                mt = "";
                showLabels = true;
            }
            // The flag is flipped last, so afterwards it describes the form that was just applied.
            navOpen = !navOpen;
        }
    }
}
