/*
 * Runs complete exchanges against a separate ExchangeServer.exe process that serves files from a
 * temporary data folder. The fixture writes the server's user list, starts it under mono on a free
 * loopback port and polls its WSDL until it answers. Each test configures one user in the install
 * folder and fills a Til_KlientDst with files for the client and folders to send, which Publish
 * writes to that user's folder on the server. It then runs new LPSmartClient().Start() and checks
 * the delivered files, the server's received folder and delivered.txt, and the local log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using dalvoNor;
using dalvoNor.WebUdveksling;
using Xunit;
using ZalleVo;

namespace Tests
{
    /// <summary>
    /// The exchange server stand-in, started once for the exchange tests on a free port of 127.0.0.1.
    /// </summary>
    public class ExchangeServerFixture : IDisposable
    {
        /// <summary>
        /// A unique temporary folder per fixture keeps server data apart from other test runs.
        /// </summary>
        public readonly string Data = Path.Combine(Path.GetTempPath(), "xs_" + Guid.NewGuid().ToString("N"));
        public readonly string Url;
        private readonly Process FServer;

        public ExchangeServerFixture()
        {
            Directory.CreateDirectory(Data);
            // One "id;password" per line; id 6 is not listed, which the grid-user test relies on.
            File.WriteAllText(Path.Combine(Data, "users.txt"), "1;pw1\n2;pw2\n3;pw3\n4;pw4\n5;pw5\n7;pw7\n");
            // Binding to port 0 and stopping again gives a free port number for the server
            // process.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port + "/WebUdveksling.asmx";
            // The server binaries are located relative to the test output folder.
            string dir = Path.GetFullPath(Path.Combine(TestInstall.Dir, "../../../../stubs/ExchangeServer/bin/Debug/net48"));
            FServer = Process.Start(new ProcessStartInfo("mono", "ExchangeServer.exe " + port + " \"" + Data + "\"") { WorkingDirectory = dir, UseShellExecute = false });
            // Up to 100 attempts 200 ms apart; a WebException means the server is not listening
            // yet.
            for (int i = 0; i < 100; i++)
            {
                try { new WebClient().DownloadString(Url + "?wsdl"); return; }
                catch (WebException) { Thread.Sleep(200); }
            }
            throw new Exception("The exchange server did not start");
        }

        public void Dispose()
        {
            FServer.Kill();
        }
    }

    [Collection("InstallFolder")]
    public class ExchangeTests : IClassFixture<ExchangeServerFixture>
    {
        private readonly ExchangeServerFixture FServer;
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own work
        /// folder.
        /// </summary>
        private readonly string FWork = Path.Combine(Path.GetTempPath(), "xc_" + Guid.NewGuid().ToString("N"));

        public ExchangeTests(ExchangeServerFixture pServer)
        {
            FServer = pServer;
            // Runs before every test, because each test builds its own instance of this class.
            TestInstall.Reset();
        }

        // Configures the install folder with one active user against the stand-in, and gives the server's transactions for that user.
        private Til_KlientDst Configure(int pUser, string pPassword)
        {
            var cfg = new LPSmartClientConfigBase(".", true);
            cfg.GlobalConfig.ServerUri = FServer.Url;
            cfg.GemKonfiguration();
            // Creating the user writes it as an active user to the configuration saved just above.
            new LPSmartClientUser("P" + pUser, pUser.ToString(), pPassword, new LPSmartClientConfig("."));
            // The server keeps each user's data in a folder named by the user id.
            Directory.CreateDirectory(Path.Combine(FServer.Data, pUser.ToString()));
            // An empty dataset that the test fills and then passes to Publish.
            return new Til_KlientDst();
        }

        private void Publish(int pUser, Til_KlientDst pTransactions)
        {
            // Written where the server looks for the transactions it sends this user.
            pTransactions.WriteXml(Path.Combine(FServer.Data, pUser.ToString(), "Til_KlientDst.xml"));
        }

        /// <summary>
        /// CreateDirectory returns the folder whether or not it already existed.
        /// </summary>
        private string Work(string pName) { return Directory.CreateDirectory(Path.Combine(FWork, pName)).FullName; }

        private string LocalLog()
        {
            // All Besked texts are joined with newlines so a single Contains can search every
            // logged message.
            return string.Join("\n", new LPSmartClientConfig(".").LokalLog.Log.Cast<KlientLogDst.LogRow>().Select(r => r.Besked));
        }

        private static byte[] Zip(string pText, string pEntry)
        {
            // Packs the text as one zip entry named pEntry, for rows whose content arrives zipped.
            using (var input = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(pText)))
                return LPSharpZipLibStreamUtils.ZipStreamToStream(input, pEntry, ZipCompressionLevel.Low, "").ToArray();
        }

        [Fact]
        public void FullRunReceivesAndSendsFiles()
        {
            var t = Configure(1, "pw1");
            string inbox = Work("in"), outbox = Work("out"), backup = Path.Combine(FWork, "backup");
            t.WebUdveksling2Klient.AddWebUdveksling2KlientRow(11, 1, "Priser", Path.Combine(inbox, "a.txt"), 0, 0, System.Text.Encoding.UTF8.GetBytes("hello"));
            // Unlike row 11, this row has 1 in the sixth value and zipped content, which must
            // arrive unpacked as "zipped".
            t.WebUdveksling2Klient.AddWebUdveksling2KlientRow(12, 2, "Varer", Path.Combine(inbox, "b.txt"), 0, 1, Zip("zipped", "b.txt"));
            // The sixth value 1000 is high enough that c.txt is sent; compare the value 10 in the
            // too-large test.
            t.Udveksling2Server.AddUdveksling2ServerRow(5, outbox, "*.txt", "Ordrer", backup, 1000, "ORD", 1, 0);
            Publish(1, t);
            File.WriteAllText(Path.Combine(outbox, "c.txt"), "order");

            // Start runs the whole exchange before returning, so the assertions can follow at
            // once.
            new LPSmartClient().Start();

            Assert.Equal("hello", File.ReadAllText(Path.Combine(inbox, "a.txt")));
            Assert.Equal("zipped", File.ReadAllText(Path.Combine(inbox, "b.txt")));
            Assert.Empty(Directory.GetFiles(outbox));
            string sent = Directory.GetFiles(Path.Combine(FServer.Data, "1", "received")).Single();
            Assert.Equal("order", File.ReadAllText(sent));
            // The backup copy keeps the original name after a prefix ending in '_'.
            Assert.EndsWith("_c.txt", Directory.GetFiles(backup).Single());
            // The server records delivered transaction ids in order: 11, then 12.
            Assert.Equal(new[] { "11", "12" }, File.ReadAllLines(Path.Combine(FServer.Data, "1", "delivered.txt")));
            string log = LocalLog();
            Assert.Contains("Fil modtaget fra Nordgros", log);
            Assert.Contains("Fil sendt til Nordgros", log);

            // Delivered files are not sent again.
            File.Delete(Path.Combine(inbox, "a.txt"));
            new LPSmartClient().Start();
            Assert.False(File.Exists(Path.Combine(inbox, "a.txt")));
        }

        [Fact]
        public void ConflictHandling90RefusesAnExistingFileAndHoldsBackItsType()
        {
            var t = Configure(2, "pw2");
            string inbox = Work("in");
            File.WriteAllText(Path.Combine(inbox, "a.txt"), "mine");
            // Row 21 uses conflict handling 90 on a.txt, which already exists; row 22 has the same
            // type 1 and row 23 type 2.
            t.WebUdveksling2Klient.AddWebUdveksling2KlientRow(21, 1, "Priser", Path.Combine(inbox, "a.txt"), 90, 0, new byte[] { 65 });
            t.WebUdveksling2Klient.AddWebUdveksling2KlientRow(22, 1, "Priser", Path.Combine(inbox, "b.txt"), 0, 0, new byte[] { 66 });
            t.WebUdveksling2Klient.AddWebUdveksling2KlientRow(23, 2, "Varer", Path.Combine(inbox, "c.txt"), 0, 0, new byte[] { 67 });
            Publish(2, t);

            new LPSmartClient().Start();

            Assert.Equal("mine", File.ReadAllText(Path.Combine(inbox, "a.txt")));
            Assert.False(File.Exists(Path.Combine(inbox, "b.txt")));
            Assert.Equal("C", File.ReadAllText(Path.Combine(inbox, "c.txt")));
            // Only 23 is delivered: 21 is refused, and 22 is held back with it because they share
            // type 1.
            Assert.Equal(new[] { "23" }, File.ReadAllLines(Path.Combine(FServer.Data, "2", "delivered.txt")));
        }

        [Fact]
        public void TooLargeFileStaysAndDeleteModeRemovesTheSentFile()
        {
            var t = Configure(3, "pw3");
            string outbox = Work("out"), backup = Path.Combine(FWork, "backup");
            // With 10 as the sixth value, the 4-byte small.txt is sent and the 20-byte large.txt
            // stays; the eighth value 0, unlike 1 in the full run, leaves no backup.
            t.Udveksling2Server.AddUdveksling2ServerRow(6, outbox, "*.txt", "Ordrer", backup, 10, "ORD", 0, 10);
            Publish(3, t);
            File.WriteAllText(Path.Combine(outbox, "small.txt"), "tiny");
            File.WriteAllText(Path.Combine(outbox, "large.txt"), "far too large a file");

            new LPSmartClient().Start();

            Assert.Equal(new[] { "large.txt" }, Directory.GetFiles(outbox).Select(Path.GetFileName));
            Assert.Equal("tiny", File.ReadAllText(Directory.GetFiles(Path.Combine(FServer.Data, "3", "received")).Single()));
            Assert.False(Directory.Exists(backup));
            // The per-user folder for the Ordrer type under the install folder must be left empty.
            Assert.Empty(Directory.GetFiles(Path.Combine(TestInstall.Dir, "3", "Ordrer")));
            Assert.Contains("Filen er for stor", LocalLog());
        }

        [Fact]
        public void WrongPasswordIsRetriedUntilTheUserIsDeactivated()
        {
            Configure(4, "wrong");
            new LPSmartClient().Start();
            Assert.Contains("Prøver igen", LocalLog());

            // Together with the first run this makes 250 runs with the wrong password, after which
            // the user must be inactive.
            for (int i = 1; i < 250; i++)
                new LPSmartClient().Start();
            Assert.Contains("Brugeren er blevet deaktiveret", LocalLog());
            Assert.False(new LPSmartClientUser(4, new LPSmartClientConfig(".")).Aktiv);
        }

        [Fact]
        public void UserAddedInTheGridWithoutMailFieldsLogsItsErrorAndTheNextUserIsExchanged()
        {
            var t = Configure(7, "pw7");
            // Loaded with false to add a second user to the configuration that Configure saved.
            var cfg = new LPSmartClientConfigBase(".", false);
            KlientDst.ConfigRow grid = cfg.UserConfigs.NewConfigRow(); // as the Brugere grid leaves it: empty cells are DBNull
            grid.Brugerid = 6;
            grid.Password = "wrong";
            grid.Aktiv = 1;
            // User 6 sits next to user 7, so the run logs 6's login error and still delivers a.txt
            // for user 7.
            cfg.UserConfigs.AddConfigRow(grid);
            cfg.GemKonfiguration();
            string inbox = Work("in");
            t.WebUdveksling2Klient.AddWebUdveksling2KlientRow(71, 1, "Priser", Path.Combine(inbox, "a.txt"), 0, 0, new byte[] { 65 });
            Publish(7, t);

            new LPSmartClient().Start();

            Assert.Contains("Brugerid/adgangskode er ikke korrekt for bruger 6", LocalLog());
            Assert.Equal("A", File.ReadAllText(Path.Combine(inbox, "a.txt")));
        }

        [Fact]
        public void OutageNoticeSuspendsTheRun()
        {
            var t = Configure(5, "pw5");
            string inbox = Work("in");
            t.WebUdveksling2Klient.AddWebUdveksling2KlientRow(51, 1, "Priser", Path.Combine(inbox, "a.txt"), 0, 0, new byte[] { 65 });
            Publish(5, t);
            var offline = new OfflineDst();
            // The outage window runs from an hour ago to an hour ahead, so it covers the time of
            // the run.
            offline.Offline.AddOfflineRow(DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), "Serveren opdateres", true);
            offline.WriteXml(Path.Combine(FServer.Data, "offline.xml"));
            try
            {
                new LPSmartClient().Start();
            }
            finally
            {
                // Deleted in finally, so later tests on the same server are not suspended.
                File.Delete(Path.Combine(FServer.Data, "offline.xml"));
            }

            Assert.Contains("Serveren opdateres", LocalLog());
            Assert.False(File.Exists(Path.Combine(inbox, "a.txt")));
            // GetOfflineMessage still gives the notice's text after the run has ended.
            Assert.Equal("Serveren opdateres", LPSmartClientWebservice.GetOfflineMessage());
        }
    }
}
