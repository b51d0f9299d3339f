// Stand-in for the device protocol library calravia.BtESUProtocol (the maker's, not served) and for
// the device behind it, which is not rebuilt. Only the members that BravaZa calls are here.
// The device is a folder named by the environment variable BTESU_DEVICE_DIR, reached the same way
// over serial, Ethernet and USB:
//   device.txt   lines key=value: fwver, picver, status, corrupted (extra dirs, comma separated),
//                clock and timezone (written when the clock is set);
//   0/           the configuration file (Dir 0); N/ the extra file (.xtz) of Dir N.
// A service pack file holds the lines updateType, frwVersion, kernelVersion and etlinuxVersion.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using calravia.common.utils;

namespace calravia.BtESUProtocol
{
    public enum ErrorCodes
    {
        NO_ERROR = 0,
        DEVICE_NOT_FOUND = 1,
        FILE_NOT_FOUND = 2,
        SP_FILE_NOT_VALID = 3,
        ID_CHECK_FAILED = 4,
        SERIAL_PORTS_NOT_READ = 5
    }

    public enum OpResult { SUCCESS, ERROR, ABORTED }

    public delegate void EndFindAvailableSerialPortsEventHandler(OpResult operationResult, int resultCode);
    public delegate void ResourceClosingStartEventHandler(object arg);
    public delegate void ResourceClosingEndEventHandler(object arg);

    public class ServicePackInfo
    {
        public ErrorCodes ErrorCode { get; set; }
        public string UpdateType { get; set; }
        public string FrwVersion { get; set; }
        public string KernelVersion { get; set; }
        public string EtlinuxVersion { get; set; }
    }

    public class ProtocolHelper
    {
        private const string DeviceFile = "device.txt";
        private string[] _serialPorts;
        private string _device;

        public event EndFindAvailableSerialPortsEventHandler EndFindAvailableSerialPorts;
        public event ResourceClosingStartEventHandler ResourceClosingStart;
        public event ResourceClosingEndEventHandler ResourceClosingEnd;

        public int Init()
        {
            return (int)ErrorCodes.NO_ERROR;
        }

        /// <summary>The folders, passwords and timings matter to a real device link only.</summary>
        public int Init(string projectTmpFolder, string projectTmpFrwFolder, string managedFirmwareVersion,
            string defaultPwd, string deviceCodeEthOpen, string deviceCodeUSB, string userFtpUpl, string pwdFtpUpl,
            string userFtpDwl, string pwdFtpDwl, string userFtpUpdFw, string pwdFtpUpdFw, string userFtpConfRecovery,
            string pwdFtpConfRecovery, string userFtpUpdateRecovery, string pwdFtpUpdateRecovery, string logFolder,
            int logLevel, int usbSerialTransferResultTimeoutFactor, int usbSerialReadTimeout, int usbSerialTxDelay,
            int serialOpenPortRetry, int serialOpenPortDelayOnRetry, string[] usbVidsPids)
        {
            return Init();
        }

        /// <summary>Releases the open device link between the two resource-closing events.</summary>
        public void Close()
        {
            if (ResourceClosingStart != null) ResourceClosingStart(this);
            _device = null;
            if (ResourceClosingEnd != null) ResourceClosingEnd(this);
        }

        public string ErrorCodeToStr(int errorCode)
        {
            return "protocol.err." + (Enum.IsDefined(typeof(ErrorCodes), errorCode) ? ((ErrorCodes)errorCode).ToString() : "UNKNOWN");
        }

        /// <summary>Lists this machine's serial ports on a worker thread, by number ("COM3" gives "3").</summary>
        public void BeginFindAvailableSerialPorts()
        {
            new Thread(delegate ()
            {
                OpResult result = OpResult.SUCCESS;
                int code = (int)ErrorCodes.NO_ERROR;
                try
                {
                    _serialPorts = SerialPort.GetPortNames().Select(p => Regex.Match(p, @"\d+$").Value)
                        .Where(p => p.Length > 0).Distinct().ToArray();
                }
                catch (Exception)
                {
                    _serialPorts = null;
                    result = OpResult.ERROR;
                    code = (int)ErrorCodes.SERIAL_PORTS_NOT_READ;
                }
                if (EndFindAvailableSerialPorts != null) EndFindAvailableSerialPorts(result, code);
            }) { IsBackground = true }.Start();
        }

        public string[] GetSerialPorts()
        {
            return _serialPorts;
        }

        public ServicePackInfo GetSPInfo(string spFile, string pwd, int noCheck)
        {
            ServicePackInfo info = new ServicePackInfo();
            Dictionary<string, string> fields = ReadFields(spFile);
            if (fields == null || !fields.ContainsKey("frwVersion"))
            {
                info.ErrorCode = ErrorCodes.SP_FILE_NOT_VALID;
                return info;
            }
            info.UpdateType = Field(fields, "updateType");
            info.FrwVersion = fields["frwVersion"];
            info.KernelVersion = Field(fields, "kernelVersion");
            info.EtlinuxVersion = Field(fields, "etlinuxVersion");
            return info;
        }

        /// <summary>The device folder when there is one, named by its folder name.</summary>
        public string[] GetUSBDevices(string[] usbVidsPids)
        {
            string dir = DeviceFolder;
            return Directory.Exists(dir) ? new string[] { Path.GetFileName(Path.GetFullPath(dir).TrimEnd('/', '\\')) } : new string[0];
        }

