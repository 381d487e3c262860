// Stand-in for ASCOM's Alpaca response classes, which no registry here serves: only the members
// this project calls, under Alpaca's JSON names.
using System.Collections.Generic;

namespace ASCOM.Alpaca.Responses
{
    /// <summary>
    /// What every Alpaca response carries.
    /// </summary>
    public abstract class Response
    {
        protected Response(uint clientTransactionID, uint serverTransactionID)
        {
            ClientTransactionID = clientTransactionID;
            ServerTransactionID = serverTransactionID;
        }

        public uint ClientTransactionID { get; set; }
        public uint ServerTransactionID { get; set; }
        public int ErrorNumber { get; set; }
        public string ErrorMessage { get; set; } = "";
    }

    public class IntListResponse : Response
    {
        public IntListResponse(uint clientTransactionID, uint serverTransactionID, IList<int> value) : base(clientTransactionID, serverTransactionID)
        {
            Value = value;
        }

        public IList<int> Value { get; set; }
    }

    public class AlpacaDescriptionResponse : Response
    {
        public AlpacaDescriptionResponse(uint clientTransactionID, uint serverTransactionID, AlpacaDeviceDescription value) : base(clientTransactionID, serverTransactionID)
        {
            Value = value;
        }

        public AlpacaDeviceDescription Value { get; set; }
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

    public class AlpacaConfiguredDevicesResponse : Response
    {
        public AlpacaConfiguredDevicesResponse(uint clientTransactionID, uint serverTransactionID, List<AlpacaConfiguredDevice> value) : base(clientTransactionID, serverTransactionID)
        {
            Value = value;
        }

        public List<AlpacaConfiguredDevice> Value { get; set; }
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
