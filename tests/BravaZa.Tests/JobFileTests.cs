/*
 * Tests that BravaZa rejects a broken job before any wizard runs, and that XmlIOManager's
 * file-list readers refuse incomplete entries. Each test instance gets a fresh temp folder holding
 * conf.zip, and the folder is removed in Dispose. NewJob builds a valid one-device job through
 * XMLHelper, and a test then breaks one part of it. The job is run through BravaZa.RunEmbedded,
 * and the error code, code name and argument are read back through the same helper from the output
 * file it names. The reader tests call XmlIOManager directly, either on XMLHelper's own document
 * or on a small document built by hand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using calravia.common.Exceptions;
using calravia.common.utils;
using calravia.BravaZa.parameters;
using calravia.BravaZa.utility;
using Xunit;

namespace calravia.BravaZa.Tests
{
    // Every job here must fail in the job-file checks: a job that passes them opens the modal wizard.
    public class JobFileTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so the Guid gives each test its own folder and
        /// none sees another's out.xml or job.xml.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public JobFileTests()
        {
            Directory.CreateDirectory(_dir);
            // NewJob names conf.zip as the conf file. The cases that keep it expect errors other
            // than a missing file, so it has to exist; only its presence matters here.
            File.WriteAllText(Path.Combine(_dir, "conf.zip"), "zip");
        }

        public void Dispose()
        {
            // Deleting recursively also removes the out.xml and job.xml that the runs wrote.
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// A null txFile leaves the device with an empty tx list, which the theory uses to reach
        /// the 9005 and 9006 errors. Null rules become an empty rule list.
        /// </summary>
        private XMLHelper NewJob(OperationType op, string txFile, List<ExtraFileRule> rules)
        {
            XMLHelper h = new XMLHelper();
            h.Operation = op;
            h.ProjectTmpFolder = _dir;
            h.ProjectTmpFrwFolder = _dir;
            h.ZipConfFileName = "conf.zip";
            h.ManagedFirmwareVersion = "1.0.0";
            h.TimeZone = "001";
            // BravaZa writes its result to this path, and GetOperationResults on the same helper
            // reads it back, which ties a run to its assertions.
            h.OutputFilename = Path.Combine(_dir, "out.xml");
            h.SetPasswords("c", "z", "u1", "p1", "u2", "p2", "u3", "p3", "u4", "p4", "u5", "p5");
            h.SetDevice("eth", "usb", "dev", 1, 2, 3, 4);
            List<BTFileInfo> tx = new List<BTFileInfo>();
            if (txFile != null)
            {
                tx.Add(new BTFileInfo(_dir, txFile, "pwd", false));
            }
            h.AddMultiDeviceInfo(1, tx, new List<BTFileInfo>(), rules ?? new List<ExtraFileRule>(), "", "", "", "");
            return h;
        }

        /// <summary>
        /// This uses the XmlDocument overload, so a test can edit the document in memory without
        /// saving it. It asserts that a result was written and that the operation did not complete,
        /// then returns the numeric code.
        /// </summary>
        private static int Run(XMLHelper h, XmlDocument doc, out string codeName, out string arg)
        {
            new BravaZa().RunEmbedded("caption", doc);
            bool completed;
            int code;
            List<MultiDeviceInfo> devices;
            Assert.True(h.GetOperationResults(out completed, out code, out codeName, out arg, out devices));
            Assert.False(completed);
            return code;
        }

        [Fact]
        public void RunEmbedded_TxFileMissing_ReportsItInOutput()
        {
            List<ExtraFileRule> rules = new List<ExtraFileRule>
            {
                new ExtraFileRule(0, ExtraFileRule.TxActionVal.sendAndReceive, false)
            };
            // The single rule has Dir 0, while missing.zip does not exist in the folder, so the
            // file check is what fails.
            XMLHelper h = NewJob(OperationType.DownloadConfiguration, "missing.zip", rules);
            string job = Path.Combine(_dir, "job.xml"), codeName, arg;
            h.GetXmlDocument().Save(job);
            bool completed;
            int code;
            List<MultiDeviceInfo> devices;

            ((IBravaZa)new BravaZa()).RunEmbedded("caption", job);

            Assert.True(h.GetOperationResults(out completed, out code, out codeName, out arg, out devices));
            Assert.False(completed);
            Assert.Equal(9007, code);
            Assert.Equal("cfgFileNotValidFileNotFound", codeName);
            // The argument is the full path of the file that was not found, not only its name.
            Assert.Equal(Path.Combine(_dir, "missing.zip"), arg);
        }

        // node: the job-file node to edit; text null removes it.
        [Theory]
        [InlineData(OperationType.DownloadConfiguration, "conf.zip", "bravaza/timeZone", null, 9004, "bravaza/timeZone")]
        [InlineData(OperationType.DownloadConfiguration, "conf.zip", "bravaza/rebootMinDelay", "x", 9004, "bravaza/rebootMinDelay")]
        [InlineData(OperationType.UploadConf, null, null, null, 9005, "fileManagement/fileList")]
        [InlineData(OperationType.DownloadConfiguration, null, null, null, 9006, "fileManagement/fileList")]
        [InlineData(OperationType.DownloadConfiguration, "conf.zip", "bravaza/fileManagement/fileList/fileRelations", null,
            9003, "bravaza/fileManagement/fileList/fileRelations")]
        public void RunEmbedded_BadJob_ReportsError(OperationType op, string txFile, string node, string text,
            int expectedCode, string expectedArg)
        {
            XMLHelper h = NewJob(op, txFile, null);
            XmlDocument doc = h.GetXmlDocument();
            if (node != null)
            {
                // The path is taken from the document node, so it starts at the bravaza root. A
                // path missing from what XMLHelper writes gives null here, and the next line
                // throws.
                XmlNode n = doc.SelectSingleNode(node);
                if (text == null)
                {
                    n.ParentNode.RemoveChild(n);
                }
                else
                {
                    n.InnerText = text;
                }
            }
            string codeName, arg;

            Assert.Equal(expectedCode, Run(h, doc, out codeName, out arg));
            Assert.Equal(expectedArg, arg);
        }

        /// <summary>
        /// This checks a round trip: a rule with Dir 3, sendWithIDCheck, conf-dependent and
        /// depending on 5 is written by XMLHelper and must be read back unchanged.
        /// </summary>
        [Fact]
        public void RulesFromXML_ReadsDependenciesWrittenByXMLHelper()
        {
            ExtraFileRule rule = new ExtraFileRule(3, ExtraFileRule.TxActionVal.sendWithIDCheck, true);
            rule.AddDependecy(5);
            XMLHelper h = NewJob(OperationType.DownloadConfiguration, "conf.zip", new List<ExtraFileRule> { rule });

            List<ExtraFileRule> read = XmlIOManager.RulesFromXML(XmlIOManager.FileListType.tx, h.GetXmlDocument()).GetList();

            // Assert.Single also fails if more than one rule comes back, so the reader must not
            // add entries of its own.
            ExtraFileRule r = Assert.Single(read);
            Assert.Equal(3, r.Dir);
            Assert.Equal(ExtraFileRule.TxActionVal.sendWithIDCheck, r.TxAction);
            Assert.True(r.ConfDependent);
            Assert.Equal(new[] { 5 }, r.GetAllDependecies());
        }

        /// <summary>
        /// The two tx cases each keep one attribute of extra and drop the other; both give 9003.
        /// The rx item without its key field gives 9005.
        /// </summary>
        [Theory]
        [InlineData("tx", "<fileRelations><extra sndrcv=\"1\"/></fileRelations>", 9003)]
        [InlineData("tx", "<fileRelations><extra dir=\"3\"/></fileRelations>", 9003)]
        [InlineData("rx", "<item op=\"1\"/>", 9005)]
        public void Readers_ItemWithoutKeyField_Throw(string type, string content, int expectedCode)
        {
            XmlDocument doc = new XmlDocument();
            // The document is built by hand with only the file list, so the readers see nothing
            // but the entry under test.
            doc.LoadXml(string.Format("<bravaza><fileManagement><fileList type=\"{0}\">{1}</fileList></fileManagement></bravaza>",
                type, content));

            BTException ex = Assert.Throws<BTException>(() =>
            {
                if (type == "tx")
                {
                    XmlIOManager.RulesFromXML(XmlIOManager.FileListType.tx, doc);
                }
                else
                {
                    XmlIOManager.FilesFromXML(XmlIOManager.FileListType.rx, doc, OperationType.UploadConf);
                }
            });
            Assert.Equal(expectedCode, ex.ErrorCode);
        }
    }
}
