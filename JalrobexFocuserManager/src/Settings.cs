using System.IO;
using System.Runtime.InteropServices;

namespace Jalrobex.FocuserManager
{
    public class Settings
    {
        // Alpaca device settings profile scheme version
        private const string SettingsVersion = "v1";

        /// <summary>
        /// Full path to the requested setting file.
        /// </summary>
        /// <param name="driverID">Driver ProgID</param>
        /// <param name="deviceType">ASCOM Device Type</param>
        /// <param name="deviceNumber">Alpaca Device Number</param>
        /// <returns>Path to settings file requested</returns>
        public static string DataPath(string driverID, string deviceType, uint deviceNumber = 0)
        {
            // For example, driver "X", type "Focuser" and number 2 give
            // AlpacaDataPath/X/Focuser/v1/Instance-2.xml.
            return Path.Combine(AlpacaDataPath, driverID, deviceType, SettingsVersion, $"Instance-{deviceNumber}.xml");
        }

        /// <summary>
        /// Full path to the devices used ASCOM XML settings files.
        /// </summary>
        public static string AlpacaDataPath { get { return Path.Combine(ApplicationDataPath, "Settings/"); } }

        /// <summary>
        /// Cross platform application data path.
        /// </summary>
        public static string ApplicationDataPath
        {
            get
            {
                // Windows uses the local, non-roaming application data folder; other platforms use
                // ApplicationData, which .NET maps to the user config folder, usually ~/.config.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Jalrobex");
                }

                return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolderOption.Create), "Jalrobex");
            }
        }
    }
}
