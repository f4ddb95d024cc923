/*
 * Wraps the web service proxy WebUdveksling with the client's global and per-user settings: the
 * endpoint URL, an optional proxy with bypass list and credentials, and a per-installation id
 * stored in a file. LPSmartClientConfig.Log shows the usage order: construct, Authorize, make the
 * call, then Unauthorize in a finally block. Unauthorize drops the proxy, so the instance cannot
 * be reused after it. The class also manages local files: the cached offline-notice XML, the
 * Update folder unpacked from server packages, and the update lock file.
 */
using System;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Net;

using ZalleVo;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Win32;

using dalvoNor.WebUdveksling;

namespace dalvoNor
{
    public class LPSmartClientWebservice
    {
        protected WebUdveksling.WebUdveksling FWebudveksling;
        protected KlientDst.GlobalConfigRow FGlobalConfig;
        protected KlientDst.ConfigRow FUserConfig;

        protected String FInstallGuid;
        protected String FOfflineMessage = "";

        public String InstallGuid
        {
            get { return FInstallGuid; }
            set
            {
                if (value != FInstallGuid)
                {
                    FInstallGuid = value;
                }
            }
        }

        public String OfflineMessage
        {
            get { return FOfflineMessage; }
        }

        /// <summary>
        /// Reads the identifier of the first processor from the registry. Any identifier without
        /// "x86" counts as x64, and any failure, such as a missing key, counts as x86.
        /// </summary>
        private String GetOSBits()
        {
            try
            {
                String osBits;
                osBits = Registry.LocalMachine.OpenSubKey(@"Hardware\Description\System\CentralProcessor\0").GetValue("Identifier").ToString();

                if (osBits.Contains("x86"))
                {
                    return "x86";
                }
                else
                {
                    return "x64";
                }
            }
            catch (Exception)
            {
                return "x86";
            }
        }

        /// <summary>
        /// The first call writes a new GUID, an underscore and the machine name as one line, and
        /// returns that text. Later calls return the file's first line, which is null if the file
        /// is empty.
        /// </summary>
        public String GetInstallGuid()
        {
            String tempGuid = "";
            String vInstallGuidFilenavn = Path.Combine(LPFunctions.GetAppPath(), Constants.CN_INSTALL_GUID);

            if (!File.Exists(vInstallGuidFilenavn))
            {
                StreamWriter tempSw = new StreamWriter(vInstallGuidFilenavn);
                try
                {
                    tempGuid = Guid.NewGuid().ToString() + "_" + Environment.MachineName;
                    tempSw.WriteLine(tempGuid);
                    tempSw.Flush();
                    return tempGuid;
                }
                finally
                {
                    tempSw.Close();
                }
            }
            else
            {
                StreamReader tempSr = new StreamReader(vInstallGuidFilenavn);
                try
                {
                    return tempSr.ReadLine();
                }
                finally
                {
                    tempSr.Close();
                }
            }
        }

        /// <summary>
        /// Runs GetInstallGuid on every construction. A null pGlobalConfig makes
        /// InitialiserWebservice throw.
        /// </summary>
        public LPSmartClientWebservice(KlientDst.GlobalConfigRow pGlobalConfig, KlientDst.ConfigRow pUserConfig)
        {
            FInstallGuid = GetInstallGuid();
            FGlobalConfig = pGlobalConfig;
            FUserConfig = pUserConfig;
            InitialiserWebservice();
        }

