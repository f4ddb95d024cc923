/*
 * Holds the client's XML-backed configuration dataset (a global row plus per-user rows), the event
 * log handle, and paths under the service application folder. The constructor sets these fields
 * and creates empty datasets, then calls the virtual Initialize as its final step, so overrides
 * can rely on every field. The base Initialize loads the config file. When the instance was
 * created with pCreateMissingGlobalConfig true, any load failure is replaced by a fresh default
 * global row saved to disk. HentKonfiguration wraps every read problem (missing file, failed
 * validation, read error) in one exception carrying the original message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;

using static dalvoNor.UtilityFunctions;
using ZalleVo;
using dalvoNor.WebUdveksling;


namespace dalvoNor
{
    public class LPSmartClientConfigBase
    {
        /// <summary>
        /// The age is in days. LogFilSti passes now minus this many days as the cutoff to
        /// CleanUpDirectory.
        /// </summary>
        protected const Int32 LOGFILE_MAX_AGE = 14;

        protected KlientDst FCfg;

        /// <summary>
        /// The name is the four-digit year, month and day joined by underscores, followed by
        /// ".xml". It uses the local clock at the time of the call.
        /// </summary>
        public static String GetCurrentLogfilename() { return String.Format("{0:yyyy_MM_dd}.xml", DateTime.Now); }


        protected KlientLogDst FKlientLog;
        protected BehandletOK FBehandletOk;

        protected EventLog FEventlog;
        protected Boolean FCreateMissingConfigFile;
        protected String FServiceAppPath;
        protected String FMachineName;
        protected String FLogFilnavn;


        public LPSmartClientConfigBase(String pMachineName, Boolean pCreateMissingGlobalConfig)
        {
            FLogFilnavn = GetCurrentLogfilename();
            FCreateMissingConfigFile = pCreateMissingGlobalConfig;
            FServiceAppPath = LPFunctions.GetAppPath();
            FMachineName = pMachineName;
            FEventlog = new EventLog("Application", FMachineName, Constants.CN_SERVICENAME);
            // OverwriteAsNeeded lets new entries replace the oldest ones when the log is full. The
            // retention-days argument only applies to OverwriteOlder.
            try { FEventlog.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 0); }
            catch (NotSupportedException) { } // Mono's event log has no overflow policy
            FCfg = new KlientDst();
            FKlientLog = new KlientLogDst();
            FBehandletOk = new BehandletOK();
            // This must stay last, because the Initialize overrides read the datasets, paths and
            // event log set above.
            Initialize();
        }

        protected virtual void Initialize()
        {
            try
            {
                try
                {
                    HentKonfiguration();
                }
                catch (Exception err)
                {
                    // A failed load has already cleared FCfg, so the new global row is the only
                    // data left. With the flag false, the original exception is rethrown to the
                    // constructor's caller.
                    if (FCreateMissingConfigFile)
                    {
                        CreateNewGlobalConfig();
                    }
                    else
                    {
                        throw err;
                    }
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// The table is cleared first so the GlobalConfig property sees this row at index 0.
        /// GemKonfiguration then overwrites any unreadable file on disk.
        /// </summary>
        protected void CreateNewGlobalConfig()
        {
            FCfg.GlobalConfig.Clear();
            FCfg.GlobalConfig.AddGlobalConfigRow(300L, "", "", "", "", "", "", "");
            GemKonfiguration();
        }

        /// <summary>
        /// Only the first row counts as the global configuration. This returns null on an empty
        /// table, and LPSmartClientWebservice dereferences the row without checking.
        /// </summary>
        public KlientDst.GlobalConfigRow GlobalConfig
        {
            get
            {
                if (FCfg.GlobalConfig.Rows.Count > 0)
                { return ((KlientDst.GlobalConfigRow)FCfg.GlobalConfig.Rows[0]); }
                else
                { return null; }
            }
        }

        public KlientDst.ConfigDataTable UserConfigs { get { return FCfg.Config; } }

        public EventLog ApplicationLog { get { return FEventlog; } }

        public String ConfigFilnavn { get { return Path.Combine(FServiceAppPath, "LP_ClientCfg.xml"); } }

        /// <summary>
        /// Every read has side effects: it creates the folder if missing, and it deletes files
        /// matching the log extension (here "*.xml") older than LOGFILE_MAX_AGE days.
        /// </summary>
        public String LogFilSti
        {
            get
            {
                String tempLogFilSti = Path.Combine(FServiceAppPath, "Log");
                if (!Directory.Exists(tempLogFilSti))
                {
                    Directory.CreateDirectory(tempLogFilSti);
                }
                //Slet de gamle logfiler
                var tempFilter = "*" + Path.GetExtension(FLogFilnavn);
                LPFunctions.CleanUpDirectory(tempLogFilSti,DateTime.Now.AddDays(-LOGFILE_MAX_AGE),tempFilter);
                return tempLogFilSti;
            }
        }

        /// <summary>
        /// All three failures (an invalid file with its validator errors joined, a missing file,
        /// and a ReadXml error) leave as one exception whose text is prefixed with a read-error
        /// message.
        /// </summary>
        protected void HentKonfiguration()
        {
            try
            {
                FCfg.Clear();
                if (File.Exists(ConfigFilnavn))
                {
                    LmDatasetValidator tempDsV = new LmDatasetValidator(FCfg, ConfigFilnavn);
                    if (tempDsV.Validate())
                    {
                        FCfg.ReadXml(ConfigFilnavn);
                    }
                    else
                    {
                        throw new System.Exception(UtilityFunctions.ArrayListString2String(tempDsV.Errors, "  \\n "));
                    }
                }
                else
                {
                    throw new System.Exception("obdaTecSmartClient er ikke konfigureret korrekt. Benyt venligst opsætningsprogrammet til at konfigurere brugere m.m.");
                }
            }
            catch (Exception err)
            {
                throw new System.Exception("Der opstod en fejl under læsning af konfigurationsfilen. Detaljeret fejlbesked : " + err.Message);
            }
        }

        /// <summary>
        /// Commits pending row changes, including deletions, and rewrites the whole config file.
        /// LPSmartClientUser relies on this to persist its edits.
        /// </summary>
        public void GemKonfiguration()
        {
            FCfg.AcceptChanges();
            FCfg.WriteXml(ConfigFilnavn);
        }


    }
}
