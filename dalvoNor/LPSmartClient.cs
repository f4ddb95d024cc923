/*
 * Runs one exchange cycle between a local client and a web service for each active user
 * configuration. Start picks the active configurations, creates a service object per user and
 * authorizes, then calls HentData before SendData, because SendData reads the transaction set that
 * HentData loads into FTilKlientDst. HentData writes incoming files to disk, records each success
 * in a saved processed log and returns receipts. SendData stages local files in a per-user folder,
 * uploads them and then deletes or backs them up according to each receipt. FCurrentUserConfig and
 * FSmartClientWebservice are read by all three methods and are reassigned for each user.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Data;
using ZalleVo;
using System.Diagnostics;
using System.Collections;
using dalvoNor.WebUdveksling;
using System.Data.SqlClient;

namespace dalvoNor
{
    public class LPSmartClient
    {
        /// <summary>
        /// Number of consecutive wrong-password failures for one user after which Start sets that
        /// user inactive and saves the configuration.
        /// </summary>
        protected const int MAXLOGIN_RETRIES = 250;
        protected LPSmartClientConfig FCfg;
        protected dalvoNor.WebUdveksling.KlientDst.ConfigRow FCurrentUserConfig;
        protected LPSmartClientWebservice FSmartClientWebservice;
        protected dalvoNor.WebUdveksling.Til_KlientDst FTilKlientDst = null;
        /// <summary>
        /// Consecutive login failures per user id. The field is static, so counts survive across
        /// Start calls and across instances within the process. A successful Authorize resets the
        /// entry to 0.
        /// </summary>
        private static System.Collections.Generic.Dictionary<int, long> _deaktivateCounter = new System.Collections.Generic.Dictionary<int, long>();

        public LPSmartClient()
        {
            // Configuration is loaded relative to the current directory; it also supplies the user
            // configs, the processed log and the logging used throughout.
            FCfg = new LPSmartClientConfig(".");
        }

        public LPSmartClientConfig Config
        {
            get { return FCfg; }
        }

        protected dalvoNor.WebUdveksling.KlientDst.ConfigRow CurrentUserConfig
        {
            get { return FCurrentUserConfig; }
        }

        protected dalvoNor.WebUdveksling.KlientLogDst LokalLog
        {
            get { return FCfg.LokalLog; }
        }

        protected Til_KlientDst.WebUdveksling2KlientDataTable TransaktionerFraServer
        {
            // Null until HentData has fetched the server transaction set.
            get { return (FTilKlientDst == null) ? null : FTilKlientDst.WebUdveksling2Klient; }
        }

        protected Til_KlientDst.Udveksling2ServerDataTable HvadSkalViSendeTilServer
        {
            // Outgoing exchange definitions from the same server set, so SendData can use them
            // only after HentData has assigned FTilKlientDst.
            get { return (FTilKlientDst == null) ? null : FTilKlientDst.Udveksling2Server; }
        }

        /// <summary>
        /// Writes one received transaction to aRow.DestinationKlient and logs it locally. Only the
        /// Overskriv and Fejl modes are accepted: Fejl refuses to replace an existing file, and any
        /// other mode throws. Every failure is rethrown to HentData, which uses it to hold back
        /// later transactions of the same exchange type.
        /// </summary>
        protected void SkrivDataTilKlient(Til_KlientDst.WebUdveksling2KlientRow aRow)
        {
            // < Skriv data til disk
            try
            {
                string lkaDestinationDir = Path.GetDirectoryName(aRow.DestinationKlient);
                // GetDirectoryName gives null for a root path and an empty string for a bare file
                // name. Only when there is a real directory part is it created, together with any
                // missing parents.
                if ((lkaDestinationDir ?? "") == "")
                    lkaDestinationDir = Path.GetPathRoot(aRow.DestinationKlient);
                else
                    Directory.CreateDirectory(Path.GetDirectoryName(aRow.DestinationKlient));

                if ((aRow.FilKonfliktHandling == (int)Constants.WebudvekslingsWriteMode.Overskriv) || (aRow.FilKonfliktHandling == (int)Constants.WebudvekslingsWriteMode.Fejl))
                {
                    if (
                        (aRow.FilKonfliktHandling == (int)Constants.WebudvekslingsWriteMode.Fejl)
                        &&
                        File.Exists(aRow.DestinationKlient)
                       )
                        throw new Exception("Filen eksisterer allerede og må ikke overskrives");

                    // PakketData 0 means Data holds the raw file bytes; any other value means Data
                    // is a zip archive that is unpacked to the destination path.
                    if (aRow.PakketData == 0)
                        LPFunctions.SaveByteArray2Disk(aRow.Data, aRow.DestinationKlient);
                    else
                        using (var contentStream = new MemoryStream(aRow.Data))
                            LPSharpZipLibStreamUtils.UnzipStreamToFile(contentStream, "", aRow.DestinationKlient);

                    FCfg.Log(CurrentUserConfig,
                             Constants.LogModtager.Lokal,
                             "Fil modtaget fra Nordgros",
                             EventLogEntryType.Information,
                             aRow.DestinationKlient,
                             Constants.WebudvekslingRetning.Fra_LP,
                             aRow.UdvekslingstypeNavn);
                }
                else
                    throw new Exception("Ukendt filkonflikt handling.");
            }
            catch (Exception anErr)
            {
                // < Oprydning - slet den brudte fil
                if (aRow.FilKonfliktHandling == (int)Constants.WebudvekslingsWriteMode.Overskriv)
                    File.Delete(aRow.DestinationKlient);

                // In Overskriv mode the destination path is deleted before rethrowing, whatever
                // step failed. In Fejl mode it is left as is, so an existing file that caused the
                // error survives.
                throw anErr;
            }
            // Skriv data til disk >
        }


        /// <summary>
        /// Fetches pending transactions, writes each new one to disk and sends back one receipt per
        /// transaction, with status 0 for Ok and 1 for failed or skipped.
        /// </summary>
        protected void HentData()
        {
            // < Hent data fra serveren
            FTilKlientDst = FSmartClientWebservice.HentKlientTransaktioner();

            // Keyed by Udvekslingstype, with the failing transaction id as value. Once a type has
            // a failure in this run, its later transactions are not written, so their order is
            // kept. Only the first failure per type is added, because later ones never reach the
            // try block.
            Hashtable transaktionerMedIgnorerFlow = new Hashtable(FTilKlientDst.WebUdveksling2Klient.Rows.Count);
            ToClientKvittering to_client_kvit = new ToClientKvittering();
            // Rows already in the processed log are acknowledged Ok again without being rewritten,
            // so a receipt lost on an earlier run is simply resent. Example: rows A and B share a
            // type and A fails. A gets status 1 with its error text, and B gets status 1 with the
            // previous-failure text. Neither is logged as processed, so both come back on the next
            // run.
            foreach (Til_KlientDst.WebUdveksling2KlientRow rw in TransaktionerFraServer)
            {
                // Har vi allerede behandlet denne transaktion?
                if (FCfg.BehandletOk.BehandletOkLog.FindById(rw.Id) == null)
                {
                    // Har vi fejl i en tidligere transaktion for denne udvekslingstype? Isåfald springer vi over, da kunden bedes bevare rækkefølgen på transaktionerne
                    if (!transaktionerMedIgnorerFlow.ContainsKey(rw.Udvekslingstype))
                    {
                        try
                        {
                            SkrivDataTilKlient(rw);
                            FCfg.BehandletOk.BehandletOkLog.AddBehandletOkLogRow(rw.Id, DateTime.Now);
                            // The processed log is saved after every single success, so files
                            // already written are not written again on the next run, even if a
                            // later step or the process dies.
                            FCfg.GemBehandletOk();
                            to_client_kvit.KlientKvittering.AddKlientKvitteringRow(rw.Id, 0, "Ok");
                        }
                        catch (Exception anErr)
                        {
                            transaktionerMedIgnorerFlow.Add(rw.Udvekslingstype, rw.Id);
                            to_client_kvit.KlientKvittering.AddKlientKvitteringRow(rw.Id, 1, "Transaktion fejlede. Årsag: " + anErr.Message);
                        }
                    }
                    else
                        to_client_kvit.KlientKvittering.AddKlientKvitteringRow(rw.Id, 1, "Forrige transaktion fejlede");
                }
                else
                    to_client_kvit.KlientKvittering.AddKlientKvitteringRow(rw.Id, 0, "Ok");
            }

            // No call is made when the server sent no transactions.
            if (to_client_kvit.KlientKvittering.Rows.Count > 0)
                FSmartClientWebservice.KvitterForTransaktioner(to_client_kvit);
            // Hent data fra serveren >
        }


        // < Send data
        protected void SendData()
        {
            // Works in three phases: move matching local files into a per-user staging folder,
            // read every staged file into an upload set, then upload and clean up per receipt.
            // Files stay in staging until a receipt with Slet or Backup mode removes them, so
            // anything left there, for example after a failed upload, is collected again on the
            // next run.
            string lkaDir;
            string[] lkaFiles;

            // With no outgoing definitions there is nothing to stage or send.
            if (HvadSkalViSendeTilServer.Rows.Count == 0)
                return;

            foreach (Til_KlientDst.Udveksling2ServerRow udvs_row_cursor in HvadSkalViSendeTilServer)
                try
                {
                    lkaDir = udvs_row_cursor.LokalSti;
                    // LokaltFilnavn is used as a file name pattern within LokalSti; a null result
                    // skips the definition.
                    lkaFiles = LPFunctions.GetListOfFilenames(lkaDir, udvs_row_cursor.LokaltFilnavn);
                    if (lkaFiles != null)
                    {
                        // The staging folder is the app path plus Brugerid plus Logisknavn, which
                        // keeps it separate per user and per exchange name.
                        string ldtAppPath = Path.Combine(LPFunctions.GetAppPath(), CurrentUserConfig.Brugerid.ToString());
                        ldtAppPath = Path.Combine(ldtAppPath, udvs_row_cursor.Logisknavn);
                        Directory.CreateDirectory(ldtAppPath);
                        foreach (string fileName_cursor in lkaFiles)
                            try
                            {
                                FileInfo aFileInfo = new FileInfo(fileName_cursor);
                                // An oversized file is logged and not moved, so it stays in
                                // LokalSti and is found again on every run.
                                if (aFileInfo.Length > udvs_row_cursor.MaxFileSize)
                                    throw new Exception(fileName_cursor + ": Filen er for stor og kan ikke sendes");

                                // A new GUID and an underscore are prefixed, so equal names from
                                // different runs do not collide in staging; GetOriginaltFilnavn
                                // strips the prefix again. The move takes the file out of
                                // LokalSti, so it is not staged twice.
                                string ldtAppPathFile = Path.Combine(ldtAppPath, Guid.NewGuid().ToString() + "_" + Path.GetFileName(fileName_cursor));
                                File.Move(fileName_cursor, ldtAppPathFile);
                            }
                            catch (Exception anExc)
                            {
                                // Errors are logged per file, so one bad file does not stop the
                                // others of the same definition.
                                FCfg.Log(CurrentUserConfig,
                                         Constants.LogModtager.App_Email_Lokal,
                                         anExc.Message,
                                         EventLogEntryType.Error,
                                         fileName_cursor,
                                         Constants.WebudvekslingRetning.Fra_Kunde,
                                         udvs_row_cursor.Logisknavn);
                            }
                    }
                }
                catch (Exception anExc)
                {
                    FCfg.Log(CurrentUserConfig,
                             Constants.LogModtager.App_Email_Lokal,
                             anExc.Message,
                             EventLogEntryType.Error,
                             "",
                             Constants.WebudvekslingRetning.Fra_Kunde,
                             udvs_row_cursor.Logisknavn);
                }

            // Send data
            // -----------------------------------------------------------------
            // Indsaml data der skal sendes til serveren

            To_Server to_server = new To_Server();
            foreach (Til_KlientDst.Udveksling2ServerRow udvs_row_cursor in HvadSkalViSendeTilServer)
                try
                {
                    // Same staging path as in phase one. The whole folder is read with *.*,
                    // including files staged in earlier runs.
                    string ldtLocalDir = Path.Combine(LPFunctions.GetAppPath(), CurrentUserConfig.Brugerid.ToString());
                    ldtLocalDir = Path.Combine(ldtLocalDir, udvs_row_cursor.Logisknavn);
                    Directory.CreateDirectory(ldtLocalDir);
                    string[] localFilesList = LPFunctions.GetListOfFilenames(ldtLocalDir, "*.*");
                    if (localFilesList != null)
                        foreach (string fileName_cursor in localFilesList)
                            try
                            {
                                To_Server.WebUdveksling2ServerRow my_new_row = to_server.WebUdveksling2Server.NewWebUdveksling2ServerRow();

                                // The staged name, GUID prefix included, becomes the Id that the
                                // receipt loop later uses to name the backup file and to rebuild
                                // the original name.
                                my_new_row.Id = Path.GetFileName(fileName_cursor);
                                my_new_row.UdvekslingsType = udvs_row_cursor.ModulType;
                                my_new_row.KompletFilnavn = fileName_cursor;
                                // UdvekslingsId ties each uploaded file to its definition, which
                                // the receipt loop uses to choose the cleanup mode.
                                my_new_row.UdvekslingsId = udvs_row_cursor.Id;
                                my_new_row.PakketData = udvs_row_cursor.Zipped;
                                my_new_row.SendtDato = DateTime.Now;
                                FileStream aFileStream;
                                aFileStream = File.OpenRead(fileName_cursor);
                                try
                                {
                                    // Zipped definitions send a zip archive holding one entry
                                    // named after the staged file, at medium compression;
                                    // otherwise the raw bytes are sent.
                                    if (my_new_row.PakketData != 0)
                                        my_new_row.Data = LPSharpZipLibStreamUtils.ZipStreamToStream(aFileStream, my_new_row.Id, ZipCompressionLevel.Medium, "").ToArray();
                                    else
                                    {
                                        Byte[] aDataArray = new byte[aFileStream.Length];
                                        aFileStream.Read(aDataArray, 0, (int)aFileStream.Length);
                                        my_new_row.Data = aDataArray;
                                    }
                                }
                                finally
                                {
                                    // The stream is closed in finally, so the staged file is
                                    // released for the later delete or move even when reading
                                    // fails.
                                    aFileStream.Close();
                                }
                                to_server.WebUdveksling2Server.AddWebUdveksling2ServerRow(my_new_row);
                            }
                            catch (Exception anExc)
                            {
                                FCfg.Log(CurrentUserConfig,
                                        Constants.LogModtager.App_Email_Lokal,
                                        anExc.Message,
                                        EventLogEntryType.Error,
                                        fileName_cursor,
                                        Constants.WebudvekslingRetning.Fra_Kunde,
                                        udvs_row_cursor.Logisknavn);
                            }
                }
                catch (Exception anExc)
                {
                    FCfg.Log(CurrentUserConfig,
                             Constants.LogModtager.App_Email_Lokal,
                             anExc.Message,
                             EventLogEntryType.Error,
                             "",
                             Constants.WebudvekslingRetning.Fra_Kunde,
                             udvs_row_cursor.Logisknavn);
                }

            // Indsaml data
            // -----------------------------------------------------------------
            // Send data til serveren
            if (to_server.WebUdveksling2Server.Rows.Count > 0)
            {
                // One call uploads all collected files. An exception here is not caught in this
                // method; it reaches Start and leaves every file in staging.
                ServerKvitteringDst to_klient_send_kvittering = FSmartClientWebservice.ModtagKlientData(to_server);
                foreach (dalvoNor.WebUdveksling.ServerKvitteringDst.KvitteringerRow kr in to_klient_send_kvittering.Kvitteringer)
                    try
                    {
                        // Finds the outgoing definition whose id matches the receipt. A receipt
                        // without a match is skipped, and its file stays staged.
                        Til_KlientDst.Udveksling2ServerRow[] allerede_behandlet = (Til_KlientDst.Udveksling2ServerRow[])HvadSkalViSendeTilServer.Select("id=" + kr.UdvekslingsId);
                        if (allerede_behandlet.Length > 0)
                        {
                            // Slet deletes the staged file, and Backup moves it into
                            // LokalBackupSti under its staged name. Any other mode leaves it in
                            // staging, so it is uploaded again on the next run.
                            if (allerede_behandlet[0].RydopMode == (int)Constants.WebUdvekslingRydopMode.Slet)
                                // < Slet den fil der er sendt til serveren
                                File.Delete(kr.KompletFilnavn);
                            // Slet den fil der er sendt til serveren >
                            else if (allerede_behandlet[0].RydopMode == (int)Constants.WebUdvekslingRydopMode.Backup)
                            {
                                // < Flyt den fil der er sendt til serveren til backup directory
                                string lokalBackupDir = allerede_behandlet[0].LokalBackupSti;
                                string backupFileName = Path.Combine(lokalBackupDir, kr.Id);
                                if (!Directory.Exists(lokalBackupDir))
                                    Directory.CreateDirectory(lokalBackupDir);
                                // File.Move throws if the target exists; the GUID in kr.Id keeps
                                // target names distinct between uploads.
                                File.Move(kr.KompletFilnavn, backupFileName);
                                // The log shows the original source path, made from LokalSti plus
                                // the file name without its GUID prefix.
                                FCfg.Log(CurrentUserConfig,
                                         Constants.LogModtager.Lokal,
                                         "Fil sendt til Nordgros",
                                         EventLogEntryType.Information,
                                         Path.Combine(allerede_behandlet[0].LokalSti, GetOriginaltFilnavn(kr.Id)),
                                         Constants.WebudvekslingRetning.Fra_Kunde,
                                         allerede_behandlet[0].Logisknavn);
                                // Flyt den fil der er sendt til serveren til backup directory >
                            }
                        }
                    }
                    catch (Exception anExc)
                    {
                        // Errors are logged per receipt, so one failing cleanup does not stop the
                        // rest.
                        FCfg.Log(CurrentUserConfig,
                              Constants.LogModtager.App_Email_Lokal,
                              anExc.Message,
                              EventLogEntryType.Error,
                              "",
                              Constants.WebudvekslingRetning.Fra_Kunde,
                              "");
                    }
            }
            // Send data til serveren >
        }
        // Send data >

        protected string GetOriginaltFilnavn(string aFileName)
        {
            // Returns the text after the first underscore. Example: a staged name of a GUID, an
            // underscore and ordre.csv gives ordre.csv; a GUID's standard text form has hyphens
            // but no underscores, so the split falls at the prefix. Without any underscore,
            // IndexOf gives -1 and the whole name is returned.
            return aFileName.Substring(aFileName.IndexOf("_") + 1);
        }

        /// <summary>
        /// Runs one cycle for each active user in turn; a failure for one user is logged and the
        /// loop moves on to the next.
        /// </summary>
        public void Start()
        {
            // Skips the whole cycle while an update is in progress.
            if (LPSmartClientWebservice.UpdateInProgress())
                return;

			DataRow[] active_cfgs = FCfg.UserConfigs.Select("Aktiv<>0");
            if (active_cfgs.Length == 0)
            {
                FCfg.Log(null, Constants.LogModtager.App, "Der er ingen aktive brugere konfigureret. Service stoppes",
                            EventLogEntryType.Warning, "", Constants.WebudvekslingRetning.Ingen, "");

                // With no active user, the warning is logged and the service is stopped.
                Constants.StopService();
                return;
            }

            for (int active_cfg_counter = 0; active_cfg_counter < active_cfgs.Length; active_cfg_counter++)
            {
                dalvoNor.WebUdveksling.KlientDst.ConfigRow brugerCfg = (dalvoNor.WebUdveksling.KlientDst.ConfigRow)active_cfgs[active_cfg_counter];

                // Set before any call, because HentData, SendData and the log calls read the
                // current user from this field.
                FCurrentUserConfig = brugerCfg;
                try
                {
                    FSmartClientWebservice = new LPSmartClientWebservice(FCfg.GlobalConfig, FCurrentUserConfig);
                    if (FSmartClientWebservice.Offline())
                    {
                        if (FSmartClientWebservice.OfflineMessage != "")
                            FCfg.Log(FCurrentUserConfig, Constants.LogModtager.App_Lokal, FSmartClientWebservice.OfflineMessage, EventLogEntryType.Information, "", Constants.WebudvekslingRetning.Fra_LP, "");
                        else
                            FCfg.Log(FCurrentUserConfig, Constants.LogModtager.Lokal, "Dataudveksling suspenderet", EventLogEntryType.Information, "", Constants.WebudvekslingRetning.Fra_LP, "");

                        // Set to null so that finally does not call Unauthorize. The break then
                        // skips all remaining users in this cycle, not only this one.
                        FSmartClientWebservice = null;
                        break;
                    }

                    // Kald først 'Authorize' for at se om der er versionsopdatering til klienten
                    try
                    {
                        FSmartClientWebservice.Authorize();
                        // A successful login resets this user's failure count.
                        _deaktivateCounter[FCurrentUserConfig.Brugerid] = 0;
                    }
                    catch (LPWrongUserPasswordException)
                    {
                        long failures;
                        // TryGetValue leaves failures at 0 for an unknown user, so the first
                        // failure stores 1. Example: after 249 consecutive failures, the next one
                        // makes 250, which reaches MAXLOGIN_RETRIES. Aktiv is then set to 0 and
                        // saved, so the user is no longer picked by the Aktiv<>0 filter in later
                        // cycles.
                        _deaktivateCounter.TryGetValue(FCurrentUserConfig.Brugerid, out failures);
                        _deaktivateCounter[FCurrentUserConfig.Brugerid] = ++failures;
                        if (failures >= MAXLOGIN_RETRIES)
                        {
                            FCurrentUserConfig.Aktiv = 0;
                            FCfg.GemKonfiguration();
                            throw new Exception("Brugerid/adgangskode er ikke korrekt for bruger " + FCurrentUserConfig.Brugerid + ". Brugeren er blevet deaktiveret");
                        }
                        // Both messages are thrown as plain exceptions, so the outer catch logs
                        // them and the loop continues with the next user.
                        throw new Exception("Brugerid/adgangskode er ikke korrekt for bruger " + FCurrentUserConfig.Brugerid + ". Prøver igen.");
                    }

                    if (FSmartClientWebservice.CheckForNyVersion())
                    {
                        FCfg.Log(null, Constants.LogModtager.App, "Ny version af obdaTecSmartClient overført. Opdatering startes", EventLogEntryType.Information, "", Constants.WebudvekslingRetning.Fra_LP, "Versionsopdatering");
                        string fileName = LPSmartClientWebservice.UpdateFilnavn();
                        // Starts the downloaded update and returns at once, so no further user is
                        // processed; finally still calls Unauthorize.
                        Process.Start(fileName);
                        return;
                    }
                    else
                    {
                        FCfg.Log(FCurrentUserConfig, Constants.LogModtager.Lokal, "Dataudveksling startet", EventLogEntryType.Information, "", Constants.WebudvekslingRetning.Ingen, "");

                        // Læs og skriv der fra serveren
                        HentData();
                        // HentData must run first, because it fills FTilKlientDst, which SendData
                        // reads for the outgoing definitions.
                        SendData();
                    }
                }
                catch (Exception anExc)
                {
                    FCfg.Log(FCurrentUserConfig, Constants.LogModtager.App_Email_Lokal, anExc.Message, EventLogEntryType.Error, "", Constants.WebudvekslingRetning.Fra_LP, "");
                }
                finally
                {
                    // Runs on every exit from the try, including errors, break and return, unless
                    // the service object was cleared.
                    if (FSmartClientWebservice != null)
                        FSmartClientWebservice.Unauthorize();
                }
            }
        }
    }
}
