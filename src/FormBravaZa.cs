/*
 * Builds the wizard window. The constructors copy every argument into the static WizardParameter
 * store and pass most of them to BtESUProtocolFactory.Init. StepManager's steps are then docked
 * into one panel, and StepManager's first step is shown. Back and Next move StepManager and show
 * its current step, while Next on the last step and Cancel end the dialog through DialogResult.
 * The buttons follow WizardParametersManager's running flag, which is re-read on each status
 * change it reports. The protocol's resource-closing events are marshalled onto the window's
 * thread to show and close a WaitForm, and every subscription and the protocol itself are released
 * when the window closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using calravia.common.utils;
using calravia.BravaZa.internationalization;
using calravia.BravaZa.parameters;
using calravia.BravaZa.service;
using calravia.BravaZa.steps;
using calravia.BravaZa.utility;

namespace calravia.BravaZa
{
    /// <summary>
    /// The wizard window: one panel that shows StepManager's current step, with Back, Next and
    /// Cancel. The constructors copy their arguments into WizardParameter and start the protocol.
    /// </summary>
    [ComVisible(false)]
    public class FormBravaZa : Form, LocalizedObj
    {
        /// <summary>Set by the transfer step when the operation ends well.</summary>
        public static bool OperationCompleted = false;

        /// <summary>
        /// Owns the step controls and decides which one is current; Back and Next only ask it to
        /// move and then show the result.
        /// </summary>
        private StepManager _stepManager;
        /// <summary>
        /// Holds the wait window between ResourceClosingStart and ResourceClosingEnd, and is null
        /// at any other time.
        /// </summary>
        private WaitForm _waitForm;
        private Panel panelSteps;
        private Button buttonBack;
        private Button buttonNext;
        private Button buttonCancel;

        public FormBravaZa(string caption, OperationType operation, SupportedProtocol defaultAllowedProtocols, string language,
            string projectTmpFolder, string projectTmpFrwFolder, string managedFirmwareVersion, string confPwd, string zipFrwPassword,
            string deviceID, string deviceCodeEthOpen, string deviceCodeUSB, string ftp_user_uploadCfg, string ftp_pwd_uploadCfg,
            string ftp_user_downloadCfg, string ftp_pwd_downloadCfg, string ftp_user_updateFw, string ftp_pwd_updateFw,
            string ftp_user_ConfRecovery, string ftp_pwd_ConfRecovery, string ftp_user_UpdateRecovery, string ftp_pwd_UpdateRecovery,
            string zipConfFileName, string logFolder, short logLevel, int usbSerialTransferResultTimeoutFactor,
            int usbSerialDefaultReadTimeout, int usbSerialTxDelay, int serialOpenPortRetry, int serialOpenPortDelayOnRetry,
            string fuso, int noCheckMode, List<MultiDeviceInfo> multiDeviceFileList, string[] usbVidsPids, int[] customChecks)
        {
            // The flag is static, so a value left by an earlier wizard run in the same process
            // would otherwise still read as success.
            OperationCompleted = false;
            WizardParameter.OperType = operation;
            WizardParameter.DefaultAllowedProtocols = defaultAllowedProtocols;
            WizardParameter.Language = language;
            WizardParameter.ProjectTmpFolder = projectTmpFolder;
            WizardParameter.ProjectTmpFrwFolder = projectTmpFrwFolder;
            WizardParameter.ManagedFirmwareVersion = managedFirmwareVersion;
            WizardParameter.DefaultPwd = confPwd;
            WizardParameter.FirmwareFilePwd = zipFrwPassword;
            WizardParameter.DeviceID = deviceID;
            WizardParameter.DeviceCodeEthOpen = deviceCodeEthOpen;
            WizardParameter.DeviceCodeUSB = deviceCodeUSB;
            WizardParameter.Ftp_user_uploadCfg = ftp_user_uploadCfg;
            WizardParameter.Ftp_pwd_uploadCfg = ftp_pwd_uploadCfg;
            WizardParameter.Ftp_user_downloadCfg = ftp_user_downloadCfg;
            WizardParameter.Ftp_pwd_downloadCfg = ftp_pwd_downloadCfg;
            WizardParameter.Ftp_user_updateFw = ftp_user_updateFw;
            WizardParameter.Ftp_pwd_updateFw = ftp_pwd_updateFw;
            WizardParameter.Ftp_user_ConfRecovery = ftp_user_ConfRecovery;
            WizardParameter.Ftp_pwd_ConfRecovery = ftp_pwd_ConfRecovery;
            WizardParameter.Ftp_user_UpdateRecovery = ftp_user_UpdateRecovery;
            WizardParameter.Ftp_pwd_UpdateRecovery = ftp_pwd_UpdateRecovery;
            WizardParameter.ZipConfFileName = zipConfFileName;
            // For example, projectTmpFolder "C:\tmp" and zipConfFileName "conf.zip" give
            // "C:\tmp\conf.zip". Path.Combine returns zipConfFileName unchanged if it is already a
            // rooted path.
            WizardParameter.ZipConfFullPath = Path.Combine(projectTmpFolder, zipConfFileName);
            WizardParameter.LogFolder = logFolder;
            WizardParameter.LogLevel = logLevel;
            WizardParameter.UsbSerialTransferResultTimeoutFactor = usbSerialTransferResultTimeoutFactor;
            WizardParameter.UsbSerialDefaultReadTimeout = usbSerialDefaultReadTimeout;
            WizardParameter.UsbSerialTxDelay = usbSerialTxDelay;
            WizardParameter.SerialOpenPortRetry = serialOpenPortRetry;
            WizardParameter.SerialOpenPortDelayOnRetry = serialOpenPortDelayOnRetry;
            WizardParameter.TimeZone = fuso;
            WizardParameter.NoCheck = noCheckMode;
            WizardParameter.MultiDeviceFileList = multiDeviceFileList;
            WizardParameter.UsbVidsPids = usbVidsPids;
            WizardParameter.CustomChecks = customChecks;

            // The factory receives its own copy of these values. zipFrwPassword and deviceID reach
            // only WizardParameter, not the factory.
            BtESUProtocolFactory.Init(projectTmpFolder, projectTmpFrwFolder, managedFirmwareVersion, confPwd, deviceCodeEthOpen,
                deviceCodeUSB, ftp_user_uploadCfg, ftp_pwd_uploadCfg, ftp_user_downloadCfg, ftp_pwd_downloadCfg, ftp_user_updateFw,
                ftp_pwd_updateFw, ftp_user_ConfRecovery, ftp_pwd_ConfRecovery, ftp_user_UpdateRecovery, ftp_pwd_UpdateRecovery,
                logFolder, logLevel, usbSerialTransferResultTimeoutFactor, usbSerialDefaultReadTimeout, usbSerialTxDelay,
                serialOpenPortRetry, serialOpenPortDelayOnRetry, usbVidsPids);

            // The controls must exist before the caption is set and before Localize writes the
            // button texts.
            InitializeComponent();
            Text = caption;
            Localize();
            // These are static events, and they keep a reference to this window until OnFormClosed
            // removes the handlers.
            BtESUProtocolFactory.ResourceClosingStart += BtESUProtocolFactory_ResourceClosingStart;
            BtESUProtocolFactory.ResourceClosingEnd += BtESUProtocolFactory_ResourceClosingEnd;
            WizardParametersManager.GetInstance().OperationStatusChanged += FormBravaZa_OperationStatusChanged;

            _stepManager = new StepManager();
            // All the steps live in the panel at once, each filling it. Which one the user sees
            // depends on its Visible state.
            foreach (Control step in _stepManager.StepList)
            {
                step.Dock = DockStyle.Fill;
                panelSteps.Controls.Add(step);
            }
            // Starting from Step.Init, StepManager.Next chooses the first real step to show.
            WizardParameter.CurrentStep = Step.Init;
            _stepManager.Next();
            ShowCurrentStep();
        }

        /// <summary>
        /// The obsolete argument list: the folders are relative to appWorkingFolder, the serial
        /// retries keep their defaults, and the two file lists are the restore and transfer lists.
        /// </summary>
        [Obsolete]
        public FormBravaZa(string caption, OperationType operation, SupportedProtocol defaultAllowedProtocols, string language,
            string appWorkingFolder, string projectTmpFolder, string projectTmpFrwFolder, string managedFirmwareVersion, string confPwd,
            string zipFrwPassword, string deviceID, string deviceCodeEthOpen, string deviceCodeUSB, List<BTFileInfo> restoreCfgFiles,
            string ftp_user_uploadCfg, string ftp_pwd_uploadCfg, string ftp_user_downloadCfg, string ftp_pwd_downloadCfg,
            string ftp_user_updateFw, string ftp_pwd_updateFw, string ftp_user_ConfRecovery, string ftp_pwd_ConfRecovery,
            string ftp_user_UpdateRecovery, string ftp_pwd_UpdateRecovery, string zipConfFileName, string logFolder, short logLevel,
            int usbSerialTransferResultTimeoutFactor, int usbSerialDefaultReadTimeout, int usbSerialTxDelay, string fuso,
            int noCheckMode, List<BTFileInfo> extraFileList, string[] usbVidsPids, int[] customChecks)
            : this(caption, operation, defaultAllowedProtocols, language, Path.Combine(appWorkingFolder, projectTmpFolder),
                Path.Combine(appWorkingFolder, projectTmpFrwFolder), managedFirmwareVersion, confPwd, zipFrwPassword, deviceID,
                deviceCodeEthOpen, deviceCodeUSB, ftp_user_uploadCfg, ftp_pwd_uploadCfg, ftp_user_downloadCfg, ftp_pwd_downloadCfg,
                ftp_user_updateFw, ftp_pwd_updateFw, ftp_user_ConfRecovery, ftp_pwd_ConfRecovery, ftp_user_UpdateRecovery,
                ftp_pwd_UpdateRecovery, zipConfFileName, logFolder, logLevel, usbSerialTransferResultTimeoutFactor,
                usbSerialDefaultReadTimeout, usbSerialTxDelay, WizardParameter.SerialOpenPortRetry,
                WizardParameter.SerialOpenPortDelayOnRetry, fuso, noCheckMode, new List<MultiDeviceInfo>(), usbVidsPids, customChecks)
        {
            // This body runs after the chained constructor has finished, so the first step has
            // already been shown by the time these two lists are set. The serial retry values
            // passed above are read from WizardParameter before the chained constructor assigns
            // them, so they keep their current values.
            WizardParameter.RestoreCfgFiles = restoreCfgFiles;
            WizardParameter.FilesTransferList = extraFileList;
        }

        /// <summary>Releases the protocol and what it holds open.</summary>
        public void UninitBtESUProtocol()
        {
            BtESUProtocolFactory.DisposeInstance();
        }

        /// <summary>
        /// Next's text is not set here because UpdateButtons picks "next" or "finish" each time a
        /// step is shown.
        /// </summary>
        public void Localize()
        {
            buttonBack.Text = GenericUtility.RM.GetString("gen.btn.back");
            buttonCancel.Text = GenericUtility.RM.GetString("gen.btn.cancel");
        }

        /// <summary>Shows the step StepManager moved to and sets the buttons for it.</summary>
        private void ShowCurrentStep()
        {
            // Visible is set before UpdateButtons runs. In a window that is already shown, a step
            // whose VisibleChanged handler raises the running flag, as StepDataTransfer does,
            // therefore already counts as running when the buttons are set.
            _stepManager.CurrentStep.Visible = true;
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            // While an operation runs, all three buttons are disabled. Back also stays off on the
            // step StepManager marks as first.
            bool running = WizardParametersManager.GetInstance().IsRunning();
            IStep step = _stepManager.CurrentIStep;
            buttonBack.Enabled = !running && !step.IsFirst();
            buttonNext.Enabled = !running;
            buttonCancel.Enabled = !running;
            buttonNext.Text = GenericUtility.RM.GetString(step.IsLast() ? "gen.btn.finish" : "gen.btn.next");
        }

        private void buttonBack_Click(object sender, EventArgs e)
        {
            _stepManager.Prev();
            ShowCurrentStep();
        }

        private void buttonNext_Click(object sender, EventArgs e)
        {
            // On the last step, Next becomes Finish: setting DialogResult ends a modal dialog with
            // OK instead of moving on.
            if (_stepManager.CurrentIStep.IsLast())
            {
                DialogResult = DialogResult.OK;
                return;
            }
            _stepManager.Next();
            ShowCurrentStep();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // This ends a modal dialog with Cancel. FormClosing can still refuse the close while
            // an operation runs.
            DialogResult = DialogResult.Cancel;
        }

        private void FormBravaZa_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A transfer still running needs the window that shows its outcome.
            e.Cancel = WizardParametersManager.GetInstance().IsRunning();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The handlers are removed before the protocol is released, so nothing raised during
            // the release reaches a window that is closing.
            BtESUProtocolFactory.ResourceClosingStart -= BtESUProtocolFactory_ResourceClosingStart;
            BtESUProtocolFactory.ResourceClosingEnd -= BtESUProtocolFactory_ResourceClosingEnd;
            WizardParametersManager.GetInstance().OperationStatusChanged -= FormBravaZa_OperationStatusChanged;
            UninitBtESUProtocol();
            // The step manager is disposed last, after the protocol it may depend on is gone.
            _stepManager.Dispose();
            base.OnFormClosed(e);
        }

        /// <summary>Runs an action on the window's thread; the protocol raises its events on others.</summary>
        private void OnWindowThread(MethodInvoker action)
        {
            // BeginInvoke needs a window handle, so events that arrive before the handle exists or
            // after disposal are dropped.
            if (IsDisposed || !IsHandleCreated) return;
            // BeginInvoke queues the action and returns at once, so the protocol's thread never
            // waits for the window's thread.
            if (InvokeRequired) BeginInvoke(action);
            else action();
        }

        private void FormBravaZa_OperationStatusChanged(OperationStatus status)
        {
            // The buttons are recomputed from the running flag itself rather than from the status
            // that was passed in.
            OnWindowThread(UpdateButtons);
        }

        private void BtESUProtocolFactory_ResourceClosingStart(object arg)
        {
            OnWindowThread(delegate
            {
                // The wait window is owned by this form and stays modeless, so the form's thread
                // keeps running. Refresh paints it immediately instead of waiting for the next
                // paint message.
                _waitForm = new WaitForm(this);
                _waitForm.Show(this);
                _waitForm.Refresh();
            });
        }

        private void BtESUProtocolFactory_ResourceClosingEnd(object arg)
        {
            OnWindowThread(delegate
            {
                // The null check covers an End with no matching Start, including a Start that was
                // dropped because the form had no handle.
                if (_waitForm != null) _waitForm.Close();
                _waitForm = null;
            });
        }

        /// <summary>
        /// This is designer layout. The 594 by 297 panel matches the size each step control sets
        /// for itself, and FormClosing is wired here to the running check.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelSteps = new System.Windows.Forms.Panel();
            this.buttonBack = new System.Windows.Forms.Button();
            this.buttonNext = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // panelSteps
            // 
            this.panelSteps.Location = new System.Drawing.Point(8, 8);
            this.panelSteps.Name = "panelSteps";
            this.panelSteps.Size = new System.Drawing.Size(594, 297);
            this.panelSteps.TabIndex = 0;
            // 
            // buttonBack
            // 
            this.buttonBack.Location = new System.Drawing.Point(340, 314);
            this.buttonBack.Name = "buttonBack";
            this.buttonBack.Size = new System.Drawing.Size(84, 26);
            this.buttonBack.TabIndex = 1;
            this.buttonBack.Click += new System.EventHandler(this.buttonBack_Click);
            // 
            // buttonNext
            // 
            this.buttonNext.Location = new System.Drawing.Point(429, 314);
            this.buttonNext.Name = "buttonNext";
            this.buttonNext.Size = new System.Drawing.Size(84, 26);
            this.buttonNext.TabIndex = 2;
            this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(518, 314);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(84, 26);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // FormBravaZa
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(610, 348);
            this.Controls.Add(this.panelSteps);
            this.Controls.Add(this.buttonBack);
            this.Controls.Add(this.buttonNext);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormBravaZa";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormBravaZa_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
