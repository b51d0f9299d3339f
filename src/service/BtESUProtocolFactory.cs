/*
 * Wraps one ProtocolHelper shared by the whole process. The static constructor creates it, and
 * Init forwards folders, FTP accounts, logging and USB/serial timing settings to the helper's
 * Init, returns that result code, and then re-subscribes to the helper's resource-closing events.
 * The helper's ResourceClosingStart and ResourceClosingEnd are relayed through this class's static
 * events of the same names, so callers subscribe here rather than on the helper. GetInstance
 * exposes the helper, and DisposeInstance closes it.
 */
using calravia.BtESUProtocol;
using Microsoft.Win32;
using calravia.common.utils;

namespace calravia.BravaZa.service
{
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    class BtESUProtocolFactory
    {
        public static event ResourceClosingStartEventHandler ResourceClosingStart;
        public static event ResourceClosingEndEventHandler ResourceClosingEnd;

        /// <summary>
        /// Created once by the static constructor and never reassigned, so every caller of
        /// GetInstance and Init works on the same helper, and handlers attached to it survive
        /// repeated Init calls.
        /// </summary>
        private static ProtocolHelper btESUProtocol = null;

        static BtESUProtocolFactory()
        {
            btESUProtocol = new ProtocolHelper();
        }

        /// <summary>
        /// Returns the helper's own Init result unchanged; the event wiring below runs after that
        /// call whatever code it returns.
        /// </summary>
        public static int Init(
            string projectTmpFolder 
            , string projectTmpFrwFolder
            , string managedFirmwareVersion 
            , string defaultPwd
            , string deviceCodeEthOpen 
            , string deviceCodeUSB
            , string USER_FTP_UPL 
            , string PWD_FTP_UPL
            , string USER_FTP_DWL 
            , string PWD_FTP_DWL
            , string USER_FTP_UPDFW 
            , string PWD_FTP_UPDFW
            , string USER_FTP_CONF_RECOVERY 
            , string PWD_FTP_CONF_RECOVERY
            , string USER_FTP_UPDATE_RECOVERY 
            , string PWD_FTP_UPDATE_RECOVERY
            , string logFolder
            , int logLevel
            , int usbSerialTransferResultTimeoutFactor
            , int usbSerialReadTimeout 
            , int usbSerialTxDelay
            , int serialOpenPortRetry 
            , int serialOpenPortDelayOnRetry 
            , string[] usbVidsPids
            )
        {
            int iRet;

            iRet = btESUProtocol.Init(projectTmpFolder, projectTmpFrwFolder, managedFirmwareVersion
                , defaultPwd, deviceCodeEthOpen, deviceCodeUSB,
            USER_FTP_UPL, PWD_FTP_UPL,
            USER_FTP_DWL, PWD_FTP_DWL, USER_FTP_UPDFW, PWD_FTP_UPDFW,
            USER_FTP_CONF_RECOVERY, PWD_FTP_CONF_RECOVERY,
            USER_FTP_UPDATE_RECOVERY, PWD_FTP_UPDATE_RECOVERY,
            logFolder, logLevel, usbSerialTransferResultTimeoutFactor
            , usbSerialReadTimeout
            , usbSerialTxDelay
            , serialOpenPortRetry
            , serialOpenPortDelayOnRetry
            , usbVidsPids);

            // Removing before adding keeps each relay attached exactly once however often Init
            // runs. Delegate equality compares target and method, so the newly built delegates
            // remove the earlier ones. Without this, a second Init would raise every event twice.
            UnassignEventHandlers();
            AssignEventHandlers();

            return iRet;
        }

        private static void AssignEventHandlers()
        {
            btESUProtocol.ResourceClosingEnd +=
                new ResourceClosingEndEventHandler(btESUProtocol_ResourceClosingEnd);
            btESUProtocol.ResourceClosingStart +=
                new ResourceClosingStartEventHandler(btESUProtocol_ResourceClosingStart);
        }

        private static void UnassignEventHandlers()
        {
            btESUProtocol.ResourceClosingEnd -=
    new ResourceClosingEndEventHandler(btESUProtocol_ResourceClosingEnd);
            btESUProtocol.ResourceClosingStart -=
                new ResourceClosingStartEventHandler(btESUProtocol_ResourceClosingStart);
        }

        static void btESUProtocol_ResourceClosingStart(object arg)
        {
            // The null check skips raising a relay that has no subscribers, since invoking a null
            // event throws NullReferenceException.
            if (ResourceClosingStart != null) ResourceClosingStart(arg);
        }

        static void btESUProtocol_ResourceClosingEnd(object arg)
        {
            if (ResourceClosingEnd != null) ResourceClosingEnd(arg);
        }

        public static ProtocolHelper GetInstance()
        {
                return btESUProtocol;
        }

        internal static void DisposeInstance()
        {
            // The field keeps the closed helper, so GetInstance still returns it after disposal.
            if (btESUProtocol != null) btESUProtocol.Close();
        }
    }
}
