/*
 * Manages logging to the Windows event log and to XML files. LPCustomEventLogHandler registers a
 * source for a named log on a machine, wraps the resulting EventLog for writing and deletion, and
 * four subclasses fix the log name and use the app domain's friendly name as the source.
 * LPEventLogAsDataSet copies filtered entries of an EventLog into an LPEventLogDst dataset, newest
 * first and capped at a capacity, and can keep that dataset current through the EntryWritten
 * event. LPXmlLogger keeps rows in an LPStdFileLogDst dataset: at construction it loads or deletes
 * an existing file, it trims to capacity on each write, and it persists to disk only when WriteLog
 * is called. LPXmlSmtpLogger also mails entries of a chosen level before writing them.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace ZalleVo
{
    public sealed class Logutilities
    {

        public class LPCustomEventLogHandler
        {

            /// <summary>
            /// Assigned once in the constructor. Every instance method reads it through Log or
            /// directly.
            /// </summary>
            protected System.Diagnostics.EventLog g_Log;

            public System.Diagnostics.EventLog Log
            {
                get
                {
                    return g_Log;
                }
            }


            /// <summary>
            /// Makes sure pSource is tied to pLog on pMachineName before the EventLog is opened.
            /// The source is created when it is absent and deleted when it belongs to another log.
            /// </summary>
            public LPCustomEventLogHandler(string pSource, string pLog, string pMachineName)
            {
                // Only SecurityException is swallowed here. Any other failure from the source
                // lookups propagates out of the constructor.
                try
                {
                    if (EventLog.SourceExists(pSource, pMachineName))
                    {
                        // A source registered in another log is deleted. It is not recreated in
                        // this branch, so it stays unregistered until the Exists check below.
                        if (EventLog.LogNameFromSourceName(pSource, pMachineName).ToLower() != pLog.ToLower())
                        {
                            EventLog.DeleteEventSource(pSource, pMachineName);
                        }
                    }
                    else
                    {
                        EventLog.CreateEventSource(pSource, pLog, pMachineName);
                    }
                }
                catch (System.Security.SecurityException)
                {
                    //umuligt at slette eventsource i denne forbindelse
                }

                // This Exists overload takes no machine name, so it looks at the local computer
                // whatever pMachineName is. If pSource is still registered at this point,
                // CreateEventSource throws.
                if (!EventLog.Exists(pLog))
                {
                    EventLog.CreateEventSource(pSource, pLog, pMachineName);
                }

                // Binds log name, machine and source, so entries written through this instance
                // carry pSource.
                g_Log = new System.Diagnostics.EventLog(pLog, pMachineName, pSource);
            }

            public void WriteEntry(string pMessage, EventLogEntryType pentrytype)
            {
                this.Log.WriteEntry(pMessage, pentrytype);
            }

            /// <summary>
            /// Sletter loggen på den givne maskine
            /// </summary>
            public static void RemoveAll(string pmachine, string plog)
            {
                // Removes the whole named log on the machine, not just its entries.
                EventLog.Delete(plog, pmachine);
            }

            //sletter event log sourcen
            public void DeleteSource()
            {
                EventLog.DeleteEventSource(g_Log.Source, g_Log.MachineName);
            }

            public static void DeleteSource(string pSource, string pMachine)
            {
                EventLog.DeleteEventSource(pSource, pMachine);
            }

            //sletter event loggen
            public void DeleteLog()
            {
                // The three built-in logs are refused by a case-insensitive comparison. The handle
                // is closed before the log is deleted.
                if (g_Log.Log.ToLower() == "application" || g_Log.Log.ToLower() == "system" || g_Log.Log.ToLower() == "security")
                {
                    throw new Exception("Du kan ikke slette system logs.");
                }
                g_Log.Close();
                EventLog.Delete(g_Log.Log, g_Log.MachineName);
            }

        }

        public class LPApplicationEventLogHandler : LPCustomEventLogHandler
        {
            /// <summary>
            /// The app domain name is used as the source.
            /// </summary>
            public LPApplicationEventLogHandler() : base(AppDomain.CurrentDomain.FriendlyName, "Application", ".")
            {
            }
        }

        /// <summary>
        /// Same pattern as the Application handler, but targeting the System log; the Security
        /// handler below does the same for Security.
        /// </summary>
        public class LPSystemEventLogHandler : LPCustomEventLogHandler
        {
            public LPSystemEventLogHandler() : base(AppDomain.CurrentDomain.FriendlyName, "System", ".")
            {
            }
        }

        public class LPSecurityEventLogHandler : LPCustomEventLogHandler
        {
            public LPSecurityEventLogHandler() : base(AppDomain.CurrentDomain.FriendlyName, "Security", ".")
            {
            }
        }

        /// <summary>
        /// Uses the friendly name both as the source and as a log of its own, so the constructor
        /// creates that log on first use.
        /// </summary>
        public class LPMyAppEventLogHandler : LPCustomEventLogHandler
        {
            public LPMyAppEventLogHandler() : base(AppDomain.CurrentDomain.FriendlyName, AppDomain.CurrentDomain.FriendlyName, ".")
            {
            }
        }

        /// <summary>
        /// Turns an EventLog into rows of LPEventLogDst. Call RefreshDataSet to fill it in full;
        /// with event refresh on, later entries are added one at a time.
        /// </summary>
        public class LPEventLogAsDataSet
        {

            /// <summary>
            /// Upper bound on rows, default 4096. RefreshDataSet and the EntryWritten handler both
            /// check it.
            /// </summary>
            protected long g_LogCapacity;
            protected EventLog g_Log;
            protected LPEventLogDst g_EventLogDataset;
            /// <summary>
            /// A Like pattern matched against each entry's Source. The default is empty, which lets
            /// no entry through.
            /// </summary>
            protected string g_SourceFilter;

            public long LogCapacity
            {
                get
                {
                    return g_LogCapacity;
                }
                set
                {
                    g_LogCapacity = value;
                }
            }

            public LPEventLogDst Data
            {
                get
                {
                    return g_EventLogDataset;
                }
            }

            public string SourceFilter
            {
                get
                {
                    return g_SourceFilter;
                }
                set
                {
                    g_SourceFilter = value;
                }
            }

            /// <summary>
            /// A null log throws before any other state is set up. The dataset starts empty until
            /// RefreshDataSet is called.
            /// </summary>
            public LPEventLogAsDataSet(EventLog alog, bool aUseEventRefresh)
            {
                g_LogCapacity = 4096;
                g_Log = alog;
                if (g_Log == null)
                {
                    throw new Exception("Eventlog skal være instantieret");
                }

                g_EventLogDataset = new LPEventLogDst();
                g_SourceFilter = "";


                // The handler is attached only when requested. EnableRaisingEvents must be true
                // for EntryWritten to fire.
                if (aUseEventRefresh)
                {
                    g_Log.EnableRaisingEvents = aUseEventRefresh;
                    g_Log.EntryWritten += EventLog_EntryWritten;
                }
            }

            /// <summary>
            /// The row is filled from the entry by LPFunctions.RefreshDataRowFromObject, then Type
            /// and both timestamps are set explicitly. aFirst inserts at index 0 instead of
            /// appending, which keeps newest-first order for live entries.
            /// </summary>
            protected void AddRowFromLog(EventLogEntry aEntry, bool aFirst = false)
            {
                LPEventLogDst.EventLogRow loRow = g_EventLogDataset.EventLog.NewEventLogRow();
                LPFunctions.RefreshDataRowFromObject(loRow, aEntry, true);
                loRow.Type = aEntry.EntryType.ToString();
                loRow.TimeWritten = aEntry.TimeWritten;
                loRow.TimeGenerated = aEntry.TimeGenerated;
                if (aFirst) g_EventLogDataset.EventLog.Rows.InsertAt(loRow, 0);
                else g_EventLogDataset.EventLog.AddEventLogRow(loRow);
            }

            /// <summary>
            /// A blank or whitespace filter returns false, so nothing matches until SourceFilter is
            /// set. Otherwise the VB Like operator is used with a binary, case-sensitive compare:
            /// "App*" matches "AppSvc" but not "appSvc".
            /// </summary>
            protected bool isOk2Filter(string aEntry)
            {
                if (g_SourceFilter.Trim() == "")
                {
                    return false;
                }


                return LikeOperator.LikeString(aEntry, g_SourceFilter, CompareMethod.Binary);
            }

            public LPEventLogDst RefreshDataSet()
            {

                // Counts matched entries only, so skipped sources do not use up capacity. With
                // capacity 2 and five entries of which three match, the two newest matches are
                // kept.
                long n = 0;
                g_EventLogDataset.Clear();
                // Entries are walked newest first, and at most capacity rows end up in the dataset.
                for (int i = g_Log.Entries.Count - 1; i >= 0; i--)
                {
                    EventLogEntry loEntry = g_Log.Entries[i];
                    if (isOk2Filter(loEntry.Source))
                    {
                        n += 1;
                        AddRowFromLog(loEntry);
                        if (n >= g_LogCapacity)
                        {
                            break;
                        }
                    }
                }
                return g_EventLogDataset;
            }

            //event handler, som opdaterer datasettet med rettelser
            private void EventLog_EntryWritten(object sender, EntryWrittenEventArgs e)
            {
                // Live entries pass through the same source filter as RefreshDataSet.
                if (!isOk2Filter(e.Entry.Source))
                {
                    return;
                }

                // The rows stay newest first: when full, the last (oldest) row is removed, and the
                // new one goes first.
                if (g_EventLogDataset.EventLog.Rows.Count >= g_LogCapacity)
                {
                    g_EventLogDataset.EventLog.Rows[g_EventLogDataset.EventLog.Rows.Count - 1].Delete();
                }
                AddRowFromLog(e.Entry, true);
            }
        }

        /// <summary>
        /// Keeps log rows in memory and writes them as XML. The target file is chosen and prepared
        /// once in the constructor, and its path may gain a date suffix.
        /// </summary>
        public class LPXmlLogger
        {

            protected long g_capacity;
            private bool g_append;


            protected LPStdFileLogDst g_Log;
            protected string g_LogFilePath;
            protected bool g_LogADay;
            /// <summary>
            /// The undated file name is kept because LogName may be replaced by the dated name.
            /// cleanuplogdir builds its search pattern from it.
            /// </summary>
            protected string g_originalfilename;
            protected long g_maxageindays;

            /// <summary>
            /// Defaults are append on, one file, 4096 rows and 14 days of retention. The public
            /// constructor chains here first.
            /// </summary>
            protected LPXmlLogger()
            {
                g_LogADay = false;
                g_append = true;
                g_capacity = 4096;
                g_maxageindays = 14;
                g_Log = new LPStdFileLogDst();
            }

            /// <summary>
            /// Initieret en log med en filsti, som advarsom rod, sytemfolder og som mindste krav har et filnavn med en extension 
            /// </summary>
            /// <param name="pLogFileAndPath">Format c:\mylogs\log.xml 0-log.xml, 1-log.xml ....</param>
            /// <param name="pLogADay">Hvis true -> 0-log - yyyymmdd...</param>
            public LPXmlLogger(string pLogFileAndPath, bool pAppend2Log, bool pLogADay) : this()
            {
                // The path is validated before anything is stored or created on disk.
                this.checkForIllegalPaths(pLogFileAndPath);
                g_originalfilename = Path.GetFileName(pLogFileAndPath);
                g_LogFilePath = pLogFileAndPath;
                g_append = pAppend2Log;
                g_LogADay = pLogADay;
                // Must run last, because it reads LogName and the append and day flags set just
                // above.
                InitializeFileStore();
            }

            protected long capacity
            {
                get
                {
                    return g_capacity;
                }
                set
                {
                    g_capacity = value;
                }
            }

            /// <summary>
            /// The stored value is a long, truncated to int on read.
            /// </summary>
            public int LogAgeInDays
            {
                get
                {
                    return (int)g_maxageindays;
                }
                set
                {
                    g_maxageindays = value;
                }
            }

            public LPStdFileLogDst Log
            {
                get
                {
                    return g_Log;
                }
            }

            public bool Append
            {
                get
                {
                    return g_append;
                }
            }

            public string LogName
            {
                get
                {
                    return g_LogFilePath;
                }
                set
                {
                    g_LogFilePath = value;
                }
            }

            /// <summary>
            /// Puts today's date as yyyyMMdd between the file name and the extension, for example
            /// c:\logs\log.xml becomes c:\logs\log_yyyyMMdd.xml.
            /// </summary>
            protected string CreateDayName(string alogfileandpath)
            {
                string ldirectory = Path.GetDirectoryName(alogfileandpath);
                string lfilename = Path.GetFileNameWithoutExtension(alogfileandpath);
                string lextension = Path.GetExtension(alogfileandpath);

                return Path.Combine(ldirectory, lfilename + "_" + DateTime.Now.Date.ToString("yyyyMMdd") + lextension);
            }

            /// <summary>
            /// Rejects a path whose directory part is empty or C:\, the current directory, the
            /// system directory, and a file name with no extension. Comparisons are done in upper
            /// case. For example, "log.xml" has the empty directory "" and throws.
            /// </summary>
            protected void checkForIllegalPaths(string apath)
            {
                string ldirname = Path.GetDirectoryName(apath);
                Environment.CurrentDirectory.ToUpper();
                ldirname = ldirname.ToUpper();

                if (ldirname == "" || ldirname == "C:\\")
                {
                    throw new Exception("Illegal path. Path must for security reasons not be current directory or root of drive");
                }


                if (ldirname == Environment.CurrentDirectory.ToUpper() || ldirname == Environment.SystemDirectory.ToUpper())
                {
                    throw new Exception("Illegal path. Path must not be system direcotry og currentdirectory.");
                }

                if (Path.GetExtension(Path.GetFileName(apath)).Trim() == "")
                {
                    throw new Exception("Illegal path. Path must have a file with extension included.");
                }
            }

            /// <summary>
            /// Creates the directory, applies the day name, and then either loads the existing file
            /// (in append mode) or deletes it. A file that fails to load as XML is deleted instead
            /// of stopping construction.
            /// </summary>
            protected virtual void InitializeFileStore()
            {
                //opret directory hvis ej eksisterende
                if (!Directory.Exists(Path.GetDirectoryName(LogName)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogName));
                }
                if (g_LogADay)
                {
                    // The date is taken only here, so WriteLog keeps using this dated name for the
                    // logger's whole lifetime.
                    LogName = CreateDayName(LogName);
                }

                //ellers undersøge om der er en log som vi skal bruge.

                if (Append && File.Exists(LogName))
                {
                    try
                    {
                        g_Log.ReadXml(LogName);
                    }
                    catch (Exception)
                    {
                        File.Delete(LogName);
                    }
                }
                else
                {
                    //hvis ej delete'r vi bare gammel logfil
                    if (File.Exists(LogName))
                    {
                        File.Delete(LogName);
                    }
                }
            }


            public virtual void WriteEntry(string aMessage, EventLogEntryType aEntryType = EventLogEntryType.Information)
            {

                // Oldest row is dropped when the log is full. AcceptChanges makes the delete take
                // effect, keeping the log at capacity rows at most.
                if (g_Log.Log.Rows.Count >= g_capacity)
                {
                    g_Log.Log.Rows[0].Delete();
                    g_Log.Log.AcceptChanges();
                }

                // Failures when adding the row are discarded without notice, so a bad entry is
                // simply lost.
                try
                {
                    g_Log.Log.AddLogRow(DateTime.Now, aMessage, aEntryType.ToString());
                }
                catch
                {
                }
            }

            /// <summary>
            /// Writes the whole dataset to LogName. Nothing reaches the disk until this is called.
            /// </summary>
            public void WriteLog()
            {
                g_Log.WriteXml(LogName);
            }

            /// <summary>
            /// Only valid in day mode. For an original name log.xml, the pattern is log*.xml and
            /// the cutoff is now minus LogAgeInDays days.
            /// </summary>
            public void cleanuplogdir()
            {
                if (g_LogADay)
                {
                    LPFunctions.CleanUpDirectory(Path.GetDirectoryName(LogName), DateTime.Now.AddDays(g_maxageindays * -1), Path.GetFileNameWithoutExtension(g_originalfilename) + "*" + Path.GetExtension(g_originalfilename));
                }
                else
                {
                    throw new Exception("Du kan ikke kalde cleanuplogdier. Hvis du ikke har konfigureret loggen til en log a day mode i konstruktøren.");
                }
            }
        }

        /// <summary>
        /// Adds optional mailing of entries over SMTP. Every entry is still written to the XML log
        /// through the base class.
        /// </summary>
        public class LPXmlSmtpLogger : LPXmlLogger
        {
            private bool g_mailall;
            private int g_maillevel;
            private string g_smtpserver;
            private int g_smtpport;
            private LPBasicSmtp g_smtp;
            private string g_mailto;
            private string g_mailfrom;
            private string g_Mailingprogram;

            public string MailingProgram
            {
                get
                {
                    return g_Mailingprogram;
                }
                set
                {
                    g_Mailingprogram = value;
                }
            }

            public bool MailAllEntries
            {
                get
                {
                    return g_mailall;
                }
                set
                {
                    g_mailall = value;
                }
            }

            /// <summary>
            /// Stored as the enum's int value.
            /// </summary>
            public EventLogEntryType MailEventLogEntryLevel
            {
                get
                {
                    return (EventLogEntryType)g_maillevel;
                }
                set
                {
                    g_maillevel = (int)value;
                }
            }

            public string MailToAdress
            {
                get
                {
                    return g_mailto;
                }
                set
                {
                    g_mailto = value;
                }
            }

            public string MailFromAdress
            {
                get
                {
                    return g_mailfrom;
                }
                set
                {
                    g_mailfrom = value;
                }
            }

            /// <summary>
            /// The mail level starts at 1, which is EventLogEntryType.Error. The SMTP client is
            /// built only when both port and server are given, otherwise g_smtp stays null.
            /// </summary>
            public LPXmlSmtpLogger(string aLogFileAndPath, bool Append2Log, bool aLogAday, string asmtpserver = "", int aport = 0) : base(aLogFileAndPath, Append2Log, aLogAday)
            {
                g_smtpport = aport;
                g_smtpserver = asmtpserver;
                g_maillevel = 1;

                if (g_smtpport > 0)
                {
                    if (g_smtpserver != "")
                    {
                        g_smtp = new LPBasicSmtp(g_smtpserver, g_smtpport);
                    }
                }
            }

            /// <summary>
            /// Repeats the constructor's test, so a true result means g_smtp was created.
            /// </summary>
            public bool isSmtpConfigured
            {
                get
                {
                    if (g_smtpport > 0)
                    {
                        if (g_smtpserver != "")
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }

            /// <summary>
            /// Does nothing when SMTP is not configured. The sender address doubles as the sender
            /// name, and recipients are cleared first so each mail goes only to MailToAdress.
            /// </summary>
            public void MailEntry(string amessage, EventLogEntryType aEntryType = EventLogEntryType.Information)
            {
                if (isSmtpConfigured)
                {
                    try
                    {
                        g_smtp.ClearRecipients();
                        g_smtp.SetSenderInfo(g_mailfrom, g_mailfrom);
                        g_smtp.AddRecipient(MailToAdress, MailToAdress, LPBasicSmtp.LPRecipient.Main);
                        g_smtp.Subject = string.Format("LandeTec smartclient service - Fejlede: Der opstod en klasse {0} hændelse i {1} ", aEntryType.ToString(), this.MailingProgram);
                        g_smtp.Body = amessage;
                        g_smtp.SendMail();
                    }
                    catch (Exception ex)
                    {
                        // A failed mail is recorded through the base WriteEntry, so it goes to the
                        // file and does not trigger another mail.
                        base.WriteEntry("Kunne ikke emaile fejl til modtager. Årsag: " + ex.Message, EventLogEntryType.Error);
                    }
                }
            }

            public override void WriteEntry(string aMessage, EventLogEntryType aEntryType = EventLogEntryType.Information)
            {
                try
                {
                    // The entry type must match the level exactly, not be at or above it, unless
                    // MailAllEntries is set. The finally block makes sure the entry is written to
                    // the file even if mailing throws.
                    if (aEntryType != 0 && g_maillevel != 0)
                    {
                        // With the level at Error, a Warning entry is not mailed unless
                        // MailAllEntries is true. Setting the level to 0 turns mailing off
                        // entirely.
                        if (g_mailall || MailEventLogEntryLevel == aEntryType)
                        {
                            MailEntry(aMessage, aEntryType);
                        }
                    }
                }
                finally
                {
                    base.WriteEntry(aMessage, aEntryType);
                }
            }

        }

    }

}
