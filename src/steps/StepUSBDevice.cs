using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using calravia.BravaZa.internationalization;
using calravia.BravaZa.parameters;
using calravia.BravaZa.service;
using calravia.BravaZa.utility;

namespace calravia.BravaZa.steps
{
    /// <summary>
    /// The USB device to talk to, out of those the protocol finds for the wizard's VID/PID list.
    /// </summary>
    [ComVisible(false)]
    public class StepUSBDevice : UserControl, IStep, LocalizedObj
    {
        private StepManager sm = null;
        private Step _stepName = Step.USBDevice;
        private bool _isFirst = false;

        public StepUSBDevice(StepManager sm)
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

        private void StepUSBDevice_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible) Initialize();
        }

        /// <summary>Lists the devices found now; a single one is selected.</summary>
        public void Initialize()
        {
            uiComboBoxDevice.Items.Clear();
            foreach (string device in BtESUProtocolFactory.GetInstance().GetUSBDevices(WizardParameter.UsbVidsPids))
            {
                uiComboBoxDevice.Items.Add(device, device);
            }
            if (uiComboBoxDevice.Items.Count == 1)
            {
                uiComboBoxDevice.SelectedItem = uiComboBoxDevice.Items[0];
            }
        }

        public bool Validate()
        {
            if (uiComboBoxDevice.SelectedItem == null)
            {
                MessageBox.Show(GenericUtility.RM.GetString("steps.StepUSBDevice.msg.noDeviceSel"), GenericUtility.RM.GetString("gen.msg.attention"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            WizardParameter.USBDevice = uiComboBoxDevice.SelectedItem.Value.ToString();
            return true;
        }

        public void Localize()
        {
            groupUSBDevice.Text = GenericUtility.RM.GetString("steps.StepUSBDevice.caption");
            labelDescrUSBDevice.Text = GenericUtility.RM.GetString("steps.StepUSBDevice.info");
            buttonRefresh.Text = GenericUtility.RM.GetString("steps.StepUSBDevice.refresh");
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            Initialize();
        }

        private void InitializeComponent()
        {
            this.groupUSBDevice = new Janus.Windows.EditControls.UIGroupBox();
            this.labelDescrUSBDevice = new System.Windows.Forms.Label();
            this.uiComboBoxDevice = new Janus.Windows.EditControls.UIComboBox();
            this.buttonRefresh = new Janus.Windows.EditControls.UIButton();
            ((System.ComponentModel.ISupportInitialize)(this.groupUSBDevice)).BeginInit();
            this.groupUSBDevice.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupUSBDevice
            // 
            this.groupUSBDevice.Controls.Add(this.labelDescrUSBDevice);
            this.groupUSBDevice.Controls.Add(this.uiComboBoxDevice);
            this.groupUSBDevice.Controls.Add(this.buttonRefresh);
            this.groupUSBDevice.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupUSBDevice.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupUSBDevice.ForeColor = System.Drawing.SystemColors.Highlight;
            this.groupUSBDevice.Name = "groupUSBDevice";
            this.groupUSBDevice.Tag = "plugInForm/groupBox";
            this.groupUSBDevice.VisualStyle = Janus.Windows.UI.Dock.PanelVisualStyle.Office2003;
            // 
            // labelDescrUSBDevice
            // 
            this.labelDescrUSBDevice.ForeColor = System.Drawing.Color.Black;
            this.labelDescrUSBDevice.Location = new System.Drawing.Point(15, 21);
            this.labelDescrUSBDevice.Name = "labelDescrUSBDevice";
            this.labelDescrUSBDevice.Padding = new System.Windows.Forms.Padding(5);
            this.labelDescrUSBDevice.Size = new System.Drawing.Size(565, 73);
            this.labelDescrUSBDevice.Tag = "plugInForm/panelInfo";
            // 
            // uiComboBoxDevice
            // 
            this.uiComboBoxDevice.ComboStyle = Janus.Windows.EditControls.ComboStyle.DropDownList;
            this.uiComboBoxDevice.Location = new System.Drawing.Point(97, 151);
            this.uiComboBoxDevice.Name = "uiComboBoxDevice";
            this.uiComboBoxDevice.Size = new System.Drawing.Size(300, 22);
            this.uiComboBoxDevice.TabIndex = 1;
            this.uiComboBoxDevice.VisualStyle = Janus.Windows.UI.VisualStyle.Office2007;
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Location = new System.Drawing.Point(410, 150);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(100, 24);
            this.buttonRefresh.TabIndex = 2;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // StepUSBDevice
            // 
            this.Controls.Add(this.groupUSBDevice);
            this.Name = "StepUSBDevice";
            this.Size = new System.Drawing.Size(594, 297);
            this.VisibleChanged += new System.EventHandler(this.StepUSBDevice_VisibleChanged);
            ((System.ComponentModel.ISupportInitialize)(this.groupUSBDevice)).EndInit();
            this.groupUSBDevice.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private Janus.Windows.EditControls.UIGroupBox groupUSBDevice;
        private System.Windows.Forms.Label labelDescrUSBDevice;
        private Janus.Windows.EditControls.UIComboBox uiComboBoxDevice;
        private Janus.Windows.EditControls.UIButton buttonRefresh;
    }
}
