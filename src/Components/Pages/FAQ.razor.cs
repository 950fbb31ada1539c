using Microsoft.AspNetCore.Components;

namespace CyvaTra.Components.Pages
{
    /// <summary>
    /// Routable page: the Blazor router maps the "/faq" path to this component, so changing the
    /// template changes where the help page is reached.
    /// </summary>
    [Route("/faq")]
    public class FAQ : ComponentBase
    {
        /// <summary>
        /// Sequence numbers must stay fixed and unique per call site: the renderer diffs by them,
        /// so renumbering or reusing one makes it rebuild or mismatch nodes instead of updating
        /// them.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "text-dunkel ml-16 mb-5 flex flex-col");
            __builder.AddMarkupContent(2, "<h1 class=\"text-Text-Hell\">FAQ</h1>\r\n    ");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "flex flex-col flex-wrap gap-1");
            // Each QA entry gets its question through the "Frage" parameter and its answer through
            // "Antwort"; these names must match the QA component's parameter names or rendering
            // throws.
            __builder.OpenComponent<CyvaTra.Components.Pages.QA>(5);
            __builder.AddComponentParameter(6, "Frage", (object)"Ist CyvaTra kostenlos");
            __builder.AddComponentParameter(7, "Antwort", (object)"ZalmeVel ist vollumfänglich Kostenlos.");
            __builder.CloseComponent();
            // Whitespace markup between entries only reproduces template formatting; it does not
            // affect the order of questions.
            __builder.AddMarkupContent(8, "\r\n        ");
            __builder.OpenComponent<CyvaTra.Components.Pages.QA>(9);
            __builder.AddComponentParameter(10, "Frage", (object)"Wie kann ich Daten sichern");
            __builder.AddComponentParameter(11, "Antwort", (object)"CyvaTra speichert Ihre Daten automatisch in der Cloud.");
            __builder.CloseComponent();
            __builder.AddMarkupContent(12, "\r\n        ");
            __builder.OpenComponent<CyvaTra.Components.Pages.QA>(13);
            __builder.AddComponentParameter(14, "Frage", (object)"Ist CyvaTra auf mehreren Geräten nutzbar");
            __builder.AddComponentParameter(15, "Antwort", (object)"Ja, CyvaTra unterstützt plattformübergreifende Synchronisierung, damit Sie überall arbeiten können.");
            __builder.CloseComponent();
            __builder.AddMarkupContent(16, "\r\n        ");
            __builder.OpenComponent<CyvaTra.Components.Pages.QA>(17);
            __builder.AddComponentParameter(18, "Frage", (object)"Wo kann ich mein Profil bearbeiten");
            __builder.AddComponentParameter(19, "Antwort", (object)"Auf unserer Webseite ( https://notes-portal.example/profile ) wenn sie eingelogt sind, kommen sie über das Profilbild oben rechts auf ihre einstellugne");
            __builder.CloseComponent();
            __builder.AddMarkupContent(20, "\r\n        ");
            __builder.OpenComponent<CyvaTra.Components.Pages.QA>(21);
            __builder.AddComponentParameter(22, "Frage", (object)"Meine Notizen werden nicht im Kalender angezeigt");
            __builder.AddComponentParameter(23, "Antwort", (object)"Wenn die Notizen nicht im Kalender angezeigt werden kann es sein das Datum des erstellung gerätes ncith mit dem aktuellen anzeige gerät übereinstimmt. Schauen Sie das die auf allen geräten das geliche Datums format verwenden");
            __builder.CloseComponent();
            // Closes the inner list first, then the outer container, so every OpenElement is
            // balanced.
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
