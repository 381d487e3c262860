/*
 * Tests the focuser library against a TcfsDevice that answers on a serial port of its own. Each
 * test first constructs a DeviceInstanceManager, which reloads the instance set from the saved
 * settings files that Setup points at a temporary folder. FocuserOn then aims focuser 0 at the
 * device's port. The tests cover instance bookkeeping, connecting and moving, rejection of the
 * wrong device model, stored values and their reset, and compensation that starts on connect.
 * Because instances, the focuser objects and the port are shared static state, the assembly turns
 * off test parallelization.
 */
using Jalrobex.FocuserManager;
using Jalrobex.TCF_Classic;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace TCF_S.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Focuser 0, on a new stand-in's port.
        /// </summary>
        private static Focuser FocuserOn(TcfsDevice.TcfsDevice device)
        {
            // The instance is discarded because the manager's members are static; constructing it
            // only resets and reloads that state.
            new DeviceInstanceManager();
            Focuser focuser = DeviceInstanceManager.GetFocuser(0);
            // The connection goes to the port saved on the instance, so pointing the saved name at
            // the device's port is enough to connect.
            focuser.TCF_S_Instance.SavedSerialPortName = device.PortName;
            return focuser;
        }

        [Fact]
        public void InstancesAreSavedAndFound()
        {
            new DeviceInstanceManager();
            Assert.Equal(new[] { 0 }, DeviceInstanceManager.Focusers.Keys);
            // New instances are numbered after the existing keys: with only 0 present, the next
            // two are 1 and 2.
            Assert.Equal(1, DeviceInstanceManager.AddNewInstance());
            Assert.Equal(2, DeviceInstanceManager.AddNewInstance());
            DeviceInstanceManager.GetFocuser(1).TCF_S_Instance.SavedSerialPortName = "/dev/ttyUSB1";
            // Setting a saved value writes that instance's settings file, and RemoveInstance
            // deletes it.
            Assert.True(File.Exists(Settings.DataPath(DeviceInstanceManager.ProductFolder, "Focuser", 1)));
            DeviceInstanceManager.RemoveInstance(1);
            Assert.False(File.Exists(Settings.DataPath(DeviceInstanceManager.ProductFolder, "Focuser", 1)));

            // Reloading finds only what is on disk: 0 and 2, with 2's port still empty because it
            // was never set.
            new DeviceInstanceManager();
            Assert.Equal(new[] { 0, 2 }, DeviceInstanceManager.Focusers.Keys);
            Assert.Equal("", DeviceInstanceManager.GetFocuser(2).TCF_S_Instance.SavedSerialPortName);
            Assert.Throws<KeyNotFoundException>(() => DeviceInstanceManager.GetFocuser(1));
            // A missing number falls back to focuser 0 here, while GetFocuser throws for the same
            // number.
            Assert.Same(DeviceInstanceManager.GetFocuser(0), DeviceInstanceManager.GetFocuserOrDefault(1));
            // The freed number is reused: with keys 0 and 2, the next instance takes the gap at 1.
            Assert.Equal(1, DeviceInstanceManager.AddNewInstance());
            DeviceInstanceManager.RemoveInstance(1);
            DeviceInstanceManager.RemoveInstance(2);
        }

        [Fact]
        public void ConnectsAndDrivesTheFocuser()
        {
            using TcfsDevice.TcfsDevice device = new TcfsDevice.TcfsDevice();
            Focuser focuser = FocuserOn(device);
            // For the expected device this check returns without throwing.
            DeviceInstanceManager.CheckConnection(0);
            focuser.Connected = true;
            Assert.True(focuser.Connected);
            Assert.Equal(0, focuser.Position);
            // Moves are absolute, so going from 1234 to 1000 moves inward.
            focuser.Move(1234);
            Assert.Equal(1234, focuser.Position);
            focuser.Move(1000);
            Assert.Equal(1000, focuser.Position);
            // Center goes to 3500 whatever the current position is.
            focuser.Center();
            Assert.Equal(3500, focuser.Position);
            // With no offset stored, the reading is the device's 20.0.
            Assert.Equal(20.0, focuser.Temperature);
            focuser.TempComp = true;
            Assert.True(focuser.TempComp);
            focuser.TempComp = false;
            Assert.False(focuser.TempComp);
            focuser.Connected = false;
            Assert.False(focuser.Connected);
        }

        [Fact]
        public void AFocusLynxIsNamedAndASilentPortThrows()
        {
            using TcfsDevice.TcfsDevice device = new TcfsDevice.TcfsDevice(focusLynx: true);
            Focuser focuser = FocuserOn(device);
            // Assert.Throws matches the exact type, so the check must raise a plain Exception, not
            // a subclass.
            Exception error = Assert.Throws<Exception>(() => DeviceInstanceManager.CheckConnection(0));
            Assert.StartsWith("Detected a FocusLynx focuser instead of a TCF-S Classic", error.Message);

            // Directly, the FocusLynx is a port that does not answer FMMODE, and the port is closed again.
            TimeoutException silent = Assert.Throws<TimeoutException>(() => focuser.Connected = true);
            Assert.Contains("FMMODE", silent.Message);
            // A failed connect leaves the focuser disconnected.
            Assert.False(focuser.Connected);
        }

        [Fact]
        public void StoredValuesRoundTripUntilReset()
        {
            using TcfsDevice.TcfsDevice device = new TcfsDevice.TcfsDevice();
            Focuser focuser = FocuserOn(device);
            focuser.Connected = true;
            JalrobexFocuser tcfs = focuser.TCF_S_Instance;
            Assert.Equal("3.10", tcfs.FirmwareVersion);
            // These values belong to the default device type; after switching type they become
            // 10000 and 2.54.
            Assert.Equal(7000, focuser.MaxStep);
            Assert.Equal(2.18, focuser.StepSize);

            tcfs.TempCoefficientB = -120;
            tcfs.InterceptA = 300;
            tcfs.AutoBDelay = 5;
            tcfs.TempCompMode = TempCompModes.TEMPCOMP_B;
            tcfs.TemperatureOffset = 2.5;
            tcfs.DeviceType = DeviceTypes.TCF_Si_i;
            tcfs.DisplayBrightness = JalrobexFocuser.DisplayBrightnessValues.Dim;
            tcfs.BacklashCompEnabled = true;
            // The mode reads back as a char.
            Assert.Equal((-120, 300, 5, 'B'), (tcfs.TempCoefficientB, tcfs.InterceptA, tcfs.AutoBDelay, tcfs.TempCompMode));
            // The offset is added to the device reading: 20.0 + 2.5 = 22.5.
            Assert.Equal(22.5, focuser.Temperature);
            Assert.True(tcfs.DeviceIs_i());
            Assert.Equal((10000, 2.54), (focuser.MaxStep, focuser.StepSize));
            Assert.Equal(JalrobexFocuser.DisplayBrightnessValues.Dim, tcfs.DisplayBrightness);
            Assert.True(tcfs.BacklashCompEnabled);

            // An out-of-range value and a read of the disabled probe are refused with "?".
            InvalidOperationException refused = Assert.Throws<InvalidOperationException>(() => tcfs.TempCoefficientA = 20000);
            // The refusal message carries the command text that was sent.
            Assert.Contains("FSETCA20000", refused.Message);
            tcfs.TempProbeDisabled = true;
            // Disabling the probe takes away compensation, and reading the temperature then
            // throws.
            Assert.False(focuser.TempCompAvailable);
            Assert.Throws<InvalidOperationException>(() => focuser.Temperature);

            focuser.ResetToDefaults();
            // Reset restores coefficient 86, intercept 0, delay 1, mode 'A', the base device type,
            // zero offset and an enabled probe.
            Assert.Equal((86, 0, 1, 'A'), (tcfs.TempCoefficientB, tcfs.InterceptA, tcfs.AutoBDelay, tcfs.TempCompMode));
            Assert.Equal((DeviceTypes.TCF_S, 0.0, false), (tcfs.DeviceType, tcfs.TemperatureOffset, tcfs.TempProbeDisabled));
            focuser.Connected = false;
        }

        [Fact]
        public void TempCompAtStartStartsCompensationOnConnect()
        {
            using TcfsDevice.TcfsDevice device = new TcfsDevice.TcfsDevice();
            Focuser focuser = FocuserOn(device);
            focuser.Connected = true;
            // A plain connect leaves compensation off.
            Assert.False(focuser.TempComp);
            // The flag only takes effect on the next connect, which is why the test disconnects
            // and reconnects.
            focuser.TCF_S_Instance.TempCompAtStart = true;
            focuser.Connected = false;
            focuser.Connected = true;
            Assert.True(focuser.TempComp);
            focuser.Connected = false;
            // Disconnecting also turns compensation off.
            Assert.False(focuser.TempComp);
        }
    }
}
