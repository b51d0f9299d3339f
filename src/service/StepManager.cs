/*
 * Builds and drives the wizard's pages. It creates eight step controls, each holding this manager,
 * marks one as first according to the operation type and run mode, indexes them by step name, and
 * hides them all. Navigation state lives in the static WizardParameter.CurrentStep, not in this
 * class. Next and Prev read it, validate the current page where required, move it to another Step,
 * and then uninitialize and hide the page that was shown. They do not make the new page visible;
 * StepException does. Dispose uninitializes and disposes every page.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using calravia.BravaZa.steps;
using calravia.BravaZa.parameters;
using System.Collections;

namespace calravia.BravaZa.service
{
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class StepManager
    {
        /// <summary>
        /// Pages in creation order. Every element must also implement IStep, since the foreach
        /// loops cast each item to IStep and would throw InvalidCastException otherwise.
        /// </summary>
        private List<Control> _stepList;
        /// <summary>
        /// Maps each page's GetStepName() value to the page, so the Step held in
        /// WizardParameter.CurrentStep selects the control. Add throws ArgumentException on a
        /// repeated name, which aborts construction.
        /// </summary>
        private Hashtable _stepHT;

        internal List<Control> StepList
        {
            get { return _stepList; }
        }

        internal Control CurrentStep
        {
            // When no page is registered under the current Step, the Hashtable indexer returns
            // null and so does this property. Next and Prev rely on that null to skip hiding.
            get { return (_stepHT[WizardParameter.CurrentStep]) as Control; }
        }

        internal IStep CurrentIStep
        {
            // Next calls Validate on this without a null check, so every Step it validates needs a
            // registered page: Operation, Connection, the three port pages, ServicePackSelection
            // and DateTimer.
            get { return (_stepHT[WizardParameter.CurrentStep]) as IStep; }
        }

        public StepManager()
        {
            try
            {
                _stepList = new List<Control>();
                _stepHT = new Hashtable();
                // The hash is filled from the list, so InitStepList must run first.
                InitStepList();
                InitStepHash();
                UnvisibleAll();
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void InitStepList()
        {
            Control communicationTypeStep = new StepCommunicationType(this);
            this._stepList.Add(communicationTypeStep);
            Control dateTimeStep = new StepDateTime(this);
            this._stepList.Add(dateTimeStep);
            Control dataTransferStep = new StepDataTransfer(this);
            this._stepList.Add(dataTransferStep);
            Control operationStep = new StepOperation(this);
            this._stepList.Add(operationStep);
            Control ethernetStep = new StepEthernet(this);
            this._stepList.Add(ethernetStep);
            Control firmwareStep = new StepFirmware(this);
            this._stepList.Add(firmwareStep);
            Control serialPortStep = new StepSerialPort(this);
            this._stepList.Add(serialPortStep);
            Control usbDeviceStep = new StepUSBDevice(this);
            this._stepList.Add(usbDeviceStep);

            // Clearing every flag first leaves exactly one page marked first after the switch.
            // OperType and RunMode are read from WizardParameter, so they must be set before this
            // constructor runs.
            foreach (IStep step in this._stepList)
            {
                step.SetFirst(false);
            }
            // FirmwareUpdate, for example, marks the firmware page first. An Undefined operation
            // falls to the default case, which marks the operation page when RunMode is
            // opNotInited and the communication-type page otherwise.
            switch (WizardParameter.OperType)
            {
                case OperationType.DownloadConfiguration:                    
                    (dateTimeStep as IStep).SetFirst(true);
                    break;
                case OperationType.FirmwareUpdate:
                    (firmwareStep as IStep).SetFirst(true);
                    break;
                default:
                    if (WizardParameter.RunMode == WizardParameter.RunningMode.opNotInited)
                        (operationStep as IStep).SetFirst(true);
                    else
                        (communicationTypeStep as IStep).SetFirst(true);
                    break;
            }
        }

        private void InitStepHash()
        {
            foreach (IStep step in this._stepList)
            {
                this._stepHT.Add(step.GetStepName(), step);
            }
        }

        private void UnvisibleAll()
        {
            foreach (Control step in this._stepList)
            {
                step.Visible = false;
            }
        }

        /// <summary>
        /// Triggers the BACK button action
        /// </summary>
        public void Prev()
        {
            // The page shown before the move is remembered, so that after CurrentStep changes it
            // can be uninitialized and hidden.
            Control step = this.CurrentStep;

            // From DateTimer or ServicePackSelection the wizard moves back to Operation only when
            // RunMode is opNotInited. In other modes CurrentStep stays put, and the equality check
            // below returns without touching the page.
            switch (WizardParameter.CurrentStep)
            {
                case Step.DateTimer:
                    if (WizardParameter.RunMode == WizardParameter.RunningMode.opNotInited)
                        WizardParameter.CurrentStep = Step.Operation;
                    break;

                case Step.ServicePackSelection:
                    if (WizardParameter.RunMode == WizardParameter.RunningMode.opNotInited)
                        WizardParameter.CurrentStep = Step.Operation;
                    break;
	            
                // Mirrors the forward routes in Next. DownloadConfiguration returns to DateTimer
                // and FirmwareUpdate to ServicePackSelection, while other operations return to
                // Operation only in opNotInited mode.
                case Step.Connection:
                    switch (WizardParameter.OperType)
                    {
                        case OperationType.DownloadConfiguration:
                            WizardParameter.CurrentStep = Step.DateTimer;                            
                            break;                        
                        
                        case OperationType.FirmwareUpdate:
                            WizardParameter.CurrentStep = Step.ServicePackSelection;                            
                            break;
                        
                        default:
                            if (WizardParameter.RunMode == WizardParameter.RunningMode.opNotInited)
                                WizardParameter.CurrentStep = Step.Operation;
                            break;
                    }
                    break;
                
                case Step.SerialPort:
                    WizardParameter.CurrentStep = Step.Connection;
                    break;

                case Step.Ethernet:
                    WizardParameter.CurrentStep = Step.Connection;
                    break;
                case Step.USBDevice:
                    WizardParameter.CurrentStep = Step.Connection;
                    break;

                // Returns to the port page matching ConnType. A ConnType other than Serial,
                // Ethernet or USB leaves CurrentStep at DataTransfer.
                case Step.DataTransfer:
                    switch (WizardParameter.ConnType)
                    {
                        case SupportedProtocol.Serial:
                            WizardParameter.CurrentStep = Step.SerialPort;

                            break;
                        case SupportedProtocol.Ethernet:

                            WizardParameter.CurrentStep = Step.Ethernet;

                            break;
                        case SupportedProtocol.USB:

                            WizardParameter.CurrentStep = Step.USBDevice;

                            break;
                    }

                    break;

                case Step.Init:
                    break;

                case Step.Operation:
                    break;

                default:
                    break;
            }

            // The controls are compared by reference. If the Step did not change, nothing is
            // uninitialized or hidden, which is how a refused or no-op move keeps the current page
            // intact.
            if (step == this.CurrentStep) return;

            // UnInit runs on the old page before it is hidden. step is null when the previous Step
            // had no registered page.
            if (step != null)
            {
                (step as IStep).UnInit();
                step.Visible = false;
            }
        }

        /// <summary>
        /// Triggers the NEXT button action
        /// </summary>
        public void Next()
        {
            Control step = this.CurrentStep;

            switch (WizardParameter.CurrentStep)
            {
                // Leaving Init calls no Validate, so this move needs no registered page for Init.
                case Step.Init:
                    switch (WizardParameter.OperType)
                    {
                        case OperationType.Undefined:
                            WizardParameter.CurrentStep = Step.Operation;
                            break;
                        case OperationType.DownloadConfiguration:
                            WizardParameter.CurrentStep = Step.DateTimer;
                            break;
                        case OperationType.FirmwareUpdate:
                            WizardParameter.CurrentStep = Step.ServicePackSelection;
                            break;
                        default:
                            WizardParameter.CurrentStep = Step.Connection;
                            break;
                    }
                    break;

                case Step.Operation:
                    // When Validate returns false, CurrentStep is unchanged and the check near the
                    // end returns early, so the page stays shown for correction.
                    if (CurrentIStep.Validate())
                    {
                        switch (WizardParameter.OperType)
                        {
                            case OperationType.DownloadConfiguration:
                                WizardParameter.CurrentStep = Step.DateTimer;
                                break;
                            case OperationType.FirmwareUpdate:
                                WizardParameter.CurrentStep = Step.ServicePackSelection;
                                break;
                            default:
                                WizardParameter.CurrentStep = Step.Connection;
                                break;
                        }
                    }
                    break;

                case Step.Connection:
                    if (CurrentIStep.Validate())
                    {
                        // If validation passes but ConnType is not Serial, Ethernet or USB, the
                        // wizard stays on Connection.
                        switch (WizardParameter.ConnType)
                        {
                            case SupportedProtocol.Serial:
                                WizardParameter.CurrentStep = Step.SerialPort;
                                break;
                            case SupportedProtocol.Ethernet:
                                WizardParameter.CurrentStep = Step.Ethernet;
                                break;
                            case SupportedProtocol.USB:
                                WizardParameter.CurrentStep = Step.USBDevice;
                                break;
                        }
                    }
                    break;

                // All three connection pages lead to DataTransfer once their settings validate,
                // the reverse of the ConnType split in Prev.
                case Step.SerialPort:
                case Step.Ethernet:
                case Step.USBDevice:
                    if (CurrentIStep.Validate())
                    {
                        WizardParameter.CurrentStep = Step.DataTransfer;
                    }
                    break;

                case Step.ServicePackSelection:
                    if (CurrentIStep.Validate())
                    {
                        WizardParameter.CurrentStep = Step.Connection;
                    }
                    break;

                case Step.DateTimer:
                    if (CurrentIStep.Validate())
                    {
                        WizardParameter.CurrentStep = Step.Connection;
                    }
                    break;
                default:
                    break;
            }

            // Same early return as in Prev: an unchanged page is neither uninitialized nor hidden.
            if (step == this.CurrentStep) return;

            if (step != null)
            {
                (step as IStep).UnInit();
                step.Visible = false;
            }
        }

        /// <summary>
        /// Hides the captured page and makes the page registered for CurrentStep visible. When both
        /// are the same control, it returns and leaves visibility as it is.
        /// </summary>
        public void StepException()
        {
            Control step = this.CurrentStep;

            switch (WizardParameter.CurrentStep)
            {
                case Step.Init:
                    break;

                case Step.Operation:
                    break;

                case Step.Connection:

                    break;

                case Step.SerialPort:

                    break;
                case Step.EthernetSelectionMode:

                    break;
                case Step.Ethernet:

                    break;

                case Step.EthernetUPNP:

                    break;

                case Step.USBDevice:
                    break;

                case Step.ServicePackSelection:
                    break;

                case Step.DataTransfer:

                    break;

                case Step.DateTimer:                    
                    break;

                default:
                    break;
            }

            if (step == this.CurrentStep) return;

            if (step != null)
            {
                step.Visible = false;
            }

            CurrentStep.Visible = true;
        }

        internal void Dispose()
        {
            // Each page is uninitialized before being disposed. The catch only rethrows, so an
            // exception from one page stops the loop, leaving later pages undisposed and the
            // collections still filled.
            foreach (IStep step in _stepList)
            {
                if (step != null)
                {
                    try
                    {
                        step.UnInit();
                        step.Dispose();
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }
            // Once these fields are null, any further use of CurrentStep, Next or Prev throws
            // NullReferenceException, so the manager cannot be reused.
            _stepHT.Clear();
            _stepHT = null;
            _stepList.Clear();
            _stepList = null;
            // Requests an immediate collection of all generations after the pages have been
            // released.
            GC.Collect();
        }
    }
}
