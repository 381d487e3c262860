/*
 * A Blazor settings page for one focuser, chosen by the integer id in the route. Per-focuser
 * values such as the chosen COM port and the last seen connection state sit in a locked dictionary
 * under the name plus the id. A 100 ms timer compares that state with the device and re-renders on
 * a change. Connecting or disconnecting runs on the thread pool. After a connect,
 * ConfigureUIConnected copies the device's values into the bound properties, and Save writes back
 * only the ones that differ.
 */
using ASCOM.Standard.Utilities;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Jalrobex;
using Jalrobex.FocuserManager;
using Jalrobex.TCF_Classic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Jalrobex.TCF_Classic.JalrobexFocuser;

namespace TCF_S.Alpaca.Pages
{
    [Route("/instancesettings/{FocuserID:int}")]
    [Route("/instancesettings")]
    public partial class FocuserSettings : IDisposable
    {
        /// <summary>
        /// Taken from the route. When the route has no id segment, it keeps its default of 0 on a
        /// new component.
        /// </summary>
        [Parameter]
        public int FocuserID { get; set; }

        /// <summary>
        /// Builds a per-focuser key name: focuser 3 gives "connection_method3".
        /// </summary>
        public string connection_method { get { return "connection_method" + FocuserID.ToString(); } }

        /// <summary>
        /// Returns an empty string for a key that was never set, so callers must treat empty as "no
        /// value". The lock is needed because the timer thread also reads through here.
        /// </summary>
        public string GetSetting(string key)
        {
            lock (settings)
            {
                if(!settings.ContainsKey(key))
                {
                    return string.Empty;
                }
                else
                {
                    return settings[key];
                }
            }
        }

        /// <summary>
        /// Adds the key when it is new and overwrites it otherwise, so each key is stored once. The
        /// refresh timer writes from the thread pool, so every access locks the dictionary.
        /// </summary>
        public void SetSetting(string key, string value)
        {
            lock (settings)
            {
                if (!settings.ContainsKey(key))
                {
                    settings.Add(key, value);
                }
                else
                {
                    settings[key] = value;
                }
            }
        }

        /// <summary>
        /// Stored under "SelectedComPorts" plus the id, for example "SelectedComPorts2". It stays
        /// empty until SetParametersAsync picks a port.
        /// </summary>
        public string SelectedComPorts
        {
            get { return GetSetting("SelectedComPorts" + FocuserID.ToString()); }
            set { SetSetting("SelectedComPorts" + FocuserID.ToString(), value); }
        }

        public string ConnectionColor
        {
            get
            {
                if (Focuser.Connected)
                {
                    return "red";
                }
                else
                {
                    return "gray";
                }
            }
        }

        /// <summary>
        /// Connected is checked first, so a connect that has already succeeded shows "Disconnect"
        /// even while DuringConnect is still true.
        /// </summary>
        public string ConnectText
        {
            get
            {
                if (Focuser.Connected)
                {
                    return "Disconnect";
                }
                else if (DuringConnect)
                {
                    return "Connecting";
                }
                else
                {
                    return "Connect";
                }
            }
        }

        /// <summary>
        /// Also true while a connect or disconnect task runs, which blocks a second click during
        /// that window.
        /// </summary>
        public bool DisableConnection { get { return Focuser.Connected || DuringConnect; } }

        public bool DisableDisconnection { get { return !Focuser.Connected; } }

        /// <summary>
        /// The lock object for GetSetting and SetSetting. Every entry is keyed with the FocuserID
        /// suffix.
        /// </summary>
        Dictionary<string, string> settings = new Dictionary<string, string>();

        private List<string> InstancedCOMPort = new List<string>();

        /// <summary>
        /// These are set by dependency injection before OnInitialized and are used below without
        /// null checks.
        /// </summary>
        [Inject]
        private IToastService? toastService { get; set; }

        [Inject]
        private Data.MenuRefreshService? menuRefresh { get; set; }


        [Inject]
        private NavigationManager? NavigationManager { get; set; }

