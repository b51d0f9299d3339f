/*
 * Shows the wizard step where the user picks one of six operations with radio buttons, and turns
 * that choice into the operation the wizard will run. The constructor builds the controls,
 * replaces their texts with resource strings and applies the theme. Validate sets
 * parameters.WizardParameter.OperType from the checked button. For the two extra modes it also
 * changes the transfer rules of every device in the shared MultiDeviceFileList. IsFirst, SetFirst,
 * IsLast and GetStepName answer the step manager's position queries.
 */
using System;
using System.Windows.Forms;

namespace calravia.BravaZa.steps
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class StepOperation : UserControl, IStep, calravia.BravaZa.internationalization.LocalizedObj
    {
        private calravia.BravaZa.service.StepManager sm;
        /// <summary>
        /// Stays false until SetFirst is called; this class never sets it itself.
        /// </summary>
        private bool _isFirst;
        /// <summary>
        /// Fixed identity of this step, returned by GetStepName.
        /// </summary>
        private Step _stepName = Step.Operation;

        /// <summary>
        /// Class constructor
        /// </summary>
        public StepOperation(calravia.BravaZa.service.StepManager sm)
        {
            this.sm = sm;
            // Must run before Localize, which writes the Text of the controls created here.
            InitializeComponent();
            this.Localize();
            this.Initialize();
            // Theming is optional: with no ThemeParser the designer's look is kept; applied last
            // so it reaches every control already built.
            if (utility.GenericUtility.ThemeParser != null)
            {
                utility.GenericUtility.ThemeParser.ApplyTheme(this);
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
            _isFirst = isFirst;
            // Returns the value just stored, not the previous one.
            return _isFirst;
        }

        public bool IsLast()
        {
            // This step is never reported as the last one.
            return false;
        }

        public void UnInit()
        {
        }

        /// <summary>
        /// Wired to VisibleChanged in InitializeComponent; reruns Initialize each time the step is
        /// shown, never when it is hidden.
        /// </summary>
        private void StepOperation_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
                Initialize();
        }

        public void Initialize()
        {
        }

        public bool Validate()
        {
            #region Operation validation
            // With no button checked the operation is reset to Undefined and false keeps the
            // wizard on this step.
            if (!rdUpload.Checked && !rdDownload.Checked && !rdFirmware.Checked && !rdInfo.Checked && !rdDownExtra.Checked && !rdDownConfExtra.Checked)
            {
                parameters.WizardParameter.OperType = parameters.OperationType.Undefined;
                MessageBox.Show(utility.GenericUtility.RM.GetString("steps.StepOperation.msg.opNotSel")
                    , utility.GenericUtility.RM.GetString("gen.msg.attention")
                    , MessageBoxButtons.OK
                    , MessageBoxIcon.Exclamation);
                return false;
            }

            // The first checked button in this order wins; the final else covers both extra
            // buttons, which the guard above has already ensured.
            if (rdUpload.Checked)
            {
                parameters.WizardParameter.OperType = parameters.OperationType.UploadConf;
            }
            else if (rdDownload.Checked)
            {
                parameters.WizardParameter.OperType = parameters.OperationType.DownloadConfiguration;
            }
            else if (rdFirmware.Checked)
            {
                parameters.WizardParameter.OperType = parameters.OperationType.FirmwareUpdate;
            }
            else if (rdInfo.Checked)
            {
                parameters.WizardParameter.OperType = parameters.OperationType.DeviceInfo;
            }
            else
            {
                // Extra and Config + Extra are downloads that send every extra; the conf goes with
                // the second only.
                parameters.WizardParameter.OperType = parameters.OperationType.DownloadConfiguration;
                // Every existing rule of each device is forced to send, then a rule for Dir 0 is
                // added, the Dir the conf file carries, so Extra only gets noAction and Config +
                // Extra gets sendAndReceive.
                foreach (MultiDeviceInfo device in parameters.WizardParameter.MultiDeviceFileList)
                {
                    if (device.XtrFilesRules != null) device.XtrFilesRules.ForEach(r => r.ForceSend());
                    device.AddRuleTx(0, rdDownConfExtra.Checked ? parameters.ExtraFileRule.TxActionVal.sendAndReceive : parameters.ExtraFileRule.TxActionVal.noAction, false);
                }
            }
            #endregion

            // True lets the wizard leave this step with OperType set.
            return true;
        }

        /// <summary>
        /// Replaces the designer's "$"-prefixed placeholder texts with strings from the resource
        /// manager RM.
        /// </summary>
        public void Localize()
        {
            groupMode.Text = utility.GenericUtility.RM.GetString("steps.StepOperation.caption");
            labelDescrMode.Text = utility.GenericUtility.RM.GetString("steps.StepOperation.info");
            rdDownload.Text = utility.GenericUtility.RM.GetString("steps.StepOperation.down");
            rdUpload.Text = utility.GenericUtility.RM.GetString("steps.StepOperation.up");
            rdFirmware.Text = utility.GenericUtility.RM.GetString("steps.StepOperation.fw");
            rdInfo.Text = utility.GenericUtility.RM.GetString("steps.StepOperation.devInfo");
            rdDownExtra.Text = utility.GenericUtility.RM.GetString("steps.StepOperation.extra");
            rdDownConfExtra.Text = utility.GenericUtility.RM.GetString("steps.StepOperation.confExtra");
        }
    }

    #region Designer part
    partial class StepOperation
    {
        /// <summary> 
        /// Clean the resources that the processing is being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be eliminated; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only managed resources are released when disposing is true; base.Dispose always
            // runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StepOperation));
            this.groupMode = new Janus.Windows.EditControls.UIGroupBox();
            this.rdDownExtra = new System.Windows.Forms.RadioButton();
            this.rdDownConfExtra = new System.Windows.Forms.RadioButton();
            this.rdInfo = new System.Windows.Forms.RadioButton();
            this.rdFirmware = new System.Windows.Forms.RadioButton();
            this.rdUpload = new System.Windows.Forms.RadioButton();
            this.rdDownload = new System.Windows.Forms.RadioButton();
            this.panel = new System.Windows.Forms.Panel();
            this.labelDescrMode = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.groupMode)).BeginInit();
            this.groupMode.SuspendLayout();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupMode
            // 
            this.groupMode.Controls.Add(this.rdDownExtra);
            this.groupMode.Controls.Add(this.rdDownConfExtra);
            this.groupMode.Controls.Add(this.rdInfo);
            this.groupMode.Controls.Add(this.rdFirmware);
            this.groupMode.Controls.Add(this.rdUpload);
            this.groupMode.Controls.Add(this.rdDownload);
            this.groupMode.Controls.Add(this.panel);
            this.groupMode.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupMode.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupMode.ForeColor = System.Drawing.SystemColors.Highlight;
            this.groupMode.Location = new System.Drawing.Point(0, 0);
            this.groupMode.Name = "groupMode";
            this.groupMode.Size = new System.Drawing.Size(480, 239);
            this.groupMode.TabIndex = 10;
            this.groupMode.Tag = "plugInForm/groupBox";
            this.groupMode.Text = "$Scelta Operazione";
            this.groupMode.VisualStyle = Janus.Windows.UI.Dock.PanelVisualStyle.Office2007;
            // 
            // rdDownExtra
            // 
            this.rdDownExtra.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
            this.rdDownExtra.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rdDownExtra.Image = ((System.Drawing.Image)(resources.GetObject("rdDownExtra.Image")));
            this.rdDownExtra.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.rdDownExtra.Location = new System.Drawing.Point(308, 110);
            this.rdDownExtra.Margin = new System.Windows.Forms.Padding(60, 3, 3, 3);
            this.rdDownExtra.Name = "rdDownExtra";
            this.rdDownExtra.Size = new System.Drawing.Size(152, 43);
            this.rdDownExtra.TabIndex = 13;
            this.rdDownExtra.Text = "$Extra";
            this.rdDownExtra.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdDownExtra.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.rdDownExtra.UseVisualStyleBackColor = true;
            // 
            // rdDownConfExtra
            // 
            this.rdDownConfExtra.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
            this.rdDownConfExtra.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rdDownConfExtra.Image = ((System.Drawing.Image)(resources.GetObject("rdDownConfExtra.Image")));
            this.rdDownConfExtra.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.rdDownConfExtra.Location = new System.Drawing.Point(308, 158);
            this.rdDownConfExtra.Margin = new System.Windows.Forms.Padding(60, 3, 3, 3);
            this.rdDownConfExtra.Name = "rdDownConfExtra";
            this.rdDownConfExtra.Size = new System.Drawing.Size(158, 52);
            this.rdDownConfExtra.TabIndex = 12;
            this.rdDownConfExtra.Text = "$Config + Extra";
            this.rdDownConfExtra.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdDownConfExtra.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.rdDownConfExtra.UseVisualStyleBackColor = true;
            // 
            // rdInfo
            // 
            this.rdInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
            this.rdInfo.Checked = true;
            this.rdInfo.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rdInfo.Image = ((System.Drawing.Image)(resources.GetObject("rdInfo.Image")));
            this.rdInfo.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.rdInfo.Location = new System.Drawing.Point(161, 110);
            this.rdInfo.Margin = new System.Windows.Forms.Padding(60, 3, 3, 3);
            this.rdInfo.Name = "rdInfo";
            this.rdInfo.Size = new System.Drawing.Size(142, 43);
            this.rdInfo.TabIndex = 11;
            this.rdInfo.TabStop = true;
            this.rdInfo.Text = "$Info";
            this.rdInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdInfo.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.rdInfo.UseVisualStyleBackColor = true;
            // 
            // rdFirmware
            // 
            this.rdFirmware.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
            this.rdFirmware.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rdFirmware.Image = ((System.Drawing.Image)(resources.GetObject("rdFirmware.Image")));
            this.rdFirmware.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.rdFirmware.Location = new System.Drawing.Point(161, 162);
            this.rdFirmware.Margin = new System.Windows.Forms.Padding(60, 3, 3, 3);
            this.rdFirmware.Name = "rdFirmware";
            this.rdFirmware.Size = new System.Drawing.Size(141, 43);
            this.rdFirmware.TabIndex = 10;
            this.rdFirmware.Text = "$ServicePackSelection";
            this.rdFirmware.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdFirmware.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.rdFirmware.UseVisualStyleBackColor = true;
            // 
            // rdUpload
            // 
            this.rdUpload.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
            this.rdUpload.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rdUpload.Image = ((System.Drawing.Image)(resources.GetObject("rdUpload.Image")));
            this.rdUpload.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.rdUpload.Location = new System.Drawing.Point(16, 162);
            this.rdUpload.Margin = new System.Windows.Forms.Padding(60, 3, 3, 3);
            this.rdUpload.Name = "rdUpload";
            this.rdUpload.Size = new System.Drawing.Size(148, 43);
            this.rdUpload.TabIndex = 9;
            this.rdUpload.Text = "$Upload";
            this.rdUpload.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdUpload.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.rdUpload.UseVisualStyleBackColor = true;
            // 
            // rdDownload
            // 
            this.rdDownload.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
            this.rdDownload.Checked = true;
            this.rdDownload.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rdDownload.Image = ((System.Drawing.Image)(resources.GetObject("rdDownload.Image")));
            this.rdDownload.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.rdDownload.Location = new System.Drawing.Point(16, 110);
            this.rdDownload.Margin = new System.Windows.Forms.Padding(60, 3, 3, 3);
            this.rdDownload.Name = "rdDownload";
            this.rdDownload.Size = new System.Drawing.Size(148, 43);
            this.rdDownload.TabIndex = 8;
            this.rdDownload.TabStop = true;
            this.rdDownload.Text = "$Download";
            this.rdDownload.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdDownload.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.rdDownload.UseVisualStyleBackColor = true;
            // 
            // panel
            // 
            this.panel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel.BackgroundImage")));
            this.panel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel.Controls.Add(this.labelDescrMode);
            this.panel.Controls.Add(this.label1);
            this.panel.Location = new System.Drawing.Point(11, 21);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(458, 59);
            this.panel.TabIndex = 2;
            this.panel.Tag = "plugInForm/panelInfo";
            // 
            // labelDescrMode
            // 
            this.labelDescrMode.BackColor = System.Drawing.Color.Transparent;
            this.labelDescrMode.ForeColor = System.Drawing.Color.Black;
            this.labelDescrMode.ImageAlign = System.Drawing.ContentAlignment.TopRight;
            this.labelDescrMode.Location = new System.Drawing.Point(-1, 0);
            this.labelDescrMode.Name = "labelDescrMode";
            this.labelDescrMode.Padding = new System.Windows.Forms.Padding(5);
            this.labelDescrMode.Size = new System.Drawing.Size(420, 58);
            this.labelDescrMode.TabIndex = 1;
            this.labelDescrMode.Text = "$Selezionare una tra le possibili operazioni";
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Image = ((System.Drawing.Image)(resources.GetObject("label1.Image")));
            this.label1.ImageAlign = System.Drawing.ContentAlignment.TopRight;
            this.label1.Location = new System.Drawing.Point(417, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(40, 58);
            this.label1.TabIndex = 3;
            // 
            // StepOperation
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupMode);
            this.Name = "StepOperation";
            this.Size = new System.Drawing.Size(480, 239);
            this.VisibleChanged += new System.EventHandler(this.StepOperation_VisibleChanged);
            ((System.ComponentModel.ISupportInitialize)(this.groupMode)).EndInit();
            this.groupMode.ResumeLayout(false);
            this.panel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// InitializeComponent never assigns this, so Dispose's null check skips it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Janus.Windows.EditControls.UIGroupBox groupMode;
        /// <summary>
        /// Checking this button selects FirmwareUpdate, although its designer text reads
        /// "$ServicePackSelection".
        /// </summary>
        private System.Windows.Forms.RadioButton rdFirmware;
        private System.Windows.Forms.RadioButton rdUpload;
        private System.Windows.Forms.RadioButton rdDownload;
        private System.Windows.Forms.Panel panel;
        private System.Windows.Forms.Label labelDescrMode;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton rdInfo;
        private System.Windows.Forms.RadioButton rdDownExtra;
        private System.Windows.Forms.RadioButton rdDownConfExtra;
    }
    #endregion
}
