/*
 * This code is a wizard step that lets the user either pick a serial port from a list or choose
 * automatic detection, and on validation it stores that choice in the shared wizard parameters.
 * Each time the control is shown, Initialize subscribes to the protocol helper's port-search
 * completion event and starts an asynchronous search. The completion handler may run off the UI
 * thread, so filling the list and changing the cursor go through Invoke. While a search runs, the
 * shared running flag is set and the wait cursor is shown; both are reset when the handler
 * finishes or when starting the search throws.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using calravia.BtESUProtocol;
using Janus.Windows.GridEX;

namespace calravia.BravaZa.steps {
     [ComVisible(false)]
     public class StepSerialPort : UserControl, IStep, IDisposable, internationalization.LocalizedObj {
          private Step _stepName = Step.SerialPort;
          /// <summary>
          /// Gates the error and abort message boxes in the completion handler, and is set back to
          /// true on every exit path of that handler.
          /// </summary>
          private bool msgEnabled = true;

          private service.StepManager sm = null;

          private ProtocolHelper btESUProtocol = null;

          /// <summary>
          /// The protocol helper is fetched before the designer code runs. Localize must follow
          /// InitializeComponent because it writes the texts of the controls that
          /// InitializeComponent creates, and the theme is applied last so it styles those
          /// controls.
          /// </summary>
          public StepSerialPort(service.StepManager sm) {
               this.sm = sm;
               btESUProtocol = service.BtESUProtocolFactory.GetInstance();
               InitializeComponent();
               Localize();

               if (utility.GenericUtility.ThemeParser != null) {
                    utility.GenericUtility.ThemeParser.ApplyTheme(this);
               }
          }

          private void AssignEventHandlers() {
               btESUProtocol.EndFindAvailableSerialPorts += btESUProtocol_EndFindAvailableSerialPorts;
          }
          private void UnassignEventHandlers() {
               btESUProtocol.EndFindAvailableSerialPorts -= btESUProtocol_EndFindAvailableSerialPorts;
          }

          public Step GetStepName() {
               return _stepName;
          }

          private bool _isFirst = false;
          public bool IsFirst() {
               return _isFirst;
          }
          public bool SetFirst(bool isFirst) {
               return _isFirst = isFirst;
          }

          public bool IsLast() {
               return false;
          }

          public void UnInit() {
               UnassignEventHandlers();
          }

          /// <summary>
          /// VisibleChanged fires on both show and hide, but only showing the control starts a new
          /// port search.
          /// </summary>
          private void StepSerialPort_VisibleChanged(object sender, EventArgs e) {
               if (Visible) {
                    Initialize();
               }
          }

          public void Initialize() {
               // Removing the handler before adding it keeps exactly one subscription even though
               // Initialize runs on every show; removing a handler that is not attached does
               // nothing.
               UnassignEventHandlers();
               AssignEventHandlers();
               rdAutoFindPort.Enabled = true;
               RetrieveSerialPort();
          }

          /// <summary>
          /// Returns false after a warning if neither option is selected or the manual option has
          /// an empty combo box; any exception also yields false. Otherwise it writes the port
          /// settings and returns true.
          /// </summary>
          public bool Validate() {
               try {
                    if (!rdChoosePort.Checked && !rdAutoFindPort.Checked) {
                         // Nessuno dei radio button formattori è sstato selezionato

                         parameters.WizardParameter.OperType = parameters.OperationType.Undefined;
                         MessageBox.Show(
                              utility.GenericUtility.RM.GetString("steps.StepSerialPort.msg.noSel"),
                              utility.GenericUtility.RM.GetString("steps.StepSerialPort.msg.atten"),
                              MessageBoxButtons.OK,
                              MessageBoxIcon.Warning
                         );

                         return false;
                    }

                    if (rdChoosePort.Checked) {
                         // Caso porta specificata

                         if (uiComboBoxPort.Text.Trim().Equals("")) {
                              // No port selected
                              MessageBox.Show(
                                   utility.GenericUtility.RM.GetString("steps.StepSerialPort.msg.noPortSel"),
                                   utility.GenericUtility.RM.GetString("steps.StepSerialPort.msg.atten"),
                                   MessageBoxButtons.OK,
                                   MessageBoxIcon.Warning
                              );

                              return false;
                         }

                         // In manual mode the start and end port are both set to the chosen port,
                         // so the range covers one port. The stored value is the raw port string
                         // kept by PopulateList, not the display text: a port "3" shows as "COM 3"
                         // but is stored as "3".
                         parameters.WizardParameter.AutomaticSerialPort = false;

                         // Caso porta rilevata
                         parameters.WizardParameter.SerialPortName = uiComboBoxPort.SelectedItem.Value.ToString();
                         parameters.WizardParameter.StartPort = parameters.WizardParameter.SerialPortName;
                         parameters.WizardParameter.EndPort = parameters.WizardParameter.SerialPortName;

                         return true;
                    }

                    // Caso ricerca automatica
                    parameters.WizardParameter.AutomaticSerialPort = true;
                    // Automatic mode clears the port name and sets the range to the strings "1"
                    // through "16".
                    parameters.WizardParameter.SerialPortName = "";
                    parameters.WizardParameter.StartPort = "1";
                    parameters.WizardParameter.EndPort = "16";

                    return true;
               } catch (Exception) {
                    return false;
               }
          }

          public void Localize() {
               groupConnectionPort.Text = utility.GenericUtility.RM.GetString("steps.StepSerialPort.caption");
               labelDescrConnectionPort.Text = utility.GenericUtility.RM.GetString("steps.StepSerialPort.info");
               rdChoosePort.Text = utility.GenericUtility.RM.GetString("steps.StepSerialPort.portaMan");
               rdAutoFindPort.Text = utility.GenericUtility.RM.GetString("steps.StepSerialPort.portaAuto");
          }

          private void RetrieveSerialPort() {
               try {
                    // The running flag is raised before the search starts and is lowered by the
                    // completion handler's finally block.
                    parameters.WizardParametersManager.GetInstance().SetRunning(true);
                    ChangeCursor(Cursors.WaitCursor);
                    // The list is cleared up front, so a failed, aborted or empty search leaves
                    // nothing stale behind.
                    uiComboBoxPort.Items.Clear();
                    btESUProtocol.BeginFindAvailableSerialPorts();
               } catch (Exception ex) {
                    // The message box is shown before the reset, so the wait cursor stays until
                    // the user closes it.
                    MessageBox.Show("Internal error: " + ex.Message, "error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // No completion handler will run, so the flag and the cursor are reset here.
                    parameters.WizardParametersManager.GetInstance().SetRunning(false);
                    ChangeCursor(Cursors.Default);
               }
          }

          /// <summary>
          /// The handler fetches the port list first, then checks the result in order: an error
          /// shows the localized text for resultCode, an abort shows a warning, and a null list
          /// shows nothing. A return inside try still runs the finally block, so the running flag
          /// and cursor are reset on every path.
          /// </summary>
          private void btESUProtocol_EndFindAvailableSerialPorts(OpResult operationResult,int resultCode) {
               try {
                    string[] ports = btESUProtocol.GetSerialPorts();

                    if(operationResult==OpResult.ERROR) {
                         // Se si è verificato un errore lo visualizzo
                         if (msgEnabled) {
                              MessageBox.Show(
                                   utility.GenericUtility.RM.GetString(btESUProtocol.ErrorCodeToStr(resultCode)),
                                   utility.GenericUtility.RM.GetString("gen.msg.error"),
                                   MessageBoxButtons.OK,
                                   MessageBoxIcon.Error
                              );
                         }
                         msgEnabled = true;
                         return;
                    } else if(operationResult==OpResult.ABORTED) {
                         // Se l'operazione è stata abortita per protocollo lo informo
                         if (msgEnabled) {
                              MessageBox.Show(
                                   utility.GenericUtility.RM.GetString("gen.msg.opAbortByUs"),
                                   utility.GenericUtility.RM.GetString("gen.msg.attention"),
                                   MessageBoxButtons.OK,
                                   MessageBoxIcon.Warning
                              );
                         }
                         msgEnabled = true;
                         return;
                    } else if(ports == null ) {
                         // Se non ritorna la lista delle porte ma non ho ricevuto un errore
                         // non mostro la lista per non lasciare dei risultati vecchi e fuorvianti
                         msgEnabled = true;
                         return;
                    }

                    PopulateList(ports);
               } catch( Exception exc ) {
                    MessageBox.Show("Internal error: " + exc.Message, "error", MessageBoxButtons.OK, MessageBoxIcon.Error);
               } finally {
                    parameters.WizardParametersManager.GetInstance().SetRunning(false);
                    ChangeCursor(Cursors.Default);
               }

               // Reached only after the list has been filled or after an exception was caught and
               // reported.
               msgEnabled = true;
          }

          private delegate void SafePopulateListCallBack(string[] ports);

          /// <summary>
          /// When the method is called off the UI thread, Invoke runs this same method
          /// synchronously on the UI thread and blocks the caller until the list is filled.
          /// </summary>
          private void PopulateList(string[] ports) {
               if (uiComboBoxPort.InvokeRequired) {
                    SafePopulateListCallBack sc = PopulateList;
                    Invoke(sc, new object[] { ports });
               } else {
                    for (int i = 0; i < ports.Length; i++) {
                         // Each item shows "COM " plus the port name and keeps the bare name as
                         // its value, which Validate reads back.
                         uiComboBoxPort.Items.Add("COM " + ports[i], ports[i]);
                    }
                    // With exactly one port found, that port is preselected; with several ports
                    // the user must choose one, and with none the list stays empty.
                    if (uiComboBoxPort.Items.Count == 1) {
                         uiComboBoxPort.SelectedItem = uiComboBoxPort.Items[0];
                    }
                    
               }
          }

          private delegate void SafeChangeCursorCallBack(Cursor cursor);

     	/// <summary>
     	/// Uses the same marshalling pattern as PopulateList, because the completion handler's
     	/// finally block calls this method from whatever thread raised the event.
     	/// </summary>
     	private void ChangeCursor(Cursor c) {
               if (InvokeRequired) {
                    SafeChangeCursorCallBack sc = ChangeCursor;
                    Invoke(sc, new object[] { c });
               } else {
                    Cursor = c;
               }
     	}

          #region UI Controls
          private void uiButtonRefreshPortList_Click(object sender, EventArgs e) {
               RetrieveSerialPort();
          }

          /// <summary>
          /// The two radio buttons share a group, so checking one unchecks the other; this handler
          /// locks the list and refresh button, and rdChoosePort_CheckedChanged unlocks them.
          /// </summary>
          private void rdAutoFindPort_CheckedChanged(object sender, EventArgs e) {
               if (rdAutoFindPort.Checked) {
                    uiComboBoxPort.Enabled = false;
                    uiButtonRefreshPortList.Enabled = false;
               }
          }

          private void rdChoosePort_CheckedChanged(object sender, EventArgs e) {
               if (rdChoosePort.Checked) {
                    uiComboBoxPort.Enabled = true;
                    uiButtonRefreshPortList.Enabled = true;
               }
          }
          #endregion

          #region IDisposable Members
          /// <summary>
          /// Unsubscribes and then calls Dispose(true), which unsubscribes a second time. The
          /// repeated removal has no effect.
          /// </summary>
          void IDisposable.Dispose() {
               UnassignEventHandlers();
               Dispose(true);
          }

          #endregion

          private void uiComboBoxPort_SelectedIndexChanged(object sender, EventArgs e) {
               
          }

          private void uiComboBoxPort_Click(object sender, EventArgs e) {
               
          }

          private void uiComboBoxPort_DropDown(object sender, EventArgs e) {
          }

          private void uiComboBoxPort_DroppingDown(object sender, CancelEventArgs e) {
          }

          /// <summary> 
          /// Clean up any resources being used.
          /// </summary>
          protected override void Dispose(bool disposing) {
               // The event is unsubscribed only on explicit disposal, so the protocol helper no
               // longer calls into a disposed control.
               if (disposing) {
                    UnassignEventHandlers();
               }
               if (disposing && (components != null)) {
                    components.Dispose();
               }
               base.Dispose(disposing);
          }

          #region Component Designer generated code

          /// <summary> 
          /// Required method for Designer support - do not modify 
          /// the contents of this method with the code editor.
          /// </summary>
          private void InitializeComponent() {
               System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StepSerialPort));
               this.groupConnectionPort = new Janus.Windows.EditControls.UIGroupBox();
               this.uiButtonRefreshPortList = new Janus.Windows.EditControls.UIButton();
               this.uiComboBoxPort = new Janus.Windows.EditControls.UIComboBox();
               this.rdChoosePort = new System.Windows.Forms.RadioButton();
               this.rdAutoFindPort = new System.Windows.Forms.RadioButton();
               this.panel2 = new System.Windows.Forms.Panel();
               this.labelDescrConnectionPort = new System.Windows.Forms.Label();
               this.label7 = new System.Windows.Forms.Label();
               ((System.ComponentModel.ISupportInitialize)(this.groupConnectionPort)).BeginInit();
               this.groupConnectionPort.SuspendLayout();
               this.panel2.SuspendLayout();
               this.SuspendLayout();
               // 
               // groupConnectionPort
               // 
               this.groupConnectionPort.Controls.Add(this.uiButtonRefreshPortList);
               this.groupConnectionPort.Controls.Add(this.uiComboBoxPort);
               this.groupConnectionPort.Controls.Add(this.rdChoosePort);
               this.groupConnectionPort.Controls.Add(this.rdAutoFindPort);
               this.groupConnectionPort.Controls.Add(this.panel2);
               this.groupConnectionPort.Dock = System.Windows.Forms.DockStyle.Fill;
               this.groupConnectionPort.Font = new System.Drawing.Font("Tahoma", 9.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
               this.groupConnectionPort.ForeColor = System.Drawing.SystemColors.Highlight;
               this.groupConnectionPort.Location = new System.Drawing.Point(0, 0);
               this.groupConnectionPort.Name = "groupConnectionPort";
               this.groupConnectionPort.Size = new System.Drawing.Size(594, 297);
               this.groupConnectionPort.TabIndex = 12;
               this.groupConnectionPort.Tag = "plugInForm/groupBox";
               this.groupConnectionPort.Text = "$Scelta Porta Connessione";
               this.groupConnectionPort.VisualStyle = Janus.Windows.UI.Dock.PanelVisualStyle.Office2003;
               // 
               // uiButtonRefreshPortList
               // 
               this.uiButtonRefreshPortList.Anchor = System.Windows.Forms.AnchorStyles.None;
               this.uiButtonRefreshPortList.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
               this.uiButtonRefreshPortList.Icon = ((System.Drawing.Icon)(resources.GetObject("uiButtonRefreshPortList.Icon")));
               this.uiButtonRefreshPortList.Location = new System.Drawing.Point(498, 151);
               this.uiButtonRefreshPortList.Name = "uiButtonRefreshPortList";
               this.uiButtonRefreshPortList.Size = new System.Drawing.Size(46, 22);
               this.uiButtonRefreshPortList.TabIndex = 25;
               this.uiButtonRefreshPortList.Click += new System.EventHandler(this.uiButtonRefreshPortList_Click);
               // 
               // uiComboBoxPort
               // 
               this.uiComboBoxPort.ComboStyle = Janus.Windows.EditControls.ComboStyle.DropDownList;
               this.uiComboBoxPort.Location = new System.Drawing.Point(362, 151);
               this.uiComboBoxPort.Name = "uiComboBoxPort";
               this.uiComboBoxPort.Size = new System.Drawing.Size(119, 22);
               this.uiComboBoxPort.TabIndex = 12;
               this.uiComboBoxPort.VisualStyle = Janus.Windows.UI.VisualStyle.Office2007;
               this.uiComboBoxPort.SelectedIndexChanged += new System.EventHandler(this.uiComboBoxPort_SelectedIndexChanged);
               this.uiComboBoxPort.DropDown += new System.EventHandler(this.uiComboBoxPort_DropDown);
               this.uiComboBoxPort.Click += new System.EventHandler(this.uiComboBoxPort_Click);
               this.uiComboBoxPort.DroppingDown += new System.ComponentModel.CancelEventHandler(this.uiComboBoxPort_DroppingDown);
               // 
               // rdChoosePort
               // 
               this.rdChoosePort.Anchor = System.Windows.Forms.AnchorStyles.Left;
               this.rdChoosePort.Checked = true;
               this.rdChoosePort.Font = new System.Drawing.Font("Tahoma", 9.74999962F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
               this.rdChoosePort.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
               this.rdChoosePort.Location = new System.Drawing.Point(78, 141);
               this.rdChoosePort.Margin = new System.Windows.Forms.Padding(60, 3, 3, 3);
               this.rdChoosePort.Name = "rdChoosePort";
               this.rdChoosePort.Size = new System.Drawing.Size(199, 43);
               this.rdChoosePort.TabIndex = 24;
               this.rdChoosePort.TabStop = true;
               this.rdChoosePort.Text = "$Selezione porta";
               this.rdChoosePort.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
               this.rdChoosePort.UseVisualStyleBackColor = true;
               this.rdChoosePort.CheckedChanged += new System.EventHandler(this.rdChoosePort_CheckedChanged);
               // 
               // rdAutoFindPort
               // 
               this.rdAutoFindPort.Anchor = System.Windows.Forms.AnchorStyles.Left;
               this.rdAutoFindPort.Font = new System.Drawing.Font("Tahoma", 9.74999962F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
               this.rdAutoFindPort.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
               this.rdAutoFindPort.Location = new System.Drawing.Point(78, 189);
               this.rdAutoFindPort.Margin = new System.Windows.Forms.Padding(60, 3, 3, 3);
               this.rdAutoFindPort.Name = "rdAutoFindPort";
               this.rdAutoFindPort.Size = new System.Drawing.Size(374, 43);
               this.rdAutoFindPort.TabIndex = 23;
               this.rdAutoFindPort.Text = "$Rileva automaticamente";
               this.rdAutoFindPort.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
               this.rdAutoFindPort.UseVisualStyleBackColor = true;
               this.rdAutoFindPort.CheckedChanged += new System.EventHandler(this.rdAutoFindPort_CheckedChanged);
               // 
               // panel2
               // 
               this.panel2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
               this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
               this.panel2.Controls.Add(this.labelDescrConnectionPort);
               this.panel2.Controls.Add(this.label7);
               this.panel2.ImeMode = System.Windows.Forms.ImeMode.On;
               this.panel2.Location = new System.Drawing.Point(15, 21);
               this.panel2.Name = "panel2";
               this.panel2.Size = new System.Drawing.Size(565, 73);
               this.panel2.TabIndex = 2;
               this.panel2.Tag = "plugInForm/panelInfo";
               // 
               // labelDescrConnectionPort
               // 
               this.labelDescrConnectionPort.BackColor = System.Drawing.Color.Transparent;
               this.labelDescrConnectionPort.ForeColor = System.Drawing.Color.Black;
               this.labelDescrConnectionPort.ImageAlign = System.Drawing.ContentAlignment.TopRight;
               this.labelDescrConnectionPort.Location = new System.Drawing.Point(-1, 0);
               this.labelDescrConnectionPort.Name = "labelDescrConnectionPort";
               this.labelDescrConnectionPort.Padding = new System.Windows.Forms.Padding(5);
               this.labelDescrConnectionPort.Size = new System.Drawing.Size(420, 58);
               this.labelDescrConnectionPort.TabIndex = 1;
               this.labelDescrConnectionPort.Text = "$Selezionare la porta seriale a cui è connesso l\'articolo";
               // 
               // label7
               // 
               this.label7.BackColor = System.Drawing.Color.Transparent;
               this.label7.ForeColor = System.Drawing.Color.Black;
               this.label7.Image = ((System.Drawing.Image)(resources.GetObject("label7.Image")));
               this.label7.ImageAlign = System.Drawing.ContentAlignment.TopRight;
               this.label7.Location = new System.Drawing.Point(520, 0);
               this.label7.Name = "label7";
               this.label7.Size = new System.Drawing.Size(40, 58);
               this.label7.TabIndex = 3;
               // 
               // StepSerialPort
               // 
               this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
               this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
               this.Controls.Add(this.groupConnectionPort);
               this.Name = "StepSerialPort";
               this.Size = new System.Drawing.Size(594, 297);
               this.VisibleChanged += new System.EventHandler(this.StepSerialPort_VisibleChanged);
               ((System.ComponentModel.ISupportInitialize)(this.groupConnectionPort)).EndInit();
               this.groupConnectionPort.ResumeLayout(false);
               this.panel2.ResumeLayout(false);
               this.ResumeLayout(false);

          }

          #endregion

          /// <summary>
          /// Designer component container; Dispose releases it when it is not null.
          /// </summary>
          private IContainer components;
          private Janus.Windows.EditControls.UIGroupBox groupConnectionPort;
          private Janus.Windows.EditControls.UIComboBox uiComboBoxPort;
          private RadioButton rdChoosePort;
          private RadioButton rdAutoFindPort;
          private Panel panel2;
          private Label labelDescrConnectionPort;
          private Label label7;
          private Janus.Windows.EditControls.UIButton uiButtonRefreshPortList;
     }
}