        public int OpenSerial(string portName, string startPort, string endPort) { return Open(); }
        public int OpenEthernet(string ipAddress, string openPassword) { return Open(); }
        public int OpenUSB(string device) { return Open(); }

        /// <summary>The folder that plays the device, named by BTESU_DEVICE_DIR.</summary>
        private static string DeviceFolder
        {
            get { return Environment.GetEnvironmentVariable("BTESU_DEVICE_DIR"); }
        }

        private int Open()
        {
            _device = Directory.Exists(DeviceFolder) ? DeviceFolder : null;
            return (int)(_device == null ? ErrorCodes.DEVICE_NOT_FOUND : ErrorCodes.NO_ERROR);
        }

        public int GetDeviceInfo(out string fwVer, out string picVer, out string status, out string extraCorrupted)
        {
            Dictionary<string, string> fields = _device == null ? null : ReadFields(Path.Combine(_device, DeviceFile));
            fields = fields ?? new Dictionary<string, string>();
            fwVer = Field(fields, "fwver");
            picVer = Field(fields, "picver");
            status = Field(fields, "status");
            extraCorrupted = Field(fields, "corrupted");
            return (int)(_device == null ? ErrorCodes.DEVICE_NOT_FOUND : ErrorCodes.NO_ERROR);
        }

        /// <summary>The extras the device holds, with the info read from each.</summary>
        public int GetExtrasInfo(out List<BTFileInfo> extras)
        {
            extras = new List<BTFileInfo>();
            if (_device == null) return (int)ErrorCodes.DEVICE_NOT_FOUND;
            foreach (string file in Directory.GetFiles(_device, "*.xtz", SearchOption.AllDirectories).OrderBy(f => f))
            {
                BTFileInfo f = new BTFileInfo(Path.GetDirectoryName(file), Path.GetFileName(file), "", true);
                f.CreateExtraXMLFileInfo();
                f.Folder = string.Empty;
                extras.Add(f);
            }
            return (int)ErrorCodes.NO_ERROR;
        }

        /// <summary>Copies the file the device holds under dir to destPath.</summary>
        public int ReceiveFile(int dir, string destPath)
        {
            if (_device == null) return (int)ErrorCodes.DEVICE_NOT_FOUND;
            string folder = Path.Combine(_device, dir.ToString());
            string file = Directory.Exists(folder) ? Directory.GetFiles(folder).FirstOrDefault() : null;
            if (file == null) return (int)ErrorCodes.FILE_NOT_FOUND;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destPath)));
            File.Copy(file, destPath, true);
            return (int)ErrorCodes.NO_ERROR;
        }

        /// <summary>Stores a file under dir, replacing what the device held there. With idCheck an
        /// extra is refused when the device holds one of another ID in that dir.</summary>
        public int SendFile(string path, int dir, bool idCheck)
        {
            if (_device == null) return (int)ErrorCodes.DEVICE_NOT_FOUND;
            if (!File.Exists(path)) return (int)ErrorCodes.FILE_NOT_FOUND;
            string folder = Path.Combine(_device, dir.ToString());
            Directory.CreateDirectory(folder);
            string held = Directory.GetFiles(folder, "*.xtz").FirstOrDefault();
            if (idCheck && held != null &&
                ExtraFileManager.GetExtraXmlInfo(Path.GetTempPath(), "", held).Id != ExtraFileManager.GetExtraXmlInfo(Path.GetTempPath(), "", path).Id)
            {
                return (int)ErrorCodes.ID_CHECK_FAILED;
            }
            foreach (string old in Directory.GetFiles(folder)) File.Delete(old);
            File.Copy(path, Path.Combine(folder, Path.GetFileName(path)));
            return (int)ErrorCodes.NO_ERROR;
        }

        public int SetDateTime(DateTime dateTime, string timeZone)
        {
            if (_device == null) return (int)ErrorCodes.DEVICE_NOT_FOUND;
            WriteField("clock", dateTime.ToString("yyyy-MM-dd HH:mm:ss"));
            WriteField("timezone", timeZone);
            return (int)ErrorCodes.NO_ERROR;
        }

        /// <summary>Installs a service pack: the device's firmware version becomes the pack's.</summary>
        public int UpdateFirmware(string spFile, string pwd, int noCheck)
        {
            if (_device == null) return (int)ErrorCodes.DEVICE_NOT_FOUND;
            ServicePackInfo sp = GetSPInfo(spFile, pwd, noCheck);
            if (sp.ErrorCode == ErrorCodes.NO_ERROR) WriteField("fwver", sp.FrwVersion);
            return (int)sp.ErrorCode;
        }

        private static string Field(Dictionary<string, string> fields, string key)
        {
            string value;
            return fields.TryGetValue(key, out value) ? value : "";
        }

        private static Dictionary<string, string> ReadFields(string path)
        {
            if (!File.Exists(path)) return null;
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq > 0) fields[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            return fields;
        }

        private void WriteField(string key, string value)
        {
            string path = Path.Combine(_device, DeviceFile);
            Dictionary<string, string> fields = ReadFields(path) ?? new Dictionary<string, string>();
            fields[key] = value;
            File.WriteAllLines(path, fields.Select(kv => kv.Key + "=" + kv.Value));
        }
    }
}
