/*
 * Holds the wizard's settings and shared state in static fields, so every part of the process
 * reads and writes the same values. Reset restores most syntax parameters to their defaults but
 * keeps the values meant to survive between operations, such as DevInfo and the version strings.
 * Dispose drops the two file lists. The only instance state is the running flag, and SetRunning
 * reports each change of it to subscribers of OperationStatusChanged.
 */
using System;
using System.Collections.Generic;
using calravia.common.utils;
using System.Runtime.CompilerServices;

namespace calravia.BravaZa.parameters
{
    //classe che espone i parametri impostati nella sintassi
    internal class WizardParameter
    {
        #region syntax specific parameters
        /// <summary>
        /// Null until Reset sets it to "en".
        /// </summary>
        public static string Language;
        public static steps.Step CurrentStep = steps.Step.Init;
        public static SupportedProtocol ConnType = SupportedProtocol.Undefined;
        public static OperationType OperType = OperationType.Undefined;
        public static string IPAddress = "";
        public static string PasswordOpen = "";
        /// <summary>
        /// Captured when the class's static fields are initialized, then refreshed to the current
        /// time on each Reset.
        /// </summary>
        public static DateTime DeviceDateTime = DateTime.Now;
        public static string SerialPortName = "";
        public static bool AutomaticSerialPort = false;
        public static string StartPort = "";
        public static string EndPort = "";
        public static string LastValidSerialPort = "";
        public static bool DowngradeVersEn = true;
        public static string USBDevice = "";
        public static string FirmwareFilePath = "";
        public static int NoCheck = 0;

        public static string ProjectTmpFolder = "";
        public static string ProjectTmpFrwFolder = "";

        public static string ManagedFirmwareVersion = "";
        /// <summary>
        /// ExtraFileName and ExtraPwd are not touched by Reset, so values from a previous operation
        /// remain.
        /// </summary>
        public static string ExtraFileName = "";
        public static string ExtraPwd = "";

        public static string DefaultPwd = "";
        public static string FirmwareFilePwd = "";
        public static string DeviceID = "";
        public static string DeviceCodeEthOpen = "";
        public static string DeviceCodeUSB = "";

        public static string Ftp_user_uploadCfg = "";
        public static string Ftp_pwd_uploadCfg = "";

        public static string Ftp_user_downloadCfg = "";
        public static string Ftp_pwd_downloadCfg = "";

        public static string Ftp_user_updateFw = "";
        public static string Ftp_pwd_updateFw = "";

        /// <summary>
        /// Reset clears this list in place rather than replacing it, so any reference already taken
        /// to it sees the emptied list.
        /// </summary>
        public static List<MultiDeviceInfo> MultiDeviceFileList = new List<MultiDeviceInfo>();

        public static string Ftp_user_ConfRecovery = "";
        public static string Ftp_pwd_ConfRecovery = "";

        public static string Ftp_user_UpdateRecovery = "";
        public static string Ftp_pwd_UpdateRecovery = "";

        public static string ZipConfFileName = "";
        public static string ZipConfFullPath = "";

        public static string LogFolder = "";
        public static Int16 LogLevel = 0;

        /// <summary>
        /// Both lists start null. Reset nulls only RestoreCfgFiles, while Dispose clears and nulls
        /// both.
        /// </summary>
        public static List<BTFileInfo> RestoreCfgFiles;
        public static List<BTFileInfo> FilesTransferList;

        /// <summary>
        /// These USB serial timing values are not reset by Reset. SerialOpenPortRetry and
        /// SerialOpenPortDelayOnRetry are reset, back to 1 and 0.
        /// </summary>
        public static int UsbSerialTxDelay  =0;
        public static int UsbSerialTransferResultTimeoutFactor;

        public static int UsbSerialDefaultReadTimeout;
        public static int SerialOpenPortRetry = 1;
        public static int SerialOpenPortDelayOnRetry = 0;
        /// <summary>
        /// withDoubleList is the initial value and also the one Reset restores.
        /// </summary>
        public enum ExtraManagementEnum { withDoubleList, withRules }
        /// <summary>
        /// Null means unset, and Reset returns both arrays to null.
        /// </summary>
        public static int[] CustomChecks = null;
        public static string[] UsbVidsPids = null;
        public static string TimeZone = "";
        /// <summary>
        /// sessione corrente del programma, unica per tutti gli applcation domain, 
        /// serve per unificare i log facendo un call da wizard cui mi aggange via remoting 
        /// per evitare difftempo nei log  
        /// </summary>
        private static string _curLogSessionId = string.Empty;

