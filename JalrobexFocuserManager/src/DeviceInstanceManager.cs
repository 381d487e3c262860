/*
 * Keeps one process-wide registry of TCF-S Classic focuser objects keyed by Alpaca device number,
 * and saves the list of those numbers as serialized XML under one value in a separate XML profile.
 * The constructor must run before any static member is used: it sets the shared logger, replaces
 * the Focusers dictionary, loads the saved key list into KeysCache and builds one focuser per key,
 * each with its own profile file. AddNewInstance and RemoveInstance change the dictionary and the
 * cache together, then write the cache back through SaveInstances and the DeviceKeys setter. When
 * connecting fails, TestSerial probes the port for a different focuser model.
 */
using ASCOM.Standard.Interfaces;
using ASCOM.Standard.Utilities;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Jalrobex.FocuserManager
{
    /// <summary>
    /// All members except the constructor are static, so every manager shares one registry and each
    /// new construction resets it.
    /// </summary>
    public class DeviceInstanceManager
    {
        /// <summary>
        /// Shared by the instance-list path and every per-device profile path, so all of them sit
        /// under one product folder; device 2, for example, maps to
        /// Settings/Jalrobex-TCF-Classic/Focuser/v1/Instance-2.xml under the application data path.
        /// </summary>
        public const string ProductFolder = "Jalrobex-TCF-Classic";
        internal const string instanceDataFileName = "InstanceData.xml";

        /// <summary>
        /// In-memory copy of the saved device numbers; SaveInstances writes exactly this list.
        /// </summary>
        private static List<int> KeysCache;

        /// <summary>
        /// Static initializers run in textual order, so this path must stay declared before
        /// InstanceProfile, which is built from it.
        /// </summary>
        private static string InstancePath = Path.Combine(Settings.ApplicationDataPath, "Settings", ProductFolder, instanceDataFileName);

        /// <summary>
        /// ASCOM device profile that holds the instance data
        /// </summary>
        private static IProfile InstanceProfile = new XMLProfile(InstancePath);

        /// <summary>
        /// Null until the constructor supplies a provider, which is why every use is
        /// null-conditional.
        /// </summary>
        private static ILogger Logging = null;

        /// <summary>
        ///  Number of current instances
        /// </summary>
        public static int Count
        {
            get
            {
                // Throws NullReferenceException if no manager has been constructed yet.
                return Focusers.Count;
            }
        }

        public static void CheckConnection(int AlpacaID)
        {
            TestSerial(AlpacaID);
        }

        private static void TestSerial(int AlpacaID)
        {


            try
            {
                // Setting Connected opens the device; any failure lands in the catch below.
                Focusers[AlpacaID].Connected = true;


            }
            catch
            {
                // The saved port is probed for a FocusLynx only after a failed connect, so the
                // user gets a model-specific message instead of the generic error.
                if (TestFocusLynx(Focusers[AlpacaID].TCF_S_Instance.SavedSerialPortName))
                {
                    throw new Exception("Detected a FocusLynx focuser instead of a TCF-S Classic. Please download and use the FocusLynx driver.");
                }
                // Rethrows the original connection error with its stack when the probe finds
                // nothing.
                throw;
            }
        }

        private static bool TestFocusLynx(string connectionString)
        {
            try
            {
                using (var fl = new System.IO.Ports.SerialPort(connectionString, 115200))
                {
                    fl.Open();
                    // Set after Open, so ReadLine below gives up after 200 ms; that timeout, like
                    // any other failure here, is swallowed and reported as false.
                    fl.ReadTimeout = 200;
                    // Drops stale bytes so the line read next answers this status request.
                    fl.DiscardInBuffer();
                    fl.DiscardOutBuffer();
                    fl.Write("<F1GETSTATUS>");
                    var read = fl.ReadLine();
                    // Any reply containing "!" anywhere counts as a FocusLynx.
                    if (read.Contains("!"))
                    {
                        return true;
                    }
                }
            }
            catch
            {

            }

            return false;
        }
        private static bool TestTCFS(string connectionString)
        {
            // Open is outside every try, so a missing or busy port throws to the caller rather
            // than returning false.
            using (var fl = new System.IO.Ports.SerialPort(connectionString, 19200))
            {
                fl.Open();
                //wakeup tcfs
                try
                {
                    fl.ReadTimeout = 200;
                    fl.DiscardInBuffer();
                    fl.DiscardOutBuffer();
                    // The wake command goes out without a line ending, and its reply, if any, is
                    // ignored.
                    fl.Write("FWAKEE");
                    fl.ReadLine();
                }
                catch
                {

                }
                fl.DiscardInBuffer();
                fl.DiscardOutBuffer();
                DateTime tsw = DateTime.Now;
                // Retries for 2.5 seconds of wall time; a timed-out read costs about 200 ms and
                // skips the sleep, while a wrong reply adds a 100 ms pause.
                while (DateTime.Now.Subtract(tsw).TotalSeconds < 2.5)
                {
                    try
                    {
                        fl.ReadTimeout = 200;
                        fl.DiscardInBuffer();
                        fl.DiscardOutBuffer();
                        fl.WriteLine("FMMODE");

                        var read = fl.ReadLine();
                        // The whole line must be exactly "!", stricter than the FocusLynx check.
                        if (read == "!")
                        {
                            return true;
                        }
                        System.Threading.Thread.Sleep(100);
                    }
                    catch (Exception)
                    {

                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Current ASCOM device list of focusers that use the locally served API
        /// </summary>
        public static Dictionary<int, Jalrobex.TCF_Classic.Focuser> Focusers { get; private set; } // A collection to hold device instances

        public DeviceInstanceManager(ILogger provider = null)
        {
            Logging = provider;
            // Replaces rather than clears the shared dictionary, so references to the earlier one
            // keep the old focusers.
            Focusers = new Dictionary<int, Jalrobex.TCF_Classic.Focuser>();

            // Try to read the list of current device instances
            try
            {
                // DeviceKeys logs its own read errors and then yields a list holding just 0.
                KeysCache = DeviceKeys;


            }
            catch
            {
                KeysCache = new List<int>();

            }
            // Device 0 must exist; a stored list of [2, 1] becomes [2, 1, 0] here, is saved, and
            // is sorted to [0, 1, 2] below.
            if (KeysCache.Count == 0 || !KeysCache.Contains(0))
            {
                KeysCache.Add(0);
                SaveInstances();


            }
            KeysCache.Sort();
            // Initialize the device instances that have been added to the driver
            foreach (int key in KeysCache)
            {
                try
                {

                    // Each focuser gets its own profile file named from its key, so keys never
                    // share settings.
                    Focusers.Add(key, new Jalrobex.TCF_Classic.Focuser(provider, new XMLProfile(Settings.DataPath(ProductFolder, "Focuser", (uint)key))));
                }
                catch (Exception ex)
                {
                    // A key whose focuser fails to build stays in KeysCache and is saved again,
                    // but is left out of Focusers.
                    SaveInstances();
                    Logging?.LogError($"Failed to load driver: {key}");
                    Logging?.LogError(ex.Message);
                }
            }

        }

        public static Jalrobex.TCF_Classic.Focuser GetFocuserOrDefault(int AlpacaID)
        {
            try
            {
                // Falls back to the first focuser when the ID is unknown, and throws when the
                // dictionary is empty.
                return Focusers.GetValueOrFirst(AlpacaID);
            }
            catch (Exception ex)
            {
                // Logs the message and rethrows the same exception unchanged.
                Logging?.LogError(ex.Message);
                throw;
            }
        }


        public static Jalrobex.TCF_Classic.Focuser GetFocuser(int AlpacaID)
        {
            try
            {
                // An unknown ID throws KeyNotFoundException, which is logged and rethrown; unlike
                // GetFocuserOrDefault there is no fallback.
                return Focusers[AlpacaID];
            }
            catch (Exception ex)
            {
                Logging?.LogError(ex.Message);
                throw;
            }
        }
        internal static void SaveInstances()
        {
            // The DeviceKeys setter serializes and writes immediately, and its errors are not
            // caught.
            DeviceKeys = KeysCache;
        }

        /// <summary>
        /// Allow removal of instances
        /// </summary>
        /// <param name="AlpacaID"></param>
        public static void RemoveInstance(int AlpacaID)
        {
            // Unknown IDs are ignored.
            if (Focusers.ContainsKey(AlpacaID))
            {
                // The key is known to be present, so this returns that exact focuser, whose stored
                // settings are cleared before it is dropped.
                Focusers.GetValueOrFirst(AlpacaID).TCF_S_Instance.ClearSettings();
                Focusers.Remove(AlpacaID);
                // If 0 is removed, the next construction adds it back.
                KeysCache.Remove(AlpacaID);
                SaveInstances();
            }
        }


        /// <summary>
        /// Allow addition of instances
        /// </summary>
        /// <returns></returns>
        public static int AddNewInstance()
        {
            var keys = Focusers.Keys;

            var availableID = 0;

            // Picks the lowest free number: with keys {0, 1, 3} the loop stops at 2.
            while (keys.Contains(availableID))
            {
                availableID++; // finds next available ID
            }

            // Create a new instance and add it to the device list
            var focuser = new Jalrobex.TCF_Classic.Focuser(Logging, new XMLProfile(Settings.DataPath(ProductFolder, "Focuser", (uint)availableID)));
            // The focuser object is already built before this check runs.
            if (Focusers.ContainsKey(availableID))
            {
                throw new FormatException("Creating new instance failed. Instance already exists.");
            }
            Focusers.Add(availableID, focuser);

            // Save the the device list in the catalog for the next time the driver loads
            KeysCache.Clear();
            // Rebuilding from the dictionary means any saved key that failed to load is dropped
            // from the stored list.
            foreach (int key in Focusers.Keys)
            {
                KeysCache.Add(key);
            }
            SaveInstances();
            return availableID;
        }



        // A wrapper for the static member that contains the current device instances
        internal static List<int> DeviceKeys
        {
            get
            {
                List<int> Keys = new List<int>();
                // Default returned when nothing is stored or reading fails.
                Keys.Add(0);
                // retrieve the device list from the instance profile store
                try
                {
                    if (InstanceProfile.ContainsKey("DeviceKeys"))
                    {
                        using (StringReader rdr = new StringReader(InstanceProfile.GetValue("DeviceKeys")))
                        {
                            XmlSerializer ser = new XmlSerializer(typeof(List<int>));
                            // DTD processing is prohibited and no resolver is set, so the stored
                            // XML cannot pull in external content.
                            using (XmlReader reader = new XmlTextReader(rdr) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })
                            {
                                // Replaces the default entirely, so a stored list without 0 comes
                                // back without 0; the constructor adds it.
                                Keys = (List<int>)ser.Deserialize(reader);
                                reader.Close();
                            }
                            rdr.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Keys is replaced only on success, so after a logged error the default [0] is
                    // returned.
                    Logging?.LogError(ex.Message);
                }

                return Keys;
            }
            set
            {
                // write the device list to the instance profile store
                XmlDocument doc = new XmlDocument();

                // Serialized by the runtime type, List<int> here, matching the format the getter
                // reads back.
                XmlSerializer ser = new XmlSerializer(value.GetType());
                using (MemoryStream memStream = new MemoryStream())
                {
                    ser.Serialize(memStream, value);
                    memStream.Position = 0;
                    // Reloading into an XmlDocument lets OuterXml turn the serialized stream into
                    // the string the profile stores.
                    doc.Load(memStream);
                    memStream.Close();
                    InstanceProfile.WriteValue("DeviceKeys", doc.OuterXml);
                }

            }
        }

    }
}
