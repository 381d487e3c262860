using ASCOM.Standard.Interfaces;

using System;
using System.Globalization;
using System.IO.Ports;

namespace Jalrobex.TCF_Classic
{
    /// <summary>
    /// The TCF-S on its serial port: opens and closes the port, sends each command and holds the
    /// values the focuser stores.
    /// </summary>
    public class JalrobexFocuser
    {
        /// <summary>
        /// LED brightness, in the order of the focuser's stored value LB.
        /// </summary>
        public enum DisplayBrightnessValues
        {
            Off,
            High,
            Medium,
            Low,
            Dim
        }

        /// <summary>
        /// Milliseconds to wait for a reply; a move is answered only once the focuser stands.
        /// </summary>
        private const int ReadTimeout = 1000;
        internal const int MoveTimeout = 60000;

        /// <summary>
        /// One command is answered before the next is sent, whichever thread sends it.
        /// </summary>
        private readonly object portLock = new object();

        private readonly IProfile Profile;

        private SerialPort port;

        public JalrobexFocuser(IProfile profile)
        {
            Profile = profile;
        }

        public string SavedSerialPortName
        {
            get { return Profile.GetValue("SavedSerialPortName"); }
            set { Profile.WriteValue("SavedSerialPortName", value); }
        }

        internal bool IsOpen
        {
            get { return port != null; }
        }

        /// <summary>
        /// Opens the saved port and enters serial mode; on any failure the port is closed again.
        /// </summary>
        internal void Open()
        {
            lock (portLock)
            {
                port = new SerialPort(SavedSerialPortName, 19200, Parity.None, 8, StopBits.One) { NewLine = "\n" };
                try
                {
                    port.Open();
                    if (Command("FMMODE") != "!")
                    {
                        throw new InvalidOperationException("The focuser on " + SavedSerialPortName + " did not enter serial mode.");
                    }
                }
                catch
                {
                    port.Close();
                    port = null;
                    throw;
                }
            }
        }

        /// <summary>
        /// Leaves serial mode and closes the port.
        /// </summary>
        internal void Close()
        {
            lock (portLock)
            {
                try
                {
                    Command("FFMODE");
                }
                finally
                {
                    port.Close();
                    port = null;
                }
            }
        }

        /// <summary>
        /// Sends one command and returns the focuser's reply; "?" or no reply throws.
        /// </summary>
        internal string Command(string command, int timeout = ReadTimeout)
        {
            lock (portLock)
            {
                if (port == null)
                {
                    throw new InvalidOperationException("The focuser is not connected.");
                }
                port.ReadTimeout = timeout;
                port.DiscardInBuffer();
                port.WriteLine(command);
                string reply;
                try
                {
                    reply = port.ReadLine().Trim();
                }
                catch (TimeoutException)
                {
                    throw new TimeoutException("The focuser did not answer " + command + ".");
                }
                if (reply == "?")
                {
                    throw new InvalidOperationException("The focuser refused " + command + ".");
                }
                return reply;
            }
        }

        /// <summary>
        /// Reads the stored value key, e.g. "CA" gives the text after "CA=".
        /// </summary>
        internal string GetStoredValue(string key)
        {
            string reply = Command("FGET" + key);
            if (!reply.StartsWith(key + "="))
            {
                throw new InvalidOperationException("Unexpected reply to FGET" + key + ": " + reply);
            }
            return reply.Substring(key.Length + 1);
        }

        internal void SetStoredValue(string key, string value)
        {
            Command("FSET" + key + value);
        }

        private int GetNumber(string key)
        {
            return int.Parse(GetStoredValue(key), CultureInfo.InvariantCulture);
        }

        private void SetNumber(string key, int value)
        {
            SetStoredValue(key, value.ToString(CultureInfo.InvariantCulture));
        }

        private bool GetFlag(string key)
        {
            return GetStoredValue(key) == "1";
        }

        private void SetFlag(string key, bool value)
        {
            SetStoredValue(key, value ? "1" : "0");
        }

        public string FirmwareVersion
        {
            get { return GetStoredValue("FV"); }
        }

        public DeviceTypes DeviceType
        {
            get { return (DeviceTypes)GetNumber("TY"); }
            set { SetNumber("TY", (int)value); }
        }

        /// <summary>
        /// True for the "_i" family, TCF_S_i and TCF_Si_i.
        /// </summary>
        public bool DeviceIs_i()
        {
            DeviceTypes type = DeviceType;
            return type == DeviceTypes.TCF_S_i || type == DeviceTypes.TCF_Si_i;
        }

        /// <summary>
        /// The mode letter, TempCompModes.TEMPCOMP_A or TempCompModes.TEMPCOMP_B.
        /// </summary>
        public char TempCompMode
        {
            get { return GetStoredValue("MO")[0]; }
            set { SetStoredValue("MO", value.ToString()); }
        }

        public int TempCoefficientA
        {
            get { return GetNumber("CA"); }
            set { SetNumber("CA", value); }
        }

        public int TempCoefficientB
        {
            get { return GetNumber("CB"); }
            set { SetNumber("CB", value); }
        }

        public int InterceptA
        {
            get { return GetNumber("IA"); }
            set { SetNumber("IA", value); }
        }

        public int InterceptB
        {
            get { return GetNumber("IB"); }
            set { SetNumber("IB", value); }
        }

        public int AutoADelay
        {
            get { return GetNumber("DA"); }
            set { SetNumber("DA", value); }
        }

        public int AutoBDelay
        {
            get { return GetNumber("DB"); }
            set { SetNumber("DB", value); }
        }

        /// <summary>
        /// In °C, added to the probe's reading.
        /// </summary>
        public double TemperatureOffset
        {
            get { return double.Parse(GetStoredValue("TO"), CultureInfo.InvariantCulture); }
            set { SetStoredValue("TO", value.ToString("0.0", CultureInfo.InvariantCulture)); }
        }

        public bool TempProbeDisabled
        {
            get { return GetFlag("PD"); }
            set { SetFlag("PD", value); }
        }

        public bool TempCompAtStart
        {
            get { return GetFlag("TS"); }
            set { SetFlag("TS", value); }
        }

        public bool BacklashCompEnabled
        {
            get { return GetFlag("BL"); }
            set { SetFlag("BL", value); }
        }

        public bool HasBacklashCompensation
        {
            get { return GetFlag("HB"); }
        }

        public DisplayBrightnessValues DisplayBrightness
        {
            get { return (DisplayBrightnessValues)GetNumber("LB"); }
            set { SetNumber("LB", (int)value); }
        }

        public bool CanAdjustBrightness
        {
            get { return GetFlag("LA"); }
        }

        /// <summary>
        /// Deletes the instance's saved port, nickname and UUID.
        /// </summary>
        public void ClearSettings()
        {
            Profile.Clear();
        }
    }
}