        protected void InitialiserWebservice()
        {

            FWebudveksling = new WebUdveksling.WebUdveksling();

            // The container keeps cookies from Authorize_v2 and sends them with later calls on the
            // same proxy.
            if (FWebudveksling.CookieContainer == null) { FWebudveksling.CookieContainer = new System.Net.CookieContainer(); }
            if (FGlobalConfig.ServerUri.Trim() == "")
            {
                FWebudveksling.Url = Constants.CN_WEBSERVICE_URL;
            }
            else
            {
                FWebudveksling.Url = FGlobalConfig.ServerUri;
            }

            // hvis der er angivet proxy så opsæt det, ellers ignorer opsætning af proxy og brug default windowsopsætningen

            if (FGlobalConfig.Proxy.Trim() != "" && Information.IsNumeric(FGlobalConfig.ProxyPort.Trim()))
            {
                // A proxy is set only when the host is non-blank and the port is numeric. For
                // example, "8080" enables it, while "" or "abc" leaves the system default in
                // place.
                WebProxy tempWebProxy = new WebProxy(FGlobalConfig.Proxy, int.Parse(FGlobalConfig.ProxyPort));
                tempWebProxy.BypassProxyOnLocal = true;

                if (FGlobalConfig.ProxyBypassUriList.Trim() != "")
                {
                    // For example, "a.local; b.local,c" splits into three entries, with empty
                    // pieces dropped. BypassList entries are treated as regular expressions.
                    char[] separator = new char[] { ';', ',', ' ' };
                    String[] lst = FGlobalConfig.ProxyBypassUriList.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                    if (lst.Length > 0)
                    {
                        tempWebProxy.BypassList = lst;
                    }
                }

                String tempUserName = "";
                String tempPassword = "";
                // Null columns count as empty. A password is applied only when a user name is
                // present.
                if (!FGlobalConfig.IsProxyUserNameNull())
                {
                    tempUserName = FGlobalConfig.ProxyUserName;
                }
                if (!FGlobalConfig.IsProxyPasswordNull())
                {
                    tempPassword = FGlobalConfig.ProxyPassword;
                }
                if (tempUserName.Trim() != "")
                {
                    NetworkCredential tempNetCred = new NetworkCredential();
                    tempNetCred.UserName = tempUserName.Trim();
                    if (tempPassword.Trim() != "")
                    {
                        tempNetCred.Password = tempPassword.Trim();
                    }
                    tempWebProxy.Credentials = tempNetCred;
                }



                FWebudveksling.Proxy = tempWebProxy;
            }

       }

        public void Authorize()
        {
            // The password is encrypted with LPCryptoUtil before it is sent. A false reply becomes
            // LPWrongUserPasswordException.
            if (!FWebudveksling.Authorize_v2(FUserConfig.Brugerid, LPCryptoUtil.EncryptTripleDES(FUserConfig.Password), Constants.GetVersion(), FInstallGuid))
            {
                throw new LPWrongUserPasswordException();
            }

        }

        /// <summary>
        /// Once FWebudveksling is null, every other instance method that calls the server throws,
        /// so a new instance is needed.
        /// </summary>
        public void Unauthorize()
        {
            FWebudveksling.LogOut();
            FWebudveksling = null;
        }

        public void ReportOS()
        {
            System.String tempOSVersion;

            Microsoft.VisualBasic.Devices.Computer tempComputer = new Microsoft.VisualBasic.Devices.Computer();

            // The result has the form "<OS full name> (x64)", with the bits taken from GetOSBits.
            tempOSVersion = tempComputer.Info.OSFullName + " (" + GetOSBits() + ")";

            FWebudveksling.ReportOS(tempOSVersion, FInstallGuid);
        }

        /// <summary>
        /// Failures in the OS report are ignored, so they never block the update check. Only a
        /// reply with exactly one row counts as an update. Then the Update folder is deleted,
        /// recreated and filled from the zipped bytes, and the method returns true. With zero or
        /// several rows, the method returns false and the folder is left untouched.
        /// </summary>
        public Boolean CheckForNyVersion()
        {
            VersionsOpdateringDst tempDst = FWebudveksling.HentNyVersion_v2(Constants.GetVersion(),FInstallGuid);
            try
            {
                ReportOS();
            }
            catch (Exception)
            { }


            if (tempDst.Versionsopdatering.Rows.Count == 1)
            {
                VersionsOpdateringDst.VersionsopdateringRow tempRow = (VersionsOpdateringDst.VersionsopdateringRow)tempDst.Versionsopdatering.Rows[0];
                MemoryStream tempMemStr = new MemoryStream(tempRow.Data);
                try
                {
                    if (Directory.Exists(UpdateFilnavnSti()))
                    { Directory.Delete(UpdateFilnavnSti(), true); }

                    Directory.CreateDirectory(UpdateFilnavnSti());

                    LPSharpZipLibStreamUtils.UnzipStreamToFiles(tempMemStr, "", UpdateFilnavnSti());
                    return true;
                }
                finally
                {
                    tempMemStr.Close();
                }
            }
            else
            { return false; }
        }

        /// <summary>
        /// Builds the update program's path inside the Update subfolder of the application path.
        /// UpdateFilnavnSti returns that subfolder.
        /// </summary>
        public static String UpdateFilnavn()
        {
            return Path.Combine(Path.Combine(LPFunctions.GetAppPath()
                                            ,Constants.CN_UPDATE_SUBDIR)
                                            ,Constants.CN_UPDATE_EXE);
        }

