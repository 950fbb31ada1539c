/*
 * Renders a static information page at route /info by building the render tree directly. The
 * output is an outer div holding a header (logo markup plus an app-version line), then fixed HTML
 * for the body and footer. OnInitialized sets the version string, and the framework runs it before
 * the first render, so BuildRenderTree already has a value to show. The three constant blocks go
 * in as raw HTML, while the version goes in through AddContent and is encoded as text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace CyvaTra.Components.Pages;

[Route("/info")]
public class Info : ComponentBase
{
    /// <summary>
    /// Passed to AddMarkupContent, so this is inserted verbatim as HTML, including its embedded
    /// line breaks and indentation.
    /// </summary>
    private const string HeaderMarkup =
        "<div class=\"flex items-center h-8 m-0 p-0\"><img src=\"images/NORMETIALogo.png\" alt=\"CyvaTra Logo\" class=\"w-6 h-6 mr-2 mb-1\">\r\n            <h1 class>CyvaTra</h1></div>\r\n        ";

    private const string SectionMarkup =
        "<section><h2>Was ist CyvaTra?</h2>\r\n        <p>\r\n            CyvaTra ist eine benutzerfreundliche Anwendung, die speziell entwickelt wurde, um Ihnen bei\r\n            <strong>der verwaltung von Notizen</strong> zu helfen. Mit einer intuitiven Benutzeroberfläche und leistungsstarken Funktionen bietet\r\n            CyvaTra alles, was Sie benötigen, um Ihre Notizen schnell und problemlos zu erstellen.\r\n        </p>\r\n\r\n        <h2>Funktionen auf einen Blick</h2>\r\n        <ul><li><strong>Notizen erstellen:</strong> Erstellen und verwalten Sie Notizen mit nur wenigen Klicks.</li>\r\n            <li><strong>Notizen in der Cloud gespeichert:</strong> Synchronisieren Sie Ihre Daten nahtlos auf mehreren Geräten.</li>\r\n            <li><strong>Benachrichtigung von wichtigen Notizen:</strong> Erhalten Sie Benachrichtigungen, damit Sie nie wieder eine wichtige Aufgabe vergessen.</li></ul>\r\n\r\n        <h2>Warum CyvaTra?</h2>\r\n        <ul><li><strong>Effizienz:</strong> Erledigen Sie Aufgaben schneller dank durchdachter Tools und Workflows.</li>\r\n            <li><strong>Zuverlässigkeit:</strong> Ihre Daten werden sicher gespeichert und sind jederzeit zugänglich.</li>\r\n            <li><strong>Flexibilität:</strong> Egal, ob zu Hause oder unterwegs – CyvaTra passt sich Ihrem Alltag an.</li></ul>\r\n\r\n        <h2>Feedback und Support</h2>\r\n        <p>\r\n            Wir freuen uns über Ihre Rückmeldungen! Bei Fragen oder Problemen stehen wir Ihnen gerne zur Verfügung.\r\n            Besuchen Sie unsere <a href=\"https://notes-app.example\" target=\"_blank\" rel=\"noopener noreferrer\">Webseite</a>.\r\n            Natürlich dürfen Sie uns auch gerne eine Email schreiben an: kontakt@notes-app.example\r\n        </p></section>\r\n\r\n    ";

    private const string FooterMarkup =
        "<footer><p>&copy; 2024 CyvaTra. Alle Rechte vorbehalten.</p></footer>";

    /// <summary>
    /// Null until OnInitialized runs.
    /// </summary>
    private string? appVersion;

    /// <summary>
    /// Sequence numbers 0 to 11 are literals, one per call site, which lets the diff match frames
    /// between renders. They must stay fixed and increase in source order, never computed at
    /// runtime.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "text-white ml-16 mt-2 p-0");

        builder.OpenElement(2, "header");
        builder.AddAttribute(3, "class", "flex flex-col");
        builder.AddMarkupContent(4, HeaderMarkup);

        builder.OpenElement(5, "p");
        builder.AddAttribute(6, "class", "m-0 p-0 text-sm");
        builder.AddContent(7, "App Version: ");
        builder.AddContent(8, appVersion);
        builder.CloseElement();

        // Closes the header, so the version paragraph ends up inside it, after the logo markup.
        builder.CloseElement();

        // Adds literal whitespace between the header and the section.
        builder.AddMarkupContent(9, "\r\n\r\n    ");
        builder.AddMarkupContent(10, SectionMarkup);
        builder.AddMarkupContent(11, FooterMarkup);

        // Closes the outer div. Each OpenElement needs exactly one matching CloseElement or the
        // tree is malformed.
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // A fixed literal, assigned once per component instance before its first render.
        appVersion = "first (Build 2)";
    }
}
