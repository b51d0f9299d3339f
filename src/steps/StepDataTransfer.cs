/*
 * This is the wizard's final step. Each time it becomes visible, it raises the running flag and
 * starts a background thread. That thread opens the connection chosen in WizardParameter.ConnType,
 * reads the device info into WizardParameter.DevInfo, runs the operation in
 * WizardParameter.OperType, and always closes the connection. Upload and Download work on the
 * first MultiDeviceInfo entry, matching files to device folders by their numeric Dir, where the
 * conf file is Dir 0. EndTransfer returns to the control's thread to set
 * FormBravaZa.OperationCompleted, the progress bar and the status text, and clears the running
 * flag last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using calravia.common.utils;
using calravia.BtESUProtocol;
using calravia.BravaZa.internationalization;
using calravia.BravaZa.parameters;
using calravia.BravaZa.service;
using calravia.BravaZa.utility;

namespace calravia.BravaZa.steps
{
    /// <summary>
    /// The last step: runs WizardParameter.OperType over the chosen connection as soon as it is
    /// shown, off the window's thread, and shows how it ends.
    /// </summary>
    [ComVisible(false)]
    public class StepDataTransfer : UserControl, IStep, LocalizedObj
    {
        private StepManager sm = null;
        private Step _stepName = Step.DataTransfer;
        /// <summary>
        /// Changed only through SetFirst. FormBravaZa reads it to decide whether Back is allowed.
        /// </summary>
        private bool _isFirst = false;

        public StepDataTransfer(StepManager sm)
        {
            this.sm = sm;
            InitializeComponent();
            Localize();
            if (GenericUtility.ThemeParser != null)
            {
                GenericUtility.ThemeParser.ApplyTheme(this);
            }
        }

        public Step GetStepName()
        {
            return _stepName;
        }

        public bool IsFirst()
        {
            return _isFirst;
        }

        public bool SetFirst(bool isFirst)
        {
            // Returns the value just assigned.
            return _isFirst = isFirst;
        }

        /// <summary>The wizard ends on this step.</summary>
        public bool IsLast()
        {
            // Because this returns true, the wizard labels Next as Finish here, and pressing it
            // closes the dialog with OK.
            return true;
        }

        public void UnInit()
        {
        }

        public bool Validate()
        {
            return true;
        }

        private void StepDataTransfer_VisibleChanged(object sender, EventArgs e)
        {
            // The transfer starts every time the step becomes visible, so coming back to this step
            // after an operation ends runs the operation again.
            if (Visible) Initialize();
        }

        public void Initialize()
        {
            BeginTransfer();
        }

        public void Localize()
        {
            groupTransfer.Text = GenericUtility.RM.GetString("steps.StepDataTransfer.caption");
            labelDescrTransfer.Text = GenericUtility.RM.GetString("steps.StepDataTransfer.info");
        }

        /// <summary>
        /// Raises the running flag and starts the operation on a worker thread; EndTransfer
        /// reports its outcome.
        /// </summary>
        private void BeginTransfer()
        {
            // Both values are set on the control's thread before the worker starts, so the window
            // sees the operation as running from this point on.
            FormBravaZa.OperationCompleted = false;
            WizardParametersManager.GetInstance().SetRunning(true);
            progressTransfer.Style = ProgressBarStyle.Marquee;
            ShowStatus(GenericUtility.RM.GetString("steps.StepDataTransfer.msg.running"));
            // An exception becomes result -1 carrying its message, so EndTransfer runs, and clears
            // the running flag, whether Transfer returns or throws.
            Thread worker = new Thread(delegate ()
            {
                int result;
                string error = null;
                try
                {
                    result = Transfer(BtESUProtocolFactory.GetInstance());
                }
                catch (Exception ex)
                {
                    result = -1;
                    error = ex.Message;
                }
                EndTransfer(result, error);
            });
            // A background thread does not keep the process alive if the application exits while a
            // transfer is still running.
            worker.IsBackground = true;
            worker.Start();
        }

        private delegate void EndTransferCallBack(int result, string error);

        private void EndTransfer(int result, string error)
        {
            if (InvokeRequired)
            {
                // Invoke is synchronous, so the worker thread waits here until the outcome is
                // shown and then ends.
                Invoke(new EndTransferCallBack(EndTransfer), result, error);
                return;
            }
            // Any code other than NO_ERROR counts as failure, including the -1 set for an
            // exception.
            FormBravaZa.OperationCompleted = result == (int)ErrorCodes.NO_ERROR;
            progressTransfer.Style = ProgressBarStyle.Blocks;
            // The bar leaves marquee mode and shows full on success or empty on failure.
            progressTransfer.Value = FormBravaZa.OperationCompleted ? progressTransfer.Maximum : 0;
            if (FormBravaZa.OperationCompleted)
            {
                ShowStatus(GenericUtility.RM.GetString("steps.StepDataTransfer.msg.done"));
            }
            else
            {
                if (error == null)
                {
                    // Without an exception message, the string from ErrorCodeToStr is used as a
                    // resource key, so the user sees the translated text for the code.
                    error = GenericUtility.RM.GetString(BtESUProtocolFactory.GetInstance().ErrorCodeToStr(result));
                }
                ShowStatus(GenericUtility.RM.GetString("steps.StepDataTransfer.msg.error", error));
            }
            // The flag is cleared only after the status is shown, which lets the wizard enable its
            // buttons again.
            WizardParametersManager.GetInstance().SetRunning(false);
        }

        private delegate void ShowStatusCallBack(string text);

        private void ShowStatus(string text)
        {
            if (InvokeRequired)
            {
                // The worker thread calls this for each file, and Invoke blocks until the label is
                // updated.
                Invoke(new ShowStatusCallBack(ShowStatus), text);
            }
            else
            {
                labelStatus.Text = text;
            }
        }

        /// <summary>
        /// Connects, reads the device info that every operation returns, runs the operation and
        /// releases the connection. Returns the first error code, or NO_ERROR.
        /// </summary>
        private int Transfer(ProtocolHelper protocol)
        {
            int result;
            // Serial and Ethernet have their own cases. Every other value, USB included, goes to
            // OpenUSB.
            switch (WizardParameter.ConnType)
            {
                case SupportedProtocol.Serial:
                    result = protocol.OpenSerial(WizardParameter.SerialPortName, WizardParameter.StartPort, WizardParameter.EndPort);
                    break;
                case SupportedProtocol.Ethernet:
                    result = protocol.OpenEthernet(WizardParameter.IPAddress, WizardParameter.PasswordOpen);
                    break;
                default:
                    result = protocol.OpenUSB(WizardParameter.USBDevice);
                    break;
            }
            try
            {
                // Device info is read only when the open succeeded. A failed open returns its code
                // at the next line, and the finally still calls Close.
                if (result == (int)ErrorCodes.NO_ERROR) result = ReadDeviceInfo(protocol);
                if (result != (int)ErrorCodes.NO_ERROR) return result;
                if (WizardParameter.MultiDeviceFileList.Count == 0)
                {
                    // An empty list gets one entry so that index 0 exists. Only that first entry
                    // is ever used here.
                    WizardParameter.MultiDeviceFileList.Add(new MultiDeviceInfo(0));
                }
                MultiDeviceInfo device = WizardParameter.MultiDeviceFileList[0];
                switch (WizardParameter.OperType)
                {
                    case OperationType.UploadConf:
                        return Upload(protocol, device);
                    case OperationType.DownloadConfiguration:
                        return Download(protocol, device);
                    case OperationType.FirmwareUpdate:
                        ShowStatus(GenericUtility.RM.GetString("steps.StepDataTransfer.msg.sending", Path.GetFileName(WizardParameter.FirmwareFilePath)));
                        result = protocol.UpdateFirmware(WizardParameter.FirmwareFilePath, WizardParameter.FirmwareFilePwd, WizardParameter.NoCheck);
                        // After a successful update, DevInfo is read again from the device, and
                        // that read's result becomes the step's result.
                        return result == (int)ErrorCodes.NO_ERROR ? ReadDeviceInfo(protocol) : result;
                    case OperationType.ExtraInfo:
                        List<BTFileInfo> extras;
                        result = protocol.GetExtrasInfo(out extras);
                        // The extras list is stored on the device entry even when GetExtrasInfo
                        // reports an error.
                        device.FileListRx = extras;
                        return result;
                }
                // Any other operation type does nothing beyond the device-info read, so the result
                // here is NO_ERROR.
                return result;
            }
            finally
            {
                protocol.Close();
            }
        }

        private int ReadDeviceInfo(ProtocolHelper protocol)
        {
            string fwVer, picVer, status, extraCorrupted;
            // DevInfo is replaced even when this call fails, using whatever values the out
            // parameters hold.
            int result = protocol.GetDeviceInfo(out fwVer, out picVer, out status, out extraCorrupted);
            DeviceInfo info = new DeviceInfo();
            info.FwVer = fwVer;
            info.PicVersion = picVer;
            info.Status = status;
            info.ExtraCorrupted = extraCorrupted;
            WizardParameter.DevInfo = info;
            return result;
        }

        /// <summary>
        /// Device to PC: each rx file by its rule, getFile bringing the file into ProjectTmpFolder
        /// (the conf as ZipConfFullPath) and getInfo only its Dir/ID/V/R/B. With no rx file the
        /// conf is received.
        /// </summary>
        private int Upload(ProtocolHelper protocol, MultiDeviceInfo device)
        {
            // With no rx list, one is reset on the entry. If that list is empty, the conf entry is
            // added so at least the conf is received.
            if (device.FileListRx == null) device.ResetRxFileList();
            if (device.FileListRx.Count == 0) device.SetCfgFileRxConf();
            List<BTFileInfo> held = null;
            int result = (int)ErrorCodes.NO_ERROR;
            foreach (BTFileInfo file in device.FileListRx)
            {
                // A Dir that is not a number throws FormatException here, and the worker reports
                // it as -1 with the exception's message.
                int dir = Int32.Parse(file.ExtraXmlInfo.Dir);
                if (dir == 0)
                {
                    // The conf entry is rewritten to describe the file as it lands at
                    // ZipConfFullPath, using the default password.
                    ShowStatus(GenericUtility.RM.GetString("steps.StepDataTransfer.msg.receiving", WizardParameter.ZipConfFileName));
                    file.IsExtra = false;
                    file.Folder = WizardParameter.ProjectTmpFolder;
                    file.Name = WizardParameter.ZipConfFileName;
                    file.Pwd = WizardParameter.DefaultPwd;
                    result = protocol.ReceiveFile(dir, WizardParameter.ZipConfFullPath);
                }
                else
                {
                    // The device's extras list is fetched once, on the first extra, and reused.
                    // For rx Dirs 0, 3 and 5, GetExtrasInfo runs only when Dir 3 is reached.
                    if (held == null && (result = protocol.GetExtrasInfo(out held)) != (int)ErrorCodes.NO_ERROR) return result;
                    // The match compares the Dir text exactly as stored, not its numeric value.
                    BTFileInfo extra = held.Find(f => f.ExtraXmlInfo.Dir == file.ExtraXmlInfo.Dir);
                    // If the device has no extra for a requested Dir, Upload stops with
                    // FILE_NOT_FOUND.
                    if (extra == null) return (int)ErrorCodes.FILE_NOT_FOUND;
                    file.IsExtra = true;
                    file.ExtraXmlInfo = extra.ExtraXmlInfo;
                    ExtraFileRule rule = device.XtrFilesRules == null ? null : device.XtrFilesRules.Find(r => r.Dir == dir);
                    // Only a rule with RxAction getInfo skips the download. A missing rule or any
                    // other action receives the file into ProjectTmpFolder under the device's name
                    // for it.
                    if (rule == null || rule.RxAction != ExtraFileRule.RxActionVal.getInfo)
                    {
                        ShowStatus(GenericUtility.RM.GetString("steps.StepDataTransfer.msg.receiving", extra.Name));
                        file.Folder = WizardParameter.ProjectTmpFolder;
                        file.Name = extra.Name;
                        result = protocol.ReceiveFile(dir, Path.Combine(file.Folder, file.Name));
                    }
                }
                // Upload stops at the first failure, so later files in the list are not touched.
                if (result != (int)ErrorCodes.NO_ERROR) return result;
            }
            return result;
        }

        /// <summary>
        /// PC to device: the conf and the extras that the rules select, each file sent recorded in
        /// FilesTransferList, then the device clock. With no tx file the conf (ZipConfFullPath) is
        /// sent; the obsolete double-list mode sends the restore and transfer lists whole.
        /// </summary>
        private int Download(ProtocolHelper protocol, MultiDeviceInfo device)
        {
            bool withRules = WizardParameter.ExtraManagementType == WizardParameter.ExtraManagementEnum.withRules;
            List<BTFileInfo> txFiles = new List<BTFileInfo>();
            // Rules mode takes the device entry's tx list. The other mode joins the restore list
            // and the transfer list in that order.
            if (withRules && device.FileListTx != null) txFiles.AddRange(device.FileListTx);
            if (!withRules && WizardParameter.RestoreCfgFiles != null) txFiles.AddRange(WizardParameter.RestoreCfgFiles);
            if (!withRules && WizardParameter.FilesTransferList != null) txFiles.AddRange(WizardParameter.FilesTransferList);
            // In rules mode with no tx file, the step falls back to the plain path: the default
            // conf is sent unconditionally and without an ID check.
            withRules = withRules && txFiles.Count > 0;
            if (txFiles.Count == 0)
            {
                txFiles.Add(new BTFileInfo(WizardParameter.ProjectTmpFolder, WizardParameter.ZipConfFileName, WizardParameter.DefaultPwd, false));
            }
            ExtraFilesRules rules = new ExtraFilesRules();
            rules.SetList(device.XtrFilesRules ?? new List<ExtraFileRule>());
            // The comma list is trimmed per item, so " 3, 5" gives "3" and "5". A null value gives
            // a list holding one empty string.
            List<string> corruptedDirs = (WizardParameter.DevInfo.ExtraCorrupted ?? "").Split(',').Select(d => d.Trim()).ToList();
            // Outside rules mode the conf is always sent, just as every listed file is.
            bool confToSend = !withRules || rules.IsConfToSend();

            List<int> dirsToSend = new List<int>();
            foreach (BTFileInfo file in txFiles)
            {
                int dir = DirOf(file);
                // In rules mode, Dir 0 is sent only if the rules call for the conf. An extra is
                // sent if its own rule selects it, or if it depends on the conf and the conf is
                // being sent.
                if (!withRules || (dir == 0 ? confToSend : rules.IsExtraToSend(dir) || (confToSend && rules.IsExtraConfDependent(dir))))
                {
                    dirsToSend.Add(dir);
                }
            }
            // A dir sent takes the dirs its rule lists along, and theirs in turn.
            for (int i = 0; i < dirsToSend.Count; i++)
            {
                foreach (int dependency in rules.GetDependecies(dirsToSend[i]))
                {
                    if (!dirsToSend.Contains(dependency)) dirsToSend.Add(dependency);
                }
            }

            // The old transfer list was already copied into txFiles, so replacing it is harmless.
            // Afterwards it holds only files that were actually sent, and on a failure only those
            // sent before it.
            WizardParameter.FilesTransferList = new List<BTFileInfo>();
            foreach (BTFileInfo file in txFiles)
            {
                int dir = DirOf(file);
                if (!dirsToSend.Contains(dir)) continue;
                ShowStatus(GenericUtility.RM.GetString("steps.StepDataTransfer.msg.sending", file.Name));
                // The ID check is requested only in rules mode, and the rules decide it per Dir
                // using the corrupted Dirs the device reported.
                int result = protocol.SendFile(Path.Combine(file.Folder, file.Name), dir, withRules && rules.RequiresIDCheck(dir, corruptedDirs));
                if (result != (int)ErrorCodes.NO_ERROR) return result;
                WizardParameter.FilesTransferList.Add(file);
            }
            // The device clock is set only after every file has been sent, and its result is the
            // step's result.
            return protocol.SetDateTime(WizardParameter.DeviceDateTime, WizardParameter.TimeZone);
        }

        /// <summary>The conf is Dir 0; an extra's Dir is read from the file when not known yet.</summary>
        private static int DirOf(BTFileInfo file)
        {
            if (!file.IsExtra) return 0;
            // The extra's XML info is built from the file itself and kept on it, so later calls
            // parse the stored Dir.
            if (file.ExtraXmlInfo == null) file.CreateExtraXMLFileInfo();
            return Int32.Parse(file.ExtraXmlInfo.Dir);
        }

        /// <summary>
        /// This is designer layout. The VisibleChanged wiring here is what starts the transfer when
        /// the step is shown.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupTransfer = new Janus.Windows.EditControls.UIGroupBox();
            this.labelDescrTransfer = new System.Windows.Forms.Label();
            this.progressTransfer = new System.Windows.Forms.ProgressBar();
            this.labelStatus = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.groupTransfer)).BeginInit();
            this.groupTransfer.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupTransfer
            // 
            this.groupTransfer.Controls.Add(this.labelDescrTransfer);
            this.groupTransfer.Controls.Add(this.progressTransfer);
            this.groupTransfer.Controls.Add(this.labelStatus);
            this.groupTransfer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupTransfer.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupTransfer.ForeColor = System.Drawing.SystemColors.Highlight;
            this.groupTransfer.Name = "groupTransfer";
            this.groupTransfer.Tag = "plugInForm/groupBox";
            this.groupTransfer.VisualStyle = Janus.Windows.UI.Dock.PanelVisualStyle.Office2003;
            // 
            // labelDescrTransfer
            // 
            this.labelDescrTransfer.ForeColor = System.Drawing.Color.Black;
            this.labelDescrTransfer.Location = new System.Drawing.Point(15, 21);
            this.labelDescrTransfer.Name = "labelDescrTransfer";
            this.labelDescrTransfer.Padding = new System.Windows.Forms.Padding(5);
            this.labelDescrTransfer.Size = new System.Drawing.Size(565, 73);
            this.labelDescrTransfer.Tag = "plugInForm/panelInfo";
            // 
            // progressTransfer
            // 
            this.progressTransfer.Location = new System.Drawing.Point(40, 141);
            this.progressTransfer.Name = "progressTransfer";
            this.progressTransfer.Size = new System.Drawing.Size(514, 22);
            // 
            // labelStatus
            // 
            this.labelStatus.ForeColor = System.Drawing.Color.Black;
            this.labelStatus.Location = new System.Drawing.Point(40, 175);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(514, 90);
            // 
            // StepDataTransfer
            // 
            this.Controls.Add(this.groupTransfer);
            this.Name = "StepDataTransfer";
            this.Size = new System.Drawing.Size(594, 297);
            this.VisibleChanged += new System.EventHandler(this.StepDataTransfer_VisibleChanged);
            ((System.ComponentModel.ISupportInitialize)(this.groupTransfer)).EndInit();
            this.groupTransfer.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private Janus.Windows.EditControls.UIGroupBox groupTransfer;
        private System.Windows.Forms.Label labelDescrTransfer;
        private System.Windows.Forms.ProgressBar progressTransfer;
        private System.Windows.Forms.Label labelStatus;
    }
}