        public static String UpdateFilnavnSti()
        {
            return Path.GetDirectoryName(UpdateFilnavn());
        }

        public static Boolean UpdateInProgress()
        {
            return File.Exists(Path.Combine(LPFunctions.GetAppPath()
                                            , Constants.CN_UPDATE_LOCK));
        }


        /// <summary>
        /// Reads only the cached file and never contacts the server or checks the row's dates. It
        /// returns the fallback text when the file is absent or has no rows.
        /// </summary>
        public static String GetOfflineMessage()
        {
            String vOfflineXmlFilenavn = Path.Combine(LPFunctions.GetAppPath(), Constants.CN_OFFLINE_XML);
            OfflineDst tempDst = new OfflineDst();

            if (File.Exists(vOfflineXmlFilenavn))
            {
                tempDst.ReadXml(vOfflineXmlFilenavn);
                if (tempDst.Offline.Rows.Count > 0)
                {
                    OfflineDst.OfflineRow tempRow;
                    tempRow = (OfflineDst.OfflineRow)tempDst.Offline.Rows[0];
                    return tempRow.Beskrivelse;
                }
                else
                {
                    return Constants.CN_OFFLINE_TEXT;
                }
            }
            else
            {
                return Constants.CN_OFFLINE_TEXT;
            }
        }

        /// <summary>
        /// File.Delete does not throw for a missing file. Removing the cache makes the next Offline
        /// call fetch from the server.
        /// </summary>
        public void DeleteOffline()
        {
            String vOfflineXmlFilenavn = Path.Combine(LPFunctions.GetAppPath(), Constants.CN_OFFLINE_XML);
            File.Delete(vOfflineXmlFilenavn);
        }

        /// <summary>
        /// Example: a cached row from 08:00 to 10:00 with Aktiv true. At 09:00 it returns true and
        /// sets OfflineMessage, then stores Aktiv false so the message is shown once. At 09:30 it
        /// returns true with an empty message. After 10:00 the file is deleted and the call returns
        /// false, so the next call asks the server again. Before 08:00 it returns false and keeps
        /// the file.
        /// </summary>
        public Boolean Offline()
        {
            String vOfflineXmlFilenavn = Path.Combine(LPFunctions.GetAppPath(),Constants.CN_OFFLINE_XML);
            OfflineDst tempDst = new OfflineDst();
            FOfflineMessage = "";

            if (File.Exists(vOfflineXmlFilenavn))
            {
                tempDst.ReadXml(vOfflineXmlFilenavn);
            }
            else
            {
                tempDst = FWebudveksling.CheckOffline();
                tempDst.WriteXml(vOfflineXmlFilenavn);
            }

            if (tempDst.Offline.Rows.Count > 0)
            {
                OfflineDst.OfflineRow tempRow;
                tempRow = (OfflineDst.OfflineRow)tempDst.Offline.Rows[0];
                if (DateTime.Now > tempRow.Slut)
                {
                    File.Delete(vOfflineXmlFilenavn);
                }
                if (DateTime.Now >= tempRow.Start && DateTime.Now <= tempRow.Slut)
                {
                    if (tempRow.Aktiv)
                    {
                        FOfflineMessage = tempRow.Beskrivelse;
                    }
                    tempRow.Aktiv = false;
                    tempDst.AcceptChanges();
                    tempDst.WriteXml(vOfflineXmlFilenavn);
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                // An empty server answer is written and then deleted here, so each call with no
                // notice queries the server again.
                File.Delete(vOfflineXmlFilenavn);
                return false;
            }
        }

        /// <summary>
        /// Forwards to the proxy. It fails after Unauthorize because the proxy is gone.
        /// </summary>
        public void SendEmail(String aMailTo, String aMailMessage)
        {
            FWebudveksling.SendEmail(aMailTo, aMailMessage);
        }

        public Til_KlientDst HentKlientTransaktioner()
        {
            return FWebudveksling.HentKlientTransaktioner();
        }

        public void KvitterForTransaktioner(ToClientKvittering aKvittering)
        {
            FWebudveksling.KvitterForTransaktioner(aKvittering);
        }

        public ServerKvitteringDst ModtagKlientData(To_Server aData2ServerSet)
        {
            return FWebudveksling.ModtagKlientData(aData2ServerSet);
        }

        /// <summary>
        /// Unlike Offline, this always queries the server and neither reads nor writes the cached
        /// file.
        /// </summary>
        public OfflineDst CheckOffline()
        {
            return FWebudveksling.CheckOffline();
        }



    }
}
