/*
 * This wizard step asks for the device's IP address and open password. Each time the step is shown
 * it reloads both fields from WizardParameter. Validate writes them back only after the address
 * passes the dotted IPv4 check, so a refused address leaves the earlier values in place.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using calravia.BravaZa.internationalization;
using calravia.BravaZa.parameters;
using calravia.BravaZa.service;
using calravia.BravaZa.utility;

namespace calravia.BravaZa.steps
{
    /// <summary>
    /// The device's IP address and open password, for an Ethernet connection.
    /// </summary>
    [ComVisible(false)]
    public class StepEthernet : UserControl, IStep, LocalizedObj
    {
        private StepManager sm = null;
        private Step _stepName = Step.Ethernet;
        private bool _isFirst = false;

        public StepEthernet(StepManager sm)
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
            return _isFirst = isFirst;
        }

        public bool IsLast()
        {
            return false;
        }

        public void UnInit()
        {
        }

        private void StepEthernet_VisibleChanged(object sender, EventArgs e)
        {
            // The fields are reloaded each time the step becomes visible, so returning to the step
            // shows the last accepted values.
            if (Visible) Initialize();
        }

        public void Initialize()
        {
            editBoxIPAddress.Text = WizardParameter.IPAddress;
            editBoxPassword.Text = WizardParameter.PasswordOpen;
            editBoxIPAddress.Focus();
        }

        /// <summary>
        /// Accepts a dotted IPv4 address, for example 192.0.2.10; a short form such as "10" is
        /// refused although IPAddress.TryParse takes it.
        /// </summary>
        public bool Validate()
        {
            string ip = editBoxIPAddress.Text.Trim();
            IPAddress address;
            if (ip.Split('.').Length != 4 || !IPAddress.TryParse(ip, out address))
            {
                MessageBox.Show(GenericUtility.RM.GetString("steps.StepEthernet.msg.ipNotValid"), GenericUtility.RM.GetString("gen.msg.attention"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            // The trimmed address is stored, and the password is stored exactly as typed.
            WizardParameter.IPAddress = ip;
            WizardParameter.PasswordOpen = editBoxPassword.Text;
            return true;
        }

        public void Localize()
        {
            groupEthernet.Text = GenericUtility.RM.GetString("steps.StepEthernet.caption");
            labelDescrEthernet.Text = GenericUtility.RM.GetString("steps.StepEthernet.info");
            labelIPAddress.Text = GenericUtility.RM.GetString("steps.StepEthernet.ipAddress");
            labelPassword.Text = GenericUtility.RM.GetString("steps.StepEthernet.password");
        }

        private void InitializeComponent()
        {
            this.groupEthernet = new Janus.Windows.EditControls.UIGroupBox();
            this.labelIPAddress = new System.Windows.Forms.Label();
            this.editBoxIPAddress = new Janus.Windows.GridEX.EditControls.EditBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.editBoxPassword = new Janus.Windows.GridEX.EditControls.EditBox();
            this.labelDescrEthernet = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.groupEthernet)).BeginInit();
            this.groupEthernet.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupEthernet
            // 
            this.groupEthernet.Controls.Add(this.labelDescrEthernet);
            this.groupEthernet.Controls.Add(this.labelIPAddress);
            this.groupEthernet.Controls.Add(this.editBoxIPAddress);
            this.groupEthernet.Controls.Add(this.labelPassword);
            this.groupEthernet.Controls.Add(this.editBoxPassword);
            this.groupEthernet.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupEthernet.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupEthernet.ForeColor = System.Drawing.SystemColors.Highlight;
            this.groupEthernet.Name = "groupEthernet";
            this.groupEthernet.Tag = "plugInForm/groupBox";
            this.groupEthernet.VisualStyle = Janus.Windows.UI.Dock.PanelVisualStyle.Office2003;
            // 
            // labelDescrEthernet
            // 
            this.labelDescrEthernet.ForeColor = System.Drawing.Color.Black;
            this.labelDescrEthernet.Location = new System.Drawing.Point(15, 21);
            this.labelDescrEthernet.Name = "labelDescrEthernet";
            this.labelDescrEthernet.Padding = new System.Windows.Forms.Padding(5);
            this.labelDescrEthernet.Size = new System.Drawing.Size(565, 73);
            this.labelDescrEthernet.Tag = "plugInForm/panelInfo";
            // 
            // labelIPAddress
            // 
            this.labelIPAddress.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelIPAddress.Location = new System.Drawing.Point(97, 141);
            this.labelIPAddress.Name = "labelIPAddress";
            this.labelIPAddress.Size = new System.Drawing.Size(180, 18);
            // 
            // editBoxIPAddress
            // 
            this.editBoxIPAddress.Location = new System.Drawing.Point(294, 141);
            this.editBoxIPAddress.MaxLength = 15;
            this.editBoxIPAddress.Name = "editBoxIPAddress";
            this.editBoxIPAddress.Size = new System.Drawing.Size(199, 22);
            this.editBoxIPAddress.TabIndex = 1;
            // 
            // labelPassword
            // 
            this.labelPassword.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPassword.Location = new System.Drawing.Point(97, 185);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(180, 18);
            // 
            // editBoxPassword
            // 
            this.editBoxPassword.Location = new System.Drawing.Point(294, 185);
            this.editBoxPassword.Name = "editBoxPassword";
            this.editBoxPassword.PasswordChar = '*';
            this.editBoxPassword.Size = new System.Drawing.Size(199, 22);
            this.editBoxPassword.TabIndex = 2;
            // 
            // StepEthernet
            // 
            this.Controls.Add(this.groupEthernet);
            this.Name = "StepEthernet";
            this.Size = new System.Drawing.Size(594, 297);
            this.VisibleChanged += new System.EventHandler(this.StepEthernet_VisibleChanged);
            ((System.ComponentModel.ISupportInitialize)(this.groupEthernet)).EndInit();
            this.groupEthernet.ResumeLayout(false);
            this.groupEthernet.PerformLayout();
            this.ResumeLayout(false);
        }

        private Janus.Windows.EditControls.UIGroupBox groupEthernet;
        private System.Windows.Forms.Label labelDescrEthernet;
        private System.Windows.Forms.Label labelIPAddress;
        private Janus.Windows.GridEX.EditControls.EditBox editBoxIPAddress;
        private System.Windows.Forms.Label labelPassword;
        private Janus.Windows.GridEX.EditControls.EditBox editBoxPassword;
    }
}
