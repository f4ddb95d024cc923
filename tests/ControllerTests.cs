/*
 * Drives the controller window Form1 from xUnit tests through one STA thread that runs queued
 * actions, so every WinForms call happens on the thread that created the form. ControllerFixture
 * creates and shows the form once for the test class and stops its Timer1, so status refreshes
 * happen only when a test calls Timer1_Tick. It also offers reflection helpers that read private
 * controls, invoke private handlers and answer message boxes. ControllerTests pairs it with
 * ExchangeServerFixture: Connect clears the install folder, writes a configuration pointing at the
 * local exchange server and presses the connect button. Each test then asserts on labels, grids,
 * files or dialog texts of the same shared form.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using obdaTecSmartClient;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One controller window, shown once on its own UI thread (it holds a process-wide mutex); each test
    /// runs its steps there through Run.
    /// </summary>
    public class ControllerFixture : IDisposable
    {
        /// <summary>
        /// Run is the only producer and the thread started in the constructor the only consumer, so
        /// actions run one at a time in the order they were added.
        /// </summary>
        private readonly BlockingCollection<Action> FQueue = new BlockingCollection<Action>();
        /// <summary>
        /// Assigned on the UI thread inside the constructor's first Run; tests reach it through Run
        /// so that control access stays on that thread.
        /// </summary>
        public Form1 Form;

        public ControllerFixture()
        {
            // The consuming loop ends once Dispose calls CompleteAdding; IsBackground keeps the
            // thread from holding the test process open if that never happens.
            var thread = new Thread(() => { foreach (Action a in FQueue.GetConsumingEnumerable()) a(); }) { IsBackground = true };
            // Apartment state must be set before Start and cannot change afterwards; WinForms
            // forms and message boxes need STA.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Run(() =>
            {
                // Clears the configuration and lock files first, so Form1 starts against an empty
                // install folder.
                TestInstall.Reset();
                Form = new Form1();
                Form.Show();
                // With Timer1 stopped right after Show, tests call Timer1_Tick themselves and
                // status updates happen at known points.
                Field<System.Windows.Forms.Timer>("Timer1").Stop();
            });
        }

        /// <summary>
        /// Blocks the calling thread until the action has run on the UI thread, then rethrows any
        /// failure wrapped with the original as inner exception so assertion failures reach xUnit.
        /// Calling Run from inside a Run action would wait forever, because the single consumer is
        /// the thread that is waiting.
        /// </summary>
        public void Run(Action pAction)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            // done is set on both the normal and the failing path; error is written before Set and
            // read only after Wait returns.
            FQueue.Add(() => { try { pAction(); } catch (Exception e) { error = e; } done.Set(); });
            done.Wait();
            if (error != null) throw new Exception("UI step failed", error);
        }

        public T Field<T>(string pName)
        {
            // Reads a private instance field of Form1 by name; an unknown name makes GetField
            // return null and the call fail with NullReferenceException.
            return (T)typeof(Form1).GetField(pName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public void Call(string pMethod, params object[] pArgs)
        {
            // Private instance handler looked up by exact name; an unknown name leaves method
            // null.
            MethodInfo method = typeof(Form1).GetMethod(pMethod, BindingFlags.NonPublic | BindingFlags.Instance);
            // With no arguments the handler gets the usual (sender, EventArgs.Empty) pair;
            // otherwise pArgs must match its parameters. Unwrapping TargetInvocationException lets
            // the test see the handler's own exception type.
            try { method.Invoke(Form, pArgs.Length == 0 ? new object[] { Form, EventArgs.Empty } : pArgs); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        public void Click(string pLink)
        {
            // Link labels follow the pattern name + "_LinkClicked"; the event args carry a null
            // link, so handlers that read e.Link would get null.
            Call(pLink + "_LinkClicked", Form, new LinkLabelLinkClickedEventArgs(null));
        }

        /// <summary>
        /// Runs pAction, answers the message box it shows with pAnswer, and gives the box's text.
        /// </summary>
        public string Dialog(Action pAction, DialogResult pAnswer = DialogResult.OK)
        {
            string text = null;
            // A WinForms timer ticks on the UI thread's message loop, which keeps pumping while a
            // modal message box is open; that is how the box is answered while pAction is still
            // blocked inside Show.
            var closer = new System.Windows.Forms.Timer { Interval = 100 };
            closer.Tick += (s, e) =>
            {
                // Until a form whose type name contains "MessageBox" is open, each tick returns
                // and the timer keeps polling every 100 ms.
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name.Contains("MessageBox"));
                if (box == null) return;
                closer.Stop();
                // The message text is read from the private field msgbox_text; when the box type
                // has no such field, the box's own Text is used instead.
                FieldInfo message = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                text = message == null ? box.Text : (string)message.GetValue(box);
                // Setting DialogResult closes the modal box and makes the pending Show call return
                // pAnswer.
                box.DialogResult = pAnswer;
            };
            closer.Start();
            try { pAction(); }
            finally { closer.Stop(); }
            // Stays null when pAction finished without any message box appearing.
            return text;
        }

        public void Dispose()
        {
            // Timer1 is stopped before disposing so no tick reaches a disposed form; this Run must
            // come before CompleteAdding, because Add after CompleteAdding throws.
            Run(() => { Field<System.Windows.Forms.Timer>("Timer1").Stop(); Form.Dispose(); });
            FQueue.CompleteAdding();
        }
    }

    /// <summary>
    /// Tests in one xUnit collection never run in parallel, which keeps them from sharing the
    /// install folder's files at the same time.
    /// </summary>
    [Collection("InstallFolder")]
    public class ControllerTests : IClassFixture<ControllerFixture>, IClassFixture<ExchangeServerFixture>
    {
        private readonly ControllerFixture F;
        private readonly ExchangeServerFixture FServer;

        /// <summary>
        /// xUnit creates each class fixture once for this class and passes the same instances to
        /// every test.
        /// </summary>
        public ControllerTests(ControllerFixture pFixture, ExchangeServerFixture pServer)
        {
            F = pFixture;
            FServer = pServer;
        }

        // Tilslut on a new configuration against the exchange server stand-in, with the given users (id;password).
        private void Connect(params string[] pUsers)
        {
            TestInstall.Reset();
            // The configuration is built and saved before the form connects, so btnTilslut_Click
            // reads it from the install folder.
            var cfg = new dalvoNor.LPSmartClientConfigBase(".", true);
            cfg.GlobalConfig.ServerUri = FServer.Url;
            // Each entry is split on ';' into a numeric id and a password: "2;wrong" gives id 2,
            // password "wrong" and profile name "P2;wrong". An entry without ';' throws
            // IndexOutOfRangeException; a non-numeric id throws FormatException.
            foreach (string user in pUsers)
                cfg.UserConfigs.AddConfigRow("P" + user, int.Parse(user.Split(';')[0]), user.Split(';')[1], "", "", "", 1);
            cfg.GemKonfiguration();
            // The machine name box is emptied so every Connect starts from the same value.
            F.Field<TextBox>("tbxMachinename").Text = "";
            F.Call("btnTilslut_Click");
            // Timer1 is stopped, so one manual tick refreshes the status label and controls after
            // connecting.
            F.Call("Timer1_Tick");
        }

        [Fact]
        public void StartUpShowsTitleAndVersion()
        {
            F.Run(() => Assert.Equal("obdaTecSmartClientController v2.3.0", F.Form.Text));
        }

        [Fact]
        public void TilslutShowsStatusAndBindsTheTabs()
        {
            F.Run(() =>
            {
                Connect();
                Assert.Equal("Service stoppet", F.Field<Label>("lblServiceStatus").Text);
                Assert.True(F.Field<TabPage>("TabPage2").Enabled);
                Assert.True(File.Exists(Path.Combine(TestInstall.Dir, "LP_ClientCfg.xml")));
                // 300 matches the 300000 ms timer interval that ServiceTests expects from a fresh
                // configuration.
                Assert.Equal(300m, F.Field<NumericUpDown>("numInterval").Value);
            });
        }

        [Fact]
        public void TestBrugerWithoutUserSaysSo()
        {
            F.Run(() =>
            {
                Connect();
                // Connect without arguments leaves no user rows, so the test link has no user to
                // test.
                Assert.Equal("Der er ikke valgt en bruger", F.Dialog(() => F.Click("llblTestBruger")));
            });
        }

        [Fact]
        public void StartAndStopRunTheService()
        {
            // Separate Run calls leave the UI thread free between steps while the service starts.
            F.Run(() => Connect());
            F.Run(() => F.Call("btnStart_Click"));
            try
            {
                // Each poll ticks once on the UI thread and then checks the label text.
                WaitFor(() => { F.Call("Timer1_Tick"); return F.Field<Label>("lblServiceStatus").Text == "Service startet"; });
                F.Run(() => Assert.True(F.Field<Button>("btnStop").Enabled));
            }
            finally
            {
                // The stop is issued in finally, so a failed wait still leaves the service stopped
                // for later tests.
                F.Run(() => F.Call("btnStop_Click"));
            }
            WaitFor(() => { F.Call("Timer1_Tick"); return F.Field<Label>("lblServiceStatus").Text == "Service stoppet"; });
        }

        private void WaitFor(Func<bool> pCondition)
        {
            // Up to 120 polls with 250 ms between them, so about 30 seconds before
            // TimeoutException.
            for (int i = 0; i < 120; i++)
            {
                bool met = false;
                // The condition runs on the UI thread through Run; the sleep below runs on the
                // test thread, so the UI thread can keep processing between polls.
                F.Run(() => met = pCondition());
                if (met) return;
                Thread.Sleep(250);
            }
            throw new TimeoutException();
        }

        [Fact]
        public void GemAendringerWritesConfigurationAndMachineName()
        {
            F.Run(() =>
            {
                Connect();
                F.Field<TabControl>("TabControl1").SelectedTab = F.Field<TabPage>("TabPage2");
                var proxy = F.Field<TextBox>("tbxProxyserver");
                proxy.Text = "proxy.local";
                // Setting Text alone does not push the value into the bound data source until
                // validation; WriteValue pushes it now, before the save reads the configuration.
                proxy.DataBindings[0].WriteValue();
                F.Field<TextBox>("tbxMachinename").Text = ".";
                F.Click("llblGemGlobalConfig");
                Assert.Contains("<Proxy>proxy.local</Proxy>", File.ReadAllText(Path.Combine(TestInstall.Dir, "LP_ClientCfg.xml")));
                // GetSetting reads the saved value by application, section and key, and returns ""
                // when nothing has been stored.
                Assert.Equal(".", Microsoft.VisualBasic.Interaction.GetSetting("obdaTecSmartClientController", "Settings", "Machinename", ""));
            });
        }

        [Fact]
        public void UsersAreSavedTestedAndOpenedInTheBrowser()
        {
            // A script named xdg-open is put first on PATH, so the form's browser launch runs it
            // and it writes the URL it was given to the file "opened". The ':' separator assumes a
            // Unix host, and the PATH change holds for the rest of the test process.
            string browser = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "browser_" + Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(browser, "xdg-open"), "#!/bin/sh\necho \"$1\" > \"" + browser + "/opened\"\n");
            System.Diagnostics.Process.Start("chmod", "+x " + browser + "/xdg-open").WaitForExit();
            Environment.SetEnvironmentVariable("PATH", browser + ":" + Environment.GetEnvironmentVariable("PATH"));
            F.Run(() =>
            {
                Connect();
                var users = (System.Data.DataTable)F.Field<DataGrid>("dgUsers").DataSource;
                // Values follow the table's column order, in the same shape Connect passes to
                // AddConfigRow.
                users.Rows.Add("Ny", 1, "pw1", "", "", "", 1);
                F.Click("llblGemBrugere");
                Assert.Contains("<Brugerid>1</Brugerid>", File.ReadAllText(Path.Combine(TestInstall.Dir, "LP_ClientCfg.xml")));
                Assert.Equal("Testen forløb uden fejl", F.Dialog(() => F.Click("llblTestBruger")));
                // Changed only in the grid and not saved; the expected URL shows '&' encoded as
                // %26 and the space as %20.
                users.Rows[0]["Password"] = "p&w 1";
                F.Click("llblVedligeholdUdvekslinger");

                // The server's users.txt lists 2;pw2, so this password is refused and the test
                // reports an error.
                Connect("2;wrong");
                Assert.StartsWith("Der opstod en fejl under testen", F.Dialog(() => F.Click("llblTestBruger")));
            });
            // The script runs in its own process, so the test polls up to 40 × 250 ms for its
            // output file.
            for (int i = 0; i < 40 && !File.Exists(Path.Combine(browser, "opened")); i++) Thread.Sleep(250);
            // Trim drops the newline that echo appends.
            Assert.EndsWith("UdvekslingSetup.aspx?ui=1&pw=p%26w%201", File.ReadAllText(Path.Combine(browser, "opened")).Trim());
        }

        [Fact]
        public void LocalLogShowsTodaysEntriesNewestFirst()
        {
            F.Run(() =>
            {
                Connect();
                var cfg = new dalvoNor.LPSmartClientConfig(".");
                cfg.Log(null, dalvoNor.Constants.LogModtager.Lokal, "first", System.Diagnostics.EventLogEntryType.Information, "", dalvoNor.Constants.WebudvekslingRetning.Ingen, "");
                // The pause gives the two entries different times, so newest-first order can tell
                // them apart.
                Thread.Sleep(20);
                cfg.Log(null, dalvoNor.Constants.LogModtager.Lokal, "second", System.Diagnostics.EventLogEntryType.Information, "", dalvoNor.Constants.WebudvekslingRetning.Ingen, "");
                F.Click("llblOpdaterLokallog");
                var log = (System.Data.DataTable)F.Field<DataGrid>("dgLog").DataSource;
                // DefaultView[0] is the first row in the view's sort order; Rows keeps insertion
                // order, so this checks the sort rather than the insertion.
                Assert.Equal("second", log.DefaultView[0]["Besked"]);
                Assert.Equal(2, log.Rows.Count);
            });
        }

        [Fact]
        public void ProgramLogShowsTheServicesEventLogEntries()
        {
            // A Guid makes the message unique, so entries from earlier runs in the shared event
            // log cannot match.
            string message = "Programlog " + Guid.NewGuid();
            F.Run(() =>
            {
                Connect();
                new dalvoNor.LPSmartClientConfig(".").Log(null, dalvoNor.Constants.LogModtager.App, message, System.Diagnostics.EventLogEntryType.Warning, "", dalvoNor.Constants.WebudvekslingRetning.Ingen, "");
                F.Click("llblOpdaterApplicationlog");
                var entries = (System.Data.DataTable)F.Field<DataGrid>("dgApplicationLog").DataSource;
                Assert.Contains(entries.Rows.Cast<System.Data.DataRow>(), r => (string)r["Message"] == message && (string)r["Type"] == "Warning");
            });
        }

        [Fact]
        public void OutageNoticeShowsAndIsReset()
        {
            F.Run(() =>
            {
                Connect();
                var offline = new dalvoNor.WebUdveksling.OfflineDst();
                offline.Offline.AddOfflineRow(DateTime.Now, DateTime.Now.AddHours(1), "Server nede", true);
                // The form reads the outage notice from LP_Offline.xml in the install folder on
                // its next tick.
                offline.WriteXml(Path.Combine(TestInstall.Dir, "LP_Offline.xml"));
                F.Call("Timer1_Tick");
                F.Field<System.Windows.Forms.Timer>("Timer1").Stop();
                Assert.Equal("Server nede", F.Field<Label>("lblNedetid").Text);
                // With no user connected, clearing the pause answers with a message box instead of
                // deleting the file.
                Assert.Equal("Der er ikke valgt en bruger", F.Dialog(() => F.Call("btClearServerPause_Click")));

                // With user 1 connected, clearing the pause removes the notice file.
                Connect("1;pw1");
                F.Call("btClearServerPause_Click");
                Assert.False(File.Exists(Path.Combine(TestInstall.Dir, "LP_Offline.xml")));
            });
        }

        [Fact]
        public void MinimizeHidesToTheTrayAndClosingAsksFirst()
        {
            F.Run(() =>
            {
                F.Form.WindowState = FormWindowState.Minimized;
                // The resize to the tray is handled through the message loop, so messages are
                // pumped for up to 40 × 50 ms until ShowInTaskbar turns false.
                for (int i = 0; i < 40 && F.Form.ShowInTaskbar; i++) { Thread.Sleep(50); Application.DoEvents(); }
                Assert.False(F.Form.ShowInTaskbar);
                F.Call("menuitemVis_Click");
                Application.DoEvents();
                Assert.Equal(FormWindowState.Normal, F.Form.WindowState);

                // Answering No to the close confirmation keeps the shared form open for the other
                // tests in this class.
                Assert.StartsWith("Er du sikker", F.Dialog(() => F.Form.Close(), DialogResult.No));
                Assert.False(F.Form.IsDisposed);
                F.Field<System.Windows.Forms.Timer>("Timer1").Stop();
            });
        }

        [Fact]
        public void KomGodtIgangShowsItsText()
        {
            F.Run(() => Assert.Contains("Kom godt igang", F.Field<RichTextBox>("RichTextBox1").Text));
        }

        [Fact]
        public void ControllerLeavesAtOnceWhileAnUpdateIsInProgress()
        {
            // The lock file exists for the whole run of a separate controller process and is
            // deleted in finally; Reset also removes it.
            File.WriteAllText(Path.Combine(TestInstall.Dir, "Update.lock"), "");
            try
            {
                // Starts the controller executable under mono as its own process, so its exit code
                // can be checked without touching the fixture's form.
                var controller = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", "obdaTecSmartClient.exe") { WorkingDirectory = TestInstall.Dir, UseShellExecute = false });
                Assert.True(controller.WaitForExit(30000));
                Assert.Equal(0, controller.ExitCode);
            }
            finally
            {
                File.Delete(Path.Combine(TestInstall.Dir, "Update.lock"));
            }
        }
    }
}
