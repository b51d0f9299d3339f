/*
 * Drives the real wizard window through Wizard.Run, which presses Next on each step after the
 * lambda has filled it in or clicked elsewhere. Each test then checks the order of steps shown,
 * the values left in the static WizardParameter, and what reached the device folder or out.xml.
 * Wizard.Device points the device at a fresh folder through an environment variable. Because that
 * variable and WizardParameter are shared, the assembly disables parallel test runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using calravia.common.utils;
using calravia.BravaZa.parameters;
using calravia.BravaZa.steps;
using calravia.BravaZa.utility;
using Xunit;

namespace calravia.BravaZa.Tests
{
    /// <summary>The wizard window's steps, walked through the real StepManager and FormBravaZa.</summary>
    public class WizardTests
    {
        [Fact]
        public void DownloadPresetWalksDateConnectionSerialTransferAndBack()
        {
            string tmp = Wizard.NewFolder();
            File.WriteAllText(Path.Combine(tmp, "conf.zip"), "conf");
            Wizard.Device("fwver=1.0");
            XMLHelper job = Wizard.Job(OperationType.DownloadConfiguration, SupportedProtocol.Serial, tmp,
                Wizard.Tx(new List<BTFileInfo> { new BTFileInfo(tmp, "conf.zip", "", false) }));
            // backFirst limits the Back press to the first visit of DataTransfer; otherwise the
            // walk would bounce between the two steps until its deadline.
            bool backFirst = true, backEnabledOnFirst = true;

            List<Step> shown = Wizard.Run(job, (form, step) =>
            {
                if (step == Step.DateTimer) backEnabledOnFirst = Wizard.Find<Button>(form, "buttonBack").Enabled;
                if (step == Step.SerialPort) Wizard.Find<RadioButton>(form, "rdAutoFindPort").Checked = true;
                if (step == Step.DataTransfer && backFirst)
                {
                    backFirst = false;
                    // The click changes CurrentStep inside atStep, so Walk sees the step has moved
                    // and does not also press Next in this tick.
                    Wizard.Find<Button>(form, "buttonBack").PerformClick();
                }
            });

            // With the operation preset, the walk starts at DateTimer rather than Operation.
            // Serial adds the SerialPort step, and the single Back click repeats the last two
            // steps.
            Assert.Equal("DateTimer,Connection,SerialPort,DataTransfer,SerialPort,DataTransfer", string.Join(",", shown));
            Assert.False(backEnabledOnFirst);
            Assert.Equal("16", WizardParameter.EndPort);
        }

        [Fact]
        public void UndefinedOperationStartsAtTheOperationStepAndRunsTheChoice()
        {
            string tmp = Wizard.NewFolder();
            // Each argument becomes one line of device.txt, and the fwver value is expected to
            // reach out.xml for the info operation.
            Wizard.Device("fwver=2.5", "picver=7", "status=OK");
            XMLHelper job = Wizard.Job(OperationType.Undefined, SupportedProtocol.USB, tmp);

            List<Step> shown = Wizard.Run(job, (form, step) =>
            {
                if (step == Step.Operation) Wizard.Find<RadioButton>(form, "rdInfo").Checked = true;
            });

            // Choosing info skips DateTimer, unlike the extra choices in the next test. USB leads
            // to the USBDevice step.
            Assert.Equal("Operation,Connection,USBDevice,DataTransfer", string.Join(",", shown));
            Assert.Equal(OperationType.DeviceInfo, WizardParameter.OperType);
            Assert.Contains("<fwver>2.5</fwver>", File.ReadAllText(Path.Combine(tmp, "out.xml")));
        }

        /// <summary>
        /// Traced: rdDownExtra copies a.xtz into the device's folder 3, matching its Dir, and
        /// leaves folder 0 without conf.zip. rdDownConfExtra copies both.
        /// </summary>
        [Theory]
        [InlineData("rdDownExtra", false)]
        [InlineData("rdDownConfExtra", true)]
        public void ExtraChoicesDownloadEveryExtraAndTheConfOnlyWithConfig(string choice, bool confSent)
        {
            string tmp = Wizard.NewFolder();
            File.WriteAllText(Path.Combine(tmp, "conf.zip"), "conf");
            Wizard.Extra(tmp, "a.xtz", 3, "A");
            string device = Wizard.Device("fwver=1.0");
            XMLHelper job = Wizard.Job(OperationType.Undefined, SupportedProtocol.USB, tmp,
                Wizard.Tx(new List<BTFileInfo> { new BTFileInfo(tmp, "conf.zip", "", false), new BTFileInfo(tmp, "a.xtz", "", true) },
                    new ExtraFileRule(3, ExtraFileRule.TxActionVal.noAction, false)));

            List<Step> shown = Wizard.Run(job, (form, step) =>
            {
                if (step == Step.Operation) Wizard.Find<RadioButton>(form, choice).Checked = true;
            });

            Assert.Equal("Operation,DateTimer,Connection,USBDevice,DataTransfer", string.Join(",", shown));
            Assert.True(File.Exists(Path.Combine(device, "3", "a.xtz")));
            Assert.Equal(confSent, File.Exists(Path.Combine(device, "0", "conf.zip")));
        }

        [Fact]
        public void EmptyIpAddressIsRefusedAndTheStepStays()
        {
            string tmp = Wizard.NewFolder();
            Wizard.Device("fwver=1.0");
            XMLHelper job = Wizard.Job(OperationType.DeviceInfo, SupportedProtocol.Ethernet, tmp);
            int atEthernet = 0;

            // Walk only adds a step when it differs from the last one, so Ethernet is recorded
            // once even though atStep runs there twice. On the first visit the IP is empty and
            // Next raises the Attention box, whose caption Walk keeps. On the second visit the IP
            // is filled, and Next moves on.
            List<Step> shown = Wizard.Run(job, (form, step) =>
            {
                // The step check comes first, so the counter only counts ticks spent on Ethernet.
                if (step == Step.Ethernet && ++atEthernet == 2) Wizard.Find<TextBox>(form, "editBoxIPAddress").Text = "127.0.0.1";
            });

            Assert.Equal("Connection,Ethernet,DataTransfer", string.Join(",", shown));
            Assert.Equal(2, atEthernet);
            Assert.Equal(new[] { "Attention" }, Wizard.Messages);
            Assert.Equal("127.0.0.1", WizardParameter.IPAddress);
        }
    }
}
