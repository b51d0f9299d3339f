/*
 * A wizard step where the user picks the date and time to set on the device. The constructor
 * localizes the captions, seeds the calendar with the current local time and applies the theme
 * when one is loaded. Validate copies the chosen value into WizardParameter.DeviceDateTime. Each
 * time the step becomes visible, focus moves to the calendar.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using calravia.BravaZa.service;
using calravia.BravaZa.utility;
using calravia.BravaZa.internationalization;
using calravia.BravaZa.parameters;


namespace calravia.BravaZa.steps
{
    [ComVisible(false)]
    public partial class StepDateTime : UserControl,IStep,LocalizedObj
    {
        private StepManager sm = null;
        /// <summary>
        /// Fixed identifier that GetStepName reports for this step.
        /// </summary>
        private Step _stepName = Step.DateTimer;
		private bool _isFirst = false;

        public StepDateTime(StepManager sm)
        {
    		this.sm = sm;
    		
    		InitializeComponent();
            
            Localize();


            // Seeded once at construction, so a step created well before it is shown keeps that
            // older time unless the user changes it.
            calendarComboTmstDevice.Value = DateTime.Now;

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
        public bool Validate()
		{
		    // No range check is made and validation always succeeds; whatever the calendar holds
		    // becomes the device time.
		    WizardParameter.DeviceDateTime = calendarComboTmstDevice.Value;
		    return true;
		}

		public bool IsFirst()
		{
			return _isFirst;
		}
		public bool SetFirst(bool isFirst)
        {
            // Returns the value just stored, not the previous one.
            _isFirst = isFirst;

            return _isFirst;
        }
        public bool IsLast()
        {
            // This step never ends the wizard.
            return false;
        }
        
        /// <summary>
        /// chiamato allo spostamento indietro del wizard per eseguire operazioni di
        /// mantenimento stato dello step corrente.
        /// </summary>
        public void UnInit()
        {
        } 
		#endregion
		

        private void StepDateTime_VisibleChanged(object sender, EventArgs e)
        {
            // Only becoming visible triggers Initialize; hiding the step does nothing.
            if (Visible) Initialize();
        }

        #region interfaccia Initializable
        public void Initialize()
        {
            this.calendarComboTmstDevice.Focus();
        }
        #endregion

        #region Localized
        public void Localize()
        {
            this.groupHourDate.Text = GenericUtility.RM.GetString(@"steps.StepDateTime.caption");
            labelDescrHourDate.Text = GenericUtility.RM.GetString(@"steps.StepDateTime.info");
            labelDateTime.Text = GenericUtility.RM.GetString(@"steps.StepDateTime.labelDateTime");
            // The time-zone label is localized even though the designer keeps it and its combo
            // hidden.
            labelTimeZone.Text = GenericUtility.RM.GetString(@"steps.StepDateTime.labelTimeZone");
        }
        #endregion
    }
}
