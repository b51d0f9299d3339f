/*
 * Names the wizard's panels and the contract each panel implements. Step members after Init take
 * consecutive values from 1, and IStep extends IDisposable, so each panel must release its
 * resources when disposed.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace calravia.BravaZa.steps
{
    /// <summary>
    /// Steps
    /// </summary>
    [ComVisible(false)]
    public enum Step
    {
        /// <summary>
        /// Only Init is explicit, so Operation is 1 and DateTimer is 10; inserting a member shifts
        /// every value after it.
        /// </summary>
        Init = 0,
        Operation,
        Connection,
        SerialPort,
        EthernetSelectionMode,
        Ethernet,
        EthernetUPNP,
        USBDevice,
        ServicePackSelection,
        DataTransfer,
        DateTimer
    }

    /// <summary>
    /// Generic interface for a step (panel)
    /// </summary>
    [ComVisible(false)]
    public interface IStep : IDisposable
    {
        Step GetStepName();
        void Initialize();
        bool Validate();
        bool SetFirst(bool val);
        bool IsFirst();
        bool IsLast();
        void UnInit();
    }
}
