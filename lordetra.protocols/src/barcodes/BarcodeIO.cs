/*
 * Plain data classes for barcode messages. All of them except BarcodeDevice derive from the empty
 * abstract BarcodeIO. BarcodeDevice is embedded by BarcodeDeviceDisconnected and listed by
 * BarcodeDevices.
 */
using System.Collections.Generic;

namespace lordetra.protocols.barcodes
{
    public class BarcodeData : BarcodeIO
    {
        public string DeviceID { get; set; }

        public string Name { get; set; }

        public string Port { get; set; }

        public string Data { get; set; }
    }

    public class BarcodeDevice
    {
        public string DeviceID { get; set; }

        public string Name { get; set; }

        public string Port { get; set; }
    }

    public class BarcodeDeviceDisconnected : BarcodeIO
    {
        public BarcodeDevice Device { get; set; }

        public string Reason { get; set; }
    }

    public class BarcodeDevices : BarcodeIO
    {
        /// <summary>
        /// Null until assigned, since no initializer is given.
        /// </summary>
        public List<BarcodeDevice> Devices { get; set; }
    }

    /// <summary>
    /// Has no properties, so only its type tells it apart from the other BarcodeIO classes.
    /// </summary>
    public class BarcodeGetDevices : BarcodeIO
    {

    }

    /// <summary>
    /// Has no members and serves only as a common base type.
    /// </summary>
    public abstract class BarcodeIO
    {
    }


}
