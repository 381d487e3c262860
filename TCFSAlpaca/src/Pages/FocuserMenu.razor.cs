/*
 * Renders one navigation list entry: an li wrapping a NavLink whose href comes from the focuser
 * ID, and whose content is an icon followed by a label that falls back to a default when no text
 * is given.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Configuration;
using System;

namespace TCF_S.Alpaca.Pages
{
    public class FocuserMenu:ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "nav-item px-3");
            builder.OpenComponent<NavLink>(2);
            builder.AddAttribute(3, "class", "nav-link");
            builder.AddAttribute(4, "href", Link);
            // NavLink renders this fragment later with its own builder, so sequence numbers 6 and
            // 7 number that builder's output.
            RenderFragment linkContent = content =>
            {
                content.AddMarkupContent(6, "<span class=\"oi oi-elevator\" aria-hidden=\"true\"></span>");
                content.AddContent(7, DisplayText);
            };
            builder.AddAttribute(5, "ChildContent", linkContent);
            builder.CloseComponent();
            builder.CloseElement();
        }

        [Parameter]
        public int FocuserID { get; set; }

        [Parameter]
        public string Text { get; set; }

        public string DisplayText
        {
            get {
                // Null or empty Text falls back to the default label, but whitespace-only text is
                // kept.
                if (Text != null &&Text != String.Empty)
                    return Text;
                return "TCF-S Classic";
            }

        }

        public string Link
        {
            get
            {
                // An unset FocuserID stays 0, giving "focuser/0".
                return "focuser/" + FocuserID.ToString();
            }
        }

    }
}
