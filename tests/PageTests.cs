/*
 * Renders the web pages with bUnit. Focuser 0 is pointed at a TcfsDevice that each test instance
 * creates for itself, because xUnit builds a new class instance per test. The constructor
 * registers the toast and menu services, loosens JS interop and reloads the device instances
 * before rendering a toast host. Toasted polls that host's markup for a message. Raise repeats DOM
 * events that hit event handlers replaced by a redraw. Dispose releases the components, then the
 * focuser's port, then the device.
 */
using Blazored.Toast;
using Bunit;
using Bunit.Rendering;
using Jalrobex.FocuserManager;
using Jalrobex.TCF_Classic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

using System;
using System.Linq;
using System.Threading.Tasks;
using TCF_S.Alpaca.Data;
using TCF_S.Alpaca.Pages;
using TCF_S.Alpaca.Shared;
using Xunit;

namespace TCF_S.Tests
{
    /// <summary>
    /// The pages, with focuser 0 on a device stand-in of its own.
    /// </summary>
    public class PageTests : BunitContext
    {
        /// <summary>
        /// This is the upper bound for every polling assertion below.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        private readonly TcfsDevice.TcfsDevice device = new TcfsDevice.TcfsDevice();
        private readonly Focuser focuser;
        /// <summary>
        /// Rendering the toast host in the same context lets messages raised by the pages appear in
        /// its markup.
        /// </summary>
        private readonly IRenderedComponent<BlazoredToasts> toasts;

        public PageTests()
        {
            // bUnit builds its service container on the first render, so these registrations must
            // come before any Render call.
            Services.AddBlazoredToast();
            Services.AddScoped<MenuRefreshService>();
            // In loose mode, JS calls that were not set up return default values instead of
            // failing the render.
            JSInterop.Mode = JSRuntimeMode.Loose;
            new DeviceInstanceManager();
            focuser = DeviceInstanceManager.GetFocuser(0);
            focuser.TCF_S_Instance.SavedSerialPortName = device.PortName;
            toasts = Render<BlazoredToasts>();
        }

        protected override void Dispose(bool disposing)
        {
            // Components are disposed first, then the focuser releases the port, and only then is
            // the device closed.
            base.Dispose(disposing);
            focuser.Connected = false;
            device.Dispose();
        }

        /// <summary>
        /// Toasts are drawn once their component has had its turn.
        /// </summary>
        private void Toasted(string message)
        {
            // WaitForAssertion reruns the check after each render until it passes or Wait runs
            // out.
            toasts.WaitForAssertion(() => Assert.Contains(message, toasts.Markup), Wait);
        }

