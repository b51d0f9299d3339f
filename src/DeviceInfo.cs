/*
 * Holds four string values for a device, each behind a plain get/set property with no checks; all
 * start null, and the class is marked as not visible to COM.
 */
using calravia.common.utils;
using calravia.common.Exceptions;
using calravia.BravaZa.parameters;

namespace calravia.BravaZa
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class DeviceInfo
	{
		string _fwver;
		string _picVersion;
		string _status;
		string _extraCorrupted;

		public string FwVer
		{
			get{return _fwver;}
			set{_fwver = value;}
		}

		public string PicVersion
		{
			get{return _picVersion;}
			set{_picVersion = value;}
		}

		public string Status
		{
			get{return _status;}
			set{_status = value;}
		}

		public string ExtraCorrupted
		{
			get{return _extraCorrupted;}
			set{_extraCorrupted = value;}
		}
	}
}