        /// <summary>
        /// Stored as text through bool.ToString ("True"/"False") and read back with bool.Parse. A
        /// missing entry reads as false.
        /// </summary>
        private bool LastConnectionState
        {
            get
            {
                string setting = GetSetting("LastConnectionState" + FocuserID.ToString());
                if (setting == string.Empty)
                {
                    return false;
                }
                else
                {
                    return bool.Parse(setting);
                }
            }
            set
            {
                SetSetting("LastConnectionState" + FocuserID.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// Shows "?" both when the device is disconnected and when the read throws.
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                if (Focuser.Connected)
                {
                    // A disconnect on the thread pool can close the port during a render.
                    try
                    {
                        return Focuser.TCF_S_Instance.FirmwareVersion.ToString();
                    }
                    catch
                    {
                        return "?";
                    }
                }
                else 
                {
                    return "?";
                }
            }
        }

        /// <summary>
        /// Interval in milliseconds. System.Timers.Timer raises Elapsed on a thread-pool thread,
        /// not the renderer's thread.
        /// </summary>
        System.Timers.Timer timer = new System.Timers.Timer(100.0);
        /// <summary>
        /// Unhooks the handler before stopping, so a tick in progress or a later one cannot call
        /// StateHasChanged on a disposed component.
        /// </summary>
        public void Dispose()
        {
            timer.Elapsed -= OnPageRefresh;
            timer.Stop();
        }
        /// <summary>
        /// AutoReset makes the timer fire every 100 ms rather than once, and setting Enabled starts
        /// it.
        /// </summary>
        protected override void OnInitialized()
        {
            timer.Elapsed += OnPageRefresh;
            timer.AutoReset = true;
            timer.Enabled = true;
            base.OnInitialized();
        }

        /// <summary>
        /// Runs after every render. An unknown id shows a toast and moves to focuser 0. On the
        /// first render only, the bound fields are loaded from a device that is already connected.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if(!DeviceInstanceManager.Focusers.ContainsKey(FocuserID))
            {
                DisplayError("Unknown Focuser Requested, redirecting to default");
                NavigationManager.NavigateTo("/instancesettings/0", forceLoad: false);
            }
            if (firstRender)
            {
                ConfigureUIConnected();
            }
            base.OnAfterRender(firstRender);
        }

        /// <summary>
        /// Re-renders only when the connection state changes. InvokeAsync moves StateHasChanged
        /// onto the renderer's context, because this runs on the timer thread. Exceptions are
        /// swallowed so a failing device read does not end the tick.
        /// </summary>
        private void OnPageRefresh(Object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (LastConnectionState != Focuser.Connected)
                {
                    LastConnectionState = Focuser.Connected;
                    InvokeAsync(() => { StateHasChanged(); });
                }
                
            }
            catch
            {
            }
        }

        /// <summary>
        /// The base call must come first so that FocuserID holds the new route value. If the
        /// device's saved port is still present it is preselected, otherwise the first sorted port
        /// is. When there are no ports, the selection is left as it was.
        /// </summary>
        public override async Task SetParametersAsync(ParameterView parameters)
        {
            await base.SetParametersAsync(parameters);
            if (ComPorts.Contains(Focuser.TCF_S_Instance.SavedSerialPortName))
            {
                SelectedComPorts = Focuser.TCF_S_Instance.SavedSerialPortName;
            }
            else if (ComPorts.Length > 0)
            {
                SelectedComPorts = ComPorts[0];
            }
        }

        public string[] ComPorts
        {
            get
            {
                // Sorted by string, so "COM10" comes before "COM3".
                return System.IO.Ports.SerialPort.GetPortNames().OrderBy(o => o).ToArray();
            }
        }

        /// <summary>
        /// An unknown id gives the first focuser until the redirect takes effect.
        /// </summary>
        private Focuser Focuser { get { return DeviceInstanceManager.Focusers.GetValueOrFirst(FocuserID); } }

        /// <summary>
        /// Set inside the background task and cleared in ConnectOrDisconnect's finally block.
        /// </summary>
        public bool DuringConnect { get; set; }

        /// <summary>
        /// Blocking serial work runs through Task.Run so the render thread stays free. Connect and
        /// Disconnect catch their own errors and show them as toasts. The finally block clears
        /// DuringConnect even when the task throws.
        /// </summary>
        public async Task ConnectOrDisconnect()
        {
            try
            {
                await Task.Run(() =>                    
                {
                    DuringConnect = true;
                    if (Focuser.Connected)
                    {
                        Disconnect();
                    }
                    else
                    {
                        Connect();
                    }
                }
                );

            }
                
            catch(Exception ex)
            {
                DisplayError(ex.Message);
            }
            finally
            {
                DuringConnect = false;
            }
        }

