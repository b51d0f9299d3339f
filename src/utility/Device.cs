using System.Xml;

namespace calravia.BravaZa.utility
{
    /// <summary>
    /// The device part of a job file: its codes, its ID and the link tunings, written as the
    /// device node that BravaZa.RunEmbedded reads.
    /// </summary>
    public class Device
    {
        private string _deviceCodeEthOpen = string.Empty;
        private string _deviceCodeUSB = string.Empty;
        private string _deviceID = string.Empty;
        private int _usbSerialTransferResultTimeoutFactor;
        private int _usbSerialDefaultReadTimeout;
        private int _usbSerialTxDelay;
        private int _retryDelayOnReboot = 60000;
        private int _serialOpenPortRetry = 1;
        private int _serialOpenPortDelayOnRetry = 0;

        public Device()
        {
        }

        public Device(string deviceCodeEthOpen, string deviceCodeUSB, string deviceID, int usbSerialTransferResultTimeoutFactor,
                      int usbSerialDefaultReadTimeout, int usbSerialTxDelay, int retryDelayOnReboot)
        {
            _deviceCodeEthOpen = deviceCodeEthOpen;
            _deviceCodeUSB = deviceCodeUSB;
            _deviceID = deviceID;
            _usbSerialTransferResultTimeoutFactor = usbSerialTransferResultTimeoutFactor;
            _usbSerialDefaultReadTimeout = usbSerialDefaultReadTimeout;
            _usbSerialTxDelay = usbSerialTxDelay;
            _retryDelayOnReboot = retryDelayOnReboot;
        }

        public Device(string deviceCodeEthOpen, string deviceCodeUSB, string deviceID, int usbSerialTransferResultTimeoutFactor,
                      int usbSerialDefaultReadTimeout, int usbSerialTxDelay, int retryDelayOnReboot, int serialOpenPortRetry,
                      int serialOpenPortDelayOnRetry)
            : this(deviceCodeEthOpen, deviceCodeUSB, deviceID, usbSerialTransferResultTimeoutFactor, usbSerialDefaultReadTimeout,
                   usbSerialTxDelay, retryDelayOnReboot)
        {
            _serialOpenPortRetry = serialOpenPortRetry;
            _serialOpenPortDelayOnRetry = serialOpenPortDelayOnRetry;
        }

        public void WriteToXML(XmlTextWriter wr)
        {
            wr.WriteStartElement("device");
            wr.WriteElementString("deviceID", _deviceID);
            wr.WriteElementString("deviceCodeEthOpen", _deviceCodeEthOpen);
            wr.WriteElementString("deviceCodeUSB", _deviceCodeUSB);
            wr.WriteStartElement("tuning");
            wr.WriteElementString("usbSerialTransferResultTimeoutFactor", _usbSerialTransferResultTimeoutFactor.ToString());
            wr.WriteElementString("usbSerialDefaultReadTimeout", _usbSerialDefaultReadTimeout.ToString());
            wr.WriteElementString("usbSerialTxDelay", _usbSerialTxDelay.ToString());
            wr.WriteElementString("retryDelayOnReboot", _retryDelayOnReboot.ToString());
            wr.WriteElementString("serialOpenPortRetry", _serialOpenPortRetry.ToString());
            wr.WriteElementString("serialOpenPortDelayOnRetry", _serialOpenPortDelayOnRetry.ToString());
            wr.WriteEndElement();
            wr.WriteEndElement();
        }
    }
}
