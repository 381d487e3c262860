/*
 * Holds the state and behaviour behind the focuser control page. It resolves the device for
 * FocuserID through DeviceInstanceManager on every access and exposes the display strings and
 * flags that the render tree reads. A 100 ms timer started in OnInitialized keeps re-rendering the
 * page until Dispose detaches it, so the readouts follow the device. Connect and disconnect run on
 * the thread pool through ConnectOrDisconnect, while the move, center and checkbox handlers run
 * directly in the event call; each catches device exceptions and reports them as error toasts.
 */
namespace TCF_S.Alpaca.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;
    using TCF_S.Alpaca;
    using TCF_S.Alpaca.Data;
    using System.Timers;
    using Jalrobex.Interfaces;
    using Jalrobex.FocuserManager;
    public partial class FocuserControl
    {
        /// <summary>
        /// Notified through Changed() after a successful connect.
        /// </summary>
        [Inject]
        private MenuRefreshService menuRefresh { get; set; }
        [Inject] NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// Keys are the setting name with FocuserID appended, e.g. "MoveAmount" for focuser 3 is
        /// "MoveAmount3". The dictionary lives in this component instance, so values reset when the
        /// page is rebuilt. Connect writes it from the thread pool, so every access locks it.
        /// </summary>
        private Dictionary<string, int> settings = new Dictionary<string, int>();

        /// <summary>
        /// Fires every 100 ms on a thread-pool thread. OnInitialized wires and starts it, and
        /// Dispose stops it.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer(100);
        [Inject] private Blazored.Toast.Services.IToastService toastService { get; set; }
        [Parameter] public int FocuserID { get; set; }

        /// <summary>
        /// Relative link to this focuser's settings page, for example instancesettings/3 when
        /// FocuserID is 3.
        /// </summary>
        private string SetupLink => string.Format("instancesettings/{0}", FocuserID);

        /// <summary>
        /// Returns 100 when the key has never been set, for example RelMoveAmount before the first
        /// connect, so the inputs start at 100 rather than 0.
        /// </summary>
        public int GetSetting(string key)
        {
            lock (settings)
            {
                if (!settings.ContainsKey(key + FocuserID.ToString()))
                {
                    return 100;
                }

                return settings[key + FocuserID.ToString()];
            }
        }

        /// <summary>
        /// Adds or overwrites the value under key plus FocuserID, so setting the same key twice
        /// replaces the value instead of throwing.
        /// </summary>
        public void SetSetting(string key, int value)
        {
            lock (settings)
            {
                if (!settings.ContainsKey(key + FocuserID.ToString()))
                {
                    settings.Add(key + FocuserID.ToString(), value);
                }
                else
                {
                    settings[key + FocuserID.ToString()] = value;
                }
            }
        }

        /// <summary>
        /// Runs when the page is removed. Unsubscribing and stopping the timer end the refresh
        /// calls that would otherwise keep reaching this component.
        /// </summary>
        public void Dispose()
        {
            timer.Elapsed -= OnPageRefresh;
            timer.Stop();
        }

        /// <summary>
        /// Maps FocuserID to 1 or 2 by parity: ID 0 gives 1, and ID 3 gives 2.
        /// </summary>
        public int FocuserNumber { get { return (FocuserID % 2) + 1; } }
        public string ConnectionColor { get { return Connected ? "red" : "gray"; } }
        public bool Connected { get { return ((IDevice)Focuser).Connected; } }
        /// <summary>
        /// Connected takes precedence over DuringConnect, so a disconnect in progress still reads
        /// Disconnect; Connecting shows only while a connect is running.
        /// </summary>
        public string ConnectText { get { return Connected ? "Disconnect" : DuringConnect ? "Connecting" : "Connect"; } }

        /// <summary>
        /// True for the length of ConnectOrDisconnect. It disables the connect button and switches
        /// its label.
        /// </summary>
        private bool DuringConnect { get; set; }

        /// <summary>
        /// Runs the blocking connect or disconnect on the thread pool so the event call returns
        /// while it works, and the timer keeps repainting meanwhile. The finally block clears
        /// DuringConnect even when the call throws, so the button is re-enabled.
        /// </summary>
        public async Task ConnectOrDisconnect()
        {
            try
            {
                DuringConnect = true;
                await Task.Run(() =>
                {
                    // Connected is checked inside the task, so the choice reflects the device
                    // state when the work starts.
                    if (Connected)
                        Disconnect();
                    else
                        Connect();
                });
            }
            catch (Exception ex)
            {
                // Connect and Disconnect toast their own failures, so this catch reports
                // exceptions raised around them, such as from the Connected read.
                DisplayError(ex.Message);
            }
            finally
            {
                DuringConnect = false;
            }
        }

        public bool Disconnected { get { return !Connected; } }

        private bool LastConnectionState { get; set; }

        public string Nickname { get { return Connected ? Focuser.Nickname : "--------"; } }

        public string Position
        {
            get
            {
                if (Connected)
                {
                    // Position is read only after homing. An unhomed device shows Homing while it
                    // homes and Not Homed otherwise.
                    if (Focuser.IsHomed)
                    {
                        // A disconnect on the thread pool can close the port during a render.
                        try
                        {
                            return Focuser.Position.ToString();
                        }
                        catch
                        {
                            return "------";
                        }
                    }
                    else if (Focuser.IsHoming)
                    {
                        return "Homing";
                    }
                    else
                    {
                        return "Not Homed";
                    }
                }
                else
                {
                    return "------";
                }
            }
        }

        public bool TemperatureComp
        {
            get { return Connected && Focuser.TempComp; }
            // This setter is the checkbox binding target. It writes only when connected and the
            // value differs, and turns a device error into a toast rather than an exception in the
            // event handler.
            set
            {
                try
                {
                    if (Connected)
                    {
                        if (Focuser.TempComp != value)
                            Focuser.TempComp = value;
                    }
                }
                catch (Exception ex)
                {
                    DisplayError(ex.Message);
                }
            }
        }

        public string Temperature
        {
            get
            {
                if (Connected)
                {
                    try
                    {
                        if (Focuser.TempCompAvailable)
                        {
                            double t = Focuser.Temperature;
                            // Formats to two decimals in the current culture; for example, 21.5
                            // becomes 21.50°.
                            return t.ToString("0.00") + "°";
                        }
                        else if (Focuser.RemoteInOutAttached)
                        {
                            return "Keypad";
                        }
                        else
                        {
                            return "No Probe";
                        }
                    }
                    catch
                    {
                        // Any read error shows as No Probe rather than failing the render.
                        return "No Probe";
                    }
                }
                else
                {
                    return "------";
                }
            }
        }

        /// <summary>
        /// Supplies the max for both step inputs: MaxStep when connected, otherwise 0.
        /// </summary>
        public int FocuserRange
        {
            get
            {
                // A disconnect on the thread pool can close the port during a render.
                try
                {
                    if (Connected)
                        return Focuser.MaxStep;
                }
                catch
                {
                }
                return 0;
            }
        }

        public int RelMoveAmount
        {
            get { return GetSetting("RelMoveAmount"); }
            set
            {
                SetSetting("RelMoveAmount", value);
            }
        }

        public int MoveAmount
        {
            get { return GetSetting("MoveAmount"); }
            set
            {
                SetSetting("MoveAmount", value);
            }
        }

        /// <summary>
        /// AutoReset keeps the timer repeating, so the page repaints about ten times a second for
        /// as long as it lives.
        /// </summary>
        protected override void OnInitialized()
        {
            timer.Elapsed += OnPageRefresh;
            timer.AutoReset = true;
            timer.Enabled = true;
            base.OnInitialized();
        }

        /// <summary>
        /// Checked after every render, not only the first. If FocuserID has no entry in
        /// DeviceInstanceManager.Focusers, for example at /focuser/99, the user is told and sent to
        /// /.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (!DeviceInstanceManager.Focusers.ContainsKey(FocuserID))
            {
                DisplayError("Unknown focuser requested, redirecting to default");
                NavigationManager.NavigateTo("/", false);
            }
            base.OnAfterRender(firstRender);
        }

        /// <summary>
        /// Runs on a timer thread, so StateHasChanged is marshalled onto the component's dispatcher
        /// with InvokeAsync. Both catches drop errors, for example from a component already torn
        /// down, so a failed refresh is simply skipped.
        /// </summary>
        private void OnPageRefresh(Object source, ElapsedEventArgs e)
        {
            try
            {
                InvokeAsync(() =>
                {

                    try
                    {
                        StateHasChanged();
                    }
                    catch { }
                });
            }
            catch { }
        }

        /// <summary>
        /// Looked up afresh on each access, so every property read and command goes through
        /// DeviceInstanceManager for the current FocuserID.
        /// </summary>
        private IFocuser Focuser { get { return DeviceInstanceManager.GetFocuserOrDefault(FocuserID); } }

        /// <summary>
        /// Acts only when the device is not yet connected. It calls CheckConnection for this ID,
        /// opens the device, resets both step inputs to 100 and SyncPosition to half of MaxStep
        /// (3500 for a MaxStep of 7000), then notifies the menu.
        /// </summary>
        private void Connect()
        {
            try
            {
                if (!((IDevice)Focuser).Connected)
                {
                    DeviceInstanceManager.CheckConnection(FocuserID);
                    ((IDevice)Focuser).Connected = true;
                    // Goes through the TemperatureComp setter, which writes to the device only if
                    // the value differs.
                    TemperatureComp = Focuser.TempComp;
                    RelMoveAmount = 100;
                    MoveAmount = 100;
                    SyncPosition = Focuser.MaxStep/2;
                    menuRefresh.Changed();
                }
            }
            catch (Exception ex)
            {
                toastService.ShowError("Error connecting. Message is: " + ex.Message);
            }
        }

        private void Disconnect()
        {
            try
            {
                ((IDevice)Focuser).Connected = false;
            }
            catch (Exception ex)
            {
                toastService.ShowError("Error connecting. Message is: " + ex.Message);
            }
        }

        /// <summary>
        /// Clamps MoveAmount into 0..MaxStep before moving: with MaxStep 7000, a MoveAmount of 9000
        /// moves to 7000 and -5 moves to 0.
        /// </summary>
        private void Move()
        {
            try
            {
                if (Connected)
                {
                    int target = MoveAmount;
                    if (target < 0)
                        target = 0;
                    if (target > Focuser.MaxStep)
                        target = Focuser.MaxStep;
                    Focuser.Move(target);
                }
            }
            catch (Exception ex)
            {
                toastService.ShowError("Error moving. Message is: " + ex.Message);
            }
        }

        private void Move_In()
        {
            try
            {
                if (Connected)
                {
                    // Floored at 0: position 50 with a RelMoveAmount of 100 moves to 0.
                    int newpos = Focuser.Position - RelMoveAmount;
                    if (newpos < 0)
                        newpos = 0;
                    Focuser.Move(newpos);
                }
            }
            catch (Exception ex)
            {
                toastService.ShowError("Error moving. Message is: " + ex.Message);
            }
        }

        private void Move_Out()
        {
            try
            {
                if (Connected)
                {
                    // Capped at MaxStep: position 6950 plus 100 with MaxStep 7000 moves to 7000.
                    int newpos = Focuser.Position + RelMoveAmount;
                    if (newpos > Focuser.MaxStep)
                        newpos = Focuser.MaxStep;
                    Focuser.Move(newpos);
                }
            }
            catch (Exception ex)
            {
                toastService.ShowError("Error moving. Message is: " + ex.Message);
            }
        }

        /// <summary>
        /// Stops the device only when connected; errors become toasts.
        /// </summary>
        private void Halt()
        {
            try
            {
                if (Connected)
                {
                    Focuser.Halt();
                }
            }
            catch (Exception ex)
            {
                toastService.ShowError("Error halting. Message is: " + ex.Message);
            }
        }

        private void Center()
        {
            try
            {
                if (Connected)
                {
                    Focuser.Center();
                }
            }
            catch (Exception ex)
            {
                toastService.ShowError("Error moving. Message is: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns Home when connected and the device can home, otherwise Sync.
        /// </summary>
        private string SyncHomeText
        {
            get
            {
                if (Connected)
                {
                    if (CanHome)
                        return "Home";
                    return "Sync";
                }
                else
                {
                    return "Sync";
                }
            }
        }

        public bool CanHome { get { return Connected && Focuser.CanHome; } }
        /// <summary>
        /// True whenever CanHome is false, including while disconnected.
        /// </summary>
        public bool CanSync { get { return !CanHome; } }

        private int SyncPosition
        {
            get { return GetSetting("SyncPosition"); }
            set
            {
                SetSetting("SyncPosition", value);
            }
        }

        /// <summary>
        /// Calls Home when CanHome is true; otherwise calls Sync with SyncPosition, which reads 100
        /// until Connect sets it.
        /// </summary>
        private void HomeOrSync()
        {
            try
            {
                if (CanHome)
                {
                    Focuser.Home();
                }
                else
                {
                    Focuser.Sync(SyncPosition);
                }
            }
            catch (Exception ex)
            {
                DisplayError(ex.Message);
            }
        }
        /// <summary>
        /// Shared error path for the property setters and ConnectOrDisconnect; shows the text as an
        /// error toast.
        /// </summary>
        public void DisplayError(string error)
        {
            toastService.ShowError(error);
        }
    }
}