        /// <summary>
        /// Copies the selected port onto the device instance before CheckConnection and the
        /// Connected set. ConfigureUIConnected must come after Connected is true, because it does
        /// nothing otherwise. menuRefresh.Changed then tells the menu that the state has changed.
        /// </summary>
        private void Connect()
        {
            Focuser.TCF_S_Instance.SavedSerialPortName = SelectedComPorts;
            try
            {
                if (!Focuser.Connected)
                {
                    DeviceInstanceManager.CheckConnection(FocuserID);
                    Focuser.Connected = true;
                    ConfigureUIConnected();
                    menuRefresh.Changed();
                }
            }
            catch (Exception ex)
            {
                DisplayError("Error connecting. Message is: " + ex.Message);
            }
        }

        /// <summary>
        /// A failed disconnect is only reported. The timer picks up whatever state the device ends
        /// in.
        /// </summary>
        private void Disconnect()
        {
            try
            {
                Focuser.Connected = false;
            }
            catch (Exception ex)
            {
                DisplayError(ex.Message);
            }
        }

        /// <summary>
        /// Does nothing when disconnected, so the bound fields keep their previous or default
        /// values.
        /// </summary>
        private void ConfigureUIConnected()
        {
            if (Focuser.Connected)
            {
                MaximumPosition = Focuser.MaxStep;
                StepSize = Focuser.StepSize;
                BacklashCompensationEnabled = Focuser.TCF_S_Instance.BacklashCompEnabled;
                TCMode = Focuser.TCF_S_Instance.TempCompMode.ToString();
                TemperatureOffset = Focuser.TCF_S_Instance.TemperatureOffset;
                DisableProbe = Focuser.TCF_S_Instance.TempProbeDisabled;
                TCAtStart = Focuser.TCF_S_Instance.TempCompAtStart;
                BacklashCompensationUnavailable = !Focuser.TCF_S_Instance.HasBacklashCompensation;
                LEDUnavailable = !Focuser.TCF_S_Instance.CanAdjustBrightness;
                LEDLevel = Focuser.TCF_S_Instance.DisplayBrightness;
                DeviceType = Focuser.TCF_S_Instance.DeviceType;
            }
        }

        public double StepSize { get; set; }

        public DisplayBrightnessValues LEDLevel { get; set; }

        public DeviceTypes DeviceType { get; set; }

        public double TemperatureOffset { get; set; }

        public int MaximumPosition { get; set; }

        public bool BacklashCompensationEnabled { get; set; }

        public string TCMode { get; set; }

        public bool DisableProbe { get; set; }

        public bool TCAtStart { get; set; }

        public bool LEDUnavailable { get; set; }

        public bool BacklashCompensationUnavailable { get; set; }

        public bool ResetEnabled { get; set; }

        /// <summary>
        /// The inverse of ResetEnabled, for binding to a disabled attribute.
        /// </summary>
        public bool DisableReset
        {
            get { return !ResetEnabled; }
        }

        /// <summary>
        /// When connected, offers only the pair that matches the hardware: the two "_i" types if
        /// DeviceIs_i is true, otherwise the two plain types. When disconnected, or when the query
        /// throws, all four types are offered.
        /// </summary>
        public List<DeviceTypes> DeviceTypes
        {
            get
            {
                List<DeviceTypes> supportedDeviceTypes = new List<DeviceTypes>();
                bool connected = Focuser.Connected;
                bool deviceIs_i = false;
                // A disconnect on the thread pool can close the port during a render.
                try
                {
                    deviceIs_i = connected && Focuser.TCF_S_Instance.DeviceIs_i();
                }
                catch
                {
                    connected = false;
                }
                if (connected)
                {
                    if (deviceIs_i)
                    {
                        supportedDeviceTypes.Add(Jalrobex.TCF_Classic.DeviceTypes.TCF_S_i);
                        supportedDeviceTypes.Add(Jalrobex.TCF_Classic.DeviceTypes.TCF_Si_i);
                    }
                    else
                    {
                        supportedDeviceTypes.Add(Jalrobex.TCF_Classic.DeviceTypes.TCF_S);
                        supportedDeviceTypes.Add(Jalrobex.TCF_Classic.DeviceTypes.TCF_Si);
                    }
                }
                else
                {
                    // add all
                    supportedDeviceTypes.Add(Jalrobex.TCF_Classic.DeviceTypes.TCF_S);
                    supportedDeviceTypes.Add(Jalrobex.TCF_Classic.DeviceTypes.TCF_S_i);
                    supportedDeviceTypes.Add(Jalrobex.TCF_Classic.DeviceTypes.TCF_Si);
                    supportedDeviceTypes.Add(Jalrobex.TCF_Classic.DeviceTypes.TCF_Si_i);
                }
                return supportedDeviceTypes;
            }
        }

