using ASCOM.Standard.Interfaces;
using Jalrobex.Interfaces;

using System;
using System.Globalization;

namespace Jalrobex.TCF_Classic
{
    /// <summary>
    /// One TCF-S instance: its settings profile and the focuser on its saved serial port.
    /// </summary>
    public class Focuser : IFocuser, IDevice
    {
        private readonly IProfile Profile;

        private bool tempComp;

        /// <param name="logger">Not used by the TCF-S: its errors reach the caller as exceptions.</param>
        /// <param name="profile">Holds the serial port, nickname and UUID of this instance.</param>
        public Focuser(ILogger logger, IProfile profile)
        {
            Profile = profile;
            TCF_S_Instance = new JalrobexFocuser(profile);
        }

        public JalrobexFocuser TCF_S_Instance { get; private set; }

        public string Name
        {
            get { return "TCF-S"; }
        }

        public string Nickname
        {
            get { return Profile.GetValue("Nickname", Name); }
        }

        /// <summary>
        /// Made on first use and kept in the profile.
        /// </summary>
        public string InstanceUUID
        {
            get
            {
                string uuid = Profile.GetValue("InstanceUUID");
                if (uuid == "")
                {
                    uuid = Guid.NewGuid().ToString();
                    Profile.WriteValue("InstanceUUID", uuid);
                }
                return uuid;
            }
        }

        /// <summary>
        /// Connecting starts temperature compensation when the focuser's TC at start is set.
        /// </summary>
        public bool Connected
        {
            get { return TCF_S_Instance.IsOpen; }
            set
            {
                if (value == Connected)
                {
                    return;
                }
                // Entering serial mode and closing the port both end compensation.
                tempComp = false;
                if (value)
                {
                    TCF_S_Instance.Open();
                    if (TCF_S_Instance.TempCompAtStart)
                    {
                        TempComp = true;
                    }
                }
                else
                {
                    TCF_S_Instance.Close();
                }
            }
        }

        public int Position
        {
            get { return int.Parse(TCF_S_Instance.Command("FPOSRO").Substring(2), CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// The TCF-S has no home switch: its position is always known.
        /// </summary>
        public bool IsHomed
        {
            get { return true; }
        }

        public bool IsHoming
        {
            get { return false; }
        }

        public bool CanHome
        {
            get { return false; }
        }

        public bool RemoteInOutAttached
        {
            get { return false; }
        }

        /// <summary>
        /// Starts compensation in the focuser's mode, or ends it.
        /// </summary>
        public bool TempComp
        {
            get { return tempComp; }
            set
            {
                TCF_S_Instance.Command(value ? "F" + TCF_S_Instance.TempCompMode + "MODE" : "FMMODE");
                tempComp = value;
            }
        }

        public bool TempCompAvailable
        {
            get { return !TCF_S_Instance.TempProbeDisabled; }
        }

        public double Temperature
        {
            get { return double.Parse(TCF_S_Instance.Command("FTMPRO").Substring(2), CultureInfo.InvariantCulture); }
        }

        public int MaxStep
        {
            get { return int.Parse(TCF_S_Instance.GetStoredValue("MX"), CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Microns a step.
        /// </summary>
        public double StepSize
        {
            get { return double.Parse(TCF_S_Instance.GetStoredValue("SS"), CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Moves in or out by the difference from the current position.
        /// </summary>
        public void Move(int target)
        {
            int steps = target - Position;
            if (steps > 0)
            {
                TCF_S_Instance.Command("FO" + steps.ToString("0000", CultureInfo.InvariantCulture), JalrobexFocuser.MoveTimeout);
            }
            else if (steps < 0)
            {
                TCF_S_Instance.Command("FI" + (-steps).ToString("0000", CultureInfo.InvariantCulture), JalrobexFocuser.MoveTimeout);
            }
        }

        /// <summary>
        /// Moves to half the travel.
        /// </summary>
        public void Center()
        {
            TCF_S_Instance.Command("FCENTR", JalrobexFocuser.MoveTimeout);
        }

        public void Halt()
        {
            throw new NotSupportedException("The TCF-S cannot stop a move.");
        }

        public void Home()
        {
            throw new NotSupportedException("The TCF-S cannot home.");
        }

        public void Sync(int position)
        {
            throw new NotSupportedException("The TCF-S cannot sync.");
        }

        /// <summary>
        /// Puts every value the focuser stores back to its factory default.
        /// </summary>
        public void ResetToDefaults()
        {
            TCF_S_Instance.Command("FRESET");
        }
    }
}
