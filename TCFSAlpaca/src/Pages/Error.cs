/*
 * Renders a fixed error page at /error: a heading, a general failure message, and guidance that
 * the Development environment shows fuller exception details and should not be enabled for
 * deployed apps. The component has no state or parameters, so every render emits the same markup.
 */
#pragma warning disable 1591

namespace TCF_S.Alpaca.Pages
{
    using System.Linq;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;
    using TCF_S.Alpaca;
    using TCF_S.Alpaca.Data;

    [Microsoft.AspNetCore.Components.RouteAttribute("/error")]
    public partial class Error : Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Each AddMarkupContent call adds one static block of HTML. The integer is a sequence
            // number that the renderer uses to pair frames across renders, so each call keeps its
            // own fixed literal value.
            __builder.AddMarkupContent(0, "<h1 class=\"text-danger\">Error.</h1>\n");
            __builder.AddMarkupContent(1, "<h2 class=\"text-danger\">An error occurred while processing your request.</h2>\n\n");
            __builder.AddMarkupContent(2, "<h3>Development Mode</h3>\n");
            __builder.AddMarkupContent(3, "<p>\n    Swapping to <strong>Development</strong> environment will display more detailed information about the error that occurred.\n</p>\n");
            __builder.AddMarkupContent(4, "<p><strong>The Development environment shouldn\'t be enabled for deployed applications.</strong>\n    It can result in displaying sensitive information from exceptions to end users.\n    For local debugging, enable the <strong>Development</strong> environment by setting the <strong>ASPNETCORE_ENVIRONMENT</strong> environment variable to <strong>Development</strong>\n    and restarting the app.\n</p>");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
