/*
 * Builds the focuser control page reached at /, /focuser and /focuser/{FocuserID}. It is a
 * fieldset holding a header grid with a Settings link and a main grid of labelled rows. Every
 * value it shows and every handler it wires comes from the partial class members in
 * FocuserControl.razor.cs: connection state and the connect toggle, position with a Center button,
 * temperature with a temperature-compensation checkbox, and relative and absolute move inputs with
 * their buttons. The page is rebuilt on each re-render, which the 100 ms timer in the partial
 * class requests continually. Each button and input except the connect button is disabled while
 * Disconnected is true.
 */
#pragma warning disable 1591

namespace TCF_S.Alpaca.Pages
{
    using System;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;
    using TCF_S.Alpaca;
    using TCF_S.Alpaca.Data;

    [Microsoft.AspNetCore.Components.RouteAttribute("/")]
    [Microsoft.AspNetCore.Components.RouteAttribute("/focuser/{FocuserID:int}")]
    [Microsoft.AspNetCore.Components.RouteAttribute("/focuser")]
    public partial class FocuserControl : Microsoft.AspNetCore.Components.ComponentBase, System.IDisposable
    {
        #pragma warning disable 1998
        /// <summary>
        /// Frames are emitted in document order, and every OpenElement or OpenComponent must be
        /// closed by a matching Close call before its parent closes. The integer passed to each
        /// call is a sequence number that the renderer's diff uses to pair frames across renders,
        /// so numbers must stay literal constants tied to their position, never computed.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // The outer fieldset wraps both grids and is closed by the last CloseElement in this
            // method.
            __builder.OpenElement(0, "fieldset");
            __builder.OpenElement(1, "div");
            // Header grid: two empty cells pad the row so that the Settings link lands in the
            // third cell.
            __builder.AddAttribute(2, "class", "grid-container-three-split");
            __builder.AddMarkupContent(3, "<div class=\"grid-item-left\"></div>\n            <div class=\"grid-item-center\"></div>\n\n            ");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "grid-item-left");
            // NavLink renders an anchor to SetupLink, for example instancesettings/3 for FocuserID
            // 3. Its body is passed as a ChildContent fragment.
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(6);
            __builder.AddAttribute(7, "class", "nav-link");
            __builder.AddAttribute(8, "href", SetupLink);
            // The fragment writes through its own builder parameter but shares this method's
            // sequence-number space, which is why it continues at 10.
            __builder.AddAttribute(9, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddMarkupContent(10, "<span class=\"oi oi-cog\" aria-hidden=\"true\"></span>&nbsp;Settings\n                ");
            }
            ));
            // Closes the NavLink, then the left cell, then the header grid, in that order.
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(11, "\n\n        ");
            // Main grid: cells are added in reading order. The empty grid-item cells are
            // placeholders that keep each label and control aligned in its row.
            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "grid-container-three");
            __builder.OpenElement(14, "div");
            __builder.AddAttribute(15, "class", "grid-item-center");
            // Status dot: its colour comes from ConnectionColor, red when connected and gray
            // otherwise. Clicking it runs the same ConnectOrDisconnect handler as the button.
            __builder.OpenElement(16, "span");
            __builder.AddAttribute(17, "id", "circle");
            __builder.AddAttribute(18, "style", "background-color:" + (ConnectionColor) + ";  vertical-align:middle;");
            // EventCallback.Factory.Create ties the handler to this component. When an async
            // handler such as ConnectOrDisconnect yields, and again when it finishes, the
            // component is re-rendered.
            __builder.AddAttribute(19, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ConnectOrDisconnect));
            __builder.AddAttribute(20, "class", "dot");
            // A bool attribute value is emitted only when true. DuringConnect is true for the
            // length of a connect or disconnect call.
            __builder.AddAttribute(21, "disabled", DuringConnect);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(22, "\n            ");
            __builder.OpenElement(23, "div");
            __builder.AddAttribute(24, "class", "grid-item-center");
            __builder.OpenElement(25, "strong");
            __builder.AddAttribute(26, "disabled", Connected);
            // Shows the device nickname when connected and a row of dashes otherwise.
            __builder.AddContent(27, Nickname);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(28, "\n            ");
            __builder.OpenElement(29, "div");
            __builder.AddAttribute(30, "class", "grid-item-left");
            // Connect button: its label comes from ConnectText. It is disabled only while a
            // connect or disconnect is running, not while disconnected, so it stays usable to
            // start a connection.
            __builder.OpenElement(31, "button");
            __builder.AddAttribute(32, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ConnectOrDisconnect));
            __builder.AddAttribute(33, "style", "min-width:9ch; vertical-align:middle;");
            __builder.AddAttribute(34, "class", "button-100");
            __builder.AddAttribute(35, "disabled", DuringConnect);
            __builder.AddContent(36, ConnectText);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(37, "\n\n            <div class=\"grid-item-center\"></div>\n            ");
            __builder.AddMarkupContent(38, "<div class=\"grid-item-center\"><br></div>\n            <div class=\"grid-item-center\"></div>\n\n            <div class=\"grid-item-right\"></div>\n            ");
            __builder.OpenElement(39, "div");
            __builder.AddAttribute(40, "class", "grid-item-center");
            __builder.AddAttribute(41, "style", "background-color:black");
            __builder.OpenElement(42, "span");
            __builder.AddAttribute(43, "style", "background-color:black;color:red;");
            // Position is a string: the step count when homed, otherwise Homing, Not Homed or
            // dashes. The readout therefore shows a number only for a homed, connected device.
            __builder.AddContent(44, Position);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(45, "\n            ");
            __builder.OpenElement(46, "div");
            __builder.AddAttribute(47, "class", "grid-item-left");
            // The Center button calls Center, which does nothing unless connected; the disabled
            // attribute also keeps it inert in the browser.
            __builder.OpenElement(48, "button");
            __builder.AddAttribute(49, "id", "center");
            __builder.AddAttribute(50, "type", "button");
            __builder.AddAttribute(51, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Center));
            __builder.AddAttribute(52, "class", "button-100");
            __builder.AddAttribute(53, "disabled", Disconnected);
            __builder.AddContent(54, "Center");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(55, "\n\n            <div class=\"grid-item-center\"></div>\n            ");
            __builder.AddMarkupContent(56, "<div class=\"grid-item-center\"><p>Position</p></div>\n            <div class=\"grid-item-center\"></div>\n\n            <div class=\"grid-item-right\"></div>\n            ");
            __builder.OpenElement(57, "div");
            __builder.AddAttribute(58, "class", "grid-item-center");
            __builder.AddAttribute(59, "style", "background-color:black");
            __builder.OpenElement(60, "span");
            __builder.AddAttribute(61, "style", "background-color:black;color:red;");
            // Temperature shows the probe reading to two decimals with a degree sign, or Keypad,
            // No Probe or dashes.
            __builder.AddContent(62, Temperature);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(63, "\n            <div class=\"grid-item-center\"></div>\n\n            <div class=\"grid-item-center\"></div>\n            ");
            __builder.AddMarkupContent(64, "<div class=\"grid-item-center\"><p>Temperature</p></div>\n            <div class=\"grid-item-center\"></div>\n\n            <div class=\"grid-item-center\"></div>\n            ");
            __builder.OpenElement(65, "div");
            __builder.AddAttribute(66, "class", "grid-item-center");
            __builder.AddMarkupContent(67, "<label for=\"tempcomp\">\n                    Temp. Comp.\n                </label>\n                ");
            // The temperature-compensation checkbox uses two-way binding. The checked attribute is
            // formatted from TemperatureComp, and onchange parses the new state and assigns it
            // back through the TemperatureComp setter, which writes to the device only when
            // connected and the value differs.
            __builder.OpenElement(68, "input");
            __builder.AddAttribute(69, "type", "checkbox");
            __builder.AddAttribute(70, "name", "tempcomp");
            __builder.AddAttribute(71, "id", "tempcomp");
            __builder.AddAttribute(72, "disabled", Disconnected);
            __builder.AddAttribute(73, "checked", Microsoft.AspNetCore.Components.BindConverter.FormatValue(TemperatureComp));
            __builder.AddAttribute(74, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => TemperatureComp = __value, TemperatureComp));
            // Tells the renderer that the onchange handler updates the checked attribute, so the
            // browser's new state is treated as current when the next render is diffed.
            __builder.SetUpdatesAttributeName("checked");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(75, "\n            <div class=\"grid-item-center\"></div>\n\n            <div class=\"grid-item-center\"></div>\n            ");
            __builder.AddMarkupContent(76, "<div class=\"grid-item-center\"><span>Relative Move</span></div>\n            <div class=\"grid-item-center\"></div>\n\n            ");
            __builder.OpenElement(77, "div");
            __builder.AddAttribute(78, "class", "grid-item-right");
            __builder.OpenElement(79, "button");
            __builder.AddAttribute(80, "id", "move_in");
            // In moves to Position minus RelMoveAmount, floored at 0.
            __builder.AddAttribute(81, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Move_In));
            __builder.AddAttribute(82, "class", "button-100");
            __builder.AddAttribute(83, "disabled", Disconnected);
            __builder.AddContent(84, "In");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(85, "\n            ");
            __builder.OpenElement(86, "div");
            __builder.AddAttribute(87, "class", "grid-item-center");
            // Relative step count input. The min 0 and max FocuserRange attributes are browser
            // hints, and max is 0 when disconnected. The binder writes the parsed integer into the
            // settings dictionary via RelMoveAmount, formatting and parsing with the invariant
            // culture so the digits do not depend on the server locale.
            __builder.OpenElement(88, "input");
            __builder.AddAttribute(89, "type", "number");
            __builder.AddAttribute(90, "min", "0");
            __builder.AddAttribute(91, "max", FocuserRange);
            __builder.AddAttribute(92, "class", "numericinput");
            __builder.AddAttribute(93, "disabled", Disconnected);
            __builder.AddAttribute(94, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(RelMoveAmount, System.Globalization.CultureInfo.InvariantCulture));
            __builder.AddAttribute(95, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => RelMoveAmount = __value, RelMoveAmount, System.Globalization.CultureInfo.InvariantCulture));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(96, "\n            ");
            __builder.OpenElement(97, "div");
            __builder.AddAttribute(98, "class", "grid-item-left");
            __builder.OpenElement(99, "button");
            __builder.AddAttribute(100, "id", "move_out");
            // Out moves to Position plus RelMoveAmount, capped at MaxStep.
            __builder.AddAttribute(101, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Move_Out));
            __builder.AddAttribute(102, "class", "button-100");
            __builder.AddAttribute(103, "disabled", Disconnected);
            __builder.AddContent(104, "Out");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(105, "\n\n            <div class=\"grid-item-center\"></div>\n            ");
            __builder.AddMarkupContent(106, "<div class=\"grid-item-center\"><br></div>\n            <div class=\"grid-item-center\"></div>\n\n            <div class=\"grid-item-center\"></div>\n            ");
            __builder.AddMarkupContent(107, "<div class=\"grid-item-center\"><span>Absolute Move</span></div>\n            <div class=\"grid-item-center\"></div>\n\n            ");
            __builder.OpenElement(108, "div");
            __builder.AddAttribute(109, "class", "grid-item-right");
            __builder.OpenElement(110, "button");
            __builder.AddAttribute(111, "id", "move");
            // Move To moves to MoveAmount after Move clamps it into 0..MaxStep, so an out-of-range
            // number typed into the box still gives a legal target.
            __builder.AddAttribute(112, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Move));
            __builder.AddAttribute(113, "class", "button-100");
            __builder.AddAttribute(114, "disabled", Disconnected);
            __builder.AddContent(115, "Move To:");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(116, "\n            ");
            __builder.OpenElement(117, "div");
            __builder.AddAttribute(118, "class", "grid-item-center");
            // Absolute target input, bound like the relative input but to MoveAmount, which
            // Connect resets to 100 on each successful connection.
            __builder.OpenElement(119, "input");
            __builder.AddAttribute(120, "type", "number");
            __builder.AddAttribute(121, "id", "absmove");
            __builder.AddAttribute(122, "name", "absmove");
            __builder.AddAttribute(123, "min", "0");
            __builder.AddAttribute(124, "max", FocuserRange);
            __builder.AddAttribute(125, "class", "numericinput");
            __builder.AddAttribute(126, "disabled", Disconnected);
            __builder.AddAttribute(127, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(MoveAmount, System.Globalization.CultureInfo.InvariantCulture));
            __builder.AddAttribute(128, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => MoveAmount = __value, MoveAmount, System.Globalization.CultureInfo.InvariantCulture));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
            // A trailing empty cell completes the last row; the main grid is then closed, followed
            // by the fieldset.
            __builder.AddMarkupContent(129, "\n            <div class=\"grid-item-left\"></div>");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
