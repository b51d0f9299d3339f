/*
 * Defines the operation codes, transport protocols and running status shared by the wizard.
 * XMLHelper casts OperationType and SupportedProtocol to int when it writes the XML, so changing a
 * value changes what the receiver reads.
 */
using System.Runtime.InteropServices;

namespace calravia.BravaZa.parameters
{
    [ComVisible(false)]
    public enum OperationType
    {
        /// <summary>
        /// Explicit values leave gaps (3, 6 and 9 are unused), so code that relies on these numbers
        /// must not renumber them.
        /// </summary>
        Undefined = -1,
        DeviceInfo = 0,
        UploadConf = 1, //inviare la cfg sul device
        DownloadConfiguration = 2, //scarica la configurazione
        localUpdate = 4,
        remoteUpdate = 5,
        FirmwareUpdate = 7,
        UploadConf_RS485 = 8,
        UploadConf_TFTP = 10,
        ExtraInfo = 11
    }

    /// <summary>
    /// The values 1, 2 and 4 are distinct powers of two, and -1 marks the undefined default.
    /// </summary>
    public enum SupportedProtocol
    {
        Undefined = -1,
        Serial = 1,
        Ethernet = 2,
        USB = 4
    }

    [ComVisible(false)]
    public enum OperationStatus
    {
        running,
        notRunning
    }

    [ComVisible(false)]
    public delegate void OperationStatusChangeEventHandler( OperationStatus status );
}
