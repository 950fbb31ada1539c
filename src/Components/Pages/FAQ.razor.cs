/*
 * Renders the page at the /faq route as a fixed list of question-and-answer entries. An outer div
 * holds a heading and an inner flex container. Each entry is a QA child component that gets its
 * question text through the Frage parameter and its answer through Antwort. No state or input is
 * read, so every render produces the same tree.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace CyvaTra.Components.Pages
{
    [Route("/faq")]
    public class FAQ : ComponentBase
    {
        /// <summary>
        /// Sequence numbers are literal constants that rise in source order. Blazor's diff matches
        /// frames across renders by them, so a new entry needs new numbers rather than reused ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "text-dunkel ml-16 mb-5 flex flex-col");
            builder.AddMarkupContent(2, "<h1 class=\"text-Text-Hell\">FAQ</h1>\r\n    ");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "flex flex-col flex-wrap gap-1");
            // Parameters are passed by name as strings, so each name must match a parameter
            // property that QA declares.
            builder.OpenComponent<QA>(5);
            builder.AddComponentParameter(6, "Frage", "Ist CyvaTra kostenlos");
            builder.AddComponentParameter(7, "Antwort", "ZalmeVel ist vollumfänglich Kostenlos.");
            builder.CloseComponent();
            builder.AddMarkupContent(8, "\r\n        ");
            builder.OpenComponent<QA>(9);
            builder.AddComponentParameter(10, "Frage", "Wie kann ich Daten sichern");
            builder.AddComponentParameter(11, "Antwort", "CyvaTra speichert Ihre Daten automatisch in der Cloud.");
            builder.CloseComponent();
            builder.AddMarkupContent(12, "\r\n        ");
            builder.OpenComponent<QA>(13);
            builder.AddComponentParameter(14, "Frage", "Ist CyvaTra auf mehreren Geräten nutzbar");
            builder.AddComponentParameter(15, "Antwort", "Ja, CyvaTra unterstützt plattformübergreifende Synchronisierung, damit Sie überall arbeiten können.");
            builder.CloseComponent();
            builder.AddMarkupContent(16, "\r\n        ");
            builder.OpenComponent<QA>(17);
            builder.AddComponentParameter(18, "Frage", "Wo kann ich mein Profil bearbeiten");
            builder.AddComponentParameter(19, "Antwort", "Auf unserer Webseite ( https://notes-portal.example/profile ) wenn sie eingelogt sind, kommen sie über das Profilbild oben rechts auf ihre einstellugne");
            builder.CloseComponent();
            builder.AddMarkupContent(20, "\r\n        ");
            builder.OpenComponent<QA>(21);
            builder.AddComponentParameter(22, "Frage", "Meine Notizen werden nicht im Kalender angezeigt");
            builder.AddComponentParameter(23, "Antwort", "Wenn die Notizen nicht im Kalender angezeigt werden kann es sein das Datum des erstellung gerätes ncith mit dem aktuellen anzeige gerät übereinstimmt. Schauen Sie das die auf allen geräten das geliche Datums format verwenden");
            builder.CloseComponent();
            // These close the inner container first, then the outer div. Open and close calls must
            // stay balanced in this nesting order.
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
