/*
 * Collects the launch parameters for an operation, serializes them into a "bravaza" XML document,
 * and reads back the result file afterwards. Values arrive through the constructors, properties
 * and the Set/Add helpers. GetXmlDocument calls GetXMLString, which writes every field in a fixed
 * element order and hands the device and password sections to Device.WriteToXML and
 * Passwords.WriteToXML. GetOperationResults is the return path: it loads the file named by
 * _outputFilename and turns its result and fileManagement sections into out values. The
 * outputFilename element that is written and the path that is read both come from the same field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using calravia.common.utils;


namespace calravia.BravaZa.utility
{
    public class XMLHelper
    {
        /// <summary>
        /// Written as the first child element, "version", of every generated document.
        /// </summary>
        private const string XMLVERSION = "1.0.1";

        private string _formCaption;
        private parameters.OperationType _operation;
        private parameters.SupportedProtocol _defaultAllowedProtocols;
        private string _language;
        private string _projectTmpFolder;
        private string _projectTmpFrwFolder;
        private string _managedFirmwareVersion;
        private string _watershedVer;
        private string _btesu2Ver;
        private string _requestUploadVer;
        private Passwords _passwordGroup;
        private string _zipConfFileName;
        private Device _deviceobj;
        private string _logFolder;
        private short _logLevel;
        /// <summary>
        /// When this is null or empty, the customChecks element is omitted entirely.
        /// </summary>
        private Int32[] _customChecks;
        private Int32 _rebootMinDelay;
        private Int32 _noCheckMode;
        private string _timeZone;
        /// <summary>
        /// An entry count above one switches the output to a devices/device wrapper. With zero or
        /// one entry, the device fields go directly under the root.
        /// </summary>
        private List<MultiDeviceInfo> _multiOperation;
        /// <summary>
        /// When this is null, an empty usbVidsPids element is still written.
        /// </summary>
        private string[] _vidPids;
        /// <summary>
        /// Defaults to out.xml in the current user's temp folder, and is used both as the
        /// outputFilename element and as the file GetOperationResults reads.
        /// </summary>
        private string _outputFilename;

        
        public string OutputFilename
        {
            get { return _outputFilename; }
            set { _outputFilename = value; }
        }

        public string[] VidPids
        {
            get { return _vidPids; }
            set { _vidPids = value; }
        }

        /// <summary>
        /// Setting null is allowed: GetXMLString then writes no device entries, and
        /// AddMultiDeviceInfo creates a new list.
        /// </summary>
        public List<MultiDeviceInfo> MultiOperation
        {
            get { return _multiOperation; }
            set { _multiOperation = value; }
        }

        /// <summary>
        /// Minimum delay on device reboot
        /// </summary>
        public Int32 RebootMinDelay
        {
            get { return _rebootMinDelay; }
            set { _rebootMinDelay = value; }
        }

        /// <summary>
        /// No check mode 
        /// </summary>
        public Int32 NoCheckMode
        {
            get { return _noCheckMode; }
            set { _noCheckMode = value; }
        }


		/// <summary>
		/// Gets or sets the caption of the Form
		/// </summary>
		public string FormCaption
		{
			get { return _formCaption; }
			set { _formCaption = value; }
		}

		/// <summary>
		/// Gets or sets the operation to be performed
		/// </summary>
        public parameters.OperationType Operation
		{
            get { return _operation; }
            set { _operation = value; }
		}

		/// <summary>
		/// Gets or sets the Time Zone
		/// </summary>
		public string TimeZone
		{
			get { return _timeZone; }
			set { _timeZone = value; }
		}


		/// <summary>
		/// Gets or sets the default allowed protocols
		/// </summary>
        public parameters.SupportedProtocol DefaultAllowedProtocols
		{
			get { return _defaultAllowedProtocols; }
			set { _defaultAllowedProtocols = value; }
		}


		/// <summary>
		/// Gets or sets the 2 letters selected language
		/// </summary>
		public string Language
		{
			get { return _language; }
			set { _language = value; }
		}


		/// <summary>
		/// Gets or sets the Log Folder
		/// </summary>
		public string LogFolder
		{
			get { return _logFolder; }
			set { _logFolder = value; }
		}


		/// <summary>
		/// Gets or sets the Log Level
		/// </summary>
		public short LogLevel
		{
			get { return _logLevel; }
			set { _logLevel = value; }
		}


		/// <summary>
		/// Gets or sets the Firmware (Project) Folder
		/// </summary>
		public string ProjectTmpFolder
		{
			get { return _projectTmpFolder; }
			set { _projectTmpFolder = value; }
		}


        
		/// <summary>
		/// Gets or sets the Device Obj.
		/// </summary>
		public Device Deviceobj
		{
			// GetXMLString calls WriteToXML on this object without a null check, so setting it to
			// null makes serialization throw NullReferenceException.
			get { return _deviceobj; }
			set { _deviceobj = value; }
		}


		/// <summary>
		/// Gets or sets the Firmware Version Folder
		/// </summary>
		public string ProjectTmpFrwFolder
		{
			get { return _projectTmpFrwFolder; }
			set { _projectTmpFrwFolder = value; }
		}


		/// <summary>
		/// Gets or sets the Custom Checks
		/// </summary>
        public Int32[] CustomChecks
		{
			get { return _customChecks; }
			set { _customChecks = value; }
		}


		/// <summary>
		/// Gets or sets the Managed Firmware version (for device version managing)
		/// </summary>
		public string ManagedFirmwareVersion
		{
			get { return _managedFirmwareVersion; }
			set { _managedFirmwareVersion = value; }
		}

        /// <summary>
        /// Gets or sets the conf .zip FileName
        /// </summary>
        public string ZipConfFileName
        {
            get { return _zipConfFileName; }
            set { _zipConfFileName = value; }
        }

        /// <summary>
        /// Gets or sets the Passwords
        /// </summary>
        public Passwords PasswordGroup
        {
            // As with Deviceobj, a null value here makes GetXMLString throw when it writes the
            // password section.
            get { return _passwordGroup; }
            set { _passwordGroup = value; }
        }

        public string WatershedVer
        {
            get { return _watershedVer; }
            set { _watershedVer = value; }
        }

        public string RequestUplVer
        {
            get { return _requestUploadVer; }
            set { _requestUploadVer = value; }
        }

        public string BTESU2Ver
        {
            get { return _btesu2Ver; }
            set { _btesu2Ver = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public XMLHelper()
        {
            // Empty strings, rather than null, give the three version elements a defined text.
            // Operation and protocols start at Undefined and are written as -1 unless they are
            // set.
            _watershedVer = string.Empty;
            _btesu2Ver = string.Empty;
            _requestUploadVer = string.Empty;
            _language = "en";
            _logFolder = ".";
            _logLevel = 0;
            _operation = parameters.OperationType.Undefined;
            _defaultAllowedProtocols = parameters.SupportedProtocol.Undefined;
            // Device, Passwords and the device list are created here so that serialization has
            // non-null objects, even when a caller uses only the property setters.
            _deviceobj = new Device();
            _passwordGroup = new Passwords();
            _multiOperation = new List<MultiDeviceInfo>();
            _outputFilename = Path.Combine(Path.GetTempPath(), "out.xml");
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the device, passwords, device list,
        /// operation and protocols keep their defaults because they are not parameters here.
        /// </summary>
        public XMLHelper(string formCaption, string language, string projectTmpFolder, string projectTmpFrwFolder, string managedFirmwareVersion, string watershedver, string btesu2Ver, string requestUploadVer, string zipConfFileName, string logFolder, short logLevel, Int32 rebootMinDelay, Int32 noCheckMode, string timeZone, string[] usbVidPids, string outputFilename)
            : this()
        {
            _formCaption = formCaption;
            _language = language;
            _projectTmpFolder = projectTmpFolder;
            _projectTmpFrwFolder = projectTmpFrwFolder;
            _managedFirmwareVersion = managedFirmwareVersion;
            _watershedVer = watershedver;
            _requestUploadVer = requestUploadVer;
            _btesu2Ver = btesu2Ver;
            _zipConfFileName = zipConfFileName;
            _logFolder = logFolder;
            _logLevel = logLevel;
            _rebootMinDelay = rebootMinDelay;
            _noCheckMode = noCheckMode;
            _timeZone = timeZone;
            _vidPids = usbVidPids;
            // A null or empty argument keeps the temp-folder default instead of clearing the path.
            if (!string.IsNullOrEmpty(outputFilename))
            {
                _outputFilename = outputFilename;
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public XMLHelper(string formCaption, parameters.OperationType operation, parameters.SupportedProtocol defaultAllowedProtocols, string language,
                         string projectTmpFolder, string projectTmpFrwFolder, string managedFirmwareVersion,
                         string watershedver, string btesu2Ver, string requestUploadVer,
                         Passwords passwordGroup, string zipConfFileName, Device deviceObject,
                         string logFolder, short logLevel, Int32[] customChecks, Int32 rebootMinDelay, Int32 noCheckMode, 
                         string timeZone, List<MultiDeviceInfo> multiOperation, string[] usbVidPids, string outputFilename)
            : this(formCaption, language, projectTmpFolder, projectTmpFrwFolder, managedFirmwareVersion, watershedver,
                    btesu2Ver, requestUploadVer, zipConfFileName, logFolder, logLevel, rebootMinDelay, noCheckMode, timeZone, usbVidPids, outputFilename)
        {
            // Repeats the chained constructor's assignments and adds operation, protocols,
            // passwords, device, custom checks and the device list. These replace the defaults
            // even when null, while the output filename keeps the chained constructor's
            // null-or-empty fallback.
            _formCaption = formCaption;
            _operation = operation;
            _defaultAllowedProtocols = defaultAllowedProtocols;
            _language = language;
            _projectTmpFolder = projectTmpFolder;
            _projectTmpFrwFolder = projectTmpFrwFolder;
            _managedFirmwareVersion = managedFirmwareVersion;
            _watershedVer = watershedver;
            _requestUploadVer = requestUploadVer;
            _btesu2Ver = btesu2Ver;
            _passwordGroup = passwordGroup;
            _zipConfFileName = zipConfFileName;
            _deviceobj = deviceObject;
            _logFolder = logFolder;
            _logLevel = logLevel;
            _customChecks = customChecks;
            _rebootMinDelay = rebootMinDelay;
            _noCheckMode = noCheckMode;
            _timeZone = timeZone;
            _multiOperation = multiOperation;
            _vidPids = usbVidPids;
        }

        /// <summary>
        /// Always writes a usbVidsPids element, with one item per array entry carrying the entry in
        /// its value attribute; for example, two entries give two item children.
        /// </summary>
        private void WriteUsbVidsPidsToXml (XmlTextWriter wr)
        {
            wr.WriteStartElement("usbVidsPids"); 
            if (_vidPids != null)
            {
                foreach (string s in _vidPids)
                {
                    wr.WriteStartElement("item");
                    wr.WriteAttributeString("value", s);
                    wr.WriteEndElement();
                }
            }
            wr.WriteEndElement();

        }

		#region Serialization

        /// <summary>
        /// get a string filled with the XML method: 
        /// </summary>
        /// <returns>XML representation</returns>
        /// <remarks>
        /// uses wr.WriteStartElement
        ///      wr.WriteElementString
        /// </remarks>
		private string GetXMLString()
		{
			// No WriteStartDocument call, so the string has no XML declaration and starts at the
			// bravaza root.
			StringWriter stringWriter = new StringWriter();
			// XmlTextWriter defaults to no indentation, so the returned text is a single line.
			XmlTextWriter wr = new XmlTextWriter(stringWriter);
			// The root opened here is closed by the last WriteEndElement before Flush, and every
			// section in between is written in this fixed order.
			wr.WriteStartElement("bravaza");

			wr.WriteElementString("version", XMLVERSION);		//version of xml
			// Enums are written as their integer values, for example UploadConf as "1" and
			// Undefined as "-1".
			wr.WriteElementString("operation", ((int)_operation).ToString());
			wr.WriteElementString("supportedProtocols", ((int)_defaultAllowedProtocols).ToString());

            // The device section sits between supportedProtocols and language, and its contents
            // depend entirely on Device.WriteToXML.
            _deviceobj.WriteToXML(wr);

			wr.WriteElementString("language", _language);

			wr.WriteStartElement("folders");
				wr.WriteElementString("projectTmpFolder", _projectTmpFolder);
				wr.WriteElementString("projectTmpFrwFolder", _projectTmpFrwFolder);
			wr.WriteEndElement();

            wr.WriteStartElement("cfgFile");
                wr.WriteElementString("zipConfFileName", _zipConfFileName);
            wr.WriteEndElement();

            WriteUsbVidsPidsToXml(wr);

            wr.WriteElementString("managedFirmwareVersion", _managedFirmwareVersion);
		
            // With a null or empty list no device elements are written. With one entry its fields
            // go straight under bravaza. With three entries they are wrapped as devices/device
            // with id 1, 2 and 3.
            if (_multiOperation != null)
            {
                if (_multiOperation.Count > 1)
                {
                    wr.WriteStartElement("devices");
                }
                // The counter advances only when wrappers are written, so the id reflects list
                // position and not MultiDeviceInfo's own id.
                int iDevId = 1;
                foreach (MultiDeviceInfo mdi in _multiOperation)
                {
                    if (_multiOperation.Count > 1)
                    {
                        wr.WriteStartElement("device");
                        wr.WriteAttributeString("id", (iDevId++).ToString());
                    }
                    wr.WriteElementString("ipaddress", mdi.IpAddress);
                    wr.WriteElementString("pwdOpen", mdi.OpenPassword);
                    wr.WriteElementString("macAddress", mdi.MacAddress);

                    wr.WriteStartElement("fileManagement");

                    // Only DeviceInfo and UploadConf produce an rx list; every other operation,
                    // Undefined included, produces a tx list.
                    parameters.XmlIOManager.FileListType flt = parameters.XmlIOManager.FileListType.tx;
                    switch (_operation)
                    {
                        case parameters.OperationType.DeviceInfo:
                        case parameters.OperationType.UploadConf:
                            flt = parameters.XmlIOManager.FileListType.rx;
                            break;
                        default:
                            break;
                    }

                    switch (flt)
                    {
                        case parameters.XmlIOManager.FileListType.rx:
                            wr.WriteStartElement("fileList");
                            wr.WriteAttributeString("type", "rx");
                            // Files without ExtraXmlInfo are skipped, so an rx list of five files
                            // where only two carry extra info writes two items.
                            foreach (BTFileInfo inf in mdi.FileListRx)
                            {
                                if (inf.ExtraXmlInfo != null)
                                {
                                    wr.WriteStartElement("item");
                                    
                                    // The op attribute is the RxAction of the rule whose Dir
                                    // matches this file's Dir, undefined when it has no rule.
                                    parameters.ExtraFileRule rule = mdi.XtrFilesRules == null ? null : mdi.XtrFilesRules.Find(r => r.Dir == Int32.Parse(inf.ExtraXmlInfo.Dir));
                                    // Int32.Parse runs inside the Find predicate, so a non-numeric
                                    // Dir throws FormatException only when the rule list is
                                    // non-null and non-empty.
                                    wr.WriteAttributeString("op", ((int)(rule == null ? parameters.ExtraFileRule.RxActionVal.undefined : rule.RxAction)).ToString());
                                    wr.WriteAttributeString("id", inf.ExtraXmlInfo.Id);
                                    // The dir element carries the raw string, while the matching
                                    // above compares it as an integer, so "07" still matches a
                                    // rule with Dir 7.
                                    wr.WriteElementString("dir", inf.ExtraXmlInfo.Dir);
                                    wr.WriteEndElement();
                                }
                            }
                            wr.WriteEndElement();
                            break;

                        case parameters.XmlIOManager.FileListType.tx:
                            wr.WriteStartElement("fileList");
                            	wr.WriteAttributeString("type", "tx");

                                // Unlike the rx branch, every tx file is written, and isExtra is
                                // lower-cased to "true" or "false".
                                wr.WriteStartElement("items");
                                foreach (BTFileInfo fileinfo in mdi.FileListTx)
                                {
                                    wr.WriteStartElement("item");

                                        wr.WriteElementString("isExtra", fileinfo.IsExtra.ToString().ToLower());
                                        wr.WriteElementString("folder", fileinfo.Folder);
                                        wr.WriteElementString("name", fileinfo.Name);
                                        wr.WriteElementString("pwd", fileinfo.Pwd);

                                    wr.WriteEndElement();
                                }
                                wr.WriteEndElement();

                                // The fileRelations element is always present and is empty when
                                // there are no rules. Each rule's sndrcv is the integer TxAction,
                                // and conf is 1 or 0.
                                wr.WriteStartElement("fileRelations");
                                if (mdi.XtrFilesRules != null)
                                {
                                    foreach (parameters.ExtraFileRule r in mdi.XtrFilesRules)
                                    {
                                        wr.WriteStartElement("extra");
                                        wr.WriteAttributeString("dir", r.Dir.ToString());
                                        wr.WriteAttributeString("sndrcv", ((int)r.TxAction).ToString());
                                        wr.WriteAttributeString("conf", r.ConfDependent ? "1" : "0");
                                        // Each dependency is written as a nested extra element
                                        // with a dir attribute inside the rule's own extra element.
                                        foreach (int iDep in r.GetAllDependecies())
                                        {
                                            wr.WriteStartElement("extra");
                                            wr.WriteAttributeString("dir", iDep.ToString());
                                            wr.WriteEndElement();
                                        }
                                        wr.WriteEndElement();
                                    }
                                }
                                wr.WriteEndElement();

                            // end fileList
                            wr.WriteEndElement();
                            break;
                    }

                    // end fileManagement
                    wr.WriteEndElement();

                        // end device
                    if (_multiOperation.Count > 1)
                        wr.WriteEndElement();
                }
                // end devices
                if (_multiOperation.Count > 1)
                {
                    wr.WriteEndElement();
                }
            }
			// Passwords follow the device section, and a null password group throws here.
			_passwordGroup.WriteToXML(wr);

			wr.WriteStartElement("log");
				wr.WriteElementString("logFolder", _logFolder);
				wr.WriteElementString("logLevel", _logLevel.ToString());
			wr.WriteEndElement();

			wr.WriteElementString("timeZone", _timeZone);

			// For example, checks {3, 7} give a customChecks element holding two p children with
			// value attributes "3" and "7".
			if (_customChecks != null && _customChecks.Length > 0)
			{
				wr.WriteStartElement("customChecks");

				foreach (Int32 ii in _customChecks)
				{
					wr.WriteStartElement("p");
					wr.WriteAttributeString("value", ii.ToString());
					wr.WriteEndElement();
				}

				wr.WriteEndElement();
			}

			wr.WriteElementString("noCheckMode", _noCheckMode.ToString());
			wr.WriteElementString("outputFilename", _outputFilename);

            wr.WriteElementString("watershedVer", _watershedVer);
            wr.WriteElementString("requestUploadVer", _requestUploadVer);
            wr.WriteElementString("btesu2Ver", _btesu2Ver);

            wr.WriteElementString("rebootMinDelay", _rebootMinDelay.ToString());

            wr.WriteEndElement();
			wr.Flush();
			// Close flushes any remaining output, so the StringWriter holds the complete document
			// before ToString.
			wr.Close();

			return stringWriter.ToString();
		}
		#endregion


        /// <summary>
        /// Recreates the list when it is null, which the MultiOperation setter or the full
        /// constructor can cause. Duplicates are not checked, and a second add turns on the devices
        /// wrapper.
        /// </summary>
        public void AddMultiDeviceInfo(MultiDeviceInfo dev)
        {
            if (_multiOperation == null)
            {
                _multiOperation = new List<MultiDeviceInfo>();
            }
            _multiOperation.Add(dev);
        }

        /// <summary>
        /// The id given here is stored in MultiDeviceInfo, but the XML device id attribute comes
        /// from list position, starting at 1.
        /// </summary>
        public void AddMultiDeviceInfo(Int32 id, List<BTFileInfo> fileListTx, List<BTFileInfo> fileListRx, List<parameters.ExtraFileRule> xtrFilesRules, string ipAddress, string openPassword, string uploadSubDirectory, string macAddress)
        {
            AddMultiDeviceInfo(new MultiDeviceInfo(id, fileListTx, fileListRx, xtrFilesRules, ipAddress, openPassword, uploadSubDirectory, macAddress));
        }

		/// <summary>
		/// Initialize the passwords
		/// </summary>
		public void SetPasswords(string confPwd, string zipFrwPassword,
								string ftp_user_uploadCfg, string ftp_pwd_uploadCfg,
								string ftp_user_downloadCfg, string ftp_pwd_downloadCfg,
								string ftp_user_updateFw, string ftp_pwd_updateFw,
								string ftp_user_ConfRecovery, string ftp_pwd_ConfRecovery,
								string ftp_user_UpdateRecovery, string ftp_pwd_UpdateRecovery)
		{

			// Replaces the whole Passwords object, so any earlier password settings are lost.
			_passwordGroup = new Passwords(confPwd, zipFrwPassword,
											ftp_user_uploadCfg, ftp_pwd_uploadCfg,
											ftp_user_downloadCfg, ftp_pwd_downloadCfg,
											ftp_user_updateFw, ftp_pwd_updateFw,
											ftp_user_ConfRecovery, ftp_pwd_ConfRecovery,
											ftp_user_UpdateRecovery, ftp_pwd_UpdateRecovery);
		}


		/// <summary>
		/// Setting device Obj.
		/// </summary>
		public void SetDevice(string deviceCodeEthOpen, string deviceCodeUSB, string deviceID, int usbSerialTransferResultTimeoutFactor, int usbSerialDefaultReadTimeout, int usbSerialTxDelay, int retryDelayOnReboot, int serialOpenPortRetry, int serialOpenPortDelayOnRetry)
		{
			_deviceobj = new Device(deviceCodeEthOpen, deviceCodeUSB, deviceID, usbSerialTransferResultTimeoutFactor, usbSerialDefaultReadTimeout, usbSerialTxDelay, retryDelayOnReboot, serialOpenPortRetry, serialOpenPortDelayOnRetry);
		}

        public void SetDevice(string deviceCodeEthOpen, string deviceCodeUSB, string deviceID, int usbSerialTransferResultTimeoutFactor, int usbSerialDefaultReadTimeout, int usbSerialTxDelay, int retryDelayOnReboot)
        {
            // This overload leaves the serial port retry settings to whatever Device's
            // seven-argument constructor sets.
            _deviceobj = new Device(deviceCodeEthOpen, deviceCodeUSB, deviceID, usbSerialTransferResultTimeoutFactor, usbSerialDefaultReadTimeout, usbSerialTxDelay, retryDelayOnReboot);
        }


		/// <summary>
		/// Sets the logging setting
		/// </summary>
		public void SetLog(string logFolder, short logLevel)
		{
			// Changes only the two log fields, which are written together in the log element.
			_logFolder = logFolder;
			_logLevel = logLevel;
		}


		/// <summary>
		/// Get XML Document
		/// </summary>
		public System.Xml.XmlDocument GetXmlDocument()
		{
			// Each call serializes the current state again, and the returned document is a
			// separate parse, so later changes to this object do not alter it. LoadXml throws
			// XmlException if the text is not well formed.
			System.Xml.XmlDocument xmldoc = new XmlDocument();
			xmldoc.LoadXml(this.GetXMLString());
			return xmldoc;
		}


        /// <summary>
        /// Returns false only when the result file does not exist. In that case the out values keep
        /// their defaults: not completed, errorCode undefined (-1), empty strings and an empty device
        /// list.
        /// </summary>
        public bool GetOperationResults(out bool operationCompleted, out int errorCode, 
								out string errCodeToStr, out string arg, out List<MultiDeviceInfo> multiDevInfo)
        {
			operationCompleted = false;
			errorCode = (int)BravaZa.BTESUWizErrorCodes.undefined;
			errCodeToStr = string.Empty;
			arg = string.Empty;
			multiDevInfo = new List<MultiDeviceInfo>();

			// A missing file is the only case that returns false; an unreadable or incomplete file
			// throws instead.
			if (!File.Exists(_outputFilename))
				return false;

			XmlDocument xmldoc = new XmlDocument();
			// With no resolver, external DTDs and entities referenced by the result file are not
			// fetched.
			xmldoc.XmlResolver = null;
        	xmldoc.Load(_outputFilename);

            // All four result nodes are required: a missing node makes SelectSingleNode return
            // null and the InnerText access throws. "True" in any letter case counts as completed.
            operationCompleted = xmldoc.SelectSingleNode("bravaza/result/operationCompleted").InnerText.ToLower() == "true";
            // A non-numeric error code throws FormatException after operationCompleted has already
            // been assigned.
            errorCode = Int32.Parse(xmldoc.SelectSingleNode("bravaza/result/errorCode").InnerText);
            errCodeToStr = xmldoc.SelectSingleNode("bravaza/result/errorCodeToStr").InnerText;
            arg = xmldoc.SelectSingleNode("bravaza/result/arg").InnerText;
			// Exactly one entry with id 0 is always returned, even when the file lists no items,
			// and it collects every file item.
			MultiDeviceInfo mdi = new MultiDeviceInfo(0);
			mdi.FileListRx = new List<BTFileInfo>();
			multiDevInfo.Add(mdi);

			BTFileInfo fi;
            // Reads items from bravaza/fileManagement/fileList, not from a devices wrapper.
            // XPath names are case-sensitive.
            foreach (XmlNode nd in xmldoc.SelectNodes("bravaza/fileManagement/fileList/item"))
            {
                fi = new BTFileInfo();
                // Each item must have isExtra, folder, pwd and name children, or the read throws.
                fi.IsExtra = nd.SelectSingleNode("isExtra").InnerText.ToLower() == "true";
                fi.Folder = nd.SelectSingleNode("folder").InnerText;
                fi.Pwd = nd.SelectSingleNode("pwd").InnerText;
                fi.Name = nd.SelectSingleNode("name").InnerText;
                XmlNode ndXtrInf = nd.SelectSingleNode("extraInfo");
                // The extraInfo element is optional, but when it is present its Dir, ID, V, R and
                // B children are all required.
                if (ndXtrInf != null)
                {
                    fi.ExtraXmlInfo = new ExtraXmlInfo();
                    fi.ExtraXmlInfo.Dir = ndXtrInf.SelectSingleNode("Dir").InnerText;
                    fi.ExtraXmlInfo.Id = ndXtrInf.SelectSingleNode("ID").InnerText;
                    fi.ExtraXmlInfo.Ver_V = ndXtrInf.SelectSingleNode("V").InnerText;
                    fi.ExtraXmlInfo.Ver_R = ndXtrInf.SelectSingleNode("R").InnerText;
                    fi.ExtraXmlInfo.Ver_B = ndXtrInf.SelectSingleNode("B").InnerText;
                }

                mdi.FileListRx.Add(fi);
            }


			// True means the file was found and parsed; the operation's outcome is in
			// operationCompleted and errorCode.
			return true;
        }
    }
}
