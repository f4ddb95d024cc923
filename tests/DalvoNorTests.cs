/*
 * Tests the configuration, user and webservice classes directly, then the Windows service through
 * a subclass that exposes its lifecycle. TestInstall holds the install folder and the Reset used
 * by every test file to remove configuration, outage, lock and log files before a test. Most tests
 * build a configuration with LPSmartClientConfigBase and then read it back through
 * LPSmartClientConfig or a new user object. The service tests drive the service's lifecycle and
 * read its private Timer1 and its FIsRunning state.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using dalvoNor;
using Xunit;
using ZalleVo;

namespace Tests
{
    // The install folder of the tests is their bin folder: LP_ClientCfg.xml etc. are written there.
    [Collection("InstallFolder")]
    public class DalvoNorTests
    {
        [Fact]
        public void UserIsCreatedChangedAndDeletedInTheConfigFile()
        {
            TestInstall.Reset();
            // Construction with true is relied on to leave a configuration that the
            // LPSmartClientConfig on the next line can read.
            new LPSmartClientConfigBase(".", true);
            var cfg = new LPSmartClientConfig(".");
            // Creating the user against a configuration writes its row to the file, as the
            // assertion reads back.
            var user = new LPSmartClientUser("Profil", "17", "pw", cfg);
            Assert.Contains("<Brugerid>17</Brugerid>", File.ReadAllText(cfg.ConfigFilnavn));

            // Loading by numeric id from a fresh configuration shows that the earlier change
            // reached the file.
            var opened = new LPSmartClientUser(17, new LPSmartClientConfig("."));
            opened.ProfilNavn = "Nyt navn";
            opened.Update();
            Assert.Equal("Nyt navn", new LPSmartClientUser(17, new LPSmartClientConfig(".")).ProfilNavn);

            opened.Delete();
            // Assert.Throws needs the exact type System.Exception, so a derived exception would
            // fail this test.
            Assert.Throws<System.Exception>(() => new LPSmartClientUser(17, new LPSmartClientConfig(".")));
        }

        [Fact]
        public void InvalidConfigFileIsRefused()
        {
            TestInstall.Reset();
            // A non-numeric Brugerid must make construction throw exactly System.Exception.
            File.WriteAllText(Path.Combine(LPFunctions.GetAppPath(), "LP_ClientCfg.xml"), "<KlientDst><Config><Brugerid>x</Brugerid></Config></KlientDst>");
            Assert.Throws<System.Exception>(() => new LPSmartClientConfig("."));
        }

        [Fact]
        public void ProxyIsUsedForEveryHostButTheBypassedOnes()
        {
            TestInstall.Reset();
            // Port 0 lets the system pick a free port; the listener only accepts a connection and
            // never answers.
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            var cfg = new LPSmartClientConfigBase(".", true);
            cfg.GlobalConfig.ServerUri = "http://exchange.example/WebUdveksling.asmx";
            cfg.GlobalConfig.Proxy = "127.0.0.1";
            cfg.GlobalConfig.ProxyPort = ((IPEndPoint)proxy.LocalEndpoint).Port.ToString();
            // exchange.example is not in the bypass list, so the request must go through the
            // proxy.
            cfg.GlobalConfig.ProxyBypassUriList = "intranet.example, other.example";
            var ws = new LPSmartClientWebservice(cfg.GlobalConfig, cfg.UserConfigs.AddConfigRow("P", 1, "pw", "", "", "", 1));
            // Offline runs on a pool thread because it waits for a reply that never comes.
            Task.Run(() => ws.Offline());
            Task<TcpClient> request = proxy.AcceptTcpClientAsync();
            try
            {
                Assert.True(request.Wait(20000));
                // A request sent through an HTTP proxy carries the absolute URI in its request
                // line, which is what this checks.
                Assert.StartsWith("POST http://exchange.example/WebUdveksling.asmx", new StreamReader(request.Result.GetStream()).ReadLine());
            }
            finally
            {
                // Stopping the listener in finally frees the port even when the wait fails.
                proxy.Stop();
            }
        }
    }

    public static class TestInstall
    {
        public static readonly string Dir = LPFunctions.GetAppPath();

        public static void Reset()
        {
            // File.Delete does not throw for a file that does not exist, so Reset also works on an
            // already clean folder.
            foreach (string f in new[] { "LP_ClientCfg.xml", "LP_BehandletOk.xml", "LP_Offline.xml", "Update.lock" })
                File.Delete(Path.Combine(Dir, f));
            if (Directory.Exists(Path.Combine(Dir, "Log"))) Directory.Delete(Path.Combine(Dir, "Log"), true);
        }
    }
}

namespace Tests
{
    [Collection("InstallFolder")]
    public class ServiceTests
    {
        /// <summary>
        /// The subclass reaches the protected OnStart, OnPause, OnContinue and OnStop and the
        /// FIsRunning state without an installed service.
        /// </summary>
        private class Svc : obdaTecSmartClientSvc.obdaTecSmartClientSvc
        {
            public void DoStart() { OnStart(new string[0]); }
            public void DoPause() { OnPause(); }
            public void DoContinue() { OnContinue(); }
            public void DoStop() { OnStop(); }
            public bool Running { get { return FIsRunning; } }
            /// <summary>
            /// Timer1 is private to the base class, so it is looked up on the base type; GetField
            /// on the derived type would not find a base class's private field.
            /// </summary>
            public System.Timers.Timer Timer { get { return (System.Timers.Timer)typeof(obdaTecSmartClientSvc.obdaTecSmartClientSvc).GetField("Timer1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(this); } }
        }

        [Fact]
        public void ServiceRefusesToStartWithoutConfigurationAndTakesItsIntervalFromIt()
        {
            TestInstall.Reset();
            var svc = new Svc();
            Assert.True(svc.CanPauseAndContinue);
            // Without a configuration file, start must fail with exactly System.Exception.
            Assert.Throws<System.Exception>(() => svc.DoStart());

            new dalvoNor.LPSmartClientConfigBase(".", true);
            svc.DoStart();
            Assert.True(svc.Timer.Enabled);
            // 300000 ms is the 300 seconds the controller shows for a fresh configuration.
            Assert.Equal(300000, svc.Timer.Interval);
            svc.DoPause();
            Assert.False(svc.Timer.Enabled);
            svc.DoContinue();
            Assert.True(svc.Timer.Enabled);
            svc.DoStop();
            Assert.False(svc.Timer.Enabled);
        }

        [Fact]
        public void ServicePausedDuringARunStartsNoNewRun()
        {
            TestInstall.Reset();
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            var cfg = new LPSmartClientConfigBase(".", true);
            cfg.GlobalConfig.ServerUri = "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/WebUdveksling.asmx";
            cfg.UserConfigs.AddConfigRow("P1", 1, "pw1", "", "", "", 1);
            cfg.GemKonfiguration();
            var svc = new Svc();
            svc.DoStart();
            // Shortened after start, so a run begins within 100 ms.
            svc.Timer.Interval = 100;
            Task<TcpClient> request = server.AcceptTcpClientAsync();
            Assert.True(request.Wait(20000)); // the run waits for the server's answer
            // Pausing while a run is blocked on the server; closing the connection then lets that
            // run end.
            svc.DoPause();
            request.Result.Close();
            server.Stop();
            // Waits up to 100 × 100 ms for the run to finish; the timer must still be off
            // afterwards, so no new run was started.
            for (int i = 0; i < 100 && svc.Running; i++) Thread.Sleep(100);
            Assert.False(svc.Running);
            Assert.False(svc.Timer.Enabled);
        }

        [Fact]
        public void ServiceWithoutActiveUsersLogsAWarningAndStopsItself()
        {
            TestInstall.Reset();
            var cfg = new dalvoNor.LPSmartClientConfigBase(".", true);
            // A short interval makes the installed service run soon enough to notice it has no
            // active users.
            cfg.GlobalConfig.IntervalInSeconds = 10;
            cfg.GemKonfiguration();
            // Unlike the other service tests, this starts the installed service through the
            // service controller, not the subclass.
            dalvoNor.Constants.StartService();
            Assert.Equal("Running", dalvoNor.Constants.GetServiceController().Status.ToString());
            // Polls the status once a second for up to 120 seconds while it still reads "Running".
            for (int i = 0; i < 120 && dalvoNor.Constants.GetServiceController().Status.ToString() == "Running"; i++)
                System.Threading.Thread.Sleep(1000);
            Assert.Equal("Stopped", dalvoNor.Constants.GetServiceController().Status.ToString());
            Assert.Contains(cfg.ApplicationLog.Entries.Cast<System.Diagnostics.EventLogEntry>(), e => e.Message.StartsWith("Der er ingen aktive brugere"));
        }
    }
}
