/*
 * Keeps a device's connection details, its send (Tx) and receive (Rx) file lists, and one
 * ExtraFileRule list keyed by Dir that Tx and Rx calls share. SetCfgRestoreFiles scans a folder
 * for conf.zip and .xtz files, caches their extra XML info in cfgRestore.xml keyed by their total
 * size, and feeds each file to SetCfgFileTx. Each SetCfgFileTx or SetCfgFileRx call stores a file,
 * then AddRuleTx or AddRuleRx swaps in the rule for its Dir.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using calravia.common.utils;
using calravia.common.Exceptions;
using calravia.BravaZa.parameters;

namespace calravia.BravaZa
{
	public class MultiDeviceInfo
	{
		int _id;
		string _ipAddress;
		string _openPassword;
		string _macAddress;
		/// <summary>
		/// The full constructor replaces these lists with the caller's own, which may be null.
		/// </summary>
		List<BTFileInfo> _fileListTx = new List<BTFileInfo>(); 
		List<BTFileInfo> _fileListRx = new List<BTFileInfo>(); 
		List<BTFileInfo> _cfgRestoreFiles = new List<BTFileInfo>(); 
		/// <summary>
		/// Null until a rule is added; IsConfDependent and AddDependecyTx treat null as no rules.
		/// </summary>
		List<ExtraFileRule> _xtrFilesRules;

		public int Id
		{
			get {return _id;}
			set {_id = value;}
		}
		public string IpAddress
		{
			get {return _ipAddress;}
			set {_ipAddress = value;}
		}
		public string OpenPassword
		{
			get {return _openPassword;}
			set {_openPassword = value;}
		}
		public string MacAddress
		{
			get {return _macAddress;}
			set {_macAddress = value;}
		}
		public List<BTFileInfo> FileListTx
		{
			get {return _fileListTx;}
			set {_fileListTx = value;}
		}
		public List<BTFileInfo> FileListRx
		{
			get {return _fileListRx;}
			set {_fileListRx = value;}
		}
		public List<ExtraFileRule> XtrFilesRules
		{
			get {return _xtrFilesRules;}
			set {_xtrFilesRules = value;}
		}
		

		public MultiDeviceInfo(int id, List<BTFileInfo> fileListTx, List<BTFileInfo> fileListRx,List<ExtraFileRule> xtrFilesRules,
			string ipAddress, string openPassword, string uploadSubDirectory, string macAddress)
		{
			_id = id;
			_fileListTx = fileListTx;
			_fileListRx = fileListRx;
			_xtrFilesRules = xtrFilesRules;
			_ipAddress = ipAddress;
			_openPassword = openPassword;
			_macAddress = macAddress;
		}
		
		public MultiDeviceInfo(int id)
		{
			_id = id;
		}

		/// <summary>
		/// Returns the first file with that Dir, or null; conf.zip is added first with Dir "0", so
		/// it wins a lookup of "0".
		/// </summary>
		public BTFileInfo GetCfgRestoreFile (string dir)
		{
			return _cfgRestoreFiles.Find
				(delegate(BTFileInfo f)
				{return f.ExtraXmlInfo.Dir == dir;});
		}
		public void SetCfgRestoreFiles (string path, string extraFilePassword, 
			string cfgFilePassword, bool getExtraXmlInfo)
		{
			ResetTxFileList();
			_cfgRestoreFiles = new List<BTFileInfo>();
			
			List<string> xtzFiles = new List<string>();
			string cfgFile = null;
			long filesSize = 0;

			// A missing folder is directoryNotFound, and no conf.zip below is cfgFileNotValidFileNotFound.
			if (!Directory.Exists(path))
			{
				throw new BTException((int)BravaZa.BTESUWizErrorCodes.directoryNotFound,"");
			}

			string [] dirFiles = Directory.GetFiles(path);
			bool fileAccepted = false;
			foreach (string dirFileName in dirFiles)
			{
				fileAccepted = false;
				// Only top-level .xtz and conf.zip files (any letter case) count; e.g. a 1000-byte
				// conf.zip plus two 200-byte .xtz files gives filesSize 1400.
				if (string.Equals(Path.GetExtension(dirFileName).ToLower(), ".xtz"))
				{
					xtzFiles.Add(dirFileName);
					fileAccepted = true;
				}
				else if (string.Equals(Path.GetFileName(dirFileName).ToLower(),"conf.zip"))
				{
					cfgFile = dirFileName;
					fileAccepted = true;
				}

				if (fileAccepted)
				{
					filesSize += new FileInfo(dirFileName).Length;
				}
			}
			if (cfgFile == null)
			{
				throw new BTException((int)BravaZa.BTESUWizErrorCodes.cfgFileNotValidFileNotFound,"");
			}


			bool modifiedDir = true;
			XmlDocument cfgRestoreUniversalInfo = new XmlDocument();
			string cfgRestoreUniversalInfoFileName = Path.Combine(path,"cfgRestore.xml");
			
			// Any read failure, such as bad XML or no dirSize node, leaves modifiedDir true so the
			// cache is rebuilt.
			try
			{
				// read size from cfgRestore
				if (File.Exists(cfgRestoreUniversalInfoFileName))
				{
					using (XmlReader xr = new XmlTextReader(cfgRestoreUniversalInfoFileName))
					{
						cfgRestoreUniversalInfo.Load(xr);
						if (cfgRestoreUniversalInfo.SelectSingleNode("cfgRestoreInfo/dirSize").InnerText == filesSize.ToString())
							modifiedDir = false;
					}
				}
			}
			catch (Exception)
			{
			}

			if (File.Exists(cfgRestoreUniversalInfoFileName))
			{
				if (modifiedDir)
				{
					BTUtil.SafeDeleteFile(cfgRestoreUniversalInfoFileName);
				}
			}

			// file conf.zip
			BTFileInfo f = new BTFileInfo(path,Path.GetFileName(cfgFile), cfgFilePassword, false);
			f.ExtraXmlInfo = new ExtraXmlInfo();
			f.IsExtra = false;
			f.ExtraXmlInfo.Dir = "0";
			// With fileMustExist false, conf.zip is appended to the reset Tx list and Dir 0 gets a
			// noAction rule.
			SetCfgFileTx(f,ExtraFileRule.TxActionVal.noAction,false);
			_cfgRestoreFiles.Add(f);

			// file .xtz
			// if cfgRestore doesn't exist or is outdated created it
			if (modifiedDir)
			{
				// Each .xtz is read through ExtraFileManager using the temp folder, and its info
				// is written raw inside a file element named after it.
				using (XmlTextWriter tw = new XmlTextWriter(cfgRestoreUniversalInfoFileName, Encoding.UTF8))
				{
					tw.Formatting = Formatting.Indented;
					tw.WriteStartElement("cfgRestoreInfo");
					tw.WriteElementString("dirSize", filesSize.ToString());
					foreach (string tmpXtzFileName in xtzFiles)
					{
						f = new BTFileInfo(path,Path.GetFileName(tmpXtzFileName), extraFilePassword, true);
						f.ExtraXmlInfo = ExtraFileManager.GetExtraXmlInfo(Path.GetTempPath(),extraFilePassword,tmpXtzFileName);
						tw.WriteStartElement("file");
						tw.WriteAttributeString("name", Path.GetFileName(tmpXtzFileName));
						tw.WriteRaw(f.ExtraXmlInfo.ToXml());
						tw.WriteEndElement();
					}
					tw.WriteEndElement();
				}
			}
				
			XmlDocument xd = new XmlDocument();
			xd.Load(cfgRestoreUniversalInfoFileName);
			foreach (string tmpXtzFileName in xtzFiles)
			{
				f = new BTFileInfo(path,Path.GetFileName(tmpXtzFileName), extraFilePassword, true);
				if (getExtraXmlInfo)
				{
					string xpath = string.Format("//file[@name=\"{0}\"]",Path.GetFileName(tmpXtzFileName));
					XmlNode xmlExtra = xd.SelectSingleNode(xpath);
					f.ExtraXmlInfo = ExtraFileManager.GetExtraXmlInfo(xmlExtra);
				}
				// Missing info comes from CreateExtraXMLFileInfo; its Dir is later parsed with
				// Int32.Parse, so a non-numeric Dir throws FormatException.
				if (f.ExtraXmlInfo == null) f.CreateExtraXMLFileInfo();
				SetCfgFileTx(f,ExtraFileRule.TxActionVal.noAction,false,f.ExtraXmlInfo.Dir.ToString(),false);
				_cfgRestoreFiles.Add(f);
			}
		}

		/// <summary>
		/// Assigns a new list rather than clearing, so lists already handed out keep their entries.
		/// </summary>
		public void ResetTxFileList()
		{
			_fileListTx = new List<BTFileInfo>();
		}
		public void ResetRxFileList()
		{
			_fileListRx = new List<BTFileInfo>();
		}

		public void SetCfgFileRxConf()
		{
			BTFileInfo f = new BTFileInfo();
			f.ExtraXmlInfo = new ExtraXmlInfo();
			f.IsExtra = false;
			f.ExtraXmlInfo.Dir = "0";
			SetCfgFileRx(f,ExtraFileRule.RxActionVal.getFile,f.ExtraXmlInfo.Dir);
		}

		public void SetCfgFileRx(BTFileInfo f, ExtraFileRule.RxActionVal rxVal, string extraDir)
		{
			if (f.ExtraXmlInfo == null) f.CreateExtraXMLFileInfo();
			_fileListRx.Add(f);				
			// Replaces any earlier Tx or Rx rule for this Dir.
			AddRuleRx(Int32.Parse(extraDir), rxVal);
		}
		
		/// <summary>
		/// Non-extra files only; a matching Tx entry must already exist or
		/// cfgFileNotValidFileNotFound is thrown.
		/// </summary>
		public void SetCfgFileTx(BTFileInfo f, ExtraFileRule.TxActionVal sndRecv)
		{
			SetCfgFileTx(f,sndRecv,true);
		}

		private void SetCfgFileTx(BTFileInfo f, ExtraFileRule.TxActionVal sndRecv, bool fileMustExist)
		{
			// Extra files need a Dir id, so they go through the overload taking extraDir.
			if (f.IsExtra)
			{
				throw new BTException((int)BravaZa.BTESUWizErrorCodes.argumentException, "extra id required");
			}
			SetCfgFileTx(f,sndRecv,false,"0",fileMustExist);
		}
		public void SetCfgFileTx(BTFileInfo f, ExtraFileRule.TxActionVal sndRecv, bool confDependant, string extraDir)
		{
			SetCfgFileTx(f,sndRecv,confDependant,extraDir,true);
		}

		/// <summary>
		/// False with no rules or none for this Dir.
		/// </summary>
		public bool IsConfDependent(int Dir)
		{
			if (_xtrFilesRules == null) return false;
			ExtraFileRule e0 = _xtrFilesRules.Find(delegate (ExtraFileRule r) {return r.Dir == Dir;});
			if (e0 == null) return false;
			return e0.ConfDependent;
		}

		private void SetCfgFileTx(BTFileInfo f, ExtraFileRule.TxActionVal sndRecv, bool confDependant, string extraDir, bool fileMustExist)
		{
			if (f.ExtraXmlInfo == null) f.CreateExtraXMLFileInfo();

			// replace eventually existant file with same dir id
			BTFileInfo fileOld = _fileListTx.Find(
				delegate(BTFileInfo finfo1)
				{return (!finfo1.IsExtra && !f.IsExtra) ||
					(finfo1.IsExtra && finfo1.ExtraXmlInfo.Dir == f.ExtraXmlInfo.Dir);}
				);

			if (fileMustExist)
			{
				if (fileOld == null)
				{
					throw new BTException((int)BravaZa.BTESUWizErrorCodes.cfgFileNotValidFileNotFound,"");
				}
				else
				{
					int fileOldIndex = _fileListTx.IndexOf(fileOld);
					_fileListTx[fileOldIndex] = f;
				}
			}
			else
			{
				// Appended with no duplicate check.
				_fileListTx.Add(f);
			}

			// Parsed after the list changed, so a non-numeric extraDir throws FormatException with
			// the file already stored.
			AddRuleTx(Int32.Parse(extraDir), sndRecv, confDependant);
		}
		private void AddRuleTx (ExtraFileRule rule)
		{
			if (_xtrFilesRules == null)
			{
				_xtrFilesRules = new List<ExtraFileRule>();
			}
			_xtrFilesRules.Add(rule);
		}

		public void AddRuleTx (int dir, ExtraFileRule.TxActionVal txVal, 
			bool confDependant)
		{
			// Keeps other Dirs' rules and appends the new one last: rules for Dirs 0, 3, 5 plus a
			// call for 3 give 0, 5, new 3. Dependencies on the old rule for 3 are lost.
			List<ExtraFileRule> xtrFileRules = new List<ExtraFileRule>();
			ExtraFileRule o = new ExtraFileRule(dir,txVal,confDependant); 
			if (_xtrFilesRules != null)
			{
				foreach (ExtraFileRule r in _xtrFilesRules)
				{
					if (r.Dir != o.Dir)
					{
						xtrFileRules.Add(r);
					}
				}
			}
			xtrFileRules.Add(o);
			_xtrFilesRules = xtrFileRules;
		}

		public void AddRuleRx (int dir, ExtraFileRule.RxActionVal rxVal)
		{
			List<ExtraFileRule> xtrFileRules = new List<ExtraFileRule>();
			// Shares the Tx rule list, so an Rx rule replaces a Tx rule on the same Dir.
			ExtraFileRule o = new ExtraFileRule(dir,rxVal);
			if (_xtrFilesRules != null)
			{
				foreach (ExtraFileRule r in _xtrFilesRules)
				{
					if (r.Dir != o.Dir)
					{
						xtrFileRules.Add(r);
					}
				}
			}
			xtrFileRules.Add(o);
			_xtrFilesRules = xtrFileRules;
		}

		/// <summary>
		/// Call after the father's rule exists: a later AddRuleTx or AddRuleRx for that Dir drops
		/// the dependency.
		/// </summary>
		public void AddDependecyTx (int dirFather, int dirSon)
		{
			if (_xtrFilesRules == null) return;
			foreach (ExtraFileRule rule in _xtrFilesRules)
			{
				if (rule.Dir == dirFather)
				{
					rule.AddDependecy(dirSon);
				}
			}
		}

		public void UpdateRxFilesFolder(string newFolder, string rootFolder)
		{
			if (rootFolder == null)
			{
				// An empty Rx list throws ArgumentOutOfRangeException here.
				rootFolder = _fileListRx[0].Folder;
			}
			BTUtil.CopyFolder(rootFolder, newFolder);
			foreach (BTFileInfo fi in _fileListRx)
			{
				// Replace rewrites every occurrence of rootFolder in the path; copying runs before
				// the old root is cleared.
				fi.Folder = fi.Folder.Replace(rootFolder,newFolder);
			}
			BTUtil.ClearFolder(rootFolder, BTUtil.DeleteOptions.Subdirs);
		}
	}
}
