/*
 * Shows a wizard step where the user picks a connection protocol (Ethernet, serial or USB), and
 * defines a small record of a device's name, MAC address and IP address. The constructor builds
 * the controls, replaces their placeholder texts with localized strings and applies the theme if
 * one is loaded. Each time the step becomes visible, Initialize enables the radio buttons allowed
 * by the protocol bit mask in WizardParameter.DefaultAllowedProtocols and checks a default.
 * Validate then writes the chosen protocol to WizardParameter.ConnType, or warns the user and
 * returns false if nothing is checked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using calravia.BravaZa.internationalization;
using calravia.BravaZa.parameters;
using calravia.BravaZa.service;
using calravia.BravaZa.utility;
using System.Runtime.InteropServices;

namespace calravia.BravaZa.steps
{
    /// <summary>
    /// Summary description for UPNPItem.
    /// </summary>
    [ComVisible(false)]
    public class UPNPItem
    {
        #region UPNP Item Attributes
		private string _friendlyName = String.Empty;
		public string FriendlyName 
		{
			get { return _friendlyName; }
			set { _friendlyName = value; }
		}
		private string _macAddress = String.Empty;
		public string MacAddress 
		{
			get { return _macAddress; }
			set { _macAddress = value; }
		}
		private string _ipAddress = String.Empty;
		public string IpAddress 
		{
			get { return _ipAddress; }
			set { _ipAddress = value; }
		}
        #endregion UPNP Item Attributes

        /// <summary>
        /// Stores the three values exactly as passed, with no null or format checks.
        /// </summary>
        public UPNPItem (string friendlyName, string macAddress, string ipAddress)
		{
			_friendlyName = friendlyName;
			_macAddress = macAddress;
			_ipAddress = ipAddress;
		}

		/// <summary>
		/// Formats as name, then " - ", then MAC, so ("Printer", "00-11") gives "Printer - 00-11";
		/// the IP address is left out.
		/// </summary>
		public override string ToString ()
		{
			return String.Format ("{0} - {1}", _friendlyName, _macAddress);
		}
	}

    [ComVisible(false)]
    public class StepCommunicationType : System.Windows.Forms.UserControl, IStep, LocalizedObj
    {
        #region private members
        private StepManager sm;
        /// <summary>
        /// Fixed for this step and reported by GetStepName.
        /// </summary>
        private Step _stepName = Step.Connection;
        /// <summary>
        /// False until SetFirst is called.
        /// </summary>
        private bool _isFirst;
        #endregion

        #region Windows Controls
        private Janus.Windows.EditControls.UIGroupBox groupMode;
        private System.Windows.Forms.RadioButton rdUSB;
        private System.Windows.Forms.RadioButton rdSerial;
        private System.Windows.Forms.RadioButton rdEthernet;
        private System.Windows.Forms.Panel panel;
        private System.Windows.Forms.Label labelDescrMode;
        private System.Windows.Forms.Label label1;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        #endregion

        #region Constructors
        public StepCommunicationType()
        {
        }

        public StepCommunicationType(StepManager sm)
        {
            this.sm = sm;
            // Builds the controls first, because Localize and ApplyTheme write to them.
            InitializeComponent();
            // Localize
            Localize();
			// Apply skin to Step Control
			if (GenericUtility.ThemeParser != null)
				GenericUtility.ThemeParser.ApplyTheme (this);
        }

        #endregion

        #region IStep Members
        /// <summary>
        /// Returns step name
        /// </summary>
        /// <returns></returns>
        public Step GetStepName()
        {
            return _stepName;
        }

        /// <summary>
        /// return if this step is first one
        /// </summary>
        /// <returns></returns>
        public bool IsFirst()
        {
            return _isFirst; 
        }

        /// <summary>
        /// set if this step is first or not
        /// </summary>
        /// <returns></returns>
        public bool SetFirst(bool isFirst)
        {
            // Returns the value it has just stored.
            return _isFirst = isFirst;
        }

        /// <summary>
        /// return if this step is last or not
        /// </summary>
        /// <returns></returns>
        public bool IsLast()
        {
            // This step never reports itself as the last one.
            return false;
        }

        /// <summary>
        /// Nothing to release for this step
        /// </summary>
        public void UnInit()
        {
        }
        #endregion

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
            {
                components.Dispose();
            }
            // The base class disposes the child controls added to Controls.
            base.Dispose( disposing );
        }

        #region events and methods

        /// <summary>
        /// Event Handler when the step becomes visible
        /// </summary>
        void StepCommunicationType_VisibleChanged(object sender, EventArgs e)
        {
            // Connection Type come up
            if (this.Visible)
            {
                // Runs on every show, so a selection made earlier is replaced by the default each
                // time the step reappears.
                Initialize();
            }
        }

        /// <summary>
        /// Enables the allowed connection types and selects the default one
        /// </summary>
        public void Initialize()
        {
            // Disable all
            rdUSB.Enabled = rdSerial.Enabled = rdEthernet.Enabled = false;
            // Accept all
            if ((WizardParameter.DefaultAllowedProtocols & SupportedProtocol.Undefined) == SupportedProtocol.Undefined)
            {
                // If the Undefined bit is set in the mask, all three protocols are offered.
                rdUSB.Enabled = rdSerial.Enabled = rdEthernet.Enabled = true;
            }
            // USB Check
            if ((WizardParameter.DefaultAllowedProtocols & SupportedProtocol.USB) == SupportedProtocol.USB)
            {
                // Each protocol bit is tested on its own, so a mask such as USB|Serial enables
                // both buttons.
                rdUSB.Enabled = true;
            }
            // Ethernet Check
            if ((WizardParameter.DefaultAllowedProtocols & SupportedProtocol.Ethernet) == SupportedProtocol.Ethernet)
            {
                rdEthernet.Enabled = true;
            }
            // Serial Check
            if ((WizardParameter.DefaultAllowedProtocols & SupportedProtocol.Serial) == SupportedProtocol.Serial)
            {
                // The default below prefers Ethernet, then Serial, then USB; with the mask
                // USB|Serial, rdSerial is checked. If no button is enabled, no Checked value is
                // changed.
                rdSerial.Enabled = true;
            }
            // Default Selection
            if (rdEthernet.Enabled)
                rdEthernet.Checked = true;
            else
                if (rdSerial.Enabled)
                    rdSerial.Checked = true;
                else
                    if (rdUSB.Enabled)
                        rdUSB.Checked = true;
        }

        /// <summary>
        /// Method verifying data inside the plugin, validating it
        /// </summary>
        /// <returns>return true after checks</returns>
        public bool Validate()
        {
            // Check if configuration is valid

            if (!rdSerial.Checked && !rdEthernet.Checked && !rdUSB.Checked)
            {
                // Reset Connection Type: safety check (not valid choice)
                WizardParameter.ConnType = SupportedProtocol.Undefined;
                // Message texts come from the resource manager by key, so they follow the current
                // language.
                MessageBox.Show(GenericUtility.RM.GetString("steps.StepCommunicationType.msg.connNotSel"), GenericUtility.RM.GetString("gen.msg.attention"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Returning false keeps the wizard on this step.
                return false;
            }
            // Connection Type Setting
            if (rdSerial.Checked)
                WizardParameter.ConnType = SupportedProtocol.Serial;
            else
                if (rdEthernet.Checked)
                    WizardParameter.ConnType = SupportedProtocol.Ethernet;
                else
                    if (rdUSB.Checked)
                        WizardParameter.ConnType = SupportedProtocol.USB;
            // The buttons share one container, so at most one is checked and the order of these
            // tests does not change the result.
            return true;
        }

        #endregion

        #region Designer Generated Code
        /// <summary>
        /// Tab indexes 8, 9 and 10 follow the top-to-bottom order Ethernet, Serial, USB. The
        /// VisibleChanged handler attached at the end is what calls Initialize.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StepCommunicationType));
            this.groupMode = new Janus.Windows.EditControls.UIGroupBox();
            this.rdUSB = new System.Windows.Forms.RadioButton();
            this.rdSerial = new System.Windows.Forms.RadioButton();
            this.rdEthernet = new System.Windows.Forms.RadioButton();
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
            this.groupMode.Controls.Add(this.rdUSB);
            this.groupMode.Controls.Add(this.rdSerial);
            this.groupMode.Controls.Add(this.rdEthernet);
            this.groupMode.Controls.Add(this.panel);
            this.groupMode.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupMode.ForeColor = System.Drawing.SystemColors.Highlight;
            this.groupMode.Location = new System.Drawing.Point(0, 0);
            this.groupMode.Name = "groupMode";
            this.groupMode.Size = new System.Drawing.Size(594, 297);
            this.groupMode.TabIndex = 9;
            this.groupMode.Tag = "plugInForm/groupBox";
            this.groupMode.Text = "$Modalità Connessione Server";
            this.groupMode.VisualStyle = Janus.Windows.UI.Dock.PanelVisualStyle.Office2003;
            // 
            // rdUSB
            // 
            this.rdUSB.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.rdUSB.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rdUSB.Image = ((System.Drawing.Image)(resources.GetObject("rdUSB.Image")));
            this.rdUSB.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.rdUSB.Location = new System.Drawing.Point(216, 218);
            this.rdUSB.Margin = new System.Windows.Forms.Padding(60, 3, 3, 3);
            this.rdUSB.Name = "rdUSB";
            this.rdUSB.Size = new System.Drawing.Size(162, 43);
            this.rdUSB.TabIndex = 10;
            this.rdUSB.Text = "$USB";
            this.rdUSB.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdUSB.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.rdUSB.UseVisualStyleBackColor = true;
            // 
            // rdSerial
            // 
            this.rdSerial.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.rdSerial.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rdSerial.Image = ((System.Drawing.Image)(resources.GetObject("rdSerial.Image")));
            this.rdSerial.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.rdSerial.Location = new System.Drawing.Point(216, 169);
            this.rdSerial.Margin = new System.Windows.Forms.Padding(60, 3, 3, 3);
            this.rdSerial.Name = "rdSerial";
            this.rdSerial.Size = new System.Drawing.Size(162, 43);
            this.rdSerial.TabIndex = 9;
            this.rdSerial.Text = "$Seriale";
            this.rdSerial.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdSerial.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.rdSerial.UseVisualStyleBackColor = true;
            // 
            // rdEthernet
            // 
            this.rdEthernet.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.rdEthernet.Checked = true;
            this.rdEthernet.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rdEthernet.Image = ((System.Drawing.Image)(resources.GetObject("rdEthernet.Image")));
            this.rdEthernet.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.rdEthernet.Location = new System.Drawing.Point(216, 120);
            this.rdEthernet.Margin = new System.Windows.Forms.Padding(60, 3, 3, 3);
            this.rdEthernet.Name = "rdEthernet";
            this.rdEthernet.Size = new System.Drawing.Size(162, 43);
            this.rdEthernet.TabIndex = 8;
            this.rdEthernet.TabStop = true;
            this.rdEthernet.Text = "$Ethernet";
            this.rdEthernet.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdEthernet.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.rdEthernet.UseVisualStyleBackColor = true;
            // 
            // panel
            // 
            this.panel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel.Controls.Add(this.labelDescrMode);
            this.panel.Controls.Add(this.label1);
            this.panel.Location = new System.Drawing.Point(15, 21);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(565, 73);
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
            this.labelDescrMode.Size = new System.Drawing.Size(515, 72);
            this.labelDescrMode.TabIndex = 1;
            this.labelDescrMode.Text = "$Selezionare la modalità di connessione con l\'articolo";
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Image = ((System.Drawing.Image)(resources.GetObject("label1.Image")));
            this.label1.ImageAlign = System.Drawing.ContentAlignment.TopRight;
            this.label1.Location = new System.Drawing.Point(520, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(40, 58);
            this.label1.TabIndex = 3;
            // 
            // StepCommunicationType
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.groupMode);
            this.Name = "StepCommunicationType";
            this.Size = new System.Drawing.Size(594, 297);
            this.VisibleChanged += new System.EventHandler(this.StepCommunicationType_VisibleChanged);
            ((System.ComponentModel.ISupportInitialize)(this.groupMode)).EndInit();
            this.groupMode.ResumeLayout(false);
            this.panel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region Internationalization

        /// <summary>
        /// localize description for button in the GUI
        /// </summary>
        public void Localize()
        {
            // Replaces the designer's placeholder texts, which start with "$", with resource
            // strings looked up by key.
            this.groupMode.Text = GenericUtility.RM.GetString("steps.StepCommunicationType.caption");
            this.labelDescrMode.Text = GenericUtility.RM.GetString("steps.StepCommunicationType.info");
            this.rdEthernet.Text = GenericUtility.RM.GetString("steps.StepCommunicationType.ethernet");
            this.rdSerial.Text = GenericUtility.RM.GetString("steps.StepCommunicationType.serial");
            this.rdUSB.Text = GenericUtility.RM.GetString("steps.StepCommunicationType.usb");
        }
        #endregion

    }
}
