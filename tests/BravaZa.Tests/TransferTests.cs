/*
 * Runs whole operations end to end, using the Wizard helpers to make a device folder from
 * key=value lines and extras placed in per-Dir subfolders. It then checks which files land on the
 * device or in tmp, and what out.xml and GetOperationResults report. The download tests pin down
 * the transfer rules. sendAndReceive sends a Dir. noAction sends it only when it depends on a conf
 * that is sent, or when another sent rule lists it as a dependency. sendWithIDCheck replaces an
 * extra of another ID only in a Dir the device marks as corrupted. A callback passed to Wizard.Run
 * fills in steps that need input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using calravia.common.utils;
using calravia.BravaZa.parameters;
using calravia.BravaZa.steps;
using calravia.BravaZa.utility;
using Xunit;

namespace calravia.BravaZa.Tests
{
    /// <summary>
    /// Each operation run from a job file through the wizard's transfer step, against a device
    /// folder the test makes, and what the host reads back from out.xml.
    /// </summary>
    public class TransferTests
    {
        /// <summary>
        /// The job's tmp folder, where files to send are staged and files received and out.xml are
        /// written; each test instance gets its own.
        /// </summary>
        private readonly string _tmp = Wizard.NewFolder();

        /// <summary>
        /// This helper hides System.IO.File inside the class, which is why file calls below spell
        /// out System.IO.File.
        /// </summary>
        private static BTFileInfo File(string folder, string name, bool isExtra)
        {
            return new BTFileInfo(folder, name, "pwd", isExtra);
        }

        /// <summary>
        /// confDependent defaults to false, so a noAction rule is then never sent on its own.
        /// </summary>
        private static ExtraFileRule Rule(int dir, ExtraFileRule.TxActionVal action, bool confDependent = false)
        {
            return new ExtraFileRule(dir, action, confDependent);
        }

        /// <summary>conf.zip and the extras of Dir 3, 5 and 7 in tmp, as a tx list.</summary>
        private List<BTFileInfo> ConfAndExtras357()
        {
            // Returns the conf first, then the extras with IDs A, B and C, in that order.
            System.IO.File.WriteAllText(Path.Combine(_tmp, "conf.zip"), "conf");
            Wizard.Extra(_tmp, "a.xtz", 3, "A");
            Wizard.Extra(_tmp, "b.xtz", 5, "B");
            Wizard.Extra(_tmp, "c.xtz", 7, "C");
            return new List<BTFileInfo> { File(_tmp, "conf.zip", false), File(_tmp, "a.xtz", true), File(_tmp, "b.xtz", true), File(_tmp, "c.xtz", true) };
        }

        /// <summary>
        /// Fails the test unless the job's results can be read; the code, its name and argument are
        /// discarded.
        /// </summary>
        private List<MultiDeviceInfo> Results(XMLHelper job, out bool completed)
        {
            int code;
            string codeName, arg;
            List<MultiDeviceInfo> devices;
            Assert.True(job.GetOperationResults(out completed, out code, out codeName, out arg, out devices));
            return devices;
        }

        /// <summary>
        /// Reads the text of one node of out.xml in tmp.
        /// </summary>
        private string OutXml(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(_tmp, "out.xml"));
            return doc.SelectSingleNode(path).InnerText;
        }

        [Fact]
        public void DeviceInfoWritesTheDeviceFieldsIntoOutXml()
        {
            // Each argument becomes one key=value line of the device's device.txt.
            Wizard.Device("fwver=2.1.0", "picver=7", "status=READY");

            Wizard.Run(Wizard.Job(OperationType.DeviceInfo, SupportedProtocol.USB, _tmp));

            Assert.Equal("2.1.0", OutXml("bravaza/deviceInfo/fwver"));
            Assert.Equal("7", OutXml("bravaza/deviceInfo/picver"));
            Assert.Equal("READY", OutXml("bravaza/deviceInfo/status"));
            Assert.Equal("True", OutXml("bravaza/result/operationCompleted"));
        }

        [Fact]
        public void UploadConfBringsTheConfAndExtrasIntoTmpByTheirRules()
        {
            string device = Wizard.Device("fwver=1.0");
            Directory.CreateDirectory(Path.Combine(device, "0"));
            System.IO.File.WriteAllText(Path.Combine(device, "0", "conf.zip"), "device conf");
            // An ampersand in the name checks that it survives being written into the XML job and
            // results.
            Wizard.Extra(Path.Combine(device, "3"), "R&D.xtz", 3, "A");
            Wizard.Extra(Path.Combine(device, "5"), "b.xtz", 5, "B");
            Wizard.Extra(Path.Combine(device, "7"), "c.xtz", 7, "C");
            MultiDeviceInfo rx = new MultiDeviceInfo(0);
            // Requests the conf; the calls below request Dir 3 whole and Dir 5 as info only.
            rx.SetCfgFileRxConf();
            rx.SetCfgFileRx(new BTFileInfo { ExtraXmlInfo = new ExtraXmlInfo { Dir = "3" } }, ExtraFileRule.RxActionVal.getFile, "3");
            rx.SetCfgFileRx(new BTFileInfo { ExtraXmlInfo = new ExtraXmlInfo { Dir = "5" } }, ExtraFileRule.RxActionVal.getInfo, "5");
            // A file with no rule of its own is received whole.
            rx.FileListRx.Add(new BTFileInfo { ExtraXmlInfo = new ExtraXmlInfo { Dir = "7" } });
            XMLHelper job = Wizard.Job(OperationType.UploadConf, SupportedProtocol.USB, _tmp, rx);

            Wizard.Run(job);

            bool completed;
            List<BTFileInfo> files = Results(job, out completed)[0].FileListRx;
            Assert.True(completed);
            Assert.Equal("device conf", System.IO.File.ReadAllText(Path.Combine(_tmp, "conf.zip")));
            Assert.True(System.IO.File.Exists(Path.Combine(_tmp, "R&D.xtz")));
            // getInfo brings the extra's info but no file, so b.xtz is absent.
            Assert.False(System.IO.File.Exists(Path.Combine(_tmp, "b.xtz")));
            Assert.True(System.IO.File.Exists(Path.Combine(_tmp, "c.xtz")));
            // Results follow the order of the request, and the info-only entry has an empty name.
            Assert.Equal(new[] { "conf.zip", "R&D.xtz", "", "c.xtz" }, files.Select(f => f.Name));
            // Every extra, the info-only one included, reports its ID; Skip(1) leaves out the
            // conf.
            Assert.Equal(new[] { "A", "B", "C" }, files.Skip(1).Select(f => f.ExtraXmlInfo.Id));
        }

        [Fact]
        public void DownloadSendsTheConfAndTheExtrasItsRulesSelectAndSetsTheClock()
        {
            string device = Wizard.Device("fwver=1.0");
            // Dir 0 and 3 send; Dir 5 is noAction but depends on the conf, which is sent, so it
            // goes too; Dir 7 stays, giving the folders 0, 3 and 5.
            XMLHelper job = Wizard.Job(OperationType.DownloadConfiguration, SupportedProtocol.USB, _tmp, Wizard.Tx(
                ConfAndExtras357(),
                Rule(0, ExtraFileRule.TxActionVal.sendAndReceive), Rule(3, ExtraFileRule.TxActionVal.sendAndReceive),
                Rule(5, ExtraFileRule.TxActionVal.noAction, true), Rule(7, ExtraFileRule.TxActionVal.noAction)));

            Wizard.Run(job);

            Assert.Equal(new[] { "0", "3", "5" }, Directory.GetDirectories(device).Select(Path.GetFileName).OrderBy(d => d));
            Assert.Equal("conf", System.IO.File.ReadAllText(Path.Combine(device, "0", "conf.zip")));
            string[] info = System.IO.File.ReadAllLines(Path.Combine(device, "device.txt"));
            // A download also sets the device's timezone and clock; only the clock's date part is
            // compared.
            Assert.Contains("timezone=001", info);
            Assert.Contains(info, l => l.StartsWith("clock=" + DateTime.Now.ToString("yyyy-MM-dd")));
            Assert.Equal("True", OutXml("bravaza/result/operationCompleted"));
        }

        [Fact]
        public void ConfNotToSendKeepsItsDependentsAndAnExtraTakesItsDependencies()
        {
            string device = Wizard.Device("fwver=1.0");
            // Dir 5 is sent and lists 7 as a dependency, so 7 is sent despite its own noAction.
            ExtraFileRule withDependency = Rule(5, ExtraFileRule.TxActionVal.sendAndReceive);
            withDependency.AddDependecy(7);
            // The conf is not sent, so Dir 3, which depends on it, is not sent either; only 5 and
            // 7 reach the device.
            XMLHelper job = Wizard.Job(OperationType.DownloadConfiguration, SupportedProtocol.USB, _tmp, Wizard.Tx(
                ConfAndExtras357(),
                Rule(0, ExtraFileRule.TxActionVal.noAction), Rule(3, ExtraFileRule.TxActionVal.noAction, true), withDependency,
                Rule(7, ExtraFileRule.TxActionVal.noAction)));

            Wizard.Run(job);

            Assert.Equal(new[] { "5", "7" }, Directory.GetDirectories(device).Select(Path.GetFileName).OrderBy(d => d));
        }

        [Theory]
        [InlineData("7", true)]
        [InlineData("", false)]
        public void AnExtraOfAnotherIdIsSentWithIdCheckOnlyToACorruptedDir(string corrupted, bool sent)
        {
            Wizard.Extra(_tmp, "new.xtz", 7, "NEW");
            // The device holds ID OLD in Dir 7 while the file to send has ID NEW; "corrupted=7"
            // marks that Dir as corrupted, "" marks none.
            string device = Wizard.Device("fwver=1.0", "corrupted=" + corrupted);
            Wizard.Extra(Path.Combine(device, "7"), "old.xtz", 7, "OLD");
            XMLHelper job = Wizard.Job(OperationType.DownloadConfiguration, SupportedProtocol.USB, _tmp, Wizard.Tx(
                new List<BTFileInfo> { File(_tmp, "new.xtz", true) }, Rule(7, ExtraFileRule.TxActionVal.sendWithIDCheck)));

            Wizard.Run(job);

            Assert.Equal(sent, System.IO.File.Exists(Path.Combine(device, "7", "new.xtz")));
            // When the extra is not sent, the operation is reported as not completed.
            Assert.Equal(sent ? "True" : "False", OutXml("bravaza/result/operationCompleted"));
        }

        [Fact]
        public void ObsoleteEntrySendsTheRestoreAndTransferListsWholeAndReturnsWhatWasSent()
        {
            string device = Wizard.Device("fwver=1.0");
            List<BTFileInfo> files = ConfAndExtras357();
            List<BTFileInfo> transfer = files.Skip(1).ToList();
            DeviceInfo info = null;
            bool completed = false;

#pragma warning disable 612
            Wizard.Walk(() => BravaZa.RunEmbedded(null, "caption", OperationType.DownloadConfiguration, SupportedProtocol.USB, "en",
                _tmp, ".", ".", "1.0", "", "", "1", "", "", null, files.Take(1).ToList(), "", "", "", "", "", "", "", "", "", "",
                "conf.zip", _tmp, 0, 1, 1, 1, "001", 0, ref transfer, out info, out completed));
#pragma warning restore 612

            // Every Dir arrives, since no rules are given and both lists are sent whole.
            Assert.Equal(new[] { "0", "3", "5", "7" }, Directory.GetDirectories(device).Select(Path.GetFileName).OrderBy(d => d));
            // On return transfer holds everything sent, the conf included, so it equals the full
            // list.
            Assert.Equal(files, transfer);
            Assert.Equal("1.0", info.FwVer);
        }

        [Fact]
        public void FirmwareUpdateChangesTheDeviceFirmwareVersion()
        {
            string servicePack = Path.Combine(_tmp, "sp.fwz");
            // A service pack file that asks for a full update to version 3.0.0.
            System.IO.File.WriteAllLines(servicePack, new[] { "updateType=full", "frwVersion=3.0.0" });
            string device = Wizard.Device("fwver=1.0");

            List<Step> shown = Wizard.Run(Wizard.Job(OperationType.FirmwareUpdate, SupportedProtocol.USB, _tmp), (form, step) =>
            {
                // Fills in the path box when the service pack step appears; shown records the
                // steps in the order they were displayed.
                if (step == Step.ServicePackSelection) Wizard.Find<TextBox>(form, "editBoxFileFW").Text = servicePack;
            });

            Assert.Equal(Step.ServicePackSelection, shown[0]);
            Assert.Contains("fwver=3.0.0", System.IO.File.ReadAllLines(Path.Combine(device, "device.txt")));
            Assert.Equal("3.0.0", OutXml("bravaza/deviceInfo/fwver"));
        }

        [Fact]
        public void ExtraInfoListsTheExtrasTheDeviceHolds()
        {
            string device = Wizard.Device("fwver=1.0");
            Wizard.Extra(Path.Combine(device, "3"), "a.xtz", 3, "A");
            Wizard.Extra(Path.Combine(device, "5"), "b.xtz", 5, "B");
            XMLHelper job = Wizard.Job(OperationType.ExtraInfo, SupportedProtocol.USB, _tmp);

            Wizard.Run(job);

            bool completed;
            List<BTFileInfo> files = Results(job, out completed)[0].FileListRx;
            // One entry per extra found on the device, built from its Dir, ID and file name.
            Assert.Equal(new[] { "3:A:a.xtz", "5:B:b.xtz" }, files.Select(f => f.ExtraXmlInfo.Dir + ":" + f.ExtraXmlInfo.Id + ":" + f.Name));
        }

        [Fact]
        public void AnAbsentDeviceEndsInAnErrorShownToTheUser()
        {
            // Points the device at a folder that does not exist, so it cannot be reached.
            Environment.SetEnvironmentVariable("BTESU_DEVICE_DIR", Path.Combine(_tmp, "no-device"));

            Wizard.Run(Wizard.Job(OperationType.DeviceInfo, SupportedProtocol.Serial, _tmp), (form, step) =>
            {
                // The serial protocol brings up the port step, where automatic port search is
                // chosen.
                if (step == Step.SerialPort) Wizard.Find<RadioButton>(form, "rdAutoFindPort").Checked = true;
            });

            // Status holds the message last shown to the user.
            Assert.Equal("The operation failed: The device can't be reached.", Wizard.Status);
            Assert.Equal("False", OutXml("bravaza/result/operationCompleted"));
        }
    }
}
