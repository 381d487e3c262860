using System;

namespace TCF_S.Alpaca
{
    internal static class DeviceManager
    {
        /// <summary>
        /// The server's location for the Alpaca description: the machine's name.
        /// </summary>
        internal static string GetLocation() => Environment.MachineName;
    }
}
