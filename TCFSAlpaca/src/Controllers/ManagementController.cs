/*
 * Serves the Alpaca management endpoints: the supported API versions, a server description, and
 * the list of configured focusers. Each response echoes the client's transaction ID and takes a
 * fresh server transaction ID from a counter that all requests share. The device list comes from
 * the focuser instance registry. Each entry is named by its nickname, or by its name when the
 * nickname is empty, and repeated names are made distinct by appending the instance key.
 */
using ASCOM.Alpaca.Responses;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Jalrobex.FocuserManager;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace TCF_S.Alpaca.Controllers
{
    [ServiceFilter(typeof(AuthorizationFilter))]
    [ApiController]
    public class ManagementController : Controller
    {
        /// <summary>
        /// Static, so it is shared by every request. Each read returns the current value and then
        /// advances it, starting from 0, in one atomic step, so two requests never share a value.
        /// </summary>
        static uint transactionID;
        static uint TransactionID => Interlocked.Increment(ref transactionID) - 1;

        [Route("management/apiversions")]
        [AllowAnonymous]
        [HttpGet]
        public IntListResponse ApiVersions(uint ClientID = 0, uint ClientTransactionID = 0)
        {
            // Only interface version 1 is reported.
            IList<int> value = new int[] { 1 };
            return new IntListResponse(ClientTransactionID, TransactionID, value);
        }

        [Route("management/v1/description")]
        [AllowAnonymous]
        [HttpGet]
        public AlpacaDescriptionResponse Description(uint ClientID = 0, uint ClientTransactionID = 0)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The version shown is the product version stamped on the file of the running
            // assembly.
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            string version = fileVersionInfo.ProductVersion;
            // The server name is fixed here, and the location comes from the device manager on
            // each call.
            string serverName = "TCF-S Server";

            return new AlpacaDescriptionResponse(
                ClientTransactionID,
                TransactionID,
                new AlpacaDeviceDescription(serverName, "Jalrobex, Inc.", version, DeviceManager.GetLocation()));
        }

        [Route("management/v1/configureddevices")]
        [AllowAnonymous]
        [HttpGet]
        public AlpacaConfiguredDevicesResponse ConfiguredDevices(uint ClientID = 0, uint ClientTransactionID = 0)
        {
            List<AlpacaConfiguredDevice> devices = new List<AlpacaConfiguredDevice>();

            foreach(var focuser in DeviceInstanceManager.Focusers)
            {
                try
                {
                    // Falls back to the device name when no nickname is set.
                    var nickname = GetNickName(focuser.Value.Nickname, focuser.Value.Name);
                    // A name that is already taken gets the key appended. For example, two
                    // focusers named "Main" at keys 0 and 1 are listed as "Main" and "Main - 1".
                    // The check only covers names added earlier in this loop.
                    if (devices.Any(d => d.DeviceName == nickname))
                        nickname += " - " + focuser.Key;
                    devices.Add(new AlpacaConfiguredDevice(nickname, "Focuser", focuser.Key, focuser.Value.InstanceUUID.ToString()));
                }
                catch(Exception ex)
                {
                    // A focuser that throws while being described is logged and left out, so one
                    // bad entry does not fail the whole list. A failure while logging is ignored
                    // as well.
                    try { Serilog.Log.Logger.Error(ex.Message); }
                    catch { }
                }
            }

            return new AlpacaConfiguredDevicesResponse(ClientTransactionID, TransactionID, devices);
        }

        private string GetNickName(string nickname, string alt)
        {
            // Null and empty nicknames both count as unset.
            if (nickname is null || nickname == string.Empty)
                nickname = alt;

            return nickname;
        }
    }
}
