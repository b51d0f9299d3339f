/*
 * Launches the communication wizard as a standalone Windows Forms program. It initializes a
 * ProtocolHelper and sets the process-wide text rendering options. It then calls
 * BravaZa.RunEmbedded with a fresh host Form, a download-configuration operation, an undefined
 * connection type, English, folders relative to the current directory, and fixed device and FTP
 * account settings. Device information and a completion flag come back through the ref and out
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using calravia.BravaZa.parameters;
using calravia.BtESUProtocol;

namespace calravia.BravaZa
{
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread for features such as
        /// the clipboard and common dialogs.
        /// </summary>
        [STAThread]
        static void Main()
        {
            var protocolHelper = new ProtocolHelper();
            protocolHelper.Init();

            string lang = "en";

            // Both calls must come before any window is created, because
            // SetCompatibleTextRenderingDefault throws once one exists.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            bool operationCompleted = false;

            List<MultiDeviceInfo> multiDeviceInfoList =
                new List<MultiDeviceInfo>();
            DeviceInfo deviceInfo;
            BravaZa.RunEmbedded(
                "CalraVia",
                new System.Windows.Forms.Form(),
                "Wizard Comunicazione Dispositivo",
                OperationType.DownloadConfiguration,
                SupportedProtocol.Undefined,
                lang,
                ".",
                @".\tmp",
                @".\tmpfw",

                "1",
                "1",
                "1",
                "<DEVICE_PASSWORD>",
                "<DEVICE_PASSWORD>",
                "INTMM",
                "34",
                "34"

                , null
                , "openconf",
                "<FTP_UPL_PASSWORD>",
                "openconf",
                "<FTP_DWL_PASSWORD>",
                "openupdate",
                "<FTP_UPDFW_PASSWORD>",
                "openupdate",
                "<FTP_CONF_RECOVERY_PASSWORD>",
                "openupdate",
                "<FTP_UPDATE_RECOVERY_PASSWORD>",
                "conf.zip",

                ".\\log", 1, 12, 5000, 0, 1, 0,
                "001",
                0,
                ref multiDeviceInfoList, null,
                180000,
                60000,
                out deviceInfo,
                out operationCompleted);
        }
    }
}