        /// <summary>
        /// sessione corrente del programma, unica per tutti gli applcation domain, 
        /// serve per unificare i log facendo un call da wizard cui mi aggange via remoting 
        /// per evitare difftempo nei log  
        /// </summary>
        public static string CurLogSessionId
        {
            get { return _curLogSessionId; }
            set { _curLogSessionId = value; }
        }

        /// <summary>
        /// Backing delegate for OperationStatusChanged, which SetRunning invokes directly.
        /// </summary>
        private OperationStatusChangeEventHandler OperationStatusChangedEvent;
        public event OperationStatusChangeEventHandler OperationStatusChanged
        {
            // Synchronized on an instance accessor takes the lock on this instance for the
            // duration of the add or remove.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                OperationStatusChangedEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                OperationStatusChangedEvent -= value;
            }
        }
        #endregion


        /// <summary>
        /// Reset writes the backing field directly, returning it to Undefined.
        /// </summary>
        private static SupportedProtocol _defaultAllowedProtocols = SupportedProtocol.Undefined;
        public static SupportedProtocol DefaultAllowedProtocols
        {
            get { return WizardParameter._defaultAllowedProtocols; }
            set { WizardParameter._defaultAllowedProtocols = value; }
        }

        public enum RunningMode { opInited, opNotInited }

        /// <summary>
        /// Not touched by Reset, so it keeps whatever was last set. Before any assignment it is
        /// opInited, the enum's value 0.
        /// </summary>
        private static RunningMode _runMode;

        internal static RunningMode RunMode
        {
            get { return WizardParameter._runMode; }
            set { WizardParameter._runMode = value; }
        }

        //questi parametri vanno preservati tra varie operazioni
        private static DeviceInfo _devInfo = null;

        public static DeviceInfo DevInfo
        {
            get { return WizardParameter._devInfo; }
            set { WizardParameter._devInfo = value; }
        }

        private static string _watershedVer = null;

        public static string WatershedVer
        {
            get { return WizardParameter._watershedVer; }
            set { WizardParameter._watershedVer = value; }
        }

        private static string _btesu2Ver = null;

        public static string BTESU2Ver
        {
            get { return WizardParameter._btesu2Ver; }
            set { WizardParameter._btesu2Ver = value; }
        }

        private static string _requestUploadVersion = null;

        public static string RequestUploadVersion
        {
            get { return WizardParameter._requestUploadVersion; }
            set { WizardParameter._requestUploadVersion = value; }
        }

        private static ExtraManagementEnum _extraManagementType = ExtraManagementEnum.withDoubleList;

        public static ExtraManagementEnum ExtraManagementType
        {
            get { return WizardParameter._extraManagementType; }
            set { WizardParameter._extraManagementType = value; }
        }

        /// <summary>
        /// RebootMinDelay and RetryDelayOnReboot, like the version strings above, are not reset by
        /// Reset.
        /// </summary>
        private static int _rebootMinDelay = 0;

        public static int RebootMinDelay
        {
            get { return WizardParameter._rebootMinDelay; }
            set { WizardParameter._rebootMinDelay = value; }
        }

        private static int _retryDelayOnReboot = 60000;

        public static int RetryDelayOnReboot
        {
            get { return WizardParameter._retryDelayOnReboot; }
            set { WizardParameter._retryDelayOnReboot = value; }
        }
        /// <summary>
        /// Starts true, but Reset sets it to false, so after any Reset it reads false until set
        /// again.
        /// </summary>
        private static bool _unzipConf = true;

        public static bool UnzipConf
        {
            get { return WizardParameter._unzipConf; }
            set { WizardParameter._unzipConf = value; }
        }

        private static string _brand = "CalraVia";

        public static string Brand
        {
            get { return WizardParameter._brand; }
            set { WizardParameter._brand = value; }
        }

