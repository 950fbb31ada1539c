/*
 * Hands the Router this assembly to search for routable components and renders each matched route
 * through a RouteView, with MainLayout as the layout for pages that name none.
 */
using CyvaTra.Components.Layout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace CyvaTra.Components
{
    /// <summary>
    /// Routes every page of this assembly by its [Route] and lays it out in MainLayout.
    /// </summary>
    public class Routes : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Router>(0);
            builder.AddComponentParameter(1, "AppAssembly", typeof(Routes).Assembly);
            // The Found template gets the matched RouteData and writes into its own builder, so
            // its numbers 3 to 5 only have to stay fixed within that fragment.
            builder.AddComponentParameter(2, "Found", (RenderFragment<Microsoft.AspNetCore.Components.RouteData>)(routeData => found =>
            {
                found.OpenComponent<RouteView>(3);
                found.AddComponentParameter(4, "RouteData", routeData);
                found.AddComponentParameter(5, "DefaultLayout", typeof(MainLayout));
                found.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
