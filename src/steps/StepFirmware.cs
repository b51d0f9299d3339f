/*
 * A wizard step for choosing a firmware service-pack file, either typed into the edit box or
 * picked with the file dialog. Validate accepts only a non-blank path to an existing file and
 * stores it in WizardParameter.FirmwareFilePath. The info button is enabled only while the text
 * names an existing file. Clicking it queries the service pack on a worker thread, marks the
 * wizard as running and locks the inputs. It then reports the result, and every control update and
 * message box is marshalled back to the UI thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using calravia.BravaZa.service;
using calravia.BravaZa.utility;
using calravia.BravaZa.internationalization;
using calravia.BtESUProtocol;
using calravia.BravaZa.parameters;
using calravia.common.Exceptions;


namespace calravia.BravaZa.steps
{
    [ComVisible(false)]
    public partial class StepFirmware : UserControl,IStep,LocalizedObj
    {
        private StepManager sm = null;
        /// <summary>
        /// Fixed identifier that GetStepName reports for this step.
        /// </summary>
        private Step _stepName = Step.ServicePackSelection;
		private bool _isFirst = false;

        public StepFirmware(StepManager sm)
        {
    		this.sm = sm;
    		
    		InitializeComponent();
            
            Localize();

            
            // The control is not yet shown here; Initialize sets focus again each time the step
            // becomes visible.
            editBoxFileFW.Focus();

            if (GenericUtility.ThemeParser != null)
            {
                GenericUtility.ThemeParser.ApplyTheme(this);
            }
        }
        
		
		#region Interfaccia IStep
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
            _isFirst = isFirst;

            return _isFirst;
        }

        public bool IsLast()
        {
            return false;
        }
		#endregion
		

        private void StepFirmware_VisibleChanged(object sender, EventArgs e)
        {
			if (Visible) Initialize();
        }

        #region interfaccia Initializable
        public void Initialize()
        {
            this.editBoxFileFW.Focus();
        }
        #endregion

        /// <summary>
        /// chiamato allo spostamento indietro del wizard per eseguire operazioni di
        /// mantenimento stato dello step corrente.
        /// </summary>
        public void UnInit()
        {
        } 

        public bool Validate()
        {
            // Whitespace-only text counts as no selection and gets its own message before the
            // existence check.
            if (this.editBoxFileFW.Text.Trim().Equals(""))
            {
                MessageBox.Show(GenericUtility.RM.GetString(@"steps.StepFirmware.msg.noFileSel"), GenericUtility.RM.GetString(@"gen.msg.attention"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                return false; 
            }
            // The existence check and the stored path both use the text as typed, not trimmed.
            if (!File.Exists(this.editBoxFileFW.Text))
            {
                MessageBox.Show(GenericUtility.RM.GetString(@"steps.StepFirmware.msg.noFileExist"), GenericUtility.RM.GetString(@"gen.msg.attention"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                return false;  
            }
            
            // Written only when both checks pass; a failed validation leaves the previous value in
            // place.
            WizardParameter.FirmwareFilePath = this.editBoxFileFW.Text;
            return true;
        }

        #region Localized
        public void Localize()
        {
            this.groupMode.Text = GenericUtility.RM.GetString(@"steps.StepFirmware.caption");
            labelDescrMode.Text = GenericUtility.RM.GetString(@"steps.StepFirmware.info");

            //localizzazione boxDialog
            openFile.Title = GenericUtility.RM.GetString(@"steps.StepFirmware.fileSearch");
            // The filter comes from resources, so the localized string must follow OpenFileDialog
            // filter syntax or the dialog will reject it.
            this.openFile.Filter = GenericUtility.RM.GetString(@"steps.StepFirmware.extension");

            this.uiButtonSearchFile.Text = GenericUtility.RM.GetString(@"steps.StepFirmware.search");
            this.uiButtonSpInfo.Text = GenericUtility.RM.GetString(@"steps.StepFirmware.spInfo");
        }
        #endregion

        private void uiButtonSearchFile_Click(object sender, EventArgs e)
        {
            openFile.CheckFileExists = true;
            openFile.CheckPathExists = true;
            // With AddExtension on, a name typed in the dialog without an extension gets ".fwz"
            // appended.
            openFile.DefaultExt = "fwz";
            openFile.AddExtension = true;
            if (openFile.ShowDialog(this) == DialogResult.OK)
            {
                // Setting Text raises TextChanged, which re-evaluates whether the info button is
                // enabled.
                editBoxFileFW.Text = openFile.FileName;
            }
        }

        private void uiButtonSpInfo_Click(object sender, EventArgs e)
        {
            // The service-pack query runs off the UI thread. All control updates and message boxes
            // go through the Invoke wrappers below, and the path is read here, on the UI thread.
            string spFile = editBoxFileFW.Text;
            // Runs on the worker thread, so it touches controls only through UpdateUI and
            // SafeMessageBox.
            ThreadStart go = delegate
            {
                try
                {
                    // Set before any work; the finally block clears it on both success and
                    // failure.
                    WizardParametersManager.GetInstance().SetRunning(true);
                    // Disables the edit box and both buttons and shows the wait cursor until the
                    // query finishes.
                    UpdateUI(false);
                    ServicePackInfo spInfo = BtESUProtocolFactory.GetInstance().GetSPInfo(spFile, WizardParameter.FirmwareFilePwd, WizardParameter.NoCheck);
                    // Any code other than NO_ERROR is raised as a BTException, so protocol errors
                    // reach the same catch as other exceptions.
                    if (spInfo.ErrorCode != BtESUProtocol.ErrorCodes.NO_ERROR)
                    {
                        throw new BTException((int)spInfo.ErrorCode);
                    }
                    UpdateUI(true);

                    if(spInfo != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        // Each line fills one localized template with a single field of the
                        // result.
                        sb.AppendLine(GenericUtility.RM.GetString("steps.StepFirmware.spInfo.fields.updateMode", spInfo.UpdateType));
                        sb.AppendLine(GenericUtility.RM.GetString("steps.StepFirmware.spInfo.fields.version", spInfo.FrwVersion));
                        sb.AppendLine(GenericUtility.RM.GetString("steps.StepFirmware.spInfo.fields.kVersion", spInfo.KernelVersion));
                        sb.AppendLine(GenericUtility.RM.GetString("steps.StepFirmware.spInfo.fields.lVersion", spInfo.EtlinuxVersion));
                        SafeMessageBox(sb.ToString(), GenericUtility.RM.GetString(@"steps.StepFirmware.spInfo.MsgBoxTitle"), MessageBoxIcon.Asterisk);
                    }
                }
                catch (Exception ex)
                {
                    UpdateUI(true);
                    string msgError = string.Empty;
                    string msgDetails = ex.Message;
                    if (ex is BTException)
                    {
                        // For protocol errors, the code is turned into a resource key and
                        // localized; other exceptions show their Message text.
                        msgDetails = GenericUtility.RM.GetString(BtESUProtocolFactory.GetInstance().ErrorCodeToStr((ex as BTException).ErrorCode));
                    }
                    msgError = GenericUtility.RM.GetString("steps.StepFirmware.spInfo.error", msgDetails);
                    SafeMessageBox(msgError, GenericUtility.RM.GetString(@"gen.msg.error"), MessageBoxIcon.Error);
                }
                finally
                {
                    // Restores the controls again and clears the running flag after the success
                    // path or the error box.
                    UpdateUI(true);
                    WizardParametersManager.GetInstance().SetRunning(false);
                }
            };

            // A default Thread is a foreground thread, so the process stays alive until the query
            // ends.
            Thread worker = new Thread(go);
            worker.Start();
        }

        private delegate void SafeUpdateUI(object arg);
        /// <summary>
        /// Takes object so it matches SafeUpdateUI; the argument must be a bool or the cast fails.
        /// </summary>
        private void UpdateUI(object arg)
        {
            if (this.InvokeRequired)
            {
                SafeUpdateUI dlg = new SafeUpdateUI(UpdateUI);
                // Invoke is synchronous, so the worker waits until the UI thread has applied the
                // change.
                this.Invoke(dlg, arg);
            }
            else
            {
                bool enableState = (bool)arg;

                this.editBoxFileFW.Enabled = enableState;
                this.uiButtonSearchFile.Enabled = enableState;
                // When controls are re-enabled, the info button comes back only if the current
                // text still names an existing file.
                this.uiButtonSpInfo.Enabled = enableState && File.Exists(this.editBoxFileFW.Text);
                if (enableState)
                {
                    this.Cursor = Cursors.Default;
                }
                else
                {
                    this.Cursor = Cursors.WaitCursor;
                }
            }
        }

        private delegate void SafeMessageBoxCallBack(string msg, string title, MessageBoxIcon icon);
        private void SafeMessageBox(string msg, string title, MessageBoxIcon icon)
        {
            if (this.InvokeRequired)
            {
                SafeMessageBoxCallBack dlg = new SafeMessageBoxCallBack(SafeMessageBox);
                // Invoke blocks the worker until the user closes the box, so the finally block
                // runs only after that.
                this.Invoke(dlg, msg, title, icon);
            }
            else
            {
                MessageBox.Show(this, msg, title, MessageBoxButtons.OK, icon);
            }
        }

        private void editBoxFileFW_Click(object sender, EventArgs e)
        {

        }

        private void editBoxFileFW_TextChanged(object sender, EventArgs e)
        {
           // Checked on every text change; File.Exists returns false for empty or malformed paths
           // rather than throwing.
           this.uiButtonSpInfo.Enabled = File.Exists(this.editBoxFileFW.Text);
        }
    }
}
