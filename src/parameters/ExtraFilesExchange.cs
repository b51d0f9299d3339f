/*
 * Reads the file-management section of an input XML document into exchange rules and file lists,
 * and afterwards writes a result XML. XmlIOManager.RulesFromXML turns each extra element (tx) or
 * item element (rx) into an ExtraFileRule keyed by an integer directory ID and collects them in
 * ExtraFilesRules. FilesFromXML turns item elements into BTFileInfo entries held by ExtraFiles.
 * ExtraFilesRules then answers per-directory questions by scanning its list: whether to send,
 * whether an ID check is needed, conf dependency and dependencies. OutputToXML fills a fixed
 * result template from the device info and the first device's received-file list, then saves it to
 * disk.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using calravia.common.Exceptions;
using calravia.common.utils;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;

namespace calravia.BravaZa.parameters
{
    /// <summary>
    /// classe che rappresenta un nodo, di fatto una regola per cui 
    /// uno o piu file devono essere inviati/ricevuti o meno 
    /// </summary>
    [ComVisible(false)]
    public class ExtraFileRule
    {
        /// <summary>
        /// Directory ID the rule applies to. ID 0 is the configuration file (see confFileDir in
        /// ExtraFilesRules), and ForceSend leaves that rule alone.
        /// </summary>
        private int _dir;
        /// <summary>
        /// Set only by the TX constructor or the TxAction setter. A rule built with the RX
        /// constructor keeps the enum default 0, which is noAction, so IsExtraToSend reports false
        /// for it.
        /// </summary>
        private TxActionVal _txVal;

        public int Dir
        {
            get { return _dir; }
            set { _dir = value; }
        }

        public TxActionVal TxAction
        {
            get { return _txVal; }
            set { _txVal = value; }
        }

        /// <summary>
        /// Set only by the RX constructor or the setter. A TX rule keeps the default 0, which is
        /// getInfo and not undefined.
        /// </summary>
        private RxActionVal _rxVal;

        public RxActionVal RxAction
        {
            get { return _rxVal; }
            set { _rxVal = value; }
        }

        /// <summary>
        /// True when the tx extra element carries conf="1"; it is read back through
        /// ExtraFilesRules.IsExtraConfDependent. RX rules leave it false.
        /// </summary>
        private bool _confDependent;
        public bool ConfDependent
        {
            get { return _confDependent; }
            set { _confDependent = value; }
        }

        /// <summary>
        /// lista delle directory dipendenti, di fatto lista di ID
        /// </summary>
        private List<int> _dependecies = new List<int>();
        /// <summary>
        /// costruttre per regola TX
        /// </summary>
        public ExtraFileRule(int dir, TxActionVal txVal, bool confDependent)
        {
            // Dependencies start empty; RulesFromXML adds them one by one with AddDependecy after
            // construction.
            _dir = dir;
            _txVal = txVal;
            _confDependent = confDependent;
        }
        /// <summary>
        /// costruttre per regola RX
        /// </summary>
        public ExtraFileRule(int dir, RxActionVal rxVal)
        {
            _dir = dir;
            _rxVal = rxVal;
        }


        /// <summary>
        /// Appends without checking for duplicates, so an ID nested twice in the XML appears twice.
        /// </summary>
        public void AddDependecy(int dir)
        {
            _dependecies.Add(dir);
        }

        /// <summary>
        /// Returns the rule's own list, not a copy, so adding to or clearing the result changes the
        /// rule.
        /// </summary>
        public List<int> GetAllDependecies()
        {
            return _dependecies;
        }

        /// <summary>
        /// The values are undefined -1, noAction 0, sendAndReceive 1 and sendWithIDCheck 2.
        /// IsConfToSend and IsExtraToSend rely on this order and treat any value above 0 as a send.
        /// </summary>
        public enum TxActionVal
        {
            undefined = -1,
            noAction,
            sendAndReceive,
            sendWithIDCheck
        }

        /// <summary>
        /// The values are undefined -1, getInfo 0 and getFile 1. RulesFromXML casts the op
        /// attribute straight to this type, so op="1" means getFile.
        /// </summary>
        public enum RxActionVal
        {
            undefined = -1,
            getInfo,
            getFile
        }

        /// <summary>
        /// Turns any rule except the configuration file (ID 0) into sendAndReceive, overwriting
        /// noAction or sendWithIDCheck, so a forced rule no longer passes RequiresIDCheck. On the
        /// ID 0 rule it does nothing.
        /// </summary>
        internal void ForceSend()
        {
            if (_dir != 0)
            {
                this._txVal = ExtraFileRule.TxActionVal.sendAndReceive;
            }
        }
    }

    /// <summary>
    /// questa classe contiene tutte le Rules relative all'exchange file  e 
    /// che io metto/leggo da Xml 
    /// </summary>
    [ComVisible(false)]
    public class ExtraFilesRules
    {
        /// <summary>
        /// espone tutte le regole
        /// </summary>
        private List<ExtraFileRule> _extraFilesRules = new List<ExtraFileRule>();

        /// <summary>
        /// There is no check for an existing rule with the same Dir. Duplicates are kept in
        /// insertion order, and that order decides which one the lookups below see.
        /// </summary>
        public void Add(ExtraFileRule f)
        {
            _extraFilesRules.Add(f);
        }

        /// <summary>
        /// Returns the live list, so changes made through it, such as ForceSend on an element,
        /// affect later lookups.
        /// </summary>
        public List<ExtraFileRule> GetList()
        {
            return _extraFilesRules;
        }

        /// <summary>
        /// Adopts the caller's list instance, so later edits by either side are shared.
        /// </summary>
        public void SetList(List<ExtraFileRule> rules)
        {
            _extraFilesRules = rules;
        }

        /// <summary>
        /// restituisce le directory (ID) da cui dipende quella richiesta
        /// </summary>
        internal List<int> GetDependecies(int dir)
        {
            // Starts as a fresh empty list, so a dir with no rule yields an empty list rather than
            // null.
            List<int> dependecies = new List<int>();
            for (int i = 0; i < this._extraFilesRules.Count; i++)
            {
                // The loop does not stop at a match, so with two rules for the same dir the later
                // rule's dependency list is returned. That list is the rule's own list, not a
                // copy.
                if (this._extraFilesRules[i].Dir == dir)
                {
                    dependecies = _extraFilesRules[i].GetAllDependecies();
                }
            }
            return dependecies;
        }

        /// <summary>
        /// Directory ID reserved for the configuration file. The same 0 is skipped during RX
        /// parsing and ignored by ForceSend.
        /// </summary>
        const int confFileDir = 0;
        /// <summary>
        /// True only if the first rule with ID 0 has sendAndReceive or sendWithIDCheck. A missing
        /// rule, noAction or undefined all give false.
        /// </summary>
        internal bool IsConfToSend()
        {
            for (int i = 0; i < this._extraFilesRules.Count; i++)
            {
                if (this._extraFilesRules[i].Dir == confFileDir)
                {
                    return (this._extraFilesRules[i].TxAction > 0);
                }
            }
            return false;
        }

        /// <summary>
        /// Same test as IsConfToSend for any directory. For example, a rule for dir 3 with
        /// sndrcv="2" gives true, sndrcv="0" gives false, and a dir with no rule gives false.
        /// </summary>
        internal bool IsExtraToSend(int dir)
        {
            for (int i = 0; i < this._extraFilesRules.Count; i++)
            {
                if (this._extraFilesRules[i].Dir == dir)
                {
                    return (this._extraFilesRules[i].TxAction > 0);
                }
            }
            return false;
        }

        /// <summary>
        /// The dir is compared as a decimal string, so dir 4 matches the entry "4" but not "04". A
        /// match returns false before the rules are consulted, so a listed directory never requires
        /// the ID check. Otherwise only sendWithIDCheck on the first rule for the dir gives true.
        /// </summary>
        internal bool RequiresIDCheck(int dir, List<string> corruptedExtraDirList)
        {
            if (corruptedExtraDirList.Contains(dir.ToString()))
            {
                return false;
            }

            for (int i = 0; i < this._extraFilesRules.Count; i++)
            {
                if (this._extraFilesRules[i].Dir == dir)
                {
                    return (this._extraFilesRules[i].TxAction == ExtraFileRule.TxActionVal.sendWithIDCheck);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the ConfDependent flag of the first rule for the dir, or false when the dir has
        /// no rule.
        /// </summary>
        internal bool IsExtraConfDependent(int dir)
        {
            for (int i = 0; i < this._extraFilesRules.Count; i++)
            {
                if (this._extraFilesRules[i].Dir == dir)
                {
                    return (this._extraFilesRules[i].ConfDependent);
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Ordered list of file descriptors built by FilesFromXML. GetList hands out the live list, and
    /// SetList adopts the caller's list without copying it.
    /// </summary>
    [ComVisible(false)]
    public class ExtraFiles
    {
        private List<BTFileInfo> _extraFiles = new List<BTFileInfo>();

        public void Add(BTFileInfo f)
        {
            _extraFiles.Add(f);
        }

        public List<BTFileInfo> GetList()
        {
            return _extraFiles;
        }

        public void SetList(List<BTFileInfo> files)
        {
            _extraFiles = files;
        }

        public bool ContainsConfFile()
        {
            return true;
        }
    }

    [ComVisible(false)]
    public class XmlIOManager
    {
        [ComVisible(false)]
        public enum FileListType { undefined = -1, tx, rx }

        /// <summary>
        /// Parses the rules for one direction. A missing required attribute or element raises
        /// BTException with cfgFileNotValidMissingData and a path-like hint. A value that is
        /// present but not an integer makes Int32.Parse throw instead. Child elements with other
        /// names are skipped.
        /// </summary>
        public static ExtraFilesRules RulesFromXML(FileListType type, XmlDocument doc)
        {
            ExtraFilesRules rules = new ExtraFilesRules();
            // For example, type tx gives bravaza/fileManagement/fileList[@type="tx"].
            string path = string.Format("bravaza/fileManagement/fileList[@type=\"{0}\"]", type.ToString());
            XmlNode list = doc.SelectSingleNode(path);
            switch (type)
            {
#region tx

                case FileListType.tx:
                    // This search is not limited to the fileList of type tx: the first
                    // fileRelations under any fileList is used. A missing fileRelations stops the
                    // load with cfgFileNotValidMissingData.
                    XmlNode relations = doc.SelectSingleNode("bravaza/fileManagement/fileList/fileRelations");
                    if (relations == null)
                    {
                        throw new BTException((int)BravaZa.BTESUWizErrorCodes.cfgFileNotValidMissingData, "bravaza/fileManagement/fileList/fileRelations");
                    }

                    // In the tx format each extra keeps its data in attributes: dir and sndrcv are
                    // required, and conf is optional.
                    foreach (XmlNode i in relations.ChildNodes)
                    {
                        if (i.Name != "extra") continue;

                        //load each extra
                        if (i.Attributes["dir"] == null)
                        {
                            throw new BTException((int)BravaZa.BTESUWizErrorCodes.cfgFileNotValidMissingData, "extra/dependentDir");
                        }
                        int extraDir = Int32.Parse(i.Attributes["dir"].Value);

                        if (i.Attributes["sndrcv"] == null)
                        {
                            throw new BTException((int)BravaZa.BTESUWizErrorCodes.cfgFileNotValidMissingData, "extra/sndrcv");
                        }
                        // The number is cast to TxActionVal as it stands, so "1" becomes
                        // sendAndReceive and "2" becomes sendWithIDCheck.
                        int txVal = Int32.Parse(i.Attributes["sndrcv"].Value);
                        bool confDependent = false;
                        if (i.Attributes["conf"] != null)
                        {
                            // Only the exact text "1" sets the flag; "true" or "01" leave it
                            // false.
                            confDependent = (i.Attributes["conf"].Value == "1");
                        }
                        ExtraFileRule extra = new ExtraFileRule(extraDir, (ExtraFileRule.TxActionVal)txVal, confDependent);
                        // Nested extra elements list the directories this one depends on. For
                        // example, <extra dir="5" sndrcv="1"><extra dir="0"/></extra> gives rule 5
                        // with dependency list [0]; the nested element's own sndrcv and children
                        // are not read.
                        if (i.ChildNodes != null && i.ChildNodes.Count > 0)
                        {
                            foreach (XmlNode dep in i.ChildNodes)
                            {
                                if (dep.Name != "extra") continue;

                                //load dependeciesList
                                if (dep.Attributes["dir"] == null)
                                {
                                    throw new BTException((int)BravaZa.BTESUWizErrorCodes.cfgFileNotValidMissingData, "extra/dependentDir");
                                }
                                int depDir = Int32.Parse(dep.Attributes["dir"].Value);
                                extra.AddDependecy(depDir);
                            }
                        }
                        rules.Add(extra);
                    }
                    break;

                #endregion

#region rx

                // In the rx format the directory is a child element named dir and the action is an
                // op attribute, unlike the tx attributes. Items are read directly from the
                // fileList of type rx.
                case FileListType.rx:
                    foreach (XmlNode i in list.ChildNodes)
                    {
                        if (i.Name != "item") continue;

                        if (i.SelectSingleNode("dir") == null)
                        {
                            throw new BTException((int)BravaZa.BTESUWizErrorCodes.cfgFileNotValidMissingData, "extra/dir");
                        }
                        int extraDir = Int32.Parse(i.SelectSingleNode("dir").InnerText);

                        if (extraDir == 0) //if conf file is a  special case
                            continue;

                        if (i.Attributes["op"] == null)
                        {
                            throw new BTException((int)BravaZa.BTESUWizErrorCodes.cfgFileNotValidMissingData, "extra/op");
                        }
                        // The op value is cast directly, so op="1" gives getFile and op="0" gives
                        // getInfo. The rule's TxAction stays noAction.
                        int requestedFile = Int32.Parse(i.Attributes["op"].Value);
                        ExtraFileRule extra = new ExtraFileRule(extraDir, (ExtraFileRule.RxActionVal)requestedFile);
                        rules.Add(extra);
                    }
                    break;
#endregion
            }
            return rules;
        }

        /// <summary>
        /// estrae da XML l'elenco dei file relativi agli Extra
        /// </summary>
        public static ExtraFiles FilesFromXML(FileListType type, XmlDocument doc, OperationType op)
        {
            // When no fileList of the requested type exists, the result is an empty ExtraFiles
            // rather than an error.
            string path = string.Format("bravaza/fileManagement/fileList[@type=\"{0}\"]", type.ToString());
            XmlNode list = doc.SelectSingleNode(path);
            ExtraFiles extraFiles = new ExtraFiles();
            if (list != null)
            {
                switch (type)
                {
                    case FileListType.tx:
                        // Tx items sit under an items child of the fileList, and each supplies its
                        // folder, name, isExtra and pwd text.
                        foreach (XmlNode i in list.SelectSingleNode("items").ChildNodes)
                        {
                            if (i.Name != "item") continue;
                            BTFileInfo f = new BTFileInfo();
                            f.Folder = i.SelectSingleNode("folder").InnerText;
                            f.Name = i.SelectSingleNode("name").InnerText;
                            // Compared case-insensitively with "true", so "True" counts but "1" or
                            // "yes" do not.
                            f.IsExtra = i.SelectSingleNode("isExtra").InnerText.ToLower() == "true";
                            f.Pwd = i.SelectSingleNode("pwd").InnerText;
                            extraFiles.Add(f);
                        }
                        break;
                    case FileListType.rx:
                        // Rx items are direct children of the fileList. Only their dir text is
                        // kept, wrapped in a new ExtraXmlInfo, and the BTFileInfo's other fields
                        // stay as its constructor left them.
                        foreach (XmlNode i in list.ChildNodes)
                        {
                            if (i.Name != "item") continue;

                            BTFileInfo f = new BTFileInfo();
                            ExtraXmlInfo extraInfo = new ExtraXmlInfo();
                            // A missing dir here reports cfgFileNotValiNoFileSpecifiedRx, not the
                            // cfgFileNotValidMissingData that RulesFromXML uses for the same
                            // element.
                            if (i.SelectSingleNode("dir") == null)
                            {
                                throw new BTException((int)BravaZa.BTESUWizErrorCodes.cfgFileNotValiNoFileSpecifiedRx, "fileManagement/fileList/item/dir");
                            }
                            extraInfo.Dir = i.SelectSingleNode("dir").InnerText;
                            f.ExtraXmlInfo = extraInfo;
                            extraFiles.Add(f);
                        }
                        break;
                }
            }
            return extraFiles;
        }

        /// <summary>
        /// Skeleton of the result document. OutputToXML fills its empty elements by XPath, so
        /// renaming an element here means changing the matching SelectSingleNode paths.
        /// </summary>
        private static string outputTemplate = @"<?xml version=""1.0"" encoding=""utf-8"" ?>
<bravaza>
  <result>
    <operationCompleted></operationCompleted>
    <errorCode></errorCode>
    <errorCodeToStr></errorCodeToStr>
    <arg></arg>
  </result>
  <deviceInfo>
    <fwver></fwver>
    <picver></picver>
    <status></status>
  </deviceInfo>
  <fileManagement/>
</bravaza>";
        /// <summary>
        /// Writes the outcome of an operation. Values set through InnerText are escaped by
        /// XmlDocument itself. The file list is built as text and set through InnerXml, which is
        /// why its values go through SecurityElement.Escape.
        /// </summary>
        public static void OutputToXML(string outputFilePath, DeviceInfo deviceInfo, List<MultiDeviceInfo> mDevInfo, int errorCode, string arg, bool operationCompleted)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(outputTemplate);
            // bool.ToString writes "True" or "False".
            doc.SelectSingleNode("bravaza/result/operationCompleted").InnerText =
                operationCompleted.ToString();
            doc.SelectSingleNode("bravaza/result/errorCode").InnerText = errorCode.ToString();
            // errorCodeToStr falls back to the number. A name from BtESUProtocol.ErrorCodes
            // replaces it, and a name from BTESUWizErrorCodes replaces that in turn, so the wizard
            // name wins when both enums define the value.
            string errStr = errorCode.ToString();
            if (Enum.IsDefined(typeof(BtESUProtocol.ErrorCodes), errorCode))
            {
                errStr = ((BtESUProtocol.ErrorCodes)errorCode).ToString();
            }
            if (Enum.IsDefined(typeof(BravaZa.BTESUWizErrorCodes), errorCode))
            {
                errStr = ((BravaZa.BTESUWizErrorCodes)errorCode).ToString();
            }
            doc.SelectSingleNode("bravaza/result/errorCodeToStr").InnerText = errStr;
            doc.SelectSingleNode("bravaza/result/arg").InnerText = arg;
            // Without device info, the three deviceInfo elements stay empty.
            if (deviceInfo != null)
            {
                doc.SelectSingleNode("bravaza/deviceInfo/fwver").InnerText = deviceInfo.FwVer;
                doc.SelectSingleNode("bravaza/deviceInfo/status").InnerText = deviceInfo.Status;
                doc.SelectSingleNode("bravaza/deviceInfo/picver").InnerText = deviceInfo.PicVersion;
            }
            // Only the first device's rx list goes into the output. No device, as after a job-file
            // error, or a null FileListRx leaves fileManagement empty.
            List<BTFileInfo> list = mDevInfo.Count > 0 ? mDevInfo[0].FileListRx : null;
            if (list != null)
            {
                string str = "<fileList>{0}</fileList>";
                string itemTemplate =
  @"<item id=""{0}"">
  <isExtra>{1}</isExtra>
  <folder>{2}</folder>
  <name>{3}</name>
  <pwd>{4}</pwd>
</item>";
                string itemTemplateExtra =
  @"<item id=""{0}"">
  <isExtra>{1}</isExtra>
  <folder>{2}</folder>
  <name>{3}</name>
  <pwd>{4}</pwd>
  <extraInfo>
    <Dir>{5}</Dir>
    <ID>{6}</ID>
    <V>{7}</V>
    <R>{8}</R>
    <B>{9}</B>
  </extraInfo>
</item>";
                string items = string.Empty;
                // The counter is incremented before use, so ids run 1, 2, 3 in list order across
                // both templates.
                int i = 0;
                foreach (BTFileInfo m in list)
                {
                    i++;
                    // The branch already settles IsExtra, so the isExtra text is always "false"
                    // here and "true" in the extra template.
                    if (m.IsExtra == false)
                    {
                        // The values are escaped into the XML text, so a name or password
                        // containing < or & reads back as it was.
                        items += string.Format(itemTemplate, i,
                          m.IsExtra == true ? "true" : "false",
                          SecurityElement.Escape(m.Folder), SecurityElement.Escape(m.Name), SecurityElement.Escape(m.Pwd));
                    }
                    else
                    {
                        // An extra item without ExtraXmlInfo still gets an extraInfo block, with
                        // empty Dir, ID, V, R and B.
                        items += string.Format(itemTemplateExtra, i,
                          m.IsExtra == true ? "true" : "false",
                          SecurityElement.Escape(m.Folder), SecurityElement.Escape(m.Name), SecurityElement.Escape(m.Pwd),
                          m.ExtraXmlInfo != null ? SecurityElement.Escape(m.ExtraXmlInfo.Dir) : "",
                          m.ExtraXmlInfo != null ? SecurityElement.Escape(m.ExtraXmlInfo.Id) : "",
                          m.ExtraXmlInfo != null ? SecurityElement.Escape(m.ExtraXmlInfo.Ver_V) : "",
                          m.ExtraXmlInfo != null ? SecurityElement.Escape(m.ExtraXmlInfo.Ver_R) : "",
                          m.ExtraXmlInfo != null ? SecurityElement.Escape(m.ExtraXmlInfo.Ver_B) : ""
                          );
                    }
                }
                str = string.Format(str, items);
                // Replaces the empty fileManagement element with one fileList holding every item;
                // an empty list gives an empty fileList.
                doc.SelectSingleNode("bravaza/fileManagement").InnerXml = str;
            }
            // Only an empty string triggers the default, which is out.xml in the current working
            // directory. Save overwrites an existing file.
            if (outputFilePath == string.Empty)
            {
                outputFilePath = ".\\out.xml";
            }
            doc.Save(outputFilePath);
        }
    }
}
