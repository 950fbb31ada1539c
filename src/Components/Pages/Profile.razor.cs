/*
 * Renders a fixed heading and welcome line at /profile, with no state, parameters or injected
 * services.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace CyvaTra.Components.Pages
{
    [Microsoft.AspNetCore.Components.Route("/profile")]
    public class Profile : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h1>Hello, world!</h1>\r\n\r\nWelcome to your new app.\r\n");
        }
    }
}
