using System.Xml;

namespace calravia.BravaZa.utility
{
    /// <summary>
    /// The passwords of a job file: the conf and firmware zip passwords and the FTP users, written
    /// as the passwords node that BravaZa.RunEmbedded reads.
    /// </summary>
    public class Passwords
    {
        private string[] _ftp = new string[10];
        private string _confPwd = string.Empty;
        private string _zipFrwPassword = string.Empty;

        private static readonly string[] FtpNodes = {
            "ftp_user_uploadCfg", "ftp_pwd_uploadCfg", "ftp_user_downloadCfg", "ftp_pwd_downloadCfg",
            "ftp_user_updateFw", "ftp_pwd_updateFw", "ftp_user_ConfRecovery", "ftp_pwd_ConfRecovery",
            "ftp_user_UpdateRecovery", "ftp_pwd_UpdateRecovery" };

        public Passwords()
        {
        }

        public Passwords(string confPwd, string zipFrwPassword,
                         string ftp_user_uploadCfg, string ftp_pwd_uploadCfg,
                         string ftp_user_downloadCfg, string ftp_pwd_downloadCfg,
                         string ftp_user_updateFw, string ftp_pwd_updateFw,
                         string ftp_user_ConfRecovery, string ftp_pwd_ConfRecovery,
                         string ftp_user_UpdateRecovery, string ftp_pwd_UpdateRecovery)
        {
            _confPwd = confPwd;
            _zipFrwPassword = zipFrwPassword;
            _ftp = new string[] { ftp_user_uploadCfg, ftp_pwd_uploadCfg, ftp_user_downloadCfg, ftp_pwd_downloadCfg,
                                  ftp_user_updateFw, ftp_pwd_updateFw, ftp_user_ConfRecovery, ftp_pwd_ConfRecovery,
                                  ftp_user_UpdateRecovery, ftp_pwd_UpdateRecovery };
        }

        public void WriteToXML(XmlTextWriter wr)
        {
            wr.WriteStartElement("passwords");
            wr.WriteElementString("confPwd", _confPwd);
            wr.WriteElementString("zipFrwPassword", _zipFrwPassword);
            wr.WriteStartElement("ftp");
            for (int i = 0; i < FtpNodes.Length; i++)
            {
                wr.WriteElementString(FtpNodes[i], _ftp[i] ?? string.Empty);
            }
            wr.WriteEndElement();
            wr.WriteEndElement();
        }
    }
}
