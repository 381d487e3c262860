// Stand-in for ASCOM's Alpaca response classes, which no registry here serves: only the members
// this project calls, under Alpaca's JSON names.
using System.Collections.Generic;

namespace ASCOM.Alpaca.Responses
{
    /// <summary>
    /// What every Alpaca response carries, with its Value.
    /// </summary>
    public abstract class Response<T>
    {
        protected Response(uint clientTransactionID, uint serverTransactionID, T value)
        {
            ClientTransactionID = clientTransactionID;
            ServerTransactionID = serverTransactionID;
            Value = value;
        }

        public T Value { get; set; }
        public uint ClientTransactionID { get; set; }
        public uint ServerTransactionID { get; set; }
        public int ErrorNumber { get; set; }
        public string ErrorMessage { get; set; } = "";
    }

    public class IntListResponse : Response<IList<int>>
    {
        public IntListResponse(uint clientTransactionID, uint serverTransactionID, IList<int> value) : base(clientTransactionID, serverTransactionID, value)
        {
        }
    }

    public class AlpacaDescriptionResponse : Response<AlpacaDeviceDescription>
    {
        public AlpacaDescriptionResponse(uint clientTransactionID, uint serverTransactionID, AlpacaDeviceDescription value) : base(clientTransactionID, serverTransactionID, value)
        {
        }
    }

    public class AlpacaDeviceDescription
    {
        public AlpacaDeviceDescription(string serverName, string manufacturer, string manufacturerVersion, string location)
        {
            ServerName = serverName;
            Manufacturer = manufacturer;
            ManufacturerVersion = manufacturerVersion;
            Location = location;
        }

        public string ServerName { get; set; }
        public string Manufacturer { get; set; }
        public string ManufacturerVersion { get; set; }
        public string Location { get; set; }
    }

    public class AlpacaConfiguredDevicesResponse : Response<List<AlpacaConfiguredDevice>>
    {
        public AlpacaConfiguredDevicesResponse(uint clientTransactionID, uint serverTransactionID, List<AlpacaConfiguredDevice> value) : base(clientTransactionID, serverTransactionID, value)
        {
        }
    }

    public class AlpacaConfiguredDevice
    {
        public AlpacaConfiguredDevice(string deviceName, string deviceType, int deviceNumber, string uniqueID)
        {
            DeviceName = deviceName;
            DeviceType = deviceType;
            DeviceNumber = deviceNumber;
            UniqueID = uniqueID;
        }

        public string DeviceName { get; set; }
        public string DeviceType { get; set; }
        public int DeviceNumber { get; set; }
        public string UniqueID { get; set; }
    }
}
