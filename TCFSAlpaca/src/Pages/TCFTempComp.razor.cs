/*
 * Renders and handles a settings form for the two temperature-compensation modes of one focuser,
 * chosen by the focuser ID in the route. On initialization it connects the focuser if needed and
 * copies the coefficient, intercept and delay of modes A and B, plus the active mode, into private
 * properties that the inputs bind to both ways. Save checks every value against the ranges the
 * inputs advertise, and only when all of them pass does it write them to the device and set the
 * active mode. Cancel, and any error while loading, navigate to the instance settings page, and
 * outcomes are shown as toasts.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Jalrobex.FocuserManager;
using Jalrobex.TCF_Classic;
using System;
using System.Globalization;

namespace TCF_S.Alpaca.Pages
{
    [Route("/tcftempcomp")]
    [Route("/tcftempcomp/{FocuserID:int}")]
    public class TCFTempComp : ComponentBase
    {
        [Parameter] public int FocuserID { get; set; } = 0;
        [Inject] NavigationManager NavigationManager { get; set; }
        [Inject] Blazored.Toast.Services.IToastService toastService { get; set; }

        /// <summary>
        /// Looked up again on every access, so each use reflects the registry's current entry for
        /// FocuserID, which may be null.
        /// </summary>
        private Focuser Focuser => DeviceInstanceManager.GetFocuserOrDefault(FocuserID);

        /// <summary>
        /// Reads as false when there is no focuser.
        /// </summary>
        public bool FocuserConnected => Focuser?.Connected ?? false;

        /// <summary>
        /// Edited copies of the device values; the device itself changes only in Save.
        /// </summary>
        private int CoeffModeA { get; set; }
        private int InterModeA { get; set; }
        private int DelayModeA { get; set; }
        private int CoeffModeB { get; set; }
        private int InterModeB { get; set; }
        private int DelayModeB { get; set; }

        /// <summary>
        /// Holds the option value from the select, compared against "A" and "B" in Save.
        /// </summary>
        private string TCMode { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Each mode block sits in its own region, so AddModeSettings can number its frames
            // from 0 both times without the two blocks clashing.
            builder.OpenRegion(0);
            AddModeSettings(builder, "Mode A:",
                CoeffModeA, value => CoeffModeA = value,
                InterModeA, value => InterModeA = value,
                DelayModeA, value => DelayModeA = value);
            builder.CloseRegion();
            builder.AddMarkupContent(1, "\n\n");

            builder.OpenRegion(2);
            AddModeSettings(builder, "Mode B:",
                CoeffModeB, value => CoeffModeB = value,
                InterModeB, value => InterModeB = value,
                DelayModeB, value => DelayModeB = value);
            builder.CloseRegion();
            builder.AddMarkupContent(3, "\n\n");

            builder.OpenElement(4, "fieldset");
            builder.AddMarkupContent(5, "<legend>Temp. Comp. Settings</legend>\n    ");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "grid-container-two");
            builder.AddMarkupContent(8, "<div class=\"grid-item-right\"><span>Mode:</span></div>\n        ");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "grid-item-left");
            builder.OpenElement(11, "select");
            builder.AddAttribute(12, "style", "width:100%;max-width:21ch;");
            builder.AddAttribute(13, "value", BindConverter.FormatValue(TCMode));
            // The binder writes the chosen option into TCMode on change, and the value attribute
            // above shows the current one.
            builder.AddAttribute(14, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => TCMode = value, TCMode));
            // Marks value as the attribute this change handler updates, so the rendered select
            // keeps up with what the user picked.
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(15, "option");
            builder.AddAttribute(16, "value", "A");
            builder.AddContent(17, "A");
            builder.CloseElement();
            builder.AddMarkupContent(18, "\n                ");
            builder.OpenElement(19, "option");
            builder.AddAttribute(20, "value", "B");
            builder.AddContent(21, "B");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(22, "\n        ");

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "grid-item-left");
            builder.OpenElement(25, "button");
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddAttribute(27, "style", "min-width:12ch; vertical-align:middle;");
            builder.AddContent(28, "Cancel");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(29, "\n        ");

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "grid-item-right");
            builder.OpenElement(32, "button");
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            builder.AddAttribute(34, "style", "min-width:12ch; vertical-align:middle;");
            builder.AddContent(35, "Save");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Emits one fieldset with three bound number inputs. The inputs use the same ranges that
        /// Save enforces: coefficient from -9999 to 9999, intercept from -32766 to 32766, and delay
        /// from 1 to 999.
        /// </summary>
        private void AddModeSettings(RenderTreeBuilder builder, string legend,
            int coefficient, Action<int> setCoefficient,
            int intercept, Action<int> setIntercept,
            int delay, Action<int> setDelay)
        {
            builder.OpenElement(0, "fieldset");
            builder.AddMarkupContent(1, $"<legend>{legend}</legend>\n    ");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "grid-container-two");

            builder.AddMarkupContent(4, "<div class=\"grid-item-right\"><span>Coefficient:</span></div>\n        ");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "grid-item-left");
            AddNumberInput(builder, 7, "-9999", "9999", coefficient, setCoefficient);
            builder.AddMarkupContent(8, "\n            ");
            builder.AddMarkupContent(9, "<span>steps/&#176;C</span>");
            builder.CloseElement();
            builder.AddMarkupContent(10, "\n        ");

            builder.AddMarkupContent(11, "<div class=\"grid-item-right\"><span>Intercept:</span></div>\n        ");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "grid-item-left");
            AddNumberInput(builder, 14, "-32766", "32766", intercept, setIntercept);
            builder.CloseElement();
            builder.AddMarkupContent(15, "\n        ");

            builder.AddMarkupContent(16, "<div class=\"grid-item-right\"><span>Delay:</span></div>\n        ");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "grid-item-left");
            AddNumberInput(builder, 19, "1", "999", delay, setDelay);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Wraps the input in a region at the caller's sequence, so its inner numbering can restart
        /// at 0 for each call. The invariant culture keeps the number text and its parsing free of
        /// locale separators.
        /// </summary>
        private void AddNumberInput(RenderTreeBuilder builder, int sequence, string min, string max, int value, Action<int> setValue)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "type", "number");
            builder.AddAttribute(2, "min", min);
            builder.AddAttribute(3, "max", max);
            builder.AddAttribute(4, "style", "width:21ch;");
            builder.AddAttribute(5, "value", BindConverter.FormatValue(value, CultureInfo.InvariantCulture));
            builder.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseRegion();
        }

        protected override void OnInitialized()
        {
            try
            {
                // With no focuser for this ID the fields stay at their defaults; OnAfterRender
                // then redirects.
                if (Focuser is null)
                    return;

                // The device must be connected before its settings can be read.
                if (!FocuserConnected)
                    Focuser.Connected = true;

                CoeffModeA = Focuser.TCF_S_Instance.TempCoefficientA;
                InterModeA = Focuser.TCF_S_Instance.InterceptA;
                DelayModeA = Focuser.TCF_S_Instance.AutoADelay;
                CoeffModeB = Focuser.TCF_S_Instance.TempCoefficientB;
                InterModeB = Focuser.TCF_S_Instance.InterceptB;
                DelayModeB = Focuser.TCF_S_Instance.AutoBDelay;
                // The mode is stored as the text of the device's enum value.
                TCMode = Focuser.TCF_S_Instance.TempCompMode.ToString();
            }
            catch (Exception ex)
            {
                // On a failure the error toast is shown and the user is sent back to the settings
                // page.
                DisplayError(ex.Message);
                Cancel();
            }
            base.OnInitialized();
        }

        protected override void OnAfterRender(bool firstRender)
        {
            // This branch does not return, so an unknown ID can also fall into the null check
            // below and show a second toast.
            if (!DeviceInstanceManager.Focusers.ContainsKey(FocuserID))
            {
                DisplayError("Unknown device requested, redirecting to home");
                NavigationManager.NavigateTo("/", false);
            }
            if (Focuser is null)
            {
                DisplayError("Not a TCF-S, redirecting to home");
                NavigationManager.NavigateTo("/", false);
                return;
            }

            base.OnAfterRender(firstRender);
        }

        /// <summary>
        /// The checks run in order and the first failure stops with a warning before anything is
        /// written.
        /// </summary>
        public void Save()
        {
            try
            {
                if (!ValidateCoeff(CoeffModeA) || !ValidateCoeff(CoeffModeB))
                {
                    DisplayWarning("Coefficient must be between -9999 and 9999");
                    return;
                }
                if (!ValidateIntercept(InterModeA) || !ValidateIntercept(InterModeB))
                {
                    DisplayWarning("Intercept must be between -32766 and 32766");
                    return;
                }
                if (!ValidateDelay(DelayModeA) || !ValidateDelay(DelayModeB))
                {
                    DisplayWarning("Delay must be between 1 and 999");
                    return;
                }

                if (!ValidateMode(TCMode))
                {
                    DisplayWarning("Invalid mode");
                    return;
                }

                // The properties are written one at a time. If one setter throws, the ones before
                // it have already been applied, and the error toast is shown.
                Focuser.TCF_S_Instance.TempCoefficientA = CoeffModeA;
                Focuser.TCF_S_Instance.InterceptA = InterModeA;
                Focuser.TCF_S_Instance.AutoADelay = DelayModeA;

                Focuser.TCF_S_Instance.TempCoefficientB = CoeffModeB;
                Focuser.TCF_S_Instance.InterceptB = InterModeB;
                Focuser.TCF_S_Instance.AutoBDelay = DelayModeB;

                // Only a mode starting with 'B' selects mode B; every other value that passed
                // validation selects mode A.
                if (TCMode[0] == 'B')
                    Focuser.TCF_S_Instance.TempCompMode = TempCompModes.TEMPCOMP_B;
                else Focuser.TCF_S_Instance.TempCompMode = TempCompModes.TEMPCOMP_A;

                DisplaySuccess("Temperature Compensation data saved");
            }
            catch (Exception ex)
            {
                DisplayError(ex.Message);
            }
        }

        /// <summary>
        /// The strict bounds give inclusive ranges: -10000 fails, -9999 passes, and 9999 passes.
        /// </summary>
        private bool ValidateCoeff(int value) => value > -10000 && value < 10000;
        /// <summary>
        /// Inclusive range of -32766 to 32766, matching the intercept input.
        /// </summary>
        private bool ValidateIntercept(int value) => value > -32767 && value < 32767;
        /// <summary>
        /// Accepts 1 to 999, the bounds of the delay inputs.
        /// </summary>
        private bool ValidateDelay(int value) => value > 0 && value < 1000;
        private bool ValidateMode(string value) => value == "A" || value == "B" || value == "C" || value == "D" || value == "E";

        /// <summary>
        /// A relative path, so it resolves against the app's base address.
        /// </summary>
        public void Cancel() => NavigationManager.NavigateTo($"instancesettings/{FocuserID}", false);

        /// <summary>
        /// These toast helpers are used by both loading and Save.
        /// </summary>
        private void DisplayError(string message) => toastService.ShowError(message);
        private void DisplayWarning(string message) => toastService.ShowWarning(message);
        private void DisplaySuccess(string message) => toastService.ShowSuccess(message);
    }
}
