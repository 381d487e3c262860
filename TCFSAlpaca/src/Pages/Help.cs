/*
 * Renders a static help page at the /help route, made of a heading and a fieldset with three
 * paragraphs about supported builds, where log files are kept and how to ask for support.
 * BuildRenderTree builds the text from literal fragments mixed with three read-only properties, so
 * the platform name, model family and contact address stay the same in every paragraph. No state
 * is kept, and each render rebuilds the same tree from constant values.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Net.Http;

namespace TCF_S.Alpaca.Pages
{
    /// <summary>
    /// This is the help page which shows the various help options for the Focuser.
    /// </summary>
    [Route("/help")]
    public class Help : ComponentBase
    {
        #region Razor Helpers  

        /// <summary>
        /// KISS: This method is called whenever the page is accessed...updated on reload
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
            // Each integer passed to the builder is a sequence number that the renderer uses to
            // diff one render against the next. Each must stay fixed for its place in the code and
            // rise through the method, so adding content means renumbering rather than reusing a
            // value.
            __builder.OpenElement(0, "h1");
            __builder.AddContent(1, Platform);
            __builder.AddContent(2, " ");
            __builder.AddContent(3, Family);
            __builder.AddContent(4, " Alpaca Help");
            __builder.CloseElement();
            // AddMarkupContent inserts raw HTML without encoding, which is why the legend tag is
            // written through it, while AddContent text is HTML-encoded.
            __builder.AddMarkupContent(5, "\n\n");
            __builder.OpenElement(6, "fieldset");
            __builder.AddMarkupContent(7, "<legend>Help</legend>\n    ");
            __builder.OpenElement(8, "p");
            __builder.AddContent(9, "This is the beta for the cross platform Alpaca driver for the ");
            __builder.AddContent(10, Platform);
            __builder.AddContent(11, " ");
            __builder.AddContent(12, Family);
            __builder.AddContent(13, " Family. Currently ");
            __builder.AddContent(14, Platform);
            __builder.AddContent(15, " is providing builds for: Windows (7+ 32 or 64 bit), Linux  (x64, armhf (armv7 which is found in the Raspberry Pi Model 2 and above) and aarch64) as well as macOS 10.12+.");
            __builder.CloseElement();
            __builder.AddMarkupContent(16, "\n    ");
            __builder.OpenElement(17, "p");
            // The log path is assembled from the platform and family values, as in
            // Documents/<platform>/Logs/<family>, so changing either property also changes the
            // path shown.
            __builder.AddContent(18, "Log files are automatically created and stored for 30 days. On Windows the log files are found in Documents/");
            __builder.AddContent(19, Platform);
            __builder.AddContent(20, "/Logs/");
            __builder.AddContent(21, Family);
            __builder.AddContent(22, " and on Linux the are found in HOME/");
            __builder.AddContent(23, Platform);
            __builder.AddContent(24, "/Logs/");
            __builder.AddContent(25, Family);
            __builder.AddContent(26, ".");
            __builder.CloseElement();
            __builder.AddMarkupContent(27, "\n    ");
            __builder.OpenElement(28, "p");
            __builder.AddContent(29, "If you run into issues please contact ");
            __builder.AddContent(30, Platform);
            __builder.AddContent(31, " at ");
            __builder.AddContent(32, Email);
            __builder.AddContent(33, ". Please include the OS and version you are on (and hardware if you are on a Raspberry Pi or similar board), the log file(s) showing the issue and the model of your focuser.");
            __builder.CloseElement();
            // Closes the fieldset; the call before it closed the third paragraph, and each
            // OpenElement needs exactly one matching close to keep the tree balanced.
            __builder.CloseElement();
        }

        /// <summary>
        /// The platform string
        /// </summary>
        string Platform
        {
            get
            {
                // The same constant is returned on every get; it appears in the heading and in all
                // three paragraphs.
                return "Contoso";
            }
        }

        
        /// <summary>
        /// This property returns the model family to the screen
        /// </summary>
        string Family
        {
            get
            {
                // A constant that appears in the heading and in the first two paragraphs.
                return "TCF-S";
            }
        }

        /// <summary>
        /// This property returns the support email to the screen to show in the help
        /// </summary>
        string Email
        {
            get
            {
                // Shown only in the third paragraph, as encoded plain text rather than a link.
                return "support@contoso.example";
            }
        }
        #endregion
    }
}
