/*
 * Runs the library's mail, event log, XML log, zip, EDI, text-parsing, SQL-building,
 * XML-validation, EAN, string, ASP.NET, image, crypt, registry, share and small helper functions
 * against real files, a loopback mail server and stub programs, and checks what each returns or
 * writes. SmtpServerFixture is an xUnit class fixture, so one server listens for the whole test
 * class and every test reads the shared Messages list. Tests tell their own mails apart by putting
 * a Guid in the subject or an address. DownloadHost runs inside an ASP.NET application domain made
 * by ApplicationHost, and DownloadPage is processed there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using ZalleVo;
using ZalleVo.Extenters;

namespace Tests
{
    /// <summary>
    /// A minimal SMTP server on 127.0.0.1:25 that keeps each message it receives, for the mail jobs.
    /// </summary>
    public class SmtpServerFixture : IDisposable
    {
        /// <summary>
        /// Bound to loopback port 25, where every sender in these tests is pointed. It is started
        /// in the constructor and stopped in Dispose.
        /// </summary>
        private readonly TcpListener FListener = new TcpListener(IPAddress.Loopback, 25);
        /// <summary>
        /// Appended to by the accept thread while tests read it, so every access locks on the list
        /// itself, as Last and the capacity test do.
        /// </summary>
        public readonly List<string> Messages = new List<string>();

        public SmtpServerFixture()
        {
            FListener.Start();
            // The accept loop runs on a background thread so it cannot keep the test process
            // alive. Clients are served one after another on this same thread. Stopping the
            // listener makes AcceptTcpClient throw a SocketException, which ends the loop quietly.
            new Thread(() =>
            {
                try { while (true) Serve(FListener.AcceptTcpClient()); }
                catch (SocketException) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Speaks just enough SMTP for a client to finish. It greets with 220, answers EHLO and any
        /// other command with 250, and closes on QUIT with 221.
        /// </summary>
        private void Serve(TcpClient pClient)
        {
            using (pClient)
            {
                var reader = new StreamReader(pClient.GetStream(), Encoding.ASCII);
                // AutoFlush sends each reply at once, so the client is never left waiting on a
                // buffered line. CRLF is the line ending SMTP requires.
                var writer = new StreamWriter(pClient.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                writer.WriteLine("220 localhost");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // After 354, every line up to a line holding only "." is kept as one message,
                    // headers and body alike. That is why tests can search the stored text for
                    // Reply-To, recipients and attachment names.
                    if (line.StartsWith("DATA"))
                    {
                        writer.WriteLine("354 go on");
                        var message = new StringBuilder();
                        while ((line = reader.ReadLine()) != ".") message.AppendLine(line);
                        // Locked because a test may be reading the list at this moment.
                        lock (Messages) Messages.Add(message.ToString());
                        writer.WriteLine("250 ok");
                    }
                    else if (line.StartsWith("QUIT")) { writer.WriteLine("221 bye"); return; }
                    else if (line.StartsWith("EHLO")) writer.WriteLine("250 localhost");
                    else writer.WriteLine("250 ok");
                }
            }
        }

        /// <summary>
        /// Polls up to 50 times, 100 ms apart, so about five seconds in all, because mail may
        /// arrive after the sending call returns. Returns the newest matching message, or null if
        /// none arrives in time.
        /// </summary>
        public string Last(Func<string, bool> pMatch)
        {
            for (int i = 0; i < 50; i++)
            {
                lock (Messages)
                {
                    string found = Messages.LastOrDefault(pMatch);
                    if (found != null) return found;
                }
                Thread.Sleep(100);
            }
            return null;
        }

        public void Dispose() { FListener.Stop(); }
    }

    /// <summary>
    /// A bare Page whose only work is to call Global.ForceDownloadFile on load. FileToSend must be
    /// set before the request is processed.
    /// </summary>
    public class DownloadPage : System.Web.UI.Page
    {
        public string FileToSend;

        protected override void OnLoad(EventArgs e)
        {
            Global.ForceDownloadFile(FileToSend, "data.xml", this, false);
        }
    }

    /// <summary>
    /// Derives from MarshalByRefObject because CreateApplicationHost builds it in the web
    /// application's domain and hands back a proxy. Download therefore runs with that application's
    /// ASP.NET configuration.
    /// </summary>
    public class DownloadHost : MarshalByRefObject
    {
        public string Download(string pFile)
        {
            // A SimpleWorkerRequest for "x.aspx" with an empty query, whose output goes into a
            // throwaway StringWriter, is enough to build an HttpContext outside IIS.
            var context = new System.Web.HttpContext(new System.Web.Hosting.SimpleWorkerRequest("x.aspx", "", new StringWriter()));
            // With Current set, IsaWeb is expected to report true. The test at 497 checks that it
            // reports false outside such a context.
            System.Web.HttpContext.Current = context;
            Assert.True(WebUtils.IsaWeb());
            ((System.Web.IHttpHandler)new DownloadPage { FileToSend = pFile }).ProcessRequest(context);
            // Joins content type and content-disposition with "|" so one plain string crosses back
            // over the domain boundary.
            return context.Response.ContentType + "|" + context.Response.Headers["content-disposition"];
        }
    }

    public class ZalleVoTests : IClassFixture<SmtpServerFixture>
    {
        private readonly SmtpServerFixture FSmtp;
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own fresh
        /// temporary directory under a random name.
        /// </summary>
        private readonly string FDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zv_" + Guid.NewGuid().ToString("N"))).FullName;

        public ZalleVoTests(SmtpServerFixture pSmtp) { FSmtp = pSmtp; }

        private string WriteFile(string pName, string pText)
        {
            string file = Path.Combine(FDir, pName);
            File.WriteAllText(file, pText);
            return file;
        }

        private static string Stub(string pRelative)
        {
            // Resolves the stubs folder four levels above TestInstall.Dir and returns an absolute
            // path, so it does not depend on the current directory.
            return Path.GetFullPath(Path.Combine(TestInstall.Dir, "../../../../stubs", pRelative));
        }

        // Z1
        [Fact]
        public void SmtpSendsToRecipientsWithZippedAttachment()
        {
            // The Guid makes the subject unique, so Last finds this mail among those other tests
            // sent to the shared server.
            string subject = "Z1 " + Guid.NewGuid();
            var smtp = new LPBasicSmtp("Afsender", "from@example.com", "localhost", 25);
            smtp.Subject = subject;
            smtp.Body = "Hej";
            // One semicolon-separated string gives two main recipients. A third recipient is then
            // added as Cc with a display name.
            smtp.AddRecipientStrList("a@example.com;b@example.com", LPBasicSmtp.LPRecipient.Main);
            smtp.AddRecipient("C", "c@example.com", LPBasicSmtp.LPRecipient.Cc);
            // With the last argument true, the CSV attachment is expected to arrive as report.zip,
            // as the assertion below checks.
            smtp.AddAttachment(WriteFile("report.csv", "1;2"), "", true);
            smtp.SendMail();

            string mail = FSmtp.Last(m => m.Contains(subject));
            Assert.Contains("a@example.com", mail);
            Assert.Contains("c@example.com", mail);
            Assert.Contains("report.zip", mail);
            Assert.Contains("Reply-To: \"Afsender\" <from@example.com>", mail);
        }

        // Z2, Z3
        [Fact]
        public void EventLogHandlerWritesEntriesThatTheDataSetFilters()
        {
            // A source name with a random 8-character suffix, so runs never share entries.
            string source = "ZvTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var handler = new Logutilities.LPCustomEventLogHandler(source, "application", ".");
            handler.WriteEntry("hello from " + source, EventLogEntryType.Warning);
            // An entry from a different source, which the source filter must leave out.
            new Logutilities.LPApplicationEventLogHandler().WriteEntry("other source", EventLogEntryType.Information);

            var data = new Logutilities.LPEventLogAsDataSet(new EventLog("Application"), false);
            // Expected empty while no SourceFilter is set. Only after the filter is set does the
            // refresh return a row.
            Assert.Empty(data.RefreshDataSet().EventLog);
            data.SourceFilter = source;
            // Single asserts exactly one row for this source, so the other source's entry was
            // filtered out.
            var row = (LPEventLogDst.EventLogRow)data.RefreshDataSet().EventLog.Rows.Cast<DataRow>().Single();
            Assert.Equal("hello from " + source, row.Message);
            Assert.Equal("Warning", row.Type);
            Assert.Equal(source, row.Source);
            // Removes the registered source so repeated runs do not pile up sources.
            handler.DeleteSource();
        }

        // Z4
        [Fact]
        public void XmlLoggerKeepsItsLogAndMailsErrorsOnly()
        {
            // The log sits in a "logs" subfolder of the test directory.
            string log = Path.Combine(FDir, "logs", "app.xml");
            string to = "ops" + Guid.NewGuid().ToString("N") + "@example.com";
            var logger = new Logutilities.LPXmlSmtpLogger(log, true, true, "localhost", 25) { MailToAdress = to, MailFromAdress = "svc@example.com", MailingProgram = "Z4" };
            logger.WriteEntry("just info");
            logger.WriteEntry("it broke", EventLogEntryType.Error);
            logger.WriteLog();

            // The dated name is "app_" plus today's date as yyyyMMdd and ".xml", next to the log.
            // The test backdates it below and expects cleanup to delete it.
            string again = Path.Combine(FDir, "logs", "app_" + DateTime.Now.ToString("yyyyMMdd") + ".xml");
            // A fresh logger on the same path reads back both entries, so WriteLog persisted the
            // info entry as well as the error.
            Assert.Equal(2, new Logutilities.LPXmlLogger(log, true, true).Log.Log.Count);
            Assert.NotNull(FSmtp.Last(m => m.Contains(to)));
            // Exactly one mail carries this address: the error was mailed and the info entry was
            // not.
            Assert.Single(FSmtp.Messages, m => m.Contains(to));

            // Backdated by 30 days so cleanuplogdir counts the file as old.
            File.SetLastWriteTime(again, DateTime.Now.AddDays(-30));
            logger.cleanuplogdir();
            Assert.False(File.Exists(again));
            // The same path, with the third constructor argument false, makes cleanuplogdir throw.
            Assert.Throws<Exception>(() => new Logutilities.LPXmlLogger(log, true, false).cleanuplogdir());
            // A log name without an extension is rejected in the constructor.
            Assert.Throws<Exception>(() => new Logutilities.LPXmlLogger("nologextension", true, false));
        }

        private static string[] Messages(LPEventLogDst pData)
        {
            // Flattens the data set's EventLog rows into their message texts, in row order, for
            // array comparisons.
            return pData.EventLog.Rows.Cast<LPEventLogDst.EventLogRow>().Select(r => r.Message).ToArray();
        }

        // Z2, Z3: the source stays registered in "Application", and the data set keeps LogCapacity rows, newest first.
        [Fact]
        public void EventLogSourceStaysAndTheDataSetKeepsTheNewestEntries()
        {
            string source = "ZvCap" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // A second handler for the same, now registered source must construct without error.
            // SourceExists is checked right after.
            new Logutilities.LPCustomEventLogHandler(source, "Application", ".");
            var handler = new Logutilities.LPCustomEventLogHandler(source, "Application", ".");
            Assert.True(EventLog.SourceExists(source));
            for (int i = 1; i <= 4; i++)
                handler.WriteEntry("A" + i, EventLogEntryType.Information);

            // With the second argument true and LogCapacity 3, the data set is expected to pick up
            // new entries by itself in Data, without another refresh.
            var data = new Logutilities.LPEventLogAsDataSet(new EventLog("Application"), true) { LogCapacity = 3, SourceFilter = source };
            // Four entries were written and capacity is 3, so the oldest, "A1", drops out and the
            // rest come newest first.
            Assert.Equal(new[] { "A4", "A3", "A2" }, Messages(data.RefreshDataSet()));
            handler.WriteEntry("live1", EventLogEntryType.Information);
            // Polls Data for up to about five seconds until the live entry appears, since it is
            // added asynchronously.
            for (int i = 0; i < 50 && !Messages(data.Data).Contains("live1"); i++) Thread.Sleep(100);
            handler.WriteEntry("live2", EventLogEntryType.Information);
            for (int i = 0; i < 50 && !Messages(data.Data).Contains("live2"); i++) Thread.Sleep(100);
            // Two live entries push out A3 and A2, leaving capacity 3 with the newest first.
            Assert.Equal(new[] { "live2", "live1", "A4" }, Messages(data.Data));
            handler.DeleteSource();
        }

        /// <summary>
        /// Sets the protected capacity field to 2 in the constructor, so a third entry must push
        /// out the first.
        /// </summary>
        private class SmallSmtpLogger : Logutilities.LPXmlSmtpLogger
        {
            public SmallSmtpLogger(string pFile) : base(pFile, false, false, "localhost", 25) { capacity = 2; }
        }

        // Z4: the log keeps its capacity, MailAllEntries mails every entry, each mail with one reply address.
        [Fact]
        public void XmlLoggerKeepsItsCapacityAndMailsAllEntriesWithOneReplyAddress()
        {
            string from = "svc" + Guid.NewGuid().ToString("N") + "@example.com";
            var logger = new SmallSmtpLogger(Path.Combine(FDir, "logs", "small.xml")) { MailToAdress = "ops@example.com", MailFromAdress = from, MailAllEntries = true };
            logger.WriteEntry("one");
            logger.WriteEntry("two", EventLogEntryType.Warning);
            logger.WriteEntry("three");
            // Three writes with capacity 2 keep only the last two, in order.
            Assert.Equal(new[] { "two", "three" }, logger.Log.Log.Rows.Cast<LPStdFileLogDst.LogRow>().Select(r => r.Message));

            // Splitting on the sender address gives the number of times it occurs plus one, so
            // equal counts mean the address is not repeated more in later mails.
            Func<string, int> replies = m => m.Split(new[] { from }, StringSplitOptions.None).Length;
            string[] mails = new string[0];
            // Waits up to about five seconds for all three mails, one per entry because
            // MailAllEntries is set.
            for (int i = 0; i < 50 && mails.Length < 3; i++)
            {
                Thread.Sleep(100);
                lock (FSmtp.Messages) mails = FSmtp.Messages.Where(m => m.Contains(from)).ToArray();
            }
            Assert.Equal(3, mails.Length);
            // The first and third mails hold the sender address the same number of times.
            Assert.Equal(replies(mails[0]), replies(mails[2]));
        }

        // Z5
        [Fact]
        public void ZipUnzipBZip2AndGZipRoundTrip()
        {
            string source = Directory.CreateDirectory(Path.Combine(FDir, "src")).FullName;
            File.WriteAllText(Path.Combine(source, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(source, "b.txt"), "beta");
            var zip = new LPSharpZipLib { ZipFilename = Path.Combine(FDir, "x.zip"), UnzipToDirectory = Path.Combine(FDir, "out") };
            // Only files matching "*.txt" in the source directory are queued. Zip then writes
            // x.zip.
            zip.AddDirectoryToZip(source, "*.txt");
            zip.Zip();
            Assert.True(LPSharpZipLib.IsZipFile(zip.ZipFilename, ""));
            zip.UnzipAllFiles();
            Assert.Equal("beta", File.ReadAllText(Path.Combine(FDir, "out", "b.txt")));

            // A zip made directly with SharpZipLib, holding a directory entry "d/" and a file
            // under it.
            using (var withDirectory = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(Path.Combine(FDir, "dir.zip"))))
            {
                withDirectory.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry("d/"));
                withDirectory.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry("d/e.txt"));
                withDirectory.Write(Encoding.ASCII.GetBytes("epsilon"), 0, 7);
            }
            new LPSharpZipLib { ZipFilename = Path.Combine(FDir, "dir.zip"), UnzipToDirectory = Path.Combine(FDir, "dirout") }.UnzipAllFiles();
            // The file comes out straight in dirout, not in a "d" subfolder, so entry folders are
            // flattened on unzip.
            Assert.Equal("epsilon", File.ReadAllText(Path.Combine(FDir, "dirout", "e.txt")));

            var bzip = new LPSharpZipLib();
            bzip.BZip2CompressFile(Path.Combine(source, "a.txt"), Path.Combine(FDir, "a.bz2"));
            bzip.BZip2DecompressFile(Path.Combine(FDir, "a.bz2"), Path.Combine(FDir, "a.back"));
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(FDir, "a.back")));

            // GZipStream returns a MemoryStream. Its bytes are decompressed with SharpZipLib's own
            // reader to check the output is standard gzip.
            using (var gz = LPSharpZipLib.GZipStream(new MemoryStream(Encoding.ASCII.GetBytes("gamma"))))
            using (var reader = new StreamReader(new ICSharpCode.SharpZipLib.GZip.GZipInputStream(new MemoryStream(gz.ToArray()))))
                Assert.Equal("gamma", reader.ReadToEnd());

            // The "delta" bytes are added as entry d.txt to an empty stream, and the zipped stream
            // is returned.
            MemoryStream appended = LPSharpZipLibStreamUtils.AppendStreamToZipStream(new MemoryStream(Encoding.ASCII.GetBytes("delta")), new MemoryStream(), "d.txt");
            // Rewound, because reading starts at the current position.
            appended.Position = 0;
            var unzipped = new MemoryStream();
            // The empty entry name is passed, and the single entry's contents come back.
            LPSharpZipLibStreamUtils.UnzipStreamToStream(appended, "", unzipped);
            Assert.Equal("delta", Encoding.ASCII.GetString(unzipped.ToArray()));
        }

        // Z5: buffered copies leave the zip stream open, and BZip2 output replaces a longer old file.
        [Fact]
        public void BufferedZipAndBZip2IntoAnExistingFile()
        {
            string source = Directory.CreateDirectory(Path.Combine(FDir, "buf")).FullName;
            File.WriteAllText(Path.Combine(source, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(source, "b.txt"), "beta");
            // Same round trip as Z5 with UseBufferedStreams set. Both files must unzip intact.
            var zip = new LPSharpZipLib { ZipFilename = Path.Combine(FDir, "buf.zip"), UnzipToDirectory = Path.Combine(FDir, "bufout"), UseBufferedStreams = true };
            zip.AddDirectoryToZip(source, "*.txt");
            zip.Zip();
            zip.UnzipAllFiles();
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(FDir, "bufout", "a.txt")));
            Assert.Equal("beta", File.ReadAllText(Path.Combine(FDir, "bufout", "b.txt")));

            // Both targets first hold 5000 characters, far more than the new output. The final
            // assertion shows they are replaced rather than overwritten in place with the old tail
            // left behind.
            string old = new string('x', 5000);
            File.WriteAllText(Path.Combine(FDir, "a.bz2"), old);
            File.WriteAllText(Path.Combine(FDir, "a.back"), old);
            zip.BZip2CompressFile(Path.Combine(source, "a.txt"), Path.Combine(FDir, "a.bz2"));
            zip.BZip2DecompressFile(Path.Combine(FDir, "a.bz2"), Path.Combine(FDir, "a.back"));
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(FDir, "a.back")));
        }

        // Z6
        [Fact]
        public void SelfExtractorIsSentByMail()
        {
            string subject = "Z6 " + Guid.NewGuid();
            // Zips data.txt into a self-extractor named data.exe at low compression and mails it
            // through localhost. The mail must name data.exe.
            LPSharpZipLib.SendSFXasEmail("localhost", WriteFile("data.txt", "payload"), "data.txt", "data.exe", ZipCompressionLevel.Low, "", "To", "to@example.com", "From", "from@example.com", subject, "body");
            Assert.Contains("data.exe", FSmtp.Last(m => m.Contains(subject)));
        }

        /// <summary>
        /// One interchange: a UNA service line, a UNB header with reference REF1, two INVOIC
        /// messages with document numbers F1 and F2 (each UNH, BGM, UNT), and a UNZ trailer whose 2
        /// is the message count.
        /// </summary>
        private const string Edi = "UNA:+.? '\nUNB+UNOC:3+SENDER+RECEIVER+200101:1200+REF1'\nUNH+1+INVOIC:D:96A:UN'\nBGM+380+F1+9'\nUNT+3+1'\nUNH+2+INVOIC:D:96A:UN'\nBGM+380+F2+9'\nUNT+3+2'\nUNZ+2+REF1'\n";

        // Z7
        [Fact]
        public void EdiInvoicesAreSplitAndInterchangesMerged()
        {
            var splitter = new LMEdiSplitter(WriteFile("inv.edi", Edi));
            // The document numbers are read from the BGM segments.
            Assert.Equal(new[] { "F1", "F2" }, splitter.InvoicesInFile);
            splitter.AddInvoice("F2");
            // After choosing F2, the result keeps the UNA and UNB lines and just F2's message, and
            // the trailer count becomes 1.
            Assert.Equal(new[] { "UNA:+.? '", "UNB+UNOC:3+SENDER+RECEIVER+200101:1200+REF1'", "UNH+2+INVOIC:D:96A:UN'", "BGM+380+F2+9'", "UNT+3+2'", "UNZ+1+REF1'" }, splitter.ResultAsStringList());
            // A trailer count of 3 against two messages makes the constructor throw.
            Assert.Throws<Exception>(() => new LMEdiSplitter(WriteFile("bad.edi", Edi.Replace("UNZ+2", "UNZ+3"))));

            // The first interchange minus its trailer, followed by a complete one: two UNB headers
            // and four messages in one file.
            string merged = WriteFile("merged.edi", Edi.Replace("UNZ+2+REF1'\n", "") + Edi);
            var edi = new LMEDIUtility();
            // ParseFile rewrites the file in place. The lines read back have one UNB header and a
            // trailer counting all 4 messages.
            edi.ParseFile(merged);
            string[] lines = File.ReadAllLines(merged);
            Assert.Equal("UNZ+4+REF1'", lines.Last());
            Assert.Equal(1, lines.Count(l => l.StartsWith("UNB")));
        }

        // Z8
        [Fact]
        public void DelimitedAndFixedLengthTextBecomeTables()
        {
            var csv = new LPCsvParser { FieldNames = true };
            // With FieldNames set, the first line names the columns. Fields are separated by ";",
            // and a quoted field may hold a ";".
            csv.Loader.LoadFromString("Navn;By\n\"Hansen; Jens\";Odense\nIb;Århus");
            DataTable table = csv.Parse();
            Assert.Equal("By", table.Columns[1].ColumnName);
            // Quotes are trimmed before the check, so this test accepts the value with or without
            // them. The next test requires them removed.
            Assert.Equal("Hansen; Jens", table.Rows[0][0].ToString().Trim('"'));

            var flv = new LPFlvParser();
            // Specs are read here as offset and length: "0,3" and "3,2" split "abc12" into "abc"
            // and "12".
            flv.FieldSpecs.Add("0,3");
            flv.FieldSpecs.Add("3,2");
            flv.Loader.LoadFromString("abc12\ndef34");
            Assert.Equal("34", flv.Parse().Rows[1][1]);
            // Parse on a parser with nothing loaded throws.
            Assert.Throws<Exception>(() => new LPCsvParser().Parse());

            var lines = new LPStrings();
            lines.LoadFromString("H1\nA\nEND\nH2\nB\nEND");
            // With the last argument true, a line starting with "END" closes its record and stays
            // in it.
            ArrayList records = lines.SplitByRecord(0, "END", true);
            Assert.Equal(new[] { "H1", "A", "END" }, ((LPStrings)records[0]).Cast<string>());
            Assert.Equal(new[] { "H2", "B", "END" }, ((LPStrings)records[1]).Cast<string>());
            lines.LoadFromString("K2x\nK1y\nK2z");
            // Lines are grouped by their first two characters. Only the K2 lines are checked, and
            // they keep their order.
            lines.GroupByKey(0, 2);
            Assert.Equal(new[] { "K2x", "K2z" }, lines.Cast<string>().Where(l => l.StartsWith("K2")));
        }

        // Z8: non-ASCII text, the default quotes, records around markers, and appending in the list's Encoding.
        [Fact]
        public void TextKeepsItsLettersQuotesRecordsAndEncoding()
        {
            var lines = new LPStrings();
            // Non-ASCII letters, such as "Å" and "€", must survive loading from a string.
            lines.LoadFromString("Århus\n5 €");
            Assert.Equal(new[] { "Århus", "5 €" }, lines.Cast<string>());

            var csv = new LPCsvParser { FieldNames = true };
            // The header's quotes are removed from the column name, and the quoted value loses its
            // quotes while keeping the inner ";".
            csv.Loader.LoadFromString("\"Navn\";By\n\"Hansen; Jens\";Odense");
            DataTable table = csv.Parse();
            Assert.Equal("Navn", table.Columns[0].ColumnName);
            Assert.Equal("Hansen; Jens", table.Rows[0][0]);

            lines.LoadFromString("X\nH1\nA\nH2");
            // With false, a line starting with "H" opens a new record, and lines before the first
            // marker form their own record. The SelectMany puts "|" before every record and
            // Skip(1) drops the first, so records show as runs between bars.
            Assert.Equal(new[] { "X", "|", "H1", "A", "|", "H2" }, lines.SplitByRecord(0, "H", false).Cast<LPStrings>().SelectMany(r => new[] { "|" }.Concat(r.Cast<string>())).Skip(1));
            lines.LoadFromString("A\nEND\nB\nEND");
            // A record closed by the last line's marker is not followed by an empty extra record.
            Assert.Equal(2, lines.SplitByRecord(0, "END", true).Count);
            lines.LoadFromString("1a\n\n2b\n");
            // The empty line counts as its own key group, giving three groups from "1a", "", "2b".
            Assert.Equal(3, lines.SplitByKey(0, 1).Count);

            Encoding latin1 = Encoding.GetEncoding("iso-8859-1");
            string file = Path.Combine(FDir, "latin1.txt");
            // The list's Encoding is used both for writing and for appending, so the file stays
            // ISO-8859-1 throughout.
            var latin = new LPStrings { Encoding = latin1 };
            latin.Add("Århus");
            latin.WriteToFile(file);
            latin.AppendToFile(file);
            Assert.Equal(new[] { "Århus", "Århus" }, File.ReadAllLines(file, latin1));
            var read = new LPStrings { Encoding = latin1 };
            // Reading with the same encoding gives back both lines unchanged.
            read.AppendFromfile(file);
            Assert.Equal(new[] { "Århus", "Århus" }, read.Cast<string>());
        }

        // Z9
        [Fact]
        public void CsvMapsToObjectsAndTablesExportToCsv()
        {
            // Header names are matched to the mapping type's properties. "|" is the separator.
            var rows = new CsvUtils().ReadCsvFile<CsvParentMapping.PunchoutMapping>(new StringReader("LmGroupNumber|CustomerNumber\nG1|C1\n"), "|");
            Assert.Equal("C1", rows.Single().CustomerNumber);
            // A header that matches no property makes the read throw.
            Assert.Throws<Exception>(() => new CsvUtils().ReadCsvFile<CsvParentMapping.PunchoutMapping>(new StringReader("Other\nx\n"), null));

            var table = new DataTable("T");
            table.Columns.Add("A");
            table.Columns.Add("B");
            table.Rows.Add("1", "x;y");
            var stream = new MemoryStream();
            new evriTor.LpCsvExporter().Export2Stream(stream, table);
            // The exported bytes are decoded with Encoding.Default.
            string text = Encoding.Default.GetString(stream.ToArray());
            Assert.Contains("A", text);
            // A value holding ";" must appear intact in the output.
            Assert.Contains("x;y", text);
        }

        /// <summary>
        /// Exists only to expose the protected BygSQL through Sql. The connection string is passed
        /// but never opened here.
        /// </summary>
        private class Insert : LP_DBIndsæt
        {
            public Insert() : base("Server=127.0.0.1;Database=x", "Kunder") { }
            public string Sql { get { return BygSQL(); } }
        }

        private class Update : LP_DBOpdater
        {
            public Update() : base("Server=127.0.0.1;Database=x", "Kunder") { }
            public string Sql { get { return BygSQL(); } }
        }

        // Z10: no SQL Server here, the SQL they build is checked.
        [Fact]
        public void InsertAndUpdateBuildParameterisedSql()
        {
            var insert = new Insert();
            insert.Tilføj("Navn", "Ib");
            insert.Tilføj("Alder", 40);
            insert.TilføjNull("Note");
            // Each added field becomes a column and an @-named parameter of the same name, in the
            // order added. TilføjNull still adds a parameter.
            Assert.Equal("insert into Kunder (Navn, Alder, Note) values (@Navn, @Alder, @Note)", insert.Sql);
            // The integer value is stored as its text "40".
            Assert.Equal("40", insert.GetDbFelter().Single(f => f.Feltnavn == "Alder").FeltValue);

            var update = new Update { Where = "Id=@Id" };
            update.Tilføj("Navn", "Ib");
            update.Tilføj("Aktiv", true);
            // The Where text is appended unchanged after the set list.
            Assert.Equal("update Kunder set Navn=@Navn, Aktiv=@Aktiv where Id=@Id", update.Sql);
        }

        // Z11
        [Fact]
        public void XmlLoadsIntoDataSetAndIsValidatedAgainstItsSchema()
        {
            var ds = new LPStdFileLogDst();
            // The XML string is loaded into the typed data set. Its first Log row carries the
            // message.
            DataSetUtils.XmlString2Dataset("<LPStdFileLogDst><Log><Message>m</Message></Log></LPStdFileLogDst>", ds);
            Assert.Equal("m", ds.Log[0].Message);
            ds.WriteXml(Path.Combine(FDir, "ok.xml"));
            Assert.True(new LPDatasetValidator(new LPStdFileLogDst(), Path.Combine(FDir, "ok.xml")).Validate());
            // "not a date" in Time breaks the schema, so validation fails and Errors is filled.
            var bad = new LPDatasetValidator(new LPStdFileLogDst(), WriteFile("bad.xml", "<LPStdFileLogDst><Log><Time>not a date</Time></Log></LPStdFileLogDst>"));
            Assert.False(bad.Validate());
            Assert.NotEmpty(bad.Errors);
        }

        // Z11: a validator used again after the file is mended starts valid.
        [Fact]
        public void ValidatorStartsValidOnEachRun()
        {
            string file = WriteFile("mend.xml", "<LPStdFileLogDst><Log><Time>not a date</Time></Log></LPStdFileLogDst>");
            var validator = new LPDatasetValidator(new LPStdFileLogDst(), file);
            Assert.False(validator.Validate());
            File.WriteAllText(file, "<LPStdFileLogDst><Log><Message>m</Message></Log></LPStdFileLogDst>");
            // Errors from the failed run must not carry over: the mended file now validates.
            Assert.True(validator.Validate());
        }

        // Z12
        [Fact]
        public void Ean13NumbersAndFontText()
        {
            string ean = EANnrFunctions.GetEannrFromVarenr("12345", false);
            // A five-digit item number is padded into "2000000" plus the number, making twelve
            // digits before the check digit.
            Assert.StartsWith("200000012345", ean);
            Assert.True(EANnrFunctions.ValidateEAN13(ean));
            // "4006381333931" carries a correct check digit, and the same number ending in 2 does
            // not.
            Assert.True(EANnrFunctions.ValidateEAN13("4006381333931"));
            Assert.False(EANnrFunctions.ValidateEAN13("4006381333932"));
            // A leading "+" makes a 13-character string invalid.
            Assert.False(EANnrFunctions.ValidateEAN13("+200000000005"));
            // Even a non-numeric item number still yields 13 characters.
            Assert.Equal(13, EANnrFunctions.GetEannrFromVarenr("x", false).Length);
            string font = Global.Ean13FontCodeConverter("4006381333931");
            // Only the ending and one "=" character of the font text are checked.
            Assert.EndsWith("b<", font);
            Assert.Contains("=", font);
        }

        // Z13
        [Fact]
        public void StringHelpersCleanAndSanitize()
        {
            // The tab is removed, and IsUlovligeTegn reports its presence.
            Assert.Equal("ab", LPStringfunctions.FjernUlovligeTegn("a\tb"));
            Assert.True(LPStringfunctions.IsUlovligeTegn("a\tb"));
            Assert.False(LPStringfunctions.IsUlovligeTegn("ab"));
            // Script tags are dropped while their text stays, and the title attribute of acronym
            // is kept.
            Assert.Equal("<P>hej</P>x<acronym title=\"x\">y</acronym>", "<P>hej</P><script>x</script><acronym title=\"x\">y</acronym>".FilterHtmlToWhitelist());
            // Event-handler attributes are stripped from an allowed tag.
            Assert.Equal("<b>x</b>", "<b onclick=\"evil()\">x</b>".FilterHtmlToWhitelist());
            // form and img are dropped entirely, td is kept without its nowrap attribute, and the
            // text between stays.
            Assert.Equal("x<td>y</td>z", "<form novalidate>x</form><td nowrap>y</td><img/src=\"a.png\">z".FilterHtmlToWhitelist());
            // A backslash is doubled, and CR LF becomes the two characters backslash and n.
            Assert.Equal("C:\\\\temp\\n", LPStringfunctions.Escape2JScript("C:\\temp\r\n"));
            // Pieces of three, with the last piece shorter.
            Assert.Equal(new[] { "abc", "de" }, "abcde".SplitBy(3, true));
            Assert.Equal("00042", "42".PadL(5, "0"));
            Assert.True(CSharpUtils.CSIsNumeric("12.5"));
            Assert.Equal("Aeble", CharSetHelpers.ConvertToNormalizedCharset("Aeble", "us-ascii", NormalizationForm.FormD));
            Assert.Equal("a<br>b", Global.ConvertCrLfToHtml("a\r\nb"));
            // Only characters in the allowed set "abc" are kept.
            Assert.Equal("abc", Global.StripUønskedeTegn("a-b c", "abc"));
        }

        // Z14
        [Fact]
        public void AspNetHelpersWorkOnSystemWebsOwnPage()
        {
            // No HttpContext exists here, so IsaWeb reports false.
            Assert.False(WebUtils.IsaWeb());
            var textbox = new System.Web.UI.WebControls.TextBox();
            // The textbox gets a key-press script that posts back through the link button's ID.
            Global.JsAddOnEnterDoLinkButton(textbox, new System.Web.UI.WebControls.LinkButton { ID = "lbSoeg" });
            Assert.Contains("__doPostBack('lbSoeg'", textbox.Attributes["OnKeyPress"]);

            // A Page needs the ASP.NET configuration of a hosted web application: the download runs in one.
            string site = Directory.CreateDirectory(Path.Combine(FDir, "site", "bin")).Parent.FullName;
            // The test assemblies are copied into the site's bin folder so the new application
            // domain can load DownloadHost and the library.
            foreach (string dll in Directory.GetFiles(TestInstall.Dir, "*.dll"))
                File.Copy(dll, Path.Combine(site, "bin", Path.GetFileName(dll)));
            var host = (DownloadHost)System.Web.Hosting.ApplicationHost.CreateApplicationHost(typeof(DownloadHost), "/", site);
            // An XML file is sent as text/xml, as an attachment named data.xml.
            Assert.Equal("text/xml|attachment;filename=\"data.xml\"", host.Download(WriteFile("data.xml", "<a/>")));
        }

        // Z15
        [Fact]
        public void ImagesAreResizedAndConvertedThroughIrfanView()
        {
            string png = Path.Combine(FDir, "red.png");
            // A blank 40×20 bitmap saved as PNG serves as the source.
            using (var bitmap = new System.Drawing.Bitmap(40, 20))
                bitmap.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            // The result is 10 high, half the source's 20, so the 2:1 aspect of the 40×20 source
            // is kept.
            LMImageUtils.ResizeImage(png, Path.Combine(FDir, "small.jpg"), 20, 20, 150, 90, LMImageUtils.QualityMode.HighQuality);
            using (var small = System.Drawing.Image.FromFile(Path.Combine(FDir, "small.jpg")))
                Assert.Equal(10, small.Height);
            string bare = "z15_" + Guid.NewGuid().ToString("N") + ".jpg";
            // A bare file name is written relative to the current directory, so it is checked and
            // deleted there.
            LMImageUtils.ResizeImage(png, bare, 20, 20, 150, 90, LMImageUtils.QualityMode.HighSpeed);
            Assert.True(File.Exists(bare));
            File.Delete(bare);
            // 20 mm at 150 per inch is 20 / 25.4 × 150 ≈ 118.1, which gives the expected 118.
            Assert.Equal(118, LMImageUtils.GetPixelByMm(20, 150));

            // Runs the IrfanView stub from the stubs folder. With Pixels 20, the 40×20 source is
            // expected back as 20×10.
            var konvert = new LPIrfanViewKonvert(Stub("IrfanView/i_view32")) { Pixels = 20, DPI = 300, JPGKvalitet = 80 };
            konvert.Konverter(png, Path.Combine(FDir, "conv.jpg"));
            using (var conv = System.Drawing.Image.FromFile(Path.Combine(FDir, "conv.jpg")))
            {
                Assert.Equal(20, conv.Width);
                Assert.Equal(10, conv.Height);
            }
            new LPIrfanViewInfo(png, Stub("IrfanView/i_view32"));
            // The info call leaves its report in davpicinfo.txt beside the stub, holding the
            // source's dimensions.
            Assert.Contains("Image dimensions = 40 x 20", File.ReadAllText(Stub("IrfanView/davpicinfo.txt")));
            // Deleted so the next run cannot pass on a leftover report.
            File.Delete(Stub("IrfanView/davpicinfo.txt"));
        }

        // Z16
        [Fact]
        public void CryptRoundTripsAndMakesPasswords()
        {
            string secret = LPCrypt.Encrypt("hemmelig tekst");
            Assert.NotEqual("hemmelig tekst", secret);
            Assert.Equal("hemmelig tekst", LPCrypt.Decrypt(secret));
            // A null input encrypts to an empty string rather than throwing.
            Assert.Equal("", LPCrypt.Encrypt(null));
            Assert.Equal(8, LPCrypt.RandomPassword(8).Length);
            Assert.Matches("^[0-9]{6}$", LPCrypt.RandomPasswordNumber(6));
            Assert.Matches("^[0-9]{12}$", LPCrypt.RandomPasswordNumber(12));
            // A 12-digit number must not begin with six zeros.
            Assert.DoesNotMatch("^0{6}", LPCrypt.RandomPasswordNumber(12));
        }

        // Z17
        [Fact]
        public void RegistrySettingsAreWrittenAndRead()
        {
            string name = "Z17_" + Guid.NewGuid().ToString("N");
            // Starts from a missing key. With false, no exception is thrown if it is already
            // absent.
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"Software\\LP", false);
            // Reading a value under a missing key gives "" from both classes.
            Assert.Equal("", LPRegistry.Read(name));
            Assert.Equal("", LP_Registry.Read(name, name));
            Assert.Null(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\\LP"));
            // The reads above created no keys.
            Assert.Null(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\\" + name));
            LPRegistry.Write(name, "værdi");
            Assert.Equal("værdi", LPRegistry.Read(name));
            // LP_Registry's first argument names the key read from, so "LP" sees the value
            // LPRegistry wrote.
            Assert.Equal("værdi", LP_Registry.Read("LP", name));
            Assert.Equal("", LPRegistry.Read(name + "x"));
        }

        // Z18
        [Fact]
        public void SharesAreConnectedAndDisconnectedThroughNetUse()
        {
            string net = Stub("net");
            // The stub folder goes first on PATH, so the "net" command resolves to the stub. ":"
            // is the separator used here.
            Environment.SetEnvironmentVariable("PATH", net + ":" + Environment.GetEnvironmentVariable("PATH"));
            string share = "//server/share" + Guid.NewGuid().ToString("N");
            // The stub keeps its list of connected shares in .net-use under HOME.
            string list = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".net-use");
            FileUtils.ConnectToShare(share, "user", "pw");
            // Polled for up to about five seconds, so the check does not depend on the command
            // having finished when ConnectToShare returns.
            for (int i = 0; i < 50 && !(File.Exists(list) && File.ReadAllText(list).Contains(share)); i++) Thread.Sleep(100);
            Assert.Contains(share, File.ReadAllText(list));
            FileUtils.Disconnect(share);
            for (int i = 0; i < 50 && File.ReadAllText(list).Contains(share); i++) Thread.Sleep(100);
            Assert.DoesNotContain(share, File.ReadAllText(list));
            // Reads back the exact bytes written by WriteBytes.
            Assert.Equal(new byte[] { 1, 2 }, FileUtils.LoadFileToByteArray(WriteBytes(new byte[] { 1, 2 })));
        }

        private string WriteBytes(byte[] pData)
        {
            string file = Path.Combine(FDir, "bytes.bin");
            File.WriteAllBytes(file, pData);
            return file;
        }

        private class Person
        {
            public string Name { get; set; }
            public int Age { get; set; }
            public decimal Price { get; set; }
            public DateTime Born { get; set; }
        }

        /// <summary>
        /// Explicit values 1 and 2, so parsing the integer 1 must give Rød.
        /// </summary>
        private enum Farve { Rød = 1, Blå = 2 }

        // Z19
        [Fact]
        public void SmallHelpersRoundSortBatchAndParse()
        {
            // 12.1 is nearer 10 than 15. 12.5 lies halfway and goes up to 15, and 7.5 goes up to
            // 10.
            Assert.Equal(10m, MathHelper.RoundToNearest(12.1m, 5m));
            Assert.Equal(15m, MathHelper.RoundToNearest(12.5m, 5m));
            Assert.Equal(10.0, MathHelper.RoundToNearest(7.5, 5.0));
            // 2.5 rounds to 3. Math.Round's default rounding to even would give 2.
            Assert.Equal(3.0, MathHelper.Round(2.5, 0));
            Assert.Equal(new DateTime(2020, 1, 3), LMDateTimeUtils.UdregnOffsetDate(7, -10, new DateTime(2020, 1, 10)));
            // A date is expected to come back 7 days earlier for an offset of -10, and unchanged
            // for 5.
            Assert.Equal(new DateTime(2020, 1, 10), LMDateTimeUtils.UdregnOffsetDate(7, 5, new DateTime(2020, 1, 10)));

            var people = new List<Person> { new Person { Name = "b", Age = 2 }, new Person { Name = "a", Age = 1 } };
            // Each lambda passes y before x. The assertions below fix the order that results with
            // that argument order for each sort text, with or without brackets or "desc".
            people.Sort((x, y) => ObjectSorting.SortAscending(y, x, "[Name]"));
            Assert.Equal("a", people[0].Name);
            people.Sort((x, y) => ObjectSorting.SortDescending(y, x, "Name desc"));
            Assert.Equal("b", people[0].Name);
            people.Sort((x, y) => ObjectSorting.SortDescending(y, x, "Age desc"));
            Assert.Equal(2, people[0].Age);
            people[0].Name = null;
            people.Sort((x, y) => ObjectSorting.SortAscending(y, x, "Name"));
            // A null Name sorts first with SortAscending. The descending sort below puts it last.
            Assert.Null(people[0].Name);
            people.Sort((x, y) => ObjectSorting.SortDescending(y, x, "Name desc"));
            Assert.Null(people[1].Name);

            people[0].Price = 10.25m; people[0].Born = new DateTime(2020, 1, 5);
            people[1].Price = 9.5m; people[1].Born = new DateTime(2019, 12, 10);
            // Decimal and DateTime properties sort too: 9.5 before 10.25, and the 2020 date first
            // when descending.
            people.Sort((x, y) => ObjectSorting.SortAscending(y, x, "Price"));
            Assert.Equal(9.5m, people[0].Price);
            people.Sort((x, y) => ObjectSorting.SortDescending(y, x, "Born desc"));
            Assert.Equal(2020, people[0].Born.Year);

            // Five items in pieces of two give sizes 2, 2 and 1.
            Assert.Equal(new[] { 2, 2, 1 }, Enumerable.Range(1, 5).Partition(2).Select(p => p.Count()));
            Assert.Equal(Farve.Blå, "Blå".ParseToEnum<Farve>());
            Assert.Equal(Farve.Rød, ZalleVo.Utilities.Enums.ParseIntObjTo<Farve>(1));
            // Only the Hashtable's values are returned as strings.
            Assert.Equal(new[] { "x" }, new Hashtable { { "k", "x" } }.ListofString());
        }
    }
}