        /// <summary>
        /// The focuser page redraws itself every 100 ms, which renews its event handlers: an event
        /// that meets a handler just replaced is raised again on the element found anew.
        /// </summary>
        private static async Task Raise(Func<Task> trigger)
        {
            // Attempts 1 to 4 swallow a stale-handler exception; on attempt 5 the filter no longer
            // matches and the exception propagates. Any other exception propagates at once.
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    // Each trigger looks its element up inside the lambda, so a retry acts on the
                    // freshly rendered element.
                    await trigger();
                    return;
                }
                catch (UnknownEventHandlerIdException) when (attempt < 5)
                {
                }
            }
        }

        private string Uri => Services.GetRequiredService<NavigationManager>().Uri;

        private static AngleSharp.Dom.IElement Button<T>(IRenderedComponent<T> page, string text) where T : IComponent
        {
            // First throws when no button's trimmed text matches exactly.
            return page.FindAll("button").First(b => b.TextContent.Trim() == text);
        }

        [Fact]
        public async Task FocuserPageConnectsAndMoves()
        {
            IRenderedComponent<FocuserControl> page = Render<FocuserControl>(p => p.Add(c => c.FocuserID, 0));
            // The readouts are found by their inline style: index 0 is the position, index 1 the
            // temperature.
            string Readout(int index) => page.FindAll("span[style='background-color:black;color:red;']")[index].TextContent;
            void Shows(string position) => page.WaitForAssertion(() => Assert.Equal(position, Readout(0)), Wait);

            await Raise(() => Button(page, "Connect").ClickAsync(new MouseEventArgs()));
            Assert.Contains("background-color:red", page.Find("#circle").GetAttribute("style"));
            Assert.Equal("TCF-S", page.Find("strong").TextContent);
            Assert.Equal(("0", "20.00°"), (Readout(0), Readout(1)));

            // The first numeric input holds the relative step: moving out and then in goes 0 to
            // 250 and back to 0.
            await Raise(() => page.FindAll("input.numericinput")[0].ChangeAsync(250));
            await Raise(() => page.Find("#move_out").ClickAsync(new MouseEventArgs()));
            Shows("250");
            await Raise(() => page.Find("#move_in").ClickAsync(new MouseEventArgs()));
            Shows("0");
            // The absolute target is only applied when the move button is clicked.
            await Raise(() => page.Find("#absmove").ChangeAsync(5000));
            await Raise(() => page.Find("#move").ClickAsync(new MouseEventArgs()));
            Shows("5000");
            await Raise(() => page.Find("#center").ClickAsync(new MouseEventArgs()));
            Shows("3500");
            await Raise(() => page.Find("#tempcomp").ChangeAsync(true));
            Assert.True(focuser.TempComp);
            await Raise(() => page.Find("#tempcomp").ChangeAsync(false));
            Assert.False(focuser.TempComp);

            await Raise(() => Button(page, "Disconnect").ClickAsync(new MouseEventArgs()));
            // Once disconnected, the position readout shows dashes instead of a number.
            Shows("------");
            Assert.False(focuser.Connected);
            // The page links to the settings page of the same instance number.
            Assert.Equal("instancesettings/0", page.Find("a.nav-link").GetAttribute("href"));
        }

        [Fact]
        public async Task SettingsPageConnectsSavesAndResets()
        {
            IRenderedComponent<FocuserSettings> page = Render<FocuserSettings>(p => p.Add(c => c.FocuserID, 0));
            // The second select lists device types; after connecting, it keeps only the two that
            // match whether the current type is an _i one.
            string[] Types() => page.FindAll("select")[1].QuerySelectorAll("option").Select(o => o.TextContent).ToArray();
            Assert.Equal(new[] { "TCF_S", "TCF_S_i", "TCF_Si", "TCF_Si_i" }, Types());

            // The port is set directly on the component instance, skipping the select element.
            page.Instance.SelectedComPorts = device.PortName;
            await Raise(() => Button(page, "Connect").ClickAsync(new MouseEventArgs()));
            Assert.Contains("3.10", page.Markup);
            Assert.Contains("7000", page.Markup);
            Assert.Contains("2.18", page.Markup);
            Assert.Equal(new[] { "TCF_S", "TCF_Si" }, Types());
            focuser.TCF_S_Instance.DeviceType = DeviceTypes.TCF_S_i;
            // A change made on the library object does not redraw the page by itself, so the test
            // forces a render.
            page.Render();
            Assert.Equal(new[] { "TCF_S_i", "TCF_Si_i" }, Types());

            await Raise(() => page.Find("#temperatureoffset").ChangeAsync("20"));
            await Raise(() => Button(page, "Save").ClickAsync(new MouseEventArgs()));
            // An offset outside -10 to 10 is refused with a toast, and the stored value stays 0.0.
            Toasted("Temperature offset should be between -10 and 10");
            Assert.Equal(0.0, focuser.TCF_S_Instance.TemperatureOffset);
            await Raise(() => page.Find("#temperatureoffset").ChangeAsync("2.5"));
            await Raise(() => page.Find("#tcatstart").ChangeAsync(true));
            await Raise(() => Button(page, "Save").ClickAsync(new MouseEventArgs()));
            Toasted("Settings saved!");
            Assert.Equal((2.5, true), (focuser.TCF_S_Instance.TemperatureOffset, focuser.TCF_S_Instance.TempCompAtStart));
            // A freshly rendered page must show the saved start-up flag as checked.
            IRenderedComponent<FocuserSettings> reopened = Render<FocuserSettings>(p => p.Add(c => c.FocuserID, 0));
            reopened.WaitForAssertion(() => Assert.True(reopened.Find("#tcatstart").HasAttribute("checked")), Wait);

            // Reset stays disabled until the #reset checkbox is ticked.
            Assert.True(Button(page, "Reset").HasAttribute("disabled"));
            await Raise(() => page.Find("#reset").ChangeAsync(true));
            await Raise(() => Button(page, "Reset").ClickAsync(new MouseEventArgs()));
            Toasted("Focuser has been reset to defaults.");
            Assert.Equal(0.0, focuser.TCF_S_Instance.TemperatureOffset);

            await Raise(() => Button(page, "Temp. Comp.").ClickAsync(new MouseEventArgs()));
            Assert.EndsWith("/tcftempcomp/0", Uri);
        }

        [Fact]
        public async Task TempCompPageChecksTheRangesAndSaves()
        {
            IRenderedComponent<TCFTempComp> page = Render<TCFTempComp>(p => p.Add(c => c.FocuserID, 0));
            // There are six inputs, two sets of coefficient, intercept and delay showing the
            // defaults 86, 0 and 1; the assertion further down maps input 0 to TempCoefficientA,
            // input 2 to AutoADelay and input 4 to InterceptB.
            Assert.Equal(new[] { "86", "0", "1", "86", "0", "1" }, page.FindAll("input").Select(i => i.GetAttribute("value")));

            // Each save below breaks one field after fixing the previous one, so every range check
            // gets its own toast.
            await Raise(() => page.FindAll("input")[0].ChangeAsync(12000));
            await Raise(() => Button(page, "Save").ClickAsync(new MouseEventArgs()));
            Toasted("Coefficient must be between -9999 and 9999");
            await Raise(() => page.FindAll("input")[0].ChangeAsync(120));
            await Raise(() => page.FindAll("input")[4].ChangeAsync(-40000));
            await Raise(() => Button(page, "Save").ClickAsync(new MouseEventArgs()));
            Toasted("Intercept must be between -32766 and 32766");
            await Raise(() => page.FindAll("input")[4].ChangeAsync(-300));
            await Raise(() => page.FindAll("input")[2].ChangeAsync(0));
            await Raise(() => Button(page, "Save").ClickAsync(new MouseEventArgs()));
            Toasted("Delay must be between 1 and 999");
            // None of the refused saves wrote anything: the coefficient and intercept still hold
            // their defaults.
            Assert.Equal((86, 0), (focuser.TCF_S_Instance.TempCoefficientA, focuser.TCF_S_Instance.InterceptB));

            await Raise(() => page.FindAll("input")[2].ChangeAsync(5));
            await Raise(() => page.Find("select").ChangeAsync("B"));
            await Raise(() => Button(page, "Save").ClickAsync(new MouseEventArgs()));
            Toasted("Temperature Compensation data saved");
            JalrobexFocuser tcfs = focuser.TCF_S_Instance;
            Assert.Equal((120, -300, 5, 'B'), (tcfs.TempCoefficientA, tcfs.InterceptB, tcfs.AutoADelay, tcfs.TempCompMode));

            // Cancel returns to the settings page of the same instance.
            await Raise(() => Button(page, "Cancel").ClickAsync(new MouseEventArgs()));
            Assert.EndsWith("/instancesettings/0", Uri);
        }

        [Fact]
        public void UnknownFocusersAreSentBack()
        {
            // Focuser 7 does not exist, so the settings page toasts and sends the browser to
            // instance 0's settings.
            Render<FocuserSettings>(p => p.Add(c => c.FocuserID, 7));
            Toasted("Unknown Focuser Requested, redirecting to default");
            Assert.Equal("http://localhost/instancesettings/0", Uri);

            // The control page sends the browser to the site root instead, and its message is
            // capitalized differently.
            Render<FocuserControl>(p => p.Add(c => c.FocuserID, 7));
            Toasted("Unknown focuser requested, redirecting to default");
            Assert.Equal("http://localhost/", Uri);
        }

        [Fact]
        public void HelpAndErrorPagesShow()
        {
            Assert.Contains("on Linux the are found in HOME/Contoso/Logs/TCF-S.", Render<Help>().Markup);
            Assert.Contains("An error occurred while processing your request.", Render<Error>().Markup);
        }

        [Fact]
        public void MenuListsEachFocuserAndRedrawsOnChange()
        {
            IRenderedComponent<NavMenu> menu = Render<NavMenu>();
            string[] Links() => menu.FindAll("a").Select(a => a.GetAttribute("href")).ToArray();
            // The menu has one link per focuser, followed by the help link.
            Assert.Equal(new[] { "focuser/0", "help" }, Links());

            int added = DeviceInstanceManager.AddNewInstance();
            try
            {
                // The menu only redraws when this service reports a change.
                Services.GetRequiredService<MenuRefreshService>().Changed();
                menu.WaitForAssertion(() => Assert.Equal(new[] { "focuser/0", "focuser/" + added, "help" }, Links()), Wait);
                Assert.Equal("TCF-S", menu.FindAll("a")[1].TextContent);
            }
            finally
            {
                // Removing the instance in finally keeps later tests down to focuser 0, even when
                // an assertion fails.
                DeviceInstanceManager.RemoveInstance(added);
            }
        }
    }
}
