/*
 * Fixed names, file names, timer intervals and enums shared across the client, plus helpers for
 * the Windows service named by CN_SERVICENAME. GetServiceController checks that the service exists
 * by reading its status, and returns null if that read fails. StartService and StopService both go
 * through it and then wait up to 60 seconds for the target state.
 */
using System;
using System.ServiceProcess;

namespace dalvoNor
{
    public sealed class Constants
    {

        private const string CN_CURRENT_VERSION = "2.3.0";

        /// <summary>
        /// The values are distinct bits (1, 2 and 4), so each combined member is their sum and also
        /// their bitwise OR. For example, App_Email_Lokal is 1 + 2 + 4 = 7. LPSmartClientConfig.Log
        /// tests each bit with &amp;.
        /// </summary>
        public enum LogModtager
        {
            App = 1,
            Email = 2,
            App_Email = App + Email,
            Lokal = 4,
            App_Lokal = App + Lokal,
            App_Email_Lokal = App + Email + Lokal,
            Email_Lokal = Email + Lokal
        }

        public enum WebudvekslingsWriteMode
        {
            Overskriv = 0,
            Tilføj = 10,
            Fejl = 90
        }

        public enum WebudvekslingRetning
        {
            Ingen = 0,
            Fra_Kunde = 1,
            Fra_LP = 2
        }

        public enum WebUdvekslingRydopMode
        {
            Backup = 0,
            Slet = 10
        }

        public const string CN_CONTR_MUTEX_GUID = "8550160f-ba74-4f29-8a02-1aa8313d3795";

        /// <summary>
        /// LPSmartClientWebservice uses this default endpoint whenever the global config's
        /// ServerUri is blank.
        /// </summary>
        public const string CN_WEBSERVICE_URL = "http://smartclient.exchangehost.example/webudveksling.asmx";
        public const string CN_UDVEKSLINGSETUP_ASPX = "http://www.exchangeportal.example/elpcweb2g/Udvekslinger/UdvekslingSetup.aspx";
        public const string CN_SERVICENAME = "obdaTecSmartClientSvc";
        public const string CN_SERVICENAME_EXE = "obdaTecSmartClientSvc.exe";
        public const string CN_SERVICEEMAIL_FROM_NAME = "Servicedesk";
        public const string CN_SERVICEEMAIL_FROM_ADDR = "servicedesk@exchangehost.example";
        public const string CN_INSTALLUTIL_EXE = "InstallUtil.exe";
        public const string CN_UPDATE_SUBDIR = "Update";
        public const string CN_UPDATE_PACKAGE = "Updatepack.zip";
        public const string CN_UPDATE_EXE = "obdaTecSmartClientUpdate.exe";
        public const string CN_UPDATE_DATA = "Update.zip";
        /// <summary>
        /// UpdateInProgress reports an update whenever a file with this name exists in the
        /// application path, whatever its content.
        /// </summary>
        public const string CN_UPDATE_LOCK = "Update.lock";
        public const string CN_OFFLINE_XML = "LP_Offline.xml";
        /// <summary>
        /// This file holds the per-installation id. GetInstallGuid creates it on its first call and
        /// only reads it afterwards.
        /// </summary>
        public const string CN_INSTALL_GUID = "InstallGuid.txt";
        /// <summary>
        /// GetOfflineMessage returns this fallback text when there is no cached offline file or the
        /// file has no rows.
        /// </summary>
        public const string CN_OFFLINE_TEXT = "Der er i øjeblikket ingen driftsforstyrrelser";

        /// <summary>
        /// Both intervals are milliseconds: 1 second normally and 10 seconds when minimized.
        /// </summary>
        public const int CN_CONTR_TIMERINTERVAL_NORMAL_MS = 1000;
        public const int CN_CONTR_TIMERINTERVAL_MINIMIZED_MS = 10000;
        public const string CN_CONTR_APPNAME = "obdaTecSmartClientController";
        public const string CN_CONTR_REGSECTION = "Settings";


        /// <summary>
        /// This version string is sent to the server by Authorize_v2 and HentNyVersion_v2.
        /// </summary>
        public static String GetVersion() { return CN_CURRENT_VERSION; }

        /// <summary>
        /// Constructing a ServiceController does not contact the service manager. Reading Status
        /// does, and it throws if the service is not installed. That throw is what turns into the
        /// null return here.
        /// </summary>
        public static ServiceController GetServiceController()
        {
            ServiceController sc = new ServiceController(CN_SERVICENAME);
            try
            {
                ServiceControllerStatus sts = sc.Status;
            }
            catch (Exception)
            {
                sc = null;
            }
            return sc;
        }

        /// <summary>
        /// The method acts only when the service is Stopped, so pending or paused states are left
        /// alone. WaitForStatus throws a timeout exception if Running is not reached within 60
        /// seconds.
        /// </summary>
        public static void StartService()
        {
            ServiceController sc = GetServiceController();
            if (sc != null)
            {
                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    sc.Start();
                    sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 60));
                }
            }
        }

        /// <summary>
        /// Returns true only if the service was Running and then reached Stopped. It returns false
        /// if the service is missing or in any other state.
        /// </summary>
        public static Boolean StopService()
        {
            ServiceController sc = GetServiceController();
            if (sc != null)
            {
                if (sc.Status == ServiceControllerStatus.Running)
                {
                    sc.Stop();
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 60));
                    return true;
                }
            }
            return false;
        }


    }

    /// <summary>
    /// LPSmartClientWebservice.Authorize throws this when the server rejects the user id and
    /// password.
    /// </summary>
    public class LPWrongUserPasswordException : Exception
    {

        public LPWrongUserPasswordException():base("SmartClient kunne ikke logge på Nordvik Grossists server. Ukendt brugerid/password")
        {
        }
    }
}
