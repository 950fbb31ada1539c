/*
 * Renders one question-and-answer pair as a white div with the question in an h2 above the answer
 * paragraph, so each instance adds exactly one h2 to a page. A parameter that is not set renders
 * as an empty element.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace CyvaTra.Components.Pages
{
    /// <summary>
    /// One FAQ entry: the question from "Frage" and its answer from "Antwort" below it.
    /// </summary>
    public class QA : ComponentBase
    {
        [Parameter]
        public string Frage { get; set; } = string.Empty;

        [Parameter]
        public string Antwort { get; set; } = string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The sequence numbers are fixed literals, so Blazor's diff can match the same
            // elements from one render to the next.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "text-white mb-4");
            builder.OpenElement(2, "h2");
            builder.AddAttribute(3, "class", "text-xl m-0");
            builder.AddContent(4, Frage);
            builder.CloseElement();
            builder.OpenElement(5, "p");
            builder.AddAttribute(6, "class", "m-0");
            builder.AddContent(7, Antwort);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