        public void SetupTempComp()
        {
            // Builds a relative path such as "tcftempcomp/2" for focuser 2.
            NavigationManager.NavigateTo(string.Format("tcftempcomp/{0}", FocuserID), forceLoad: false);
        }

        /// <summary>
        /// The success toast appears only if ResetToDefaults returns without throwing.
        /// </summary>
        public void Reset()
        {
            try
            {
                Focuser.ResetToDefaults();
                DisplaySuccess("Focuser has been reset to defaults.");
            }
            catch(Exception ex)
            {
                DisplayError(ex.Message);
            }
        }

        /// <summary>
        /// Connects first if needed. The temperature offset is then checked on the inclusive range
        /// -10 to 10: 10.0 passes, while 10.5 shows a warning and returns before anything is
        /// written. Each value is then compared with the device and sent only when it differs.
        /// </summary>
        public void Save()
        {
            try
            {
                if (!Focuser.Connected)
                {
                    Focuser.Connected = true;
                }
                if(TemperatureOffset<-10||TemperatureOffset>10)
                {
                    DisplayWarning("Temperature offset should be between -10 and 10");
                    return;
                }
                // set settings here
                if (DeviceType!=Focuser.TCF_S_Instance.DeviceType)
                {
                    Focuser.TCF_S_Instance.DeviceType= DeviceType;
                }
                if (TemperatureOffset != Focuser.TCF_S_Instance.TemperatureOffset)
                {
                    Focuser.TCF_S_Instance.TemperatureOffset = TemperatureOffset;
                }
                if (BacklashCompensationEnabled != Focuser.TCF_S_Instance.BacklashCompEnabled)
                {
                    Focuser.TCF_S_Instance.BacklashCompEnabled = BacklashCompensationEnabled;
                }
                if (TCAtStart != Focuser.TCF_S_Instance.TempCompAtStart)
                {
                    Focuser.TCF_S_Instance.TempCompAtStart = TCAtStart;
                }
                if (DisableProbe != Focuser.TCF_S_Instance.TempProbeDisabled)
                {
                    // Warns only when the probe is being turned on (DisableProbe going to false).
                    // The write still follows the warning.
                    if(!DisableProbe)
                        DisplayWarning("Trying to enable probe, if the probe is non-functional or absent the TCF may not respond for several seconds and the probe will disable itself.");
                    Focuser.TCF_S_Instance.TempProbeDisabled = DisableProbe;
                }
                // Brightness is written only on devices that report CanAdjustBrightness.
                if (Focuser.TCF_S_Instance.CanAdjustBrightness)
                {
                    if (Focuser.TCF_S_Instance.DisplayBrightness != LEDLevel)
                    {
                        Focuser.TCF_S_Instance.DisplayBrightness = LEDLevel;
                    }
                }
                // Blocks the calling thread for one second before the success toast.
                Thread.Sleep(1000);
                DisplaySuccess("Settings saved!");
            }
            catch(Exception ex)
            {
                DisplayError(ex.Message);
            }
        }

        private void NavFocuser1()
        {
            // Uses twice the id as the target, so focuser 3 goes to "tcfsettings/6".
            NavigationManager.NavigateTo(string.Format("tcfsettings/{0}", FocuserID * 2), forceLoad: false);
        }

        /// <summary>
        /// Shows the error as a toast through the injected toast service.
        /// </summary>
        void DisplayError(string error)
        {
            toastService.ShowError(error);
        }

        void DisplayWarning(string message)
        {
            toastService.ShowWarning(message);
        }
        void DisplaySuccess(string message)
        {
            toastService.ShowSuccess(message);
        }
    }
}
