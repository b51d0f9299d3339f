/*
 * Tests for MultiDeviceInfo: listing a restore folder's conf and extras with their passwords, Dirs
 * and versions, and writing the cfgRestore.xml index. They also check reuse of that index while
 * the folder size stays the same, the error codes for a missing folder or conf, and moving
 * received files to a new folder. Each test gets its own temporary folder, created in the
 * constructor and deleted with its contents in Dispose. The helpers write the files and recompute
 * the expected size that the index must record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using calravia.common.Exceptions;
using calravia.common.utils;
using Xunit;

namespace calravia.BravaZa.Tests
{
    public class MultiDeviceInfoTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID folder per test instance keeps tests from sharing files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public MultiDeviceInfoTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Recursive, since tests leave subfolders and the index inside.
            Directory.Delete(_dir, true);
        }

        private void Write(string name, string text)
        {
            File.WriteAllText(Path.Combine(_dir, name), text);
        }

        private void WriteXtz(string name, string dir, string id)
        {
            // The ID sets the file's length, which the index reuse test changes to alter the
            // folder size; V, R and B come back as "1", "2" and "3".
            Write(name, string.Format("<x><Dir>{0}</Dir><ID>{1}</ID><V>1</V><R>2</R><B>3</B></x>", dir, id));
        }

        private string DirSize()
        {
            // Only the conf and the two extras count, so notes.txt and cfgRestore.xml are left out
            // of the size the index must hold.
            long size = new[] { "conf.zip", "a.xtz", "b.xtz" }.Sum(n => new FileInfo(Path.Combine(_dir, n)).Length);
            return size.ToString();
        }

        private XmlDocument Index()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(_dir, "cfgRestore.xml"));
            return doc;
        }

        private void MakeRestoreFolder()
        {
            // The conf plus extras in Dir 3 and 5, the smallest valid restore folder.
            Write("conf.zip", "zip");
            WriteXtz("a.xtz", "3", "A");
            WriteXtz("b.xtz", "5", "B");
        }

        [Fact]
        public void SetCfgRestoreFiles_ListsConfAndExtrasAndWritesIndex()
        {
            MakeRestoreFolder();
            // A file that is neither conf.zip nor an extra, which must not be listed.
            Write("notes.txt", "not a restore file");
            MultiDeviceInfo m = new MultiDeviceInfo(1);

            // "xpwd" becomes the extras' password and "cpwd" the conf's, as the asserts below
            // show; true lets the index be used.
            m.SetCfgRestoreFiles(_dir, "xpwd", "cpwd", true);

            Assert.Equal(3, m.FileListTx.Count);
            BTFileInfo conf = m.FileListTx.Single(f => f.Name == "conf.zip");
            Assert.False(conf.IsExtra);
            // The conf is given Dir "0", which is also why a rule with Dir 0 appears below.
            Assert.Equal("0", conf.ExtraXmlInfo.Dir);
            Assert.Equal("cpwd", conf.Pwd);
            BTFileInfo b = m.FileListTx.Single(f => f.Name == "b.xtz");
            Assert.Equal("5|B|1|2|3", string.Join("|", b.ExtraXmlInfo.Dir, b.ExtraXmlInfo.Id,
                b.ExtraXmlInfo.Ver_V, b.ExtraXmlInfo.Ver_R, b.ExtraXmlInfo.Ver_B));
            BTFileInfo a = m.GetCfgRestoreFile("3");
            Assert.True(a.IsExtra && a.Name == "a.xtz" && a.Pwd == "xpwd" && a.ExtraXmlInfo.Id == "A");
            Assert.Contains(a, m.FileListTx);
            // One rule per Dir: 0 for the conf, 3 and 5 for the extras.
            Assert.Equal(new[] { 0, 3, 5 }, m.XtrFilesRules.Select(r => r.Dir).OrderBy(d => d));
            XmlDocument index = Index();
            Assert.Equal(DirSize(), index.SelectSingleNode("cfgRestoreInfo/dirSize").InnerText);
            // The index lists only the extras, not the conf.
            Assert.Equal(new[] { "a.xtz", "b.xtz" }, index.SelectNodes("cfgRestoreInfo/file")
                .Cast<XmlElement>().Select(e => e.GetAttribute("name")).OrderBy(n => n));
        }

        [Fact]
        public void SetCfgRestoreFiles_ReusesIndexUntilSizeChanges()
        {
            MakeRestoreFolder();
            MultiDeviceInfo m = new MultiDeviceInfo(1);
            m.SetCfgRestoreFiles(_dir, "xpwd", "cpwd", true);
            string indexPath = Path.Combine(_dir, "cfgRestore.xml");
            // Changing the ID inside the index keeps the folder files, and so their size,
            // unchanged; a Z read back below proves the index was reused instead of rescanned.
            File.WriteAllText(indexPath, File.ReadAllText(indexPath).Replace("<ID>A</ID>", "<ID>Z</ID>"));

            m.SetCfgRestoreFiles(_dir, "xpwd", "cpwd", true);
            Assert.Equal("Z", m.GetCfgRestoreFile("3").ExtraXmlInfo.Id);
            // Without the index's info, each extra's info is read from the file itself.
            m.SetCfgRestoreFiles(_dir, "xpwd", "cpwd", false);
            Assert.Equal("A", m.GetCfgRestoreFile("3").ExtraXmlInfo.Id);

            // "LONGER" lengthens a.xtz, so the folder size no longer matches the index, and the
            // info must be read afresh and the index rewritten.
            WriteXtz("a.xtz", "3", "LONGER");
            m.SetCfgRestoreFiles(_dir, "xpwd", "cpwd", true);
            Assert.Equal("LONGER", m.GetCfgRestoreFile("3").ExtraXmlInfo.Id);
            Assert.Equal(DirSize(), Index().SelectSingleNode("cfgRestoreInfo/dirSize").InnerText);
        }

        [Fact]
        public void SetCfgRestoreFiles_MissingFolderOrConf_Throws()
        {
            MultiDeviceInfo m = new MultiDeviceInfo(1);
            BTException noFolder = Assert.Throws<BTException>(
                () => m.SetCfgRestoreFiles(Path.Combine(_dir, "none"), "xpwd", "cpwd", true));
            // 9008 is the code for a folder that does not exist.
            Assert.Equal(9008, noFolder.ErrorCode);

            WriteXtz("a.xtz", "3", "A");
            BTException noConf = Assert.Throws<BTException>(() => m.SetCfgRestoreFiles(_dir, "xpwd", "cpwd", true));
            // 9007 is the code for a folder holding extras but no conf.zip.
            Assert.Equal(9007, noConf.ErrorCode);
        }

        [Fact]
        public void UpdateRxFilesFolder_MovesFilesAndEmptiesOldRoot()
        {
            string root = Path.Combine(_dir, "old");
            string sub = Path.Combine(root, "sub");
            string newFolder = Path.Combine(_dir, "new");
            Directory.CreateDirectory(sub);
            File.WriteAllText(Path.Combine(root, "conf.zip"), "zip");
            File.WriteAllText(Path.Combine(sub, "e.xtz"), "xtz");
            List<BTFileInfo> rx = new List<BTFileInfo>
            {
                new BTFileInfo(root, "conf.zip", "p", false) { ExtraXmlInfo = new ExtraXmlInfo { Dir = "0" } },
                new BTFileInfo(sub, "e.xtz", "p", true) { ExtraXmlInfo = new ExtraXmlInfo { Dir = "3" } }
            };
            // Empty tx list and the two rx files, the conf in root and an extra one level down.
            MultiDeviceInfo m = new MultiDeviceInfo(1, new List<BTFileInfo>(), rx, null, "", "", "", "");

            // No root given: the first rx file's folder is the root.
            m.UpdateRxFilesFolder(newFolder, null);

            // Each file keeps its place relative to the old root, so "sub" is recreated under the
            // new folder.
            Assert.Equal(new[] { newFolder, Path.Combine(newFolder, "sub") }, rx.Select(f => f.Folder));
            Assert.All(rx, f => Assert.True(File.Exists(Path.Combine(f.Folder, f.Name))));
            // The old root itself is kept but left with no files or subfolders.
            Assert.True(Directory.Exists(root));
            Assert.Empty(Directory.GetFileSystemEntries(root));
        }
    }
}
