/*
 * Extends the base configuration so it also loads the local XML log and the BehandletOK dataset
 * kept beside the service, and it routes messages to the event log, email and the local log. The
 * base constructor calls the overridden Initialize, which loads the config, then the local log,
 * then BehandletOK. The override never consults FCreateMissingConfigFile, so a missing or invalid
 * config file always propagates as an exception. Each loader clears its dataset and validates the
 * file before reading it. If validation fails, the loader writes an event log entry and overwrites
 * the file with the now-empty dataset. Log picks its destinations from the LogModtager bits.
 */
using System;
using System.Diagnostics;
using System.IO;

using ZalleVo;
using dalvoNor.WebUdveksling;


namespace dalvoNor
{
    public class LPSmartClientConfig : LPSmartClientConfigBase
    {

        public LPSmartClientConfig(String pMachineName) : base(pMachineName,false)
        {
        }

        protected override void Initialize()
        {
            try
            {
                HentKonfiguration();
                HentLokalLog();
                HentBehandletOk();
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        public BehandletOK BehandletOk { get { return FBehandletOk; } }

        public KlientLogDst LokalLog { get { return FKlientLog; } }


        public String BehandletOkFilnavn { get { return Path.Combine(FServiceAppPath, "LP_BehandletOk.xml"); } }

        /// <summary>
        /// Each read goes through LogFilSti, which creates the Log folder if needed and prunes old
        /// files. FLogFilnavn is fixed when the object is constructed, so a long-lived instance
        /// keeps writing to the file named for that day.
        /// </summary>
        public String LogFilnavn { get { return Path.Combine(LogFilSti, FLogFilnavn); } }


        /// <summary>
        /// A missing file leaves the log empty and writes nothing. An invalid file is reported to
        /// the event log and then replaced: GemLokalLog writes the cleared dataset under the same
        /// name.
        /// </summary>
        public void HentLokalLog()
        {
            try
            {
                FKlientLog.Clear();
                if (File.Exists(LogFilnavn))
                {
                    LPDatasetValidator tempDsV = new LPDatasetValidator(FKlientLog, LogFilnavn);
                    if (tempDsV.Validate())
                    {
                        FKlientLog.ReadXml(LogFilnavn);
                    }
                    else
                    {
                        FEventlog.WriteEntry("Der opstod et problem med læsning af filen " + LogFilnavn + ". Filen vil blive erstattet af en ny med samme navn");
                        GemLokalLog();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The whole dataset is written every time, so each call rewrites the file rather than
        /// appending to it.
        /// </summary>
        public void GemLokalLog()
        {
            FKlientLog.AcceptChanges();
            FKlientLog.WriteXml(LogFilnavn);
        }

        /// <summary>
        /// Follows the same rules as HentLokalLog: a missing file leaves the dataset empty, and an
        /// invalid file is logged and then overwritten with the empty dataset.
        /// </summary>
        protected void HentBehandletOk()
        {
            try
            {
                FBehandletOk.Clear();
                if (File.Exists(BehandletOkFilnavn))
                {
                    LPDatasetValidator tempDsV = new LPDatasetValidator(FBehandletOk, BehandletOkFilnavn);
                    if (tempDsV.Validate())
                    {
                        FBehandletOk.ReadXml(BehandletOkFilnavn);
                    }
                    else
                    {
                        FEventlog.WriteEntry("Der opstod et problem med læsning af filen " + BehandletOkFilnavn + ". Filen vil blive erstattet af en ny med samme navn");
                        GemBehandletOk();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void GemBehandletOk()
        {
            FBehandletOk.AcceptChanges();
            FBehandletOk.WriteXml(BehandletOkFilnavn);
        }


        /// <summary>
        /// Example: with App_Email (3), the message goes to the event log and then by email. If the
        /// email fails or ServiceMailTo is blank, it is added to the local log as a fallback. With
        /// App_Email_Lokal (7), that fallback is skipped because the final block logs locally
        /// anyway, so the row is written once. If pUserConfig is null, the Email bit is ignored.
        /// </summary>
        public void Log(KlientDst.ConfigRow pUserConfig, Constants.LogModtager pLogModtager, String pBesked, EventLogEntryType pBeskedType, String pFilnavn, Constants.WebudvekslingRetning pRetning, String pUdvekslingstype)
        {

            if ((pLogModtager & Constants.LogModtager.App) == Constants.LogModtager.App)
            {
                try
                {
                    FEventlog.WriteEntry(pBesked, pBeskedType);
                }
                catch (Exception err)
                {
                    // A failed event log write is recorded as a separate local row describing the
                    // error. Any exception from that recording is swallowed, so the Email and
                    // Lokal steps still run.
                    try
                    {
                        LokalLog.Log.AddLogRow(DateTime.Now, "Det var ikke muligt at skrive til Programloggen: " + err.Message, EventLogEntryType.Error.ToString(), LogFilnavn, "", Constants.WebudvekslingRetning.Ingen.ToString());
                        GemLokalLog();
                    }
                    catch (Exception)
                    { }
                }
            }

            if (pUserConfig != null)
            {
                if ((pLogModtager & Constants.LogModtager.Email) == Constants.LogModtager.Email)
                {
                    // A blank ServiceMailTo sends the message to the local log instead, unless the
                    // Lokal bit will already write it.
                    if (pUserConfig.ServiceMailTo.Trim() != "")
                    {
                        try
                        {
                            // Both the server and the port must be non-blank to use SMTP. A
                            // non-numeric port makes int.Parse throw, and the catch below sends
                            // the message to the local log.
                            if (pUserConfig.Smtpserver.Trim() != "" && pUserConfig.Smtpport.Trim() != "")
                            {
                                LPBasicSmtp tempSmtp = new LPBasicSmtp();
                                tempSmtp.Server = pUserConfig.Smtpserver;
                                tempSmtp.Port = int.Parse(pUserConfig.Smtpport);
                                tempSmtp.Subject = "Servicemeddelelse fra obdaTecSmartClient";
                                tempSmtp.Body = pBesked;
                                tempSmtp.AddRecipient(pUserConfig.ServiceMailTo, pUserConfig.ServiceMailTo, LPBasicSmtp.LPRecipient.Main);
                                tempSmtp.SetSenderInfo(Constants.CN_SERVICEEMAIL_FROM_NAME, Constants.CN_SERVICEEMAIL_FROM_ADDR);
                                tempSmtp.SendMail();
                            }
                            else
                            {
                                // With no SMTP settings, the mail goes through the web service.
                                // Unauthorize runs in finally even when Authorize throws
                                // LPWrongUserPasswordException, and that exception then reaches
                                // the fallback catch.
                                LPSmartClientWebservice tempWS = new LPSmartClientWebservice(GlobalConfig, pUserConfig);
                                try
                                {
                                    tempWS.Authorize();
                                    tempWS.SendEmail(pUserConfig.ServiceMailTo, pBesked);
                                }
                                finally
                                {
                                    tempWS.Unauthorize();
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // The fallback row is added only when the Lokal bit is clear, so the
                            // same message is not written twice.
                            if (!((pLogModtager & Constants.LogModtager.Lokal) == Constants.LogModtager.Lokal))
                            {
                                LokalLog.Log.AddLogRow(DateTime.Now, pBesked, pBeskedType.ToString(), pFilnavn, pUdvekslingstype, pRetning.ToString());
                                GemLokalLog();
                            }
                        }

                    }
                    else
                    {
                        if (!((pLogModtager & Constants.LogModtager.Lokal) == Constants.LogModtager.Lokal))
                        {
                            LokalLog.Log.AddLogRow(DateTime.Now, pBesked, pBeskedType.ToString(), pFilnavn, pUdvekslingstype, pRetning.ToString());
                            GemLokalLog();
                        }
                    }
                }
            }

            // Unlike the branches above, failures here are not caught and reach the caller.
            if ((pLogModtager & Constants.LogModtager.Lokal) == Constants.LogModtager.Lokal)
            {
                LokalLog.Log.AddLogRow(DateTime.Now, pBesked, pBeskedType.ToString(), pFilnavn, pUdvekslingstype, pRetning.ToString());
                GemLokalLog();
            }
        }

    }
}
