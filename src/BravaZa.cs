/*
 * Reads an XML configuration, either from a file path or from an XmlDocument, pulls dozens of
 * settings out of fixed bravaza/... nodes, and opens the FormBravaZa wizard as a modal dialog with
 * them. The instance overloads all reach RunEmbeddedWithInterfaceConversion. That routine parses
 * each node, checks the file list against the chosen operation, calls the static RunEmbedded, and
 * then writes the device info, device file list, result code and message through
 * XmlIOManager.OutputToXML. Parsing and wizard failures do not reach the caller of the XmlDocument
 * path; they become a BTESUWizErrorCodes number plus a text argument held in static fields. The
 * open form, the result fields and WizardParameter are static, so every instance shares them, and
 * UnInit reaches the current form through that shared field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using calravia.common.Exceptions;
using calravia.common.utils;
using calravia.BravaZa.utility;
using calravia.BravaZa.parameters;

namespace calravia.BravaZa
{
    /// <summary>
    /// Fixed COM class identity; COM clients registered against this class locate it by this GUID,
    /// so changing it breaks those registrations.
    /// </summary>
    [Guid("310B7EBB-1C24-42fc-89CF-62397668CF53")]
    [ComVisible(true)]
    public class BravaZa : IBravaZa
    {
        /// <summary>
        /// Owner window for the modal wizard. Only the overload that takes a Form sets it, and the
        /// value stays on the instance, so later calls on the same object reuse it; on a fresh
        /// instance it is null.
        /// </summary>
        private Form _parentForm;
        /// <summary>
        /// Static so that the static RunEmbedded and UnInit can reach the wizard that is open. The
        /// new-style path sets it back to null in Dispose, and after that UnInit does nothing.
        /// </summary>
        private static FormBravaZa _bravaZaForm = null;
        /// <summary>
        /// Numeric outcome written to the output XML. It is static, so all instances share it. The
        /// XmlDocument overload resets it to noError (0) at the start of each run, and the catch
        /// blocks overwrite it with internalError (9000) or with the BTException's own code.
        /// </summary>
        private static int _resultCode = (int)BTESUWizErrorCodes.noError;
        /// <summary>
        /// Message paired with _resultCode: empty on success, and the caught exception's Message on
        /// failure.
        /// </summary>
        private static string _arg = string.Empty;

        /// <summary>
        /// Codes reported back to the caller through _resultCode. Only undefined, noError and
        /// internalError have explicit values; the members after internalError count up from 9000,
        /// so cfgFileKo is 9001 and argumentException is 9009. Inserting or reordering a member
        /// shifts every later number that a caller may already compare against.
        /// </summary>
        [Guid("98270BCF-C84F-4c6d-8910-1347EE97E223")]
        public enum BTESUWizErrorCodes
        {
            undefined = -1,
            noError = 0,
            internalError = 9000,
            /// <summary>
            /// 9001, raised by the path overload when the configuration file does not exist.
            /// </summary>
            cfgFileKo,
            /// <summary>
            /// 9002, raised when XmlDocument.Load fails on an existing file.
            /// </summary>
            cfgFileNotValid,
            cfgFileNotValidMissingData,
            /// <summary>
            /// 9004, used for any node in the settings that is missing, empty where a number is
            /// needed, unparsable or rejected. The BTException carries that node's XPath, so the
            /// caller can tell which field failed.
            /// </summary>
            cfgFileNotValidWrongFieldValue,
            /// <summary>
            /// 9005, raised for an UploadConf run whose rx file list is null or empty.
            /// </summary>
            cfgFileNotValiNoFileSpecifiedRx,
            /// <summary>
            /// 9006, raised for a DownloadConfiguration run whose tx file list is null or empty.
            /// </summary>
            cfgFileNotValiNoFileSpecifiedTx,
            /// <summary>
            /// 9007, raised at the first listed tx file that is not found on disk; the BTException
            /// carries the combined folder and name.
            /// </summary>
            cfgFileNotValidFileNotFound,
            directoryNotFound,
            argumentException
        }

        //-------------------------------------------------------------------------
        ///<summary>
        /// Default class constructor.
        ///</summary>
        public BravaZa()
            : base()
        {
        }

        //-------------------------------------------------------------------------
        ///<summary>
        /// Starts BravaZa application in Embedded Mode. 
        ///</summary>
        ///<param name="formCaption">Caption for main Wizard form.</param>
        ///<param name="xmlCfgFilePath">Path of the xml file containing configuration data. </param>
        ///<returns></returns>  
        [ComVisible(true)]
        public void RunEmbedded(string formCaption, string xmlCfgFilePath)
        {
            // The path overload loads and checks the file itself, and only on success passes the
            // parsed document to the main conversion routine.
            RunEmbeddedWithInterfaceConversion(formCaption, xmlCfgFilePath);
        }

        //-------------------------------------------------------------------------
        ///<summary>
        /// Starts BravaZa application in Embedded Mode.
        ///</summary>
        ///<param name="formCaption">Caption for main Wizard form.</param>
        ///<param name="doc">Xml data containing configuration data.</param>
        ///<returns></returns>     
        [ComVisible(false)]
        public void RunEmbedded(string formCaption, XmlDocument doc)
        {
            // Uses whatever _parentForm this instance already holds, which is null unless the Form
            // overload ran earlier on the same object.
            RunEmbeddedWithInterfaceConversion(formCaption, doc);
        }

        //-------------------------------------------------------------------------
        ///<summary>
        /// Starts BravaZa application in Embedded Mode. 
        ///</summary>
        ///<param name="parentForm">Main form of parent application.</param>
        ///<param name="formCaption">Caption for main Wizard form.</param>
        ///<param name="doc">Xml data containing configuration data.</param>
        ///<returns></returns>        
        [ComVisible(false)]
        public void RunEmbedded(Form parentForm, string formCaption, XmlDocument doc)
        {
            // The owner goes into the field rather than through the call, because the conversion
            // routine reads it from there when it starts the wizard.
            this._parentForm = parentForm;
            RunEmbeddedWithInterfaceConversion(formCaption, doc);
        }

        //-------------------------------------------------------------------------
        ///<summary>
        /// Starts BTESU Wizard application in Embedded Mode.
        ///</summary>
        ///<param name="formCaption">Caption for main Wizard form.</param>
        ///<param name="doc">Xml data containing configuration data.</param>
        ///<returns></returns>
        private void RunEmbeddedWithInterfaceConversion(string formCaption, XmlDocument doc)
        {
            // Reads every setting from the document in a fixed order, each inside its own
            // try/catch so that a failure names the exact node. It then checks the file list
            // against the operation, runs the wizard and writes the output. A required node that
            // is missing makes InnerText throw on null, and that exception lands in the matching
            // catch. The first bad node stops all later reads, but output is still written after
            // the outer catch.
            string _outputFilename = string.Empty;
            DeviceInfo _deviceInfo = null;
            bool _operationCompleted = false;
            // Both shared result fields are cleared here, so a failure from an earlier run is not
            // written into this run's output.
            _resultCode = (int)BTESUWizErrorCodes.noError;
            _arg = string.Empty;
            // These lists start empty, not null. The file list is replaced from the XML further
            // on. For DeviceInfo the rule list is never read and stays this empty list.
            List<BTFileInfo> _extraFileList = new List<BTFileInfo>();
            List<ExtraFileRule> _extraFileRuleList = new List<ExtraFileRule>();
            //initialize variables to be used and initialized by xml data input
            string watershedVer = string.Empty;
            // This field and requestUploadVer fall back to watershedVer when their own nodes are
            // absent, so watershedVer has to be read first.
            string btesu2Ver = string.Empty;
            string requestUploadVer = string.Empty;
            int rebootMinDelay = 0;
            // Holds the single device entry built below. It is passed by ref to the wizard so that
            // the dialog's own list replaces it. If parsing fails before that point, an empty list
            // is what gets written to the output.
            List<MultiDeviceInfo> multiDeviceFileList = new List<MultiDeviceInfo>();
            try
            {                                
                // The brand default comes from WizardParameter, and the node overrides it only
                // when present. Optional nodes below follow the same pattern: test for the node,
                // otherwise keep the default. A null doc already fails on this first lookup, so it
                // is reported as a bad bravaza/brand.
                string brand = WizardParameter.Brand;
                try
                {
                    if (doc.SelectSingleNode("bravaza/brand") != null)
                    {
                        brand = doc.SelectSingleNode("bravaza/brand").InnerText;                        
                    }
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/brand");
                }
                try
                {
                    // When the node is absent the name stays empty, and OutputToXML receives the
                    // empty string as is.
                    if (doc.SelectSingleNode("bravaza/outputFilename") != null)
                    {
                        _outputFilename = doc.SelectSingleNode("bravaza/outputFilename").InnerText;
                    }
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/outputFilename");
                }
                //initialize all version used in wizard for device version checking
                try
                {
                    // With neither this node nor its dependents present, all three version strings
                    // stay empty.
                    if (doc.SelectSingleNode("bravaza/watershedVer") != null)
                    {
                        watershedVer = doc.SelectSingleNode("bravaza/watershedVer").InnerText;
                    }
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/watershedVer");
                }
                try
                {
                    // Example: watershedVer "3.2" and no requestUploadVer node give
                    // requestUploadVer "3.2".
                    if (doc.SelectSingleNode("bravaza/requestUploadVer") != null)
                    {
                        requestUploadVer = doc.SelectSingleNode("bravaza/requestUploadVer").InnerText;
                    }
                    else
                    {
                        requestUploadVer = watershedVer;
                    }
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/requestUploadVer");
                }
                try
                {
                    // The same fallback to watershedVer applies to btesu2Ver.
                    if (doc.SelectSingleNode("bravaza/btesu2Ver") != null)
                    {
                        btesu2Ver = doc.SelectSingleNode("bravaza/btesu2Ver").InnerText;
                    }
                    else
                    {
                        btesu2Ver = watershedVer;
                    }
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/btesu2Ver");
                }
                try
                {
                    // Required. A missing node throws on InnerText and non-integer text fails
                    // int.Parse; both are reported as bravaza/rebootMinDelay.
                    rebootMinDelay = int.Parse(doc.SelectSingleNode("bravaza/rebootMinDelay").InnerText);
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/rebootMinDelay");
                }
                #region read operation parameters
                // Past this block, operation always holds a value defined in OperationType,
                // because any other outcome throws. That value can still be Undefined itself if
                // the number matches it.
                OperationType operation = OperationType.Undefined;
                //operation
                try 
                {
                    // Required, and it must be integer text. Four numbers are folded into two
                    // operations before validation: remoteUpdate and localUpdate become
                    // DownloadConfiguration, and UploadConf_TFTP and UploadConf_RS485 become
                    // FirmwareUpdate. For example, text "8" is replaced by the FirmwareUpdate
                    // number and parsed again. Other numbers pass through unchanged.
                    string sOperation = doc.SelectSingleNode("bravaza/operation").InnerText;
                    int nOperation = int.Parse(sOperation);
                    switch (nOperation)
                    {
                        case (int)OperationType.remoteUpdate:      //5
                        case (int)OperationType.localUpdate:       //4
                            sOperation = ((int)OperationType.DownloadConfiguration).ToString();
                            break;
                        case (int)OperationType.UploadConf_TFTP:     //10
                        case (int)OperationType.UploadConf_RS485:    //8
                            sOperation = ((int)OperationType.FirmwareUpdate).ToString();
                            break;
                    }
                    // Enum.IsDefined rejects a number that is not a member. The BTException thrown
                    // here is caught by this block's own catch and rethrown with the same code and
                    // path.
                    if (!Enum.IsDefined(typeof(OperationType), int.Parse(sOperation)))
                    {
                        throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/operation");        
                    }
                    else
                        operation = (OperationType)Enum.Parse(typeof(OperationType), sOperation);
                    
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/operation");
                }              
                //supported protocol
                SupportedProtocol defaultAllowedProtocols = SupportedProtocol.Undefined;
                try
                {
                    // Cast with no range check, so any integer text is accepted, including a value
                    // with no named member.
                    defaultAllowedProtocols = (SupportedProtocol)int.Parse(doc.SelectSingleNode("bravaza/supportedProtocols").InnerText);
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/supportedProtocols");
                }
                //Language
                string language = "en";
                try
                {
                    // Optional node; the default is "en".
                    if (doc.SelectSingleNode("bravaza/language") != null)
                    {
                        language = doc.SelectSingleNode("bravaza/language").InnerText;
                    }
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/language");
                }
                //projectTmpFolder
                string projectTmpFolder = ".";
                try
                {
                    // Required. An element that is present but empty gives an empty string, not
                    // ".".
                    projectTmpFolder = doc.SelectSingleNode("bravaza/folders/projectTmpFolder").InnerText;
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/folders/projectTmpFolder");
                }
                //projectTmpFrwFolder
                string projectTmpFrwFolder = ".";
                try
                {
                    // Required, read the same way as projectTmpFolder.
                    projectTmpFrwFolder = doc.SelectSingleNode("bravaza/folders/projectTmpFrwFolder").InnerText;
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/folders/projectTmpFrwFolder");
                }
                //managedFirmwareVersion
                string managedFirmwareVersion = string.Empty;
                try
                {
                    // Required, and kept as raw text with no format check.
                    managedFirmwareVersion = doc.SelectSingleNode("bravaza/managedFirmwareVersion").InnerText;
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/managedFirmwareVersion");
                }
                //confPwd
                string confPwd = string.Empty;
                try
                {
                    // Both passwords are required and are taken as plain InnerText with no
                    // trimming, so whitespace inside the element is kept.
                    confPwd = doc.SelectSingleNode("bravaza/passwords/confPwd").InnerText;
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/passwords/confPwd");
                }
                //zipFrwPassword
                string zipFrwPassword = string.Empty;
                try
                {
                    zipFrwPassword = doc.SelectSingleNode("bravaza/passwords/zipFrwPassword").InnerText;
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/passwords/zipFrwPassword");
                }
                //deviceID
                string deviceID = string.Empty;
                try
                {
                    // The device identity and the two device codes are all required strings.
                    deviceID = doc.SelectSingleNode("bravaza/device/deviceID").InnerText;
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/device/deviceID");
                }
                //deviceCodeEthOpen
                string deviceCodeEthOpen = string.Empty;
                try
                {
                    deviceCodeEthOpen = doc.SelectSingleNode("bravaza/device/deviceCodeEthOpen").InnerText;
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/device/deviceCodeEthOpen");
                }
                //deviceCodeUSB
                string deviceCodeUSB = string.Empty;
                try
                {
                    deviceCodeUSB = doc.SelectSingleNode("bravaza/device/deviceCodeUSB").InnerText;
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/device/deviceCodeUSB");
                }
                //usbVidsPids
                string[] usbVidsPids = null;
                try
                {
                    // Every child of usbVidsPids must carry a value attribute. A child without one
                    // throws and fails the whole list; so does a comment or text child, whose
                    // Attributes is null. A missing usbVidsPids node throws as well. A node that
                    // exists but has no children gives an empty array.
                    List<string> listVidPid = new List<string>();
                    XmlNode _node = doc.SelectSingleNode("bravaza/usbVidsPids");
                    foreach (XmlNode node in _node.ChildNodes)
                    {
                        listVidPid.Add(node.Attributes["value"].Value);
                    }
                    usbVidsPids = listVidPid.ToArray();
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/usbVidsPids");
                }
                //ftp_user_uploadCfg
                string ftp_user_uploadCfg = string.Empty;
                try
                {
                    // Ten FTP user and password nodes follow. All are required and each is read
                    // verbatim; the first one missing stops parsing with its own path.
                    ftp_user_uploadCfg = doc.SelectSingleNode("bravaza/passwords/ftp/ftp_user_uploadCfg").InnerText;
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/passwords/ftp/ftp_user_uploadCfg");
                }
                //ftp_pwd_uploadCfg
                string ftp_pwd_uploadCfg = string.Empty;
                try
                {
                    ftp_pwd_uploadCfg = doc.SelectSingleNode("bravaza/passwords/ftp/ftp_pwd_uploadCfg").InnerText;
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/passwords/ftp/ftp_pwd_uploadCfg");
                }
                //ftp_user_downloadCfg
                string ftp_user_downloadCfg = string.Empty;
                try
                {
                    ftp_user_downloadCfg = doc.SelectSingleNode("bravaza/passwords/ftp/ftp_user_downloadCfg").InnerText;
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/passwords/ftp/ftp_user_downloadCfg");
                }
                //ftp_pwd_downloadCfg
                string ftp_pwd_downloadCfg = string.Empty;
                try
                {
                    ftp_pwd_downloadCfg = doc.SelectSingleNode("bravaza/passwords/ftp/ftp_pwd_downloadCfg").InnerText;
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/passwords/ftp/ftp_pwd_downloadCfg");
                }
                //ftp_user_updateFw
                string ftp_user_updateFw = string.Empty;
                try
                {
                    ftp_user_updateFw = doc.SelectSingleNode("bravaza/passwords/ftp/ftp_user_updateFw").InnerText;
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/passwords/ftp/ftp_user_updateFw");
                }
                //ftp_pwd_updateFw
                string ftp_pwd_updateFw = string.Empty;
                try
                {
                    ftp_pwd_updateFw = doc.SelectSingleNode("bravaza/passwords/ftp/ftp_pwd_updateFw").InnerText;
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/passwords/ftp/ftp_pwd_updateFw");
                }
                //ftp_user_ConfRecovery
                string ftp_user_ConfRecovery = string.Empty;
                try
                {
                    ftp_user_ConfRecovery = doc.SelectSingleNode("bravaza/passwords/ftp/ftp_user_ConfRecovery").InnerText;
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/passwords/ftp/ftp_user_ConfRecovery");
                }
                //ftp_pwd_ConfRecovery
                string ftp_pwd_ConfRecovery = string.Empty;
                try
                {
                    ftp_pwd_ConfRecovery = doc.SelectSingleNode("bravaza/passwords/ftp/ftp_pwd_ConfRecovery").InnerText;
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/passwords/ftp/ftp_pwd_ConfRecovery");
                }
                //ftp_user_UpdateRecovery
                string ftp_user_UpdateRecovery = string.Empty;
                try
                {
                    ftp_user_UpdateRecovery = doc.SelectSingleNode("bravaza/passwords/ftp/ftp_user_UpdateRecovery").InnerText;
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/passwords/ftp/ftp_user_UpdateRecovery");
                }
                //ftp_pwd_UpdateRecovery
                string ftp_pwd_UpdateRecovery = string.Empty;
                try
                {
                    ftp_pwd_UpdateRecovery = doc.SelectSingleNode("bravaza/passwords/ftp/ftp_pwd_UpdateRecovery").InnerText;
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/passwords/ftp/ftp_pwd_UpdateRecovery");
                }
                //zipConfFileName
                string zipConfFileName = string.Empty;
                try
                {
                    // Required.
                    zipConfFileName = doc.SelectSingleNode("bravaza/cfgFile/zipConfFileName").InnerText;
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/cfgFile/zipConfFileName");
                }
                //logFolder
                string logFolder = ".";
                try
                {
                    // Optional; "." is kept when the node is absent.
                    if (doc.SelectSingleNode("bravaza/log/logFolder") != null)
                    {
                        logFolder = doc.SelectSingleNode("bravaza/log/logFolder").InnerText;
                    }
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/log/logFolder");
                }
                //logLevel
                short logLevel = 0;
                try
                {
                    if (doc.SelectSingleNode("bravaza/log/logLevel") != null)
                    {
                        // The value must fit a short (-32768 to 32767). Text such as "40000"
                        // overflows in short.Parse and is reported as a bad logLevel.
                        logLevel = short.Parse(doc.SelectSingleNode("bravaza/log/logLevel").InnerText);
                    }
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/log/logLevel");
                }
                //usbSerialTransferResultTimeoutFactor
                int usbSerialTransferResultTimeoutFactor = 0;
                try
                {
                    // The three USB serial tuning values are required integers; a missing node or
                    // non-numeric text fails the run.
                    usbSerialTransferResultTimeoutFactor = int.Parse(doc.SelectSingleNode("bravaza/device/tuning/usbSerialTransferResultTimeoutFactor").InnerText);
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/device/tuning/usbSerialTransferResultTimeoutFactor");
                }
                //usbSerialDefaultReadTimeout
                int usbSerialDefaultReadTimeout = 0;
                try
                {
                    usbSerialDefaultReadTimeout = int.Parse(doc.SelectSingleNode("bravaza/device/tuning/usbSerialDefaultReadTimeout").InnerText);
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/device/tuning/usbSerialDefaultReadTimeout");
                }
                //usbSerialTxDelay
                int usbSerialTxDelay = 0;
                try
                {
                    usbSerialTxDelay = int.Parse(doc.SelectSingleNode("bravaza/device/tuning/usbSerialTxDelay").InnerText);
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/device/tuning/usbSerialTxDelay");
                }
                //serialOpenPortRetry
                int serialOpenPortRetry = 1;
                try
                {
                    // Unlike the settings above, these three tuning values fail silently: bad text
                    // keeps the default and raises no error. For example, "abc" leaves
                    // serialOpenPortRetry at 1.
                    if (doc.SelectSingleNode("bravaza/device/tuning/serialOpenPortRetry") != null)
                    {
                        serialOpenPortRetry = int.Parse(doc.SelectSingleNode("bravaza/device/tuning/serialOpenPortRetry").InnerText);
                    }
                }
                catch (Exception) { }
                //serialOpenPortDelayOnRetry
                int serialOpenPortDelayOnRetry = 0;
                try
                {
                    if (doc.SelectSingleNode("bravaza/device/tuning/serialOpenPortDelayOnRetry") != null)
                    {
                        // The default is 0 when the node is absent or bad.
                        serialOpenPortDelayOnRetry = int.Parse(doc.SelectSingleNode("bravaza/device/tuning/serialOpenPortDelayOnRetry").InnerText);
                    }
                }
                catch (Exception) { }
                //retryDelayOnReboot
                int retryDelayOnReboot = 60000;
                try
                {
                    if (doc.SelectSingleNode("bravaza/device/tuning/retryDelayOnReboot") != null)
                    {
                        // The default is 60000 when the node is absent or bad.
                        retryDelayOnReboot = int.Parse(doc.SelectSingleNode("bravaza/device/tuning/retryDelayOnReboot").InnerText);
                    }
                }
                catch (Exception) { }
                //fuso
                string fuso = "001";
                try
                {
                    // Required, so the "001" initializer is replaced, or the run fails.
                    fuso = doc.SelectSingleNode("bravaza/timeZone").InnerText;
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/timeZone");
                }
                //noCheckMode
                int noCheckMode = 0;
                try
                {
                    if (doc.SelectSingleNode("bravaza/noCheckMode") != null)
                    {
                        // Optional integer, 0 by default. Unlike the tuning values, text that is
                        // present but bad is reported as an error.
                        noCheckMode = int.Parse(doc.SelectSingleNode("bravaza/noCheckMode").InnerText);
                    }
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/noCheckMode");

                }
                #endregion read operation data
                #region read file management part in configuration file
                //read file list and file rules
                XmlIOManager.FileListType fileListType = XmlIOManager.FileListType.tx;
                // Only UploadConf selects the rx list. Every other operation, including the ones
                // remapped from other numbers above, selects tx.
                switch (operation)
                {
                    case OperationType.UploadConf:
                        fileListType = XmlIOManager.FileListType.rx;
                        break;
                    default:
                        fileListType = XmlIOManager.FileListType.tx;
                        break;
                }
                // The list type chosen above also decides which rule list is read and whether
                // these files become the tx or the rx side of the device entry.
                _extraFileList = XmlIOManager.FilesFromXML(fileListType, doc, operation).GetList();
                //check if there are files to transfer and in some modes must exist at least a file to transfer.                                 
                if (_extraFileList == null || _extraFileList.Count == 0)
                {
                    //no files to transfer
                    switch (operation)
                    {
                        // A null or empty list is fatal only for UploadConf and
                        // DownloadConfiguration; other operations go on with no files.
                        case OperationType.UploadConf:  //there must be at least one rx file in this operation mode
                            throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValiNoFileSpecifiedRx, "fileManagement/fileList");
                        case OperationType.DownloadConfiguration:   //there must be at least one tx file in this operation mode
                            throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValiNoFileSpecifiedTx, "fileManagement/fileList");
                    }
                }
                //check if all files defined in TX configurations are available                    
                switch (operation)
                {
                    // File existence is checked only for the two operations that send files.
                    // Path.Combine joins Folder and Name, and a rooted Name replaces the folder.
                    case OperationType.DownloadConfiguration:
                    case OperationType.FirmwareUpdate:
                        foreach (BTFileInfo file in _extraFileList)
                        {
                            string path = Path.Combine(file.Folder, file.Name);
                            // The first file that is not found stops the run, and its full path
                            // becomes the error argument.
                            if (!File.Exists(path))
                            {
                                throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidFileNotFound, path);
                            }
                        }
                        break;
                }
                //for all operation except DeviceInfo read extra rule from file
                bool readRules = true;
                switch (operation)
                {
                    // For DeviceInfo no rules are read, so the rule list passed on stays empty.
                    case OperationType.DeviceInfo:
                        readRules = false;
                        break;
                }
                if (readRules)
                {
                    // The rules are read for the same rx or tx side as the files.
                    _extraFileRuleList = XmlIOManager.RulesFromXML(fileListType, doc).GetList();
                }
                int[] customChecks = null;
                try
                {
                    // Optional. customChecks stays null when the node is absent, not an empty
                    // array. Each child needs an integer value attribute, or the whole node is
                    // reported as bad.
                    if (doc.SelectSingleNode("bravaza/customChecks") != null)
                    {
                        List<int> listCheck = new List<int>();
                        XmlNode _node = doc.SelectSingleNode("bravaza/customChecks");
                        foreach (XmlNode node in _node.ChildNodes)
                        {
                            listCheck.Add(Int32.Parse(node.Attributes["value"].Value));
                        }
                        customChecks = listCheck.ToArray();
                    }
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValidWrongFieldValue, "bravaza/customChecks");
                }
                #endregion read file management part
                #region decode extra information
                //decode supported operation managed                                              
                List<BTFileInfo> rxList = null;
                List<BTFileInfo> txList = null;
                // fileListType can only be tx or rx here, so exactly one of txList and rxList is
                // set and the other stays null.
                switch (fileListType)
                {
                    case XmlIOManager.FileListType.tx:  //configuration to write in device
                        txList = _extraFileList;
                        break;
                    case XmlIOManager.FileListType.rx:  //configuration to read from device
                        rxList = _extraFileList;
                        break;
                }
                // A single device entry is built with id 0 and empty strings. The dialog may
                // replace the whole list through the ref argument.
                multiDeviceFileList.Add(new MultiDeviceInfo(0, txList, rxList, _extraFileRuleList, "", "", "", ""));
                // Hands everything to the static runner, which blocks until the wizard closes. It
                // then replaces multiDeviceFileList with the dialog's list and fills _deviceInfo
                // and _operationCompleted for the output step.
                RunEmbedded(brand, _parentForm, formCaption, operation, defaultAllowedProtocols, language, projectTmpFolder, projectTmpFrwFolder, managedFirmwareVersion,
                    watershedVer, btesu2Ver, requestUploadVer, confPwd, zipFrwPassword, deviceID, deviceCodeEthOpen, deviceCodeUSB, usbVidsPids, ftp_user_uploadCfg,
                    ftp_pwd_uploadCfg, ftp_user_downloadCfg, ftp_pwd_downloadCfg, ftp_user_updateFw, ftp_pwd_updateFw, ftp_user_ConfRecovery, ftp_pwd_ConfRecovery,
                    ftp_user_UpdateRecovery, ftp_pwd_UpdateRecovery, zipConfFileName, logFolder, logLevel, usbSerialTransferResultTimeoutFactor, usbSerialDefaultReadTimeout,
                    usbSerialTxDelay, serialOpenPortRetry, serialOpenPortDelayOnRetry, fuso, noCheckMode, ref multiDeviceFileList, customChecks, rebootMinDelay, retryDelayOnReboot,
                    out _deviceInfo, out _operationCompleted);
                #endregion decode extra information
            }
            catch (Exception ex)
            {
                // Any failure, including one from the wizard run, becomes a code: internalError
                // (9000) by default, or the BTException's own code, with the message as argument.
                // Output is still written after this catch; if the run never reached the wizard,
                // _deviceInfo is null and _operationCompleted is false.
                _resultCode = (int)BTESUWizErrorCodes.internalError;
                _arg = ex.Message;
                if (ex is BTException)
                {
                    _resultCode = (ex as BTException).ErrorCode;
                }
            }

            //prepare device info to be embedded in returning output xml data
            XmlIOManager.OutputToXML(_outputFilename, _deviceInfo, multiDeviceFileList, _resultCode, _arg, _operationCompleted);
        }

        //-------------------------------------------------------------------------
        ///<summary>
        /// Loads the configuration file and starts BTESU Wizard application in Embedded Mode.
        ///</summary>
        ///<param name="formCaption">Caption for main Wizard form.</param>
        ///<param name="xmlCfgFilePath">Path of the xml file containing configuration data.</param>
        private void RunEmbeddedWithInterfaceConversion(string formCaption, string xmlCfgFilePath)
        {
            XmlDocument doc = new XmlDocument();
            // A null XmlResolver stops Load from fetching DTDs or other external resources that
            // the file refers to.
            doc.XmlResolver = null;
            try
            {
                // A missing file gives cfgFileKo (9001). A load or XML syntax failure gives
                // cfgFileNotValid (9002). The outer catch below turns either one into the static
                // result fields.
                if (!File.Exists(xmlCfgFilePath))
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileKo);
                }
                try
                {
                    doc.Load(xmlCfgFilePath);
                }
                catch (Exception)
                {
                    throw new BTException((int)BTESUWizErrorCodes.cfgFileNotValid);
                }
                // Errors raised while the document is parsed are handled inside that overload.
                // This catch sees the two load failures above and anything thrown by OutputToXML.
                RunEmbeddedWithInterfaceConversion(formCaption, doc);
            }
            catch (Exception ex)
            {
                // Same reduction as in the document overload: internalError unless the exception
                // is a BTException carrying its own code.
                _resultCode = (int)BTESUWizErrorCodes.internalError;
                _arg = ex.Message;
                if (ex is BTException)
                {
                    _resultCode = (ex as BTException).ErrorCode;
                }
            }
        }

        //-------------------------------------------------------------------------
        ///<summary>
        /// Starts BTESU Wizard application in Embedded Mode. 
        ///</summary>
        ///<param name="parentForm">Main form of parent application.</param>
        ///<param name="caption">Caption for main Wizard form.</param>
        ///<param name="operation">The current operation to be done. BravaZa.OperationType.</param>
        ///<param name="defaultAllowedProtocols">Protocols that user can use optionally. BravaZa.SupportedProtocol.</param>
        ///<param name="language">Language to be used.</param>
        ///<param name="projectTmpFolder">Work folder for BravaZa accessible also by parent Application for its files</param>
        ///<param name="projectTmpFrwFolder">Folder whith path relative to projectTmpForder in which To be sent files are saved.</param>
        ///<param name="managedFirmwareVersion">Managed firmware version by parent application</param>
        ///<param name="confPwd">Conf password</param>
        ///<param name="zipFrwPassword">Cfg confPwd</param>
        ///<param name="deviceID">Device id</param>
        ///<param name="deviceCodeEthOpen">Device Eth Open port </param>
        ///<param name="deviceCodeUSB">Device USB openport </param>
        ///<param name="usbVidsPids">List of USB VPIDs</param>
        ///<param name="ftp_user_uploadCfg">FTP user to upload Cfg</param>
        ///<param name="ftp_pwd_uploadCfg">FTP password to upload Cfg</param>
        ///<param name="ftp_user_downloadCfg">FTP user to download Cfg</param>
        ///<param name="ftp_pwd_downloadCfg">FTP password to download Cfg</param> 
        ///<param name="ftp_user_updateFw">FTP user to update Fw</param>
        ///<param name="ftp_pwd_updateFw">FTP password to update Fw</param>
        ///<param name="ftp_user_ConfRecovery">FTP user to recovery Cfg</param>
        ///<param name="ftp_pwd_ConfRecovery">FTP password to recovery Cfg</param>
        ///<param name="ftp_user_UpdateRecovery">FTP user for Fw recovery</param>
        ///<param name="ftp_pwd_UpdateRecovery">FTP password for Fw recovery</param>
        ///<param name="zipConfFileName">Zip file name which contain also confOut.xml</param>
        ///<param name="logFolder">Log folder</param>
        ///<param name="logLevel">Log level (0 to disable log,-1 verbose...)</param>
        ///<param name="serialOpenPortRetry">How many time to retry on serial openport</param>
        ///<param name="serialOpenPortDelayOnRetry">Delay between serial openPort retries</param>
        public static void RunEmbedded(string brand, Form parentForm, string caption, OperationType operation, SupportedProtocol defaultAllowedProtocols, string language, string projectTmpFolder,
            string projectTmpFrwFolder, string managedFirmwareVersion, string watershedVer, string btesu2Version, string requestUploadVersion, string confPwd, string zipFrwPassword, string deviceID, string deviceCodeEthOpen,
            string deviceCodeUSB, string[] usbVidsPids, string ftp_user_uploadCfg, string ftp_pwd_uploadCfg, string ftp_user_downloadCfg, string ftp_pwd_downloadCfg, string ftp_user_updateFw, string ftp_pwd_updateFw,
            string ftp_user_ConfRecovery, string ftp_pwd_ConfRecovery, string ftp_user_UpdateRecovery, string ftp_pwd_UpdateRecovery, string zipConfFileName, string logFolder, short logLevel, int usbSerialTransferResultTimeoutFactor,
            int usbSerialDefaultReadTimeout, int usbSerialTxDelay, int serialOpenPortRetry, int serialOpenPortDelayOnRetry, string fuso, int noCheckMode, ref List<MultiDeviceInfo> multiDeviceFileList, int[] customChecks,
            int rebootMinDelay, int retryDelayOnReboot, out DeviceInfo deviceInfo, out bool operationCompleted)
        {
            // The language requires the out parameters to be assigned before any return; they keep
            // these values if an exception leaves the method early.
            operationCompleted = false;
            deviceInfo = null;
            try
            {
                // A failure here is ignored and the wizard still runs.
                Application.EnableVisualStyles();
            }
            catch (Exception) { }

            //set initial setup
            WizardParameter.Reset();
            // WizardParameter is static global state. Reset clears the previous run, then each
            // setting is assigned before the form is built.
            WizardParameter.Brand = brand;
            WizardParameter.RebootMinDelay = rebootMinDelay;
            WizardParameter.RetryDelayOnReboot = retryDelayOnReboot;
            // This path fixes UnzipConf off and rule-based extra management; the obsolete path
            // uses withDoubleList instead.
            WizardParameter.UnzipConf = false;
            WizardParameter.ExtraManagementType = WizardParameter.ExtraManagementEnum.withRules;
            WizardParameter.WatershedVer = watershedVer;
            WizardParameter.RequestUploadVersion = requestUploadVersion;
            WizardParameter.BTESU2Ver = btesu2Version;
            WizardParameter.Language = language;
            // An Undefined operation starts the wizard in opNotInited mode; any other operation
            // gives opInited.
            WizardParameter.RunMode = (operation == OperationType.Undefined ? WizardParameter.RunningMode.opNotInited : WizardParameter.RunningMode.opInited);
            //Load dictionary
            GenericUtility.InitApplication(WizardParameter.Language);
            //further managed frwCustomFilenameChanged
            _bravaZaForm = new FormBravaZa(caption, operation, defaultAllowedProtocols, language, projectTmpFolder, projectTmpFrwFolder,
                managedFirmwareVersion, confPwd, zipFrwPassword, deviceID, deviceCodeEthOpen, deviceCodeUSB, ftp_user_uploadCfg, ftp_pwd_uploadCfg,
                ftp_user_downloadCfg, ftp_pwd_downloadCfg, ftp_user_updateFw, ftp_pwd_updateFw, ftp_user_ConfRecovery, ftp_pwd_ConfRecovery,
                ftp_user_UpdateRecovery, ftp_pwd_UpdateRecovery, zipConfFileName, logFolder, logLevel, usbSerialTransferResultTimeoutFactor,
                usbSerialDefaultReadTimeout, usbSerialTxDelay, serialOpenPortRetry, serialOpenPortDelayOnRetry, fuso, noCheckMode, multiDeviceFileList, usbVidsPids,
                customChecks);
            // Reading Handle forces the form's window handle to be created before the dialog is
            // shown.
            IntPtr handle = _bravaZaForm.Handle;
            // ShowDialog blocks until the wizard closes. The owner is whatever form the caller
            // passed, possibly null.
            _bravaZaForm.ShowDialog(parentForm);
            // Results come from static properties once the dialog has closed. They must be read
            // before Dispose, which disposes WizardParameter and the form.
            operationCompleted = FormBravaZa.OperationCompleted;
            multiDeviceFileList = WizardParameter.MultiDeviceFileList;
            deviceInfo = WizardParameter.DevInfo;
            // The static cleanup below runs only when the dialog returns normally; an exception
            // from ShowDialog skips it.
            Dispose();
        }

        /// <summary>
        /// Releases the per-run static state in a fixed order: WizardParameter first, then the
        /// form. Nulling _bravaZaForm makes a later UnInit do nothing. GenericUtility.RM is
        /// cleared, and GC.Collect forces a full collection.
        /// </summary>
        private static void Dispose()
        {
            WizardParameter.Dispose();
            _bravaZaForm.Dispose();
            _bravaZaForm = null;
            GenericUtility.RM = null;
            GC.Collect();
        }
        //-------------------------------------------------------------------------
        ///<summary>
        /// Starts BTESU Wizard application in Embedded Mode.
        ///</summary>
        ///<param name="parentForm">Main form of parent application.</param>
        ///<param name="caption">Caption for main Wizard form.</param>
        ///<param name="operation">The current operation to be done. BravaZa.OperationType.</param>
        ///<param name="defaultAllowedProtocols">Protocols that user can use optionally. BravaZa.SupportedProtocol.</param>
        ///<param name="language">Language to be used.</param>
        ///<param name="appWorkingFolder">Work folder for BravaZa accessible also by parent Application for its files</param>
        ///<param name="projectTmpFolder">Folder whith path relative to appWorkingForder in which to be sent and received files are saved</param>
        ///<param name="managedFirmwareVersion">Managed firmware version by parent application</param>
        ///<param name="projectTmpFrwFolder">Folder whith path relative to appWorkingForder in which To be sent files are saved.</param>
        ///<param name="confPwd">Conf password</param>
        ///<param name="zipFrwPassword">Cfg confPwd</param>
        ///<param name="deviceID">Device id</param>
        ///<param name="deviceCodeEthOpen">Device Eth Open port </param>
        ///<param name="deviceCodeUSB">Device USB openport </param>
        ///<param name="usbVidsPids">List of USB VPIDs</param>
        ///<param name="restoreCfgFiles">In case of recovery, configuration list to be written.</param>
        ///<param name="ftp_user_uploadCfg">FTP user to upload Cfg</param>
        ///<param name="ftp_pwd_uploadCfg">FTP password to upload Cfg</param>
        ///<param name="ftp_user_downloadCfg">FTP user to download Cfg</param>
        ///<param name="ftp_pwd_downloadCfg">FTP password to download Cfg</param> 
        ///<param name="ftp_user_updateFw">FTP user to update Fw</param>
        ///<param name="ftp_pwd_updateFw">FTP password to update Fw</param>
        ///<param name="ftp_user_ConfRecovery">FTP user to recovery Cfg</param>
        ///<param name="ftp_pwd_ConfRecovery">FTP password to recovery Cfg</param>
        ///<param name="ftp_user_UpdateRecovery">FTP user for Fw recovery</param>
        ///<param name="ftp_pwd_UpdateRecovery">FTP password for Fw recovery</param>
        ///<param name="zipConfFileName">Zip file name which contain also confOut.xml</param>
        ///<param name="logFolder">Log folder</param>
        ///<param name="logLevel">Log level (0 to disable log,-1 verbose...)</param>
        [Obsolete]
        [ComVisible(false)]
        public static void RunEmbedded(Form parentForm, string caption, OperationType operation, SupportedProtocol defaultAllowedProtocols, string language, string appWorkingFolder, string projectTmpFolder,
            string projectTmpFrwFolder, string managedFirmwareVersion, string confPwd, string zipFrwPassword, string deviceID,
            string deviceCodeEthOpen, string deviceCodeUSB, string[] usbVidsPids, List<BTFileInfo> restoreCfgFiles, string ftp_user_uploadCfg,
            string ftp_pwd_uploadCfg, string ftp_user_downloadCfg, string ftp_pwd_downloadCfg, string ftp_user_updateFw, string ftp_pwd_updateFw,
            string ftp_user_ConfRecovery, string ftp_pwd_ConfRecovery, string ftp_user_UpdateRecovery, string ftp_pwd_UpdateRecovery,
            string zipConfFileName, string logFolder, short logLevel, int usbSerialTransferResultTimeoutFactor, int usbSerialDefaultReadTimeout,
            int usbSerialTxDelay, string fuso, int noCheckMode, ref List<BTFileInfo> extraFileList, out DeviceInfo deviceInfo, out bool operationCompleted)
        {
            // Forwards every argument unchanged, with customChecks set to null.
            RunEmbedded(parentForm, caption, operation, defaultAllowedProtocols, language, appWorkingFolder, projectTmpFolder,
            projectTmpFrwFolder, managedFirmwareVersion, confPwd, zipFrwPassword, deviceID,
            deviceCodeEthOpen, deviceCodeUSB, usbVidsPids, restoreCfgFiles, ftp_user_uploadCfg,
            ftp_pwd_uploadCfg, ftp_user_downloadCfg, ftp_pwd_downloadCfg, ftp_user_updateFw, ftp_pwd_updateFw,
            ftp_user_ConfRecovery, ftp_pwd_ConfRecovery, ftp_user_UpdateRecovery, ftp_pwd_UpdateRecovery,
            zipConfFileName, logFolder, logLevel, usbSerialTransferResultTimeoutFactor, usbSerialDefaultReadTimeout,
            usbSerialTxDelay, fuso, noCheckMode, ref extraFileList, out deviceInfo, out operationCompleted, null);
        }
        /// <summary>
        /// Obsolete entry that takes a flat file list instead of per-device lists. It uses
        /// withDoubleList management, does not set brand, version or reboot settings, and returns
        /// the list from WizardParameter.FilesTransferList. Only the form is disposed;
        /// WizardParameter, GenericUtility.RM and the static form field are left as the dialog
        /// ended.
        /// </summary>
        [Obsolete]
        [ComVisible(false)]
        public static void RunEmbedded(Form parentForm, string caption, OperationType operation, SupportedProtocol defaultAllowedProtocols, string language, string appWorkingFolder, string projectTmpFolder,
            string projectTmpFrwFolder, string managedFirmwareVersion, string confPwd, string zipFrwPassword, string deviceID,
            string deviceCodeEthOpen, string deviceCodeUSB, string[] usbVidsPids, List<BTFileInfo> restoreCfgFiles, string ftp_user_uploadCfg,
            string ftp_pwd_uploadCfg, string ftp_user_downloadCfg, string ftp_pwd_downloadCfg, string ftp_user_updateFw, string ftp_pwd_updateFw,
            string ftp_user_ConfRecovery, string ftp_pwd_ConfRecovery, string ftp_user_UpdateRecovery, string ftp_pwd_UpdateRecovery,
            string zipConfFileName, string logFolder, short logLevel, int usbSerialTransferResultTimeoutFactor, int usbSerialDefaultReadTimeout,
            int usbSerialTxDelay, string fuso, int noCheckMode, ref List<BTFileInfo> extraFileList, out DeviceInfo deviceInfo, out bool operationCompleted, int[] customChecks)
        {
            // deviceInfo is assigned only after the dialog closes, so an exception before that
            // point leaves it unset.
            operationCompleted = false;
            //set initial setup            
            WizardParameter.Reset();
            // This mode must be set after Reset, or Reset would clear it.
            WizardParameter.ExtraManagementType = WizardParameter.ExtraManagementEnum.withDoubleList;            
            WizardParameter.Language = language;
            //Load dictionary
            GenericUtility.InitApplication(WizardParameter.Language);

            // Same mapping as the new path: Undefined gives opNotInited, anything else gives
            // opInited.
            WizardParameter.RunMode = (operation == OperationType.Undefined ? WizardParameter.RunningMode.opNotInited : WizardParameter.RunningMode.opInited);
            //further managed frwCustomFilenameChanged
            _bravaZaForm = new FormBravaZa(caption, operation, defaultAllowedProtocols, language, appWorkingFolder, projectTmpFolder, projectTmpFrwFolder,
                managedFirmwareVersion, confPwd, zipFrwPassword, deviceID, deviceCodeEthOpen, deviceCodeUSB, restoreCfgFiles, ftp_user_uploadCfg, ftp_pwd_uploadCfg,
                ftp_user_downloadCfg, ftp_pwd_downloadCfg, ftp_user_updateFw, ftp_pwd_updateFw, ftp_user_ConfRecovery, ftp_pwd_ConfRecovery, ftp_user_UpdateRecovery,
                ftp_pwd_UpdateRecovery, zipConfFileName, logFolder, logLevel, usbSerialTransferResultTimeoutFactor, usbSerialDefaultReadTimeout, usbSerialTxDelay,
                fuso, noCheckMode, extraFileList, usbVidsPids, customChecks);
            // Forces creation of the window handle before ShowDialog, as in the new path.
            IntPtr handle = _bravaZaForm.Handle;
            _bravaZaForm.ShowDialog(parentForm);
            operationCompleted = FormBravaZa.OperationCompleted;
            // The caller's list is replaced by the wizard's transfer list, whatever the caller
            // passed in.
            extraFileList = WizardParameter.FilesTransferList;
            deviceInfo = WizardParameter.DevInfo;
            _bravaZaForm.Dispose();
        }

        //-------------------------------------------------------------------------
        ///<summary>
        /// Uninitialize BTESUProtocol in case of unhandled terminate during transfer.
        ///</summary>
        [ComVisible(false)]
        public static void UnInit()
        {
            // Static, so it can be called without the instance that started the run. It does
            // nothing before the first run and after Dispose has cleared the form; otherwise it
            // forwards to the form's UninitBtESUProtocol.
            if (_bravaZaForm != null)
            {
                _bravaZaForm.UninitBtESUProtocol();
            }
        }
    } // public class BravaZa
}
