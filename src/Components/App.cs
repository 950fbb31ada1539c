using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace CyvaTra.Components
{
    /// <summary>
    /// The host page. Routes runs interactively on the server without prerendering, as in the MAUI
    /// web view, so pages may call JavaScript while they initialise.
    /// </summary>
    public class App : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<!DOCTYPE html>\r\n");
            builder.OpenElement(1, "html");
            builder.AddAttribute(2, "lang", "de");
            builder.AddMarkupContent(3, "<head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\"><base href=\"/\"><link rel=\"stylesheet\" href=\"css/app.css\"><title>CyvaTra</title></head>");
            builder.OpenElement(4, "body");
            builder.OpenComponent<Routes>(5);
            builder.AddComponentRenderMode(new InteractiveServerRenderMode(prerender: false));
            builder.CloseComponent();
            builder.AddMarkupContent(6, "<script src=\"_framework/blazor.web.js\"></script><script src=\"js/app.js\"></script>");
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