        /// <summary>
        /// Not every field is reset. DevInfo, WatershedVer, BTESU2Ver, RequestUploadVersion,
        /// RunMode, CurLogSessionId, RebootMinDelay, RetryDelayOnReboot, FilesTransferList,
        /// ExtraFileName, ExtraPwd and the USB serial timings keep their values.
        /// </summary>
        public static void Reset()
        {
            //inizializzo tutti i parametri dell'oggetto
            WizardParameter.Brand = "CalraVia";
            WizardParameter.Language = "en";
            WizardParameter.CurrentStep = steps.Step.Init;
            WizardParameter.ConnType = SupportedProtocol.Undefined;
            WizardParameter.OperType = OperationType.Undefined;
            WizardParameter.IPAddress = "";
            WizardParameter.PasswordOpen = "";
            WizardParameter.DeviceDateTime = DateTime.Now;
            WizardParameter.SerialPortName = "";
            WizardParameter.AutomaticSerialPort = false;
            WizardParameter.StartPort = "";
            WizardParameter.EndPort = "";
            WizardParameter.LastValidSerialPort = "";
            WizardParameter.DowngradeVersEn = true;
            WizardParameter.USBDevice = "";
            WizardParameter.FirmwareFilePath = "";
            WizardParameter.NoCheck = 0;
            WizardParameter.TimeZone = "";

            WizardParameter.ProjectTmpFolder = "";
            WizardParameter.ProjectTmpFrwFolder = "";

            WizardParameter.ManagedFirmwareVersion = "";

            WizardParameter.DefaultPwd = "";
            WizardParameter.FirmwareFilePwd = "";
            WizardParameter.DeviceCodeEthOpen = "";
            WizardParameter.DeviceCodeUSB = "";
            WizardParameter.DeviceID = "";

            WizardParameter.Ftp_user_uploadCfg = "";
            WizardParameter.Ftp_pwd_uploadCfg = "";

            WizardParameter.Ftp_user_downloadCfg = "";
            WizardParameter.Ftp_pwd_downloadCfg = "";

            WizardParameter.Ftp_user_updateFw = "";
            WizardParameter.Ftp_pwd_updateFw = "";

            WizardParameter.Ftp_user_ConfRecovery = "";
            WizardParameter.Ftp_pwd_ConfRecovery = "";

            WizardParameter.Ftp_user_UpdateRecovery = "";
            WizardParameter.Ftp_pwd_UpdateRecovery = "";

            WizardParameter.ZipConfFileName = "";
            WizardParameter.LogFolder = "";
            WizardParameter.LogLevel = 0;

            WizardParameter.MultiDeviceFileList.Clear();
            WizardParameter.ZipConfFullPath = "";

            WizardParameter._defaultAllowedProtocols = SupportedProtocol.Undefined;

            WizardParameter.CustomChecks = null;
            WizardParameter.UsbVidsPids = null;
            WizardParameter.RestoreCfgFiles = null;
            WizardParameter.ExtraManagementType = ExtraManagementEnum.withDoubleList;
            WizardParameter.UnzipConf = false;
            WizardParameter.SerialOpenPortDelayOnRetry = 0;
            WizardParameter.SerialOpenPortRetry = 1;
        }

        /// <summary>
        /// Static, so one lock covers the running flag of every instance, even though _isRunning
        /// belongs to each instance.
        /// </summary>
        private static readonly Object padlock = new Object();
        private bool _isRunning;
        public bool IsRunning()
        {
            lock (padlock)
            {
                return this._isRunning;
            }
        }
        /// <summary>
        /// The event is raised while padlock is held, so handlers finish before the lock is
        /// released, and other threads calling IsRunning or SetRunning wait for them. Handlers
        /// receive running for true and notRunning for false.
        /// </summary>
        public void SetRunning(bool v)
        {
            lock (padlock)
            {
                this._isRunning = v;
                if (OperationStatusChangedEvent != null)
                {
                    OperationStatusChangedEvent(this._isRunning ?
                        OperationStatus.running : OperationStatus.notRunning);
                }
            }
        }

        /// <summary>
        /// Clear runs before the field is nulled, so any other reference to the same list also sees
        /// it empty. The null checks make a second call do nothing.
        /// </summary>
        static internal void Dispose()
        {
            if (FilesTransferList != null)
            {
                FilesTransferList.Clear();
                FilesTransferList = null;
            }

            if (RestoreCfgFiles != null)
            {
                RestoreCfgFiles.Clear();
                RestoreCfgFiles = null;
            }
        }
    }
}
