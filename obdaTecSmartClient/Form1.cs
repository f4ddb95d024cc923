/*
 * Controller window for the Windows service obdaTecSmartClientSvc, which may run on this machine
 * or on a named one. Timer1 drives the work. On each tick it checks whether the service's
 * configuration file has changed and exits if the web exchange reports a send in progress. It then
 * shows any offline message and either reconnects through GetServiceController or refreshes the
 * service status, the buttons and the tray icon. GetServiceController opens the ServiceController,
 * loads the service configuration and always ends in DatabindAndConfigureUi, which rebinds every
 * control and grid and enables tabs 2 to 5 only when a configuration is loaded. Edits go into the
 * bound configuration object and reach disk only through GemÆndringer, and minimizing hides the
 * form to the tray.
 */
namespace obdaTecSmartClient
{
	using System;
	using System.Diagnostics;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.IO;
	using System.ServiceProcess;
	using dalvoNor;
	using System.Data;
	using WebUdveksling = dalvoNor.WebUdveksling;
	
	
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		internal System.Windows.Forms.Button btnStart;
		internal System.Windows.Forms.Button btnStop;
		internal System.Windows.Forms.TabControl TabControl1;
		internal System.Windows.Forms.TabPage TabPage1;
		internal System.Windows.Forms.TabPage TabPage2;
		internal System.Windows.Forms.TabPage TabPage3;
		internal System.Windows.Forms.Label Label1;
		internal System.Windows.Forms.TextBox tbxMachinename;
		internal System.Windows.Forms.Button btnTilslut;
		/// <summary>
		/// Polling timer. Timer1_Tick stops it on entry and restarts it in a finally block.
		/// SkjulForm and VisForm switch its interval between the minimized and the normal constant.
		/// </summary>
		internal System.Windows.Forms.Timer Timer1;
		internal System.Windows.Forms.GroupBox GroupBox1;
		internal System.Windows.Forms.GroupBox GroupBox2;
		internal System.Windows.Forms.Label Label4;
		internal System.Windows.Forms.TabPage TabPage4;
		/// <summary>
		/// Exchange interval in seconds. The designer limits it to 60–3600 in steps of 60, and
		/// DatabindAndConfigureUi binds it to the configuration's IntervalInSeconds.
		/// </summary>
		internal System.Windows.Forms.NumericUpDown numInterval;
		internal System.Windows.Forms.Label Label5;
		internal System.Windows.Forms.TextBox tbxProxyserver;
		internal System.Windows.Forms.Label Label8;
		internal System.Windows.Forms.TextBox tbxProxyPort;
		internal System.Windows.Forms.Label Label6;
		/// <summary>
		/// Shows the user configuration table. Its BindingManagerBase supplies the selected row for
		/// the test, maintenance and pause-reset actions.
		/// </summary>
		internal System.Windows.Forms.DataGrid dgUsers;
		/// <summary>
		/// Read-only view of an XML exchange log file, by default the service's current log file,
		/// sorted newest first.
		/// </summary>
		internal System.Windows.Forms.DataGrid dgLog;
		internal System.Windows.Forms.TabPage TabPage5;
		internal System.Windows.Forms.DataGrid dgApplicationLog;
		internal System.Windows.Forms.LinkLabel llblOpdaterLokallog;
		internal System.Windows.Forms.LinkLabel llblOpdaterApplicationlog;
		internal System.Windows.Forms.Label lblServiceStatus;
		internal System.Windows.Forms.LinkLabel llblGemBrugere;
		/// <summary>
		/// Tray icon. Its icon is swapped on every tick to match the service status, and it hosts
		/// the status and offline balloons.
		/// </summary>
		internal System.Windows.Forms.NotifyIcon NotifyIcon1;
		internal System.Windows.Forms.ContextMenu ContextMenu1;
		internal System.Windows.Forms.LinkLabel llblGemGlobalConfig;
		internal System.Windows.Forms.GroupBox GroupBox3;
		internal System.Windows.Forms.GroupBox GroupBox4;
		internal System.Windows.Forms.MenuItem menuitemVis;
		internal System.Windows.Forms.MenuItem MenuItem3;
		internal System.Windows.Forms.MenuItem menuItemAfslut;
		internal System.Windows.Forms.ToolTip ToolTip1;
		internal System.Windows.Forms.OpenFileDialog OpenFileDialog1;
		internal System.Windows.Forms.LinkLabel llblVælgLokalLog;
		internal System.Windows.Forms.Label Label2;
		internal System.Windows.Forms.TextBox tbxProxyBypassUriList;
		internal System.Windows.Forms.LinkLabel llblTestBruger;
		internal System.Windows.Forms.LinkLabel llblVedligeholdUdvekslinger;
		internal System.Windows.Forms.Label Label3;
		internal System.Windows.Forms.Label Label7;
		internal System.Windows.Forms.Label Label9;
		internal System.Windows.Forms.Label Label10;
		internal System.Windows.Forms.TabPage TabPage6;
		internal System.Windows.Forms.RichTextBox RichTextBox1;
		internal System.Windows.Forms.Label Label11;
		internal System.Windows.Forms.Label Label12;
		internal System.Windows.Forms.TextBox tbxProxyUsername;
		internal System.Windows.Forms.GroupBox GroupBox5;
		internal System.Windows.Forms.Label lblNedetid;
		internal System.Windows.Forms.Button btClearServerPause;
		/// <summary>
		/// Bound to the configuration's ServerUri, so it stays empty while no configuration is
		/// loaded.
		/// </summary>
		internal System.Windows.Forms.Label lblServerUri;
		internal System.Windows.Forms.Label lblServerUriCaption;
		internal System.Windows.Forms.TextBox tbxProxyPassword;

		/// <summary>
		/// These mapping names give the DataGridTableStyles added in Form1_Load; a style applies
		/// only when the name equals the bound table's TableName, and AutoSizeDataGrid takes one of
		/// them as its sTablename.
		/// </summary>
		private const string CN_MAPPINGNAME_APP = "EventLog";
		private const string CN_MAPPINGNAME_USERS = "Config";
		private const string CN_MAPPINGNAME_LOG = "Log";

		#region Protected fields
		/// <summary>
		/// Tray icons loaded once by InitIcons from embedded resources. Timer1_Tick picks one per
		/// status, and the yellow one covers pending and all other states.
		/// </summary>
		protected Icon _fIconNotInstalled;
		protected Icon _fIconRunning;
		protected Icon _fIconStopped;
		protected Icon _fIconYellow;

		/// <summary>
		/// Connection to the service; null means not installed or not reachable. Each place that
		/// replaces or drops it closes the old instance first.
		/// </summary>
		protected ServiceController _fSvcController;
		/// <summary>
		/// Service configuration loaded for the controller's machine. While it is null, tabs 2 to 5
		/// are disabled and most handlers do nothing.
		/// </summary>
		protected LPSmartClientConfigBase _fConfig;
		/// <summary>
		/// LPEventLogAsDataSet indholdende applikations Event Log data
		/// </summary>
		protected ZalleVo.Logutilities.LPEventLogAsDataSet _fAppLog;
		/// <summary>
		/// BindingManagerBase der bl.a. benyttes til at få indikation af oprettede brugere
		/// </summary>
		protected System.Windows.Forms.BindingManagerBase _fBindingManagerBase;
		/// <summary>
		/// Indeholder den sidst undersøgte status for servicen
		/// </summary>
		protected ServiceControllerStatus _fLastStatus = 0;
		/// <summary>
		/// Sidst ændret dato og tid for config filen
		/// </summary>
		protected DateTime _fConfigFileDateTime = DateTime.Now;
		/// <summary>
		/// Mutex der medvirker til identifikation af at applikationen allerede er kørende
		/// </summary>
		protected System.Threading.Mutex _fMutex;
        #endregion
		
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Windows Forms needs a single-threaded apartment, for example for OpenFileDialog.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Form1_Load may end the process through Environment.Exit before the form is ever
			// shown.
			Application.Run(new Form1());
		}

		/// <summary>
		/// Constructor af formens klasse
		/// </summary>
		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The designer container owns Timer1, NotifyIcon1 and ToolTip1, so disposing it
			// releases those three components.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.btnStart = new System.Windows.Forms.Button();
			this.btnStop = new System.Windows.Forms.Button();
			this.TabControl1 = new System.Windows.Forms.TabControl();
			this.TabPage1 = new System.Windows.Forms.TabPage();
			this.GroupBox5 = new System.Windows.Forms.GroupBox();
			this.lblNedetid = new System.Windows.Forms.Label();
			this.GroupBox2 = new System.Windows.Forms.GroupBox();
			this.Label1 = new System.Windows.Forms.Label();
			this.btnTilslut = new System.Windows.Forms.Button();
			this.tbxMachinename = new System.Windows.Forms.TextBox();
			this.GroupBox1 = new System.Windows.Forms.GroupBox();
			this.btClearServerPause = new System.Windows.Forms.Button();
			this.Label9 = new System.Windows.Forms.Label();
			this.lblServiceStatus = new System.Windows.Forms.Label();
			this.TabPage2 = new System.Windows.Forms.TabPage();
			this.GroupBox4 = new System.Windows.Forms.GroupBox();
			this.tbxProxyPassword = new System.Windows.Forms.TextBox();
			this.tbxProxyUsername = new System.Windows.Forms.TextBox();
			this.Label12 = new System.Windows.Forms.Label();
			this.Label11 = new System.Windows.Forms.Label();
			this.tbxProxyBypassUriList = new System.Windows.Forms.TextBox();
			this.Label2 = new System.Windows.Forms.Label();
			this.tbxProxyPort = new System.Windows.Forms.TextBox();
			this.Label6 = new System.Windows.Forms.Label();
			this.tbxProxyserver = new System.Windows.Forms.TextBox();
			this.Label5 = new System.Windows.Forms.Label();
			this.GroupBox3 = new System.Windows.Forms.GroupBox();
			this.lblServerUriCaption = new System.Windows.Forms.Label();
			this.lblServerUri = new System.Windows.Forms.Label();
			this.Label8 = new System.Windows.Forms.Label();
			this.Label7 = new System.Windows.Forms.Label();
			this.Label3 = new System.Windows.Forms.Label();
			this.Label4 = new System.Windows.Forms.Label();
			this.numInterval = new System.Windows.Forms.NumericUpDown();
			this.llblGemGlobalConfig = new System.Windows.Forms.LinkLabel();
			this.TabPage3 = new System.Windows.Forms.TabPage();
			this.Label10 = new System.Windows.Forms.Label();
			this.llblVedligeholdUdvekslinger = new System.Windows.Forms.LinkLabel();
			this.llblTestBruger = new System.Windows.Forms.LinkLabel();
			this.dgUsers = new System.Windows.Forms.DataGrid();
			this.llblGemBrugere = new System.Windows.Forms.LinkLabel();
			this.TabPage4 = new System.Windows.Forms.TabPage();
			this.llblVælgLokalLog = new System.Windows.Forms.LinkLabel();
			this.llblOpdaterLokallog = new System.Windows.Forms.LinkLabel();
			this.dgLog = new System.Windows.Forms.DataGrid();
			this.TabPage5 = new System.Windows.Forms.TabPage();
			this.llblOpdaterApplicationlog = new System.Windows.Forms.LinkLabel();
			this.dgApplicationLog = new System.Windows.Forms.DataGrid();
			this.TabPage6 = new System.Windows.Forms.TabPage();
			this.RichTextBox1 = new System.Windows.Forms.RichTextBox();
			this.Timer1 = new System.Windows.Forms.Timer(this.components);
			this.NotifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
			this.ContextMenu1 = new System.Windows.Forms.ContextMenu();
			this.menuitemVis = new System.Windows.Forms.MenuItem();
			this.MenuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItemAfslut = new System.Windows.Forms.MenuItem();
			this.ToolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.OpenFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.TabControl1.SuspendLayout();
			this.TabPage1.SuspendLayout();
			this.GroupBox5.SuspendLayout();
			this.GroupBox2.SuspendLayout();
			this.GroupBox1.SuspendLayout();
			this.TabPage2.SuspendLayout();
			this.GroupBox4.SuspendLayout();
			this.GroupBox3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numInterval)).BeginInit();
			this.TabPage3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgUsers)).BeginInit();
			this.TabPage4.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgLog)).BeginInit();
			this.TabPage5.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgApplicationLog)).BeginInit();
			this.TabPage6.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnStart
			// 
			this.btnStart.Enabled = false;
			this.btnStart.Image = ((System.Drawing.Image)(resources.GetObject("btnStart.Image")));
			this.btnStart.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnStart.Location = new System.Drawing.Point(16, 56);
			this.btnStart.Name = "btnStart";
			this.btnStart.Size = new System.Drawing.Size(88, 23);
			this.btnStart.TabIndex = 3;
			this.btnStart.Text = "Start";
			this.ToolTip1.SetToolTip(this.btnStart, "Klik her for at starte servicen");
			this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
			// 
			// btnStop
			// 
			this.btnStop.Enabled = false;
			this.btnStop.Image = ((System.Drawing.Image)(resources.GetObject("btnStop.Image")));
			this.btnStop.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnStop.Location = new System.Drawing.Point(120, 56);
			this.btnStop.Name = "btnStop";
			this.btnStop.Size = new System.Drawing.Size(88, 23);
			this.btnStop.TabIndex = 4;
			this.btnStop.Text = "Stop";
			this.ToolTip1.SetToolTip(this.btnStop, "Klik her for at stoppe servicen");
			this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
			// 
			// TabControl1
			// 
			this.TabControl1.Controls.Add(this.TabPage1);
			this.TabControl1.Controls.Add(this.TabPage2);
			this.TabControl1.Controls.Add(this.TabPage3);
			this.TabControl1.Controls.Add(this.TabPage4);
			this.TabControl1.Controls.Add(this.TabPage5);
			this.TabControl1.Controls.Add(this.TabPage6);
			this.TabControl1.Location = new System.Drawing.Point(8, 8);
			this.TabControl1.Name = "TabControl1";
			this.TabControl1.SelectedIndex = 0;
			this.TabControl1.Size = new System.Drawing.Size(672, 352);
			this.TabControl1.TabIndex = 1;
			// 
			// TabPage1
			// 
			this.TabPage1.Controls.Add(this.GroupBox5);
			this.TabPage1.Controls.Add(this.GroupBox2);
			this.TabPage1.Controls.Add(this.GroupBox1);
			this.TabPage1.Location = new System.Drawing.Point(4, 22);
			this.TabPage1.Name = "TabPage1";
			this.TabPage1.Size = new System.Drawing.Size(664, 326);
			this.TabPage1.TabIndex = 0;
			this.TabPage1.Text = "Service";
			// 
			// GroupBox5
			// 
			this.GroupBox5.Controls.Add(this.lblNedetid);
			this.GroupBox5.Location = new System.Drawing.Point(16, 213);
			this.GroupBox5.Name = "GroupBox5";
			this.GroupBox5.Size = new System.Drawing.Size(632, 110);
			this.GroupBox5.TabIndex = 6;
			this.GroupBox5.TabStop = false;
			this.GroupBox5.Text = "Information fra SeldeRen";
			// 
			// lblNedetid
			// 
			this.lblNedetid.AutoEllipsis = true;
			this.lblNedetid.BackColor = System.Drawing.Color.White;
			this.lblNedetid.Location = new System.Drawing.Point(16, 24);
			this.lblNedetid.Name = "lblNedetid";
			this.lblNedetid.Size = new System.Drawing.Size(601, 72);
			this.lblNedetid.TabIndex = 2;
			// 
			// GroupBox2
			// 
			this.GroupBox2.Controls.Add(this.Label1);
			this.GroupBox2.Controls.Add(this.btnTilslut);
			this.GroupBox2.Controls.Add(this.tbxMachinename);
			this.GroupBox2.Location = new System.Drawing.Point(16, 109);
			this.GroupBox2.Name = "GroupBox2";
			this.GroupBox2.Size = new System.Drawing.Size(632, 96);
			this.GroupBox2.TabIndex = 5;
			this.GroupBox2.TabStop = false;
			this.GroupBox2.Text = "Service placering";
			// 
			// Label1
			// 
			this.Label1.Location = new System.Drawing.Point(16, 24);
			this.Label1.Name = "Label1";
			this.Label1.Size = new System.Drawing.Size(352, 32);
			this.Label1.TabIndex = 2;
			this.Label1.Text = "Hvis servicen ikke er installeret på den lokale PC, kan du angive maskinnavnet hv" +
				"or servicen er installeret her";
			// 
			// btnTilslut
			// 
			this.btnTilslut.Image = ((System.Drawing.Image)(resources.GetObject("btnTilslut.Image")));
			this.btnTilslut.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnTilslut.Location = new System.Drawing.Point(264, 56);
			this.btnTilslut.Name = "btnTilslut";
			this.btnTilslut.Size = new System.Drawing.Size(96, 23);
			this.btnTilslut.TabIndex = 7;
			this.btnTilslut.Text = "Opdater";
			this.ToolTip1.SetToolTip(this.btnTilslut, "Klik her for at undersøge status på servicen");
			this.btnTilslut.Click += new System.EventHandler(this.btnTilslut_Click);
			// 
			// tbxMachinename
			// 
			this.tbxMachinename.Location = new System.Drawing.Point(16, 56);
			this.tbxMachinename.Name = "tbxMachinename";
			this.tbxMachinename.Size = new System.Drawing.Size(240, 20);
			this.tbxMachinename.TabIndex = 6;
			this.tbxMachinename.Text = "";
			this.ToolTip1.SetToolTip(this.tbxMachinename, "Angiv navnet på den PC/server servicen er installeret på. Hvis servicen er instal" +
				"leret på denne PC/server kan du lade feltet være blankt");
			this.tbxMachinename.WordWrap = false;
			// 
			// GroupBox1
			// 
			this.GroupBox1.Controls.Add(this.btClearServerPause);
			this.GroupBox1.Controls.Add(this.Label9);
			this.GroupBox1.Controls.Add(this.lblServiceStatus);
			this.GroupBox1.Controls.Add(this.btnStart);
			this.GroupBox1.Controls.Add(this.btnStop);
			this.GroupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.GroupBox1.Location = new System.Drawing.Point(16, 16);
			this.GroupBox1.Name = "GroupBox1";
			this.GroupBox1.Size = new System.Drawing.Size(632, 88);
			this.GroupBox1.TabIndex = 2;
			this.GroupBox1.TabStop = false;
			this.GroupBox1.Text = "Service status";
			// 
			// btClearServerPause
			// 
			this.btClearServerPause.Image = ((System.Drawing.Image)(resources.GetObject("btClearServerPause.Image")));
			this.btClearServerPause.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btClearServerPause.Location = new System.Drawing.Point(222, 56);
			this.btClearServerPause.Name = "btClearServerPause";
			this.btClearServerPause.Size = new System.Drawing.Size(146, 23);
			this.btClearServerPause.TabIndex = 6;
			this.btClearServerPause.Text = "Nulstil server pause";
			this.ToolTip1.SetToolTip(this.btClearServerPause, "Klik her for at nulstille pause introduceret af Nordvare server");
			this.btClearServerPause.Click += new System.EventHandler(this.btClearServerPause_Click);
			// 
			// Label9
			// 
			this.Label9.AutoSize = true;
			this.Label9.ForeColor = System.Drawing.Color.Red;
			this.Label9.Location = new System.Drawing.Point(230, 24);
			this.Label9.Name = "Label9";
			this.Label9.Size = new System.Drawing.Size(364, 13);
			this.Label9.TabIndex = 5;
			this.Label9.Text = "TIP: Bemærk venligst, at der kun kan udveksles data når servicen er startet";
			// 
			// lblServiceStatus
			// 
			this.lblServiceStatus.AutoSize = true;
			this.lblServiceStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblServiceStatus.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblServiceStatus.Location = new System.Drawing.Point(16, 24);
			this.lblServiceStatus.Name = "lblServiceStatus";
			this.lblServiceStatus.Size = new System.Drawing.Size(86, 13);
			this.lblServiceStatus.TabIndex = 0;
			this.lblServiceStatus.Text = "Ukendt status";
			// 
			// TabPage2
			// 
			this.TabPage2.Controls.Add(this.GroupBox4);
			this.TabPage2.Controls.Add(this.GroupBox3);
			this.TabPage2.Controls.Add(this.llblGemGlobalConfig);
			this.TabPage2.Location = new System.Drawing.Point(4, 22);
			this.TabPage2.Name = "TabPage2";
			this.TabPage2.Size = new System.Drawing.Size(664, 326);
			this.TabPage2.TabIndex = 1;
			this.TabPage2.Text = "Konfiguration";
			// 
			// GroupBox4
			// 
			this.GroupBox4.Controls.Add(this.tbxProxyPassword);
			this.GroupBox4.Controls.Add(this.tbxProxyUsername);
			this.GroupBox4.Controls.Add(this.Label12);
			this.GroupBox4.Controls.Add(this.Label11);
			this.GroupBox4.Controls.Add(this.tbxProxyBypassUriList);
			this.GroupBox4.Controls.Add(this.Label2);
			this.GroupBox4.Controls.Add(this.tbxProxyPort);
			this.GroupBox4.Controls.Add(this.Label6);
			this.GroupBox4.Controls.Add(this.tbxProxyserver);
			this.GroupBox4.Controls.Add(this.Label5);
			this.GroupBox4.Location = new System.Drawing.Point(16, 160);
			this.GroupBox4.Name = "GroupBox4";
			this.GroupBox4.Size = new System.Drawing.Size(632, 152);
			this.GroupBox4.TabIndex = 11;
			this.GroupBox4.TabStop = false;
			this.GroupBox4.Text = "Proxyserver";
			// 
			// tbxProxyPassword
			// 
			this.tbxProxyPassword.Location = new System.Drawing.Point(232, 80);
			this.tbxProxyPassword.Name = "tbxProxyPassword";
			this.tbxProxyPassword.Size = new System.Drawing.Size(152, 20);
			this.tbxProxyPassword.TabIndex = 19;
			this.tbxProxyPassword.Text = "";
			// 
			// tbxProxyUsername
			// 
			this.tbxProxyUsername.Location = new System.Drawing.Point(16, 80);
			this.tbxProxyUsername.Name = "tbxProxyUsername";
			this.tbxProxyUsername.Size = new System.Drawing.Size(200, 20);
			this.tbxProxyUsername.TabIndex = 18;
			this.tbxProxyUsername.Text = "";
			// 
			// Label12
			// 
			this.Label12.AutoSize = true;
			this.Label12.Location = new System.Drawing.Point(232, 64);
			this.Label12.Name = "Label12";
			this.Label12.Size = new System.Drawing.Size(53, 13);
			this.Label12.TabIndex = 17;
			this.Label12.Text = "Password";
			// 
			// Label11
			// 
			this.Label11.AutoSize = true;
			this.Label11.Location = new System.Drawing.Point(16, 64);
			this.Label11.Name = "Label11";
			this.Label11.Size = new System.Drawing.Size(62, 13);
			this.Label11.TabIndex = 16;
			this.Label11.Text = "Brugernavn";
			// 
			// tbxProxyBypassUriList
			// 
			this.tbxProxyBypassUriList.Location = new System.Drawing.Point(16, 120);
			this.tbxProxyBypassUriList.Name = "tbxProxyBypassUriList";
			this.tbxProxyBypassUriList.Size = new System.Drawing.Size(600, 20);
			this.tbxProxyBypassUriList.TabIndex = 15;
			this.tbxProxyBypassUriList.Text = "";
			// 
			// Label2
			// 
			this.Label2.AutoSize = true;
			this.Label2.Location = new System.Drawing.Point(16, 104);
			this.Label2.Name = "Label2";
			this.Label2.Size = new System.Drawing.Size(492, 13);
			this.Label2.TabIndex = 14;
			this.Label2.Text = "Anvend ikke proxyserver for følgende adresser (adskil adresser med semikolon, komm" +
				"a eller mellemrum)";
			// 
			// tbxProxyPort
			// 
			this.tbxProxyPort.Location = new System.Drawing.Point(232, 40);
			this.tbxProxyPort.MaxLength = 5;
			this.tbxProxyPort.Name = "tbxProxyPort";
			this.tbxProxyPort.Size = new System.Drawing.Size(48, 20);
			this.tbxProxyPort.TabIndex = 13;
			this.tbxProxyPort.Text = "";
			this.ToolTip1.SetToolTip(this.tbxProxyPort, "Portnummer på proxyserver, f.eks. 8080");
			// 
			// Label6
			// 
			this.Label6.Location = new System.Drawing.Point(232, 24);
			this.Label6.Name = "Label6";
			this.Label6.Size = new System.Drawing.Size(40, 16);
			this.Label6.TabIndex = 6;
			this.Label6.Text = "Port";
			// 
			// tbxProxyserver
			// 
			this.tbxProxyserver.Location = new System.Drawing.Point(16, 40);
			this.tbxProxyserver.Name = "tbxProxyserver";
			this.tbxProxyserver.Size = new System.Drawing.Size(200, 20);
			this.tbxProxyserver.TabIndex = 12;
			this.tbxProxyserver.Text = "";
			this.ToolTip1.SetToolTip(this.tbxProxyserver, "Hvis internettrafik på port 80 kræver brug af en proxyserver, kan du indtaste adr" +
				"essen her");
			// 
			// Label5
			// 
			this.Label5.Location = new System.Drawing.Point(16, 24);
			this.Label5.Name = "Label5";
			this.Label5.Size = new System.Drawing.Size(56, 16);
			this.Label5.TabIndex = 4;
			this.Label5.Text = "Adresse";
			// 
			// GroupBox3
			// 
			this.GroupBox3.Controls.Add(this.lblServerUriCaption);
			this.GroupBox3.Controls.Add(this.lblServerUri);
			this.GroupBox3.Controls.Add(this.Label8);
			this.GroupBox3.Controls.Add(this.Label7);
			this.GroupBox3.Controls.Add(this.Label3);
			this.GroupBox3.Controls.Add(this.Label4);
			this.GroupBox3.Controls.Add(this.numInterval);
			this.GroupBox3.Location = new System.Drawing.Point(16, 32);
			this.GroupBox3.Name = "GroupBox3";
			this.GroupBox3.Size = new System.Drawing.Size(632, 112);
			this.GroupBox3.TabIndex = 9;
			this.GroupBox3.TabStop = false;
			this.GroupBox3.Text = "Send og modtag filer fra SeldeRen";
			// 
			// lblServerUriCaption
			// 
			this.lblServerUriCaption.AutoSize = true;
			this.lblServerUriCaption.Location = new System.Drawing.Point(309, 24);
			this.lblServerUriCaption.Name = "lblServerUriCaption";
			this.lblServerUriCaption.Size = new System.Drawing.Size(44, 13);
			this.lblServerUriCaption.TabIndex = 15;
			this.lblServerUriCaption.Text = "Server :";
			// 
			// lblServerUri
			// 
			this.lblServerUri.AutoSize = true;
			this.lblServerUri.Location = new System.Drawing.Point(353, 24);
			this.lblServerUri.Name = "lblServerUri";
			this.lblServerUri.Size = new System.Drawing.Size(0, 13);
			this.lblServerUri.TabIndex = 14;
			// 
			// Label8
			// 
			this.Label8.AutoSize = true;
			this.Label8.Location = new System.Drawing.Point(40, 48);
			this.Label8.Name = "Label8";
			this.Label8.Size = new System.Drawing.Size(33, 13);
			this.Label8.TabIndex = 13;
			this.Label8.Text = "Hvert";
			// 
			// Label7
			// 
			this.Label7.AutoSize = true;
			this.Label7.ForeColor = System.Drawing.Color.Red;
			this.Label7.Location = new System.Drawing.Point(16, 88);
			this.Label7.Name = "Label7";
			this.Label7.Size = new System.Drawing.Size(355, 13);
			this.Label7.TabIndex = 12;
			this.Label7.Text = "TIP: Bemærk venligst, at der ikke udveksles data mellem kl. 01:00 - 05:00";
			// 
			// Label3
			// 
			this.Label3.AutoSize = true;
			this.Label3.Location = new System.Drawing.Point(16, 24);
			this.Label3.Name = "Label3";
			this.Label3.Size = new System.Drawing.Size(237, 13);
			this.Label3.TabIndex = 11;
			this.Label3.Text = "Her kan du angive hvor ofte data skal udveksles";
			// 
			// Label4
			// 
			this.Label4.AutoSize = true;
			this.Label4.Location = new System.Drawing.Point(144, 48);
			this.Label4.Name = "Label4";
			this.Label4.Size = new System.Drawing.Size(42, 13);
			this.Label4.TabIndex = 2;
			this.Label4.Text = "sekund";
			// 
			// numInterval
			// 
			this.numInterval.Increment = new System.Decimal(new int[] {
																		  60,
																		  0,
																		  0,
																		  0});
			this.numInterval.Location = new System.Drawing.Point(76, 46);
			this.numInterval.Maximum = new System.Decimal(new int[] {
																		3600,
																		0,
																		0,
																		0});
			this.numInterval.Minimum = new System.Decimal(new int[] {
																		60,
																		0,
																		0,
																		0});
			this.numInterval.Name = "numInterval";
			this.numInterval.Size = new System.Drawing.Size(64, 20);
			this.numInterval.TabIndex = 10;
			this.ToolTip1.SetToolTip(this.numInterval, "60 = 1 minut\r\n180 = 3 minutter\r\n300 = 5 minutter\r\n600 = 10 minutter\r\n900 = 15 mi" +
				"nutter\r\n1800 = 30 minutter\r\n3600 = 60 minutter");
			this.numInterval.Value = new System.Decimal(new int[] {
																	  60,
																	  0,
																	  0,
																	  0});
			this.numInterval.LostFocus += new System.EventHandler(this.numInterval_LostFocus);
			// 
			// llblGemGlobalConfig
			// 
			this.llblGemGlobalConfig.Image = ((System.Drawing.Image)(resources.GetObject("llblGemGlobalConfig.Image")));
			this.llblGemGlobalConfig.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.llblGemGlobalConfig.Location = new System.Drawing.Point(16, 8);
			this.llblGemGlobalConfig.Name = "llblGemGlobalConfig";
			this.llblGemGlobalConfig.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.llblGemGlobalConfig.Size = new System.Drawing.Size(104, 16);
			this.llblGemGlobalConfig.TabIndex = 8;
			this.llblGemGlobalConfig.TabStop = true;
			this.llblGemGlobalConfig.Text = "Gem ændringer";
			this.ToolTip1.SetToolTip(this.llblGemGlobalConfig, "Klik her for at gemme dine ændringer");
			this.llblGemGlobalConfig.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llblGemGlobalConfig_LinkClicked);
			// 
			// TabPage3
			// 
			this.TabPage3.Controls.Add(this.Label10);
			this.TabPage3.Controls.Add(this.llblVedligeholdUdvekslinger);
			this.TabPage3.Controls.Add(this.llblTestBruger);
			this.TabPage3.Controls.Add(this.dgUsers);
			this.TabPage3.Controls.Add(this.llblGemBrugere);
			this.TabPage3.Location = new System.Drawing.Point(4, 22);
			this.TabPage3.Name = "TabPage3";
			this.TabPage3.Size = new System.Drawing.Size(664, 326);
			this.TabPage3.TabIndex = 2;
			this.TabPage3.Text = "Brugerhåndtering";
			// 
			// Label10
			// 
			this.Label10.AutoSize = true;
			this.Label10.ForeColor = System.Drawing.Color.Red;
			this.Label10.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.Label10.Location = new System.Drawing.Point(16, 304);
			this.Label10.Name = "Label10";
			this.Label10.Size = new System.Drawing.Size(401, 13);
			this.Label10.TabIndex = 18;
			this.Label10.Text = "TIP: Du kan deaktivere udvekslinger for en given bruger ved at sætte feltet Aktiv" +
				"=0";
			// 
			// llblVedligeholdUdvekslinger
			// 
			this.llblVedligeholdUdvekslinger.Image = ((System.Drawing.Image)(resources.GetObject("llblVedligeholdUdvekslinger.Image")));
			this.llblVedligeholdUdvekslinger.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.llblVedligeholdUdvekslinger.Location = new System.Drawing.Point(336, 8);
			this.llblVedligeholdUdvekslinger.Name = "llblVedligeholdUdvekslinger";
			this.llblVedligeholdUdvekslinger.Size = new System.Drawing.Size(256, 16);
			this.llblVedligeholdUdvekslinger.TabIndex = 17;
			this.llblVedligeholdUdvekslinger.TabStop = true;
			this.llblVedligeholdUdvekslinger.Text = "Vedligehold udvekslinger for den valgte bruger";
			this.llblVedligeholdUdvekslinger.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llblVedligeholdUdvekslinger_LinkClicked);
			// 
			// llblTestBruger
			// 
			this.llblTestBruger.Image = ((System.Drawing.Image)(resources.GetObject("llblTestBruger.Image")));
			this.llblTestBruger.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.llblTestBruger.Location = new System.Drawing.Point(152, 8);
			this.llblTestBruger.Name = "llblTestBruger";
			this.llblTestBruger.Size = new System.Drawing.Size(136, 16);
			this.llblTestBruger.TabIndex = 16;
			this.llblTestBruger.TabStop = true;
			this.llblTestBruger.Text = "Test den valgte bruger";
			this.llblTestBruger.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llblTestBruger_LinkClicked);
			// 
			// dgUsers
			// 
			this.dgUsers.CaptionText = "Oprettede brugere";
			this.dgUsers.DataMember = "";
			this.dgUsers.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dgUsers.Location = new System.Drawing.Point(16, 32);
			this.dgUsers.Name = "dgUsers";
			this.dgUsers.Size = new System.Drawing.Size(632, 264);
			this.dgUsers.TabIndex = 15;
			// 
			// llblGemBrugere
			// 
			this.llblGemBrugere.Image = ((System.Drawing.Image)(resources.GetObject("llblGemBrugere.Image")));
			this.llblGemBrugere.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.llblGemBrugere.Location = new System.Drawing.Point(16, 8);
			this.llblGemBrugere.Name = "llblGemBrugere";
			this.llblGemBrugere.Size = new System.Drawing.Size(104, 16);
			this.llblGemBrugere.TabIndex = 14;
			this.llblGemBrugere.TabStop = true;
			this.llblGemBrugere.Text = "Gem ændringer";
			this.ToolTip1.SetToolTip(this.llblGemBrugere, "Klik her for at gemme dine ændringer");
			this.llblGemBrugere.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llblGemBrugere_LinkClicked);
			// 
			// TabPage4
			// 
			this.TabPage4.Controls.Add(this.llblVælgLokalLog);
			this.TabPage4.Controls.Add(this.llblOpdaterLokallog);
			this.TabPage4.Controls.Add(this.dgLog);
			this.TabPage4.Location = new System.Drawing.Point(4, 22);
			this.TabPage4.Name = "TabPage4";
			this.TabPage4.Size = new System.Drawing.Size(664, 326);
			this.TabPage4.TabIndex = 3;
			this.TabPage4.Text = "Lokallog";
			// 
			// llblVælgLokalLog
			// 
			this.llblVælgLokalLog.Image = ((System.Drawing.Image)(resources.GetObject("llblVælgLokalLog.Image")));
			this.llblVælgLokalLog.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.llblVælgLokalLog.Location = new System.Drawing.Point(120, 8);
			this.llblVælgLokalLog.Name = "llblVælgLokalLog";
			this.llblVælgLokalLog.Size = new System.Drawing.Size(112, 16);
			this.llblVælgLokalLog.TabIndex = 16;
			this.llblVælgLokalLog.TabStop = true;
			this.llblVælgLokalLog.Text = "Vælg anden logfil";
			this.ToolTip1.SetToolTip(this.llblVælgLokalLog, "Klik her for at vælge den logfil du ønsker at se");
			this.llblVælgLokalLog.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llblVælgLokalLog_LinkClicked);
			// 
			// llblOpdaterLokallog
			// 
			this.llblOpdaterLokallog.Image = ((System.Drawing.Image)(resources.GetObject("llblOpdaterLokallog.Image")));
			this.llblOpdaterLokallog.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.llblOpdaterLokallog.Location = new System.Drawing.Point(16, 8);
			this.llblOpdaterLokallog.Name = "llblOpdaterLokallog";
			this.llblOpdaterLokallog.Size = new System.Drawing.Size(64, 16);
			this.llblOpdaterLokallog.TabIndex = 17;
			this.llblOpdaterLokallog.TabStop = true;
			this.llblOpdaterLokallog.Text = "Opdater";
			this.ToolTip1.SetToolTip(this.llblOpdaterLokallog, "Klik her for at opdatere data");
			this.llblOpdaterLokallog.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llblOpdaterLokallog_LinkClicked);
			// 
			// dgLog
			// 
			this.dgLog.CaptionText = "Indhold";
			this.dgLog.DataMember = "";
			this.dgLog.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dgLog.Location = new System.Drawing.Point(16, 32);
			this.dgLog.Name = "dgLog";
			this.dgLog.ReadOnly = true;
			this.dgLog.Size = new System.Drawing.Size(632, 280);
			this.dgLog.TabIndex = 18;
			// 
			// TabPage5
			// 
			this.TabPage5.Controls.Add(this.llblOpdaterApplicationlog);
			this.TabPage5.Controls.Add(this.dgApplicationLog);
			this.TabPage5.Location = new System.Drawing.Point(4, 22);
			this.TabPage5.Name = "TabPage5";
			this.TabPage5.Size = new System.Drawing.Size(664, 326);
			this.TabPage5.TabIndex = 4;
			this.TabPage5.Text = "Programlog";
			// 
			// llblOpdaterApplicationlog
			// 
			this.llblOpdaterApplicationlog.Image = ((System.Drawing.Image)(resources.GetObject("llblOpdaterApplicationlog.Image")));
			this.llblOpdaterApplicationlog.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.llblOpdaterApplicationlog.Location = new System.Drawing.Point(16, 8);
			this.llblOpdaterApplicationlog.Name = "llblOpdaterApplicationlog";
			this.llblOpdaterApplicationlog.Size = new System.Drawing.Size(64, 16);
			this.llblOpdaterApplicationlog.TabIndex = 19;
			this.llblOpdaterApplicationlog.TabStop = true;
			this.llblOpdaterApplicationlog.Text = "Opdater";
			this.ToolTip1.SetToolTip(this.llblOpdaterApplicationlog, "Klik her for at opdatere data");
			this.llblOpdaterApplicationlog.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llblOpdaterApplicationlog_LinkClicked);
			// 
			// dgApplicationLog
			// 
			this.dgApplicationLog.CaptionText = "Indhold";
			this.dgApplicationLog.DataMember = "";
			this.dgApplicationLog.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dgApplicationLog.Location = new System.Drawing.Point(16, 32);
			this.dgApplicationLog.Name = "dgApplicationLog";
			this.dgApplicationLog.Size = new System.Drawing.Size(632, 280);
			this.dgApplicationLog.TabIndex = 20;
			// 
			// TabPage6
			// 
			this.TabPage6.Controls.Add(this.RichTextBox1);
			this.TabPage6.Location = new System.Drawing.Point(4, 22);
			this.TabPage6.Name = "TabPage6";
			this.TabPage6.Size = new System.Drawing.Size(664, 326);
			this.TabPage6.TabIndex = 5;
			this.TabPage6.Text = "Kom godt igang med NordvareSmartClient";
			// 
			// RichTextBox1
			// 
			this.RichTextBox1.Location = new System.Drawing.Point(16, 16);
			this.RichTextBox1.Name = "RichTextBox1";
			this.RichTextBox1.ReadOnly = true;
			this.RichTextBox1.Size = new System.Drawing.Size(632, 288);
			this.RichTextBox1.TabIndex = 0;
			this.RichTextBox1.Text = resources.GetString("RichTextBox1.Text");
			// 
			// Timer1
			// 
			this.Timer1.Interval = 500;
			this.Timer1.Tick += new System.EventHandler(this.Timer1_Tick);
			// 
			// NotifyIcon1
			// 
			this.NotifyIcon1.ContextMenu = this.ContextMenu1;
			this.NotifyIcon1.Text = "NotifyIcon1";
			this.NotifyIcon1.Visible = true;
			this.NotifyIcon1.DoubleClick += new System.EventHandler(this.NotifyIcon1_DoubleClick);
			// 
			// ContextMenu1
			// 
			this.ContextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this.menuitemVis,
																						  this.MenuItem3,
																						  this.menuItemAfslut});
			// 
			// menuitemVis
			// 
			this.menuitemVis.DefaultItem = true;
			this.menuitemVis.Index = 0;
			this.menuitemVis.Text = "Vis";
			this.menuitemVis.Click += new System.EventHandler(this.menuitemVis_Click);
			// 
			// MenuItem3
			// 
			this.MenuItem3.Index = 1;
			this.MenuItem3.Text = "-";
			// 
			// menuItemAfslut
			// 
			this.menuItemAfslut.Index = 2;
			this.menuItemAfslut.Text = "Afslut";
			this.menuItemAfslut.Click += new System.EventHandler(this.menuItemAfslut_Click);
			// 
			// OpenFileDialog1
			// 
			this.OpenFileDialog1.DefaultExt = "*.xml";
			this.OpenFileDialog1.Filter = "Logfiler (*.xml)|*.xml";
			this.OpenFileDialog1.Title = "Vælg logfil";
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(688, 372);
			this.Controls.Add(this.TabControl1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "Form1";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "obdaTecSmartClient";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
			this.Closed += new System.EventHandler(this.Form1_Closed);
			this.Load += new System.EventHandler(this.Form1_Load);
			this.Resize += new System.EventHandler(this.Form1_Resize);
			this.TabControl1.ResumeLayout(false);
			this.TabPage1.ResumeLayout(false);
			this.GroupBox5.ResumeLayout(false);
			this.GroupBox2.ResumeLayout(false);
			this.GroupBox2.PerformLayout();
			this.GroupBox1.ResumeLayout(false);
			this.GroupBox1.PerformLayout();
			this.TabPage2.ResumeLayout(false);
			this.GroupBox4.ResumeLayout(false);
			this.GroupBox4.PerformLayout();
			this.GroupBox3.ResumeLayout(false);
			this.GroupBox3.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numInterval)).EndInit();
			this.TabPage3.ResumeLayout(false);
			this.TabPage3.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgUsers)).EndInit();
			this.TabPage4.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dgLog)).EndInit();
			this.TabPage5.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dgApplicationLog)).EndInit();
			this.TabPage6.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// Undersøger om afsendelse af fil pågår. Hvis det er tilfældet afsluttes applikationen
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
		private void Form1_Load(object sender, System.EventArgs e)
		{
			string machineName;
			DataGridTableStyle ts;
			// This runs before the single-instance check. If the shared web-exchange code reports
			// a send in progress, the controller ends at once with exit code 0; Timer1_Tick
			// repeats this check on every tick.
			if(LPSmartClientWebservice.UpdateInProgress())
			{
				// Der pågår en afsendelse, så applikationen skal afsluttes
				Environment.Exit(0);
				return;
			}

			// Test om programmet allerede er startet
			// Er programmet allerede startet, så afsluttes dette forsøg på at starte det
			_fMutex = new System.Threading.Mutex(false, Constants.CN_CONTR_MUTEX_GUID);
			// WaitOne with a zero timeout tries to take the named mutex without waiting, and false
			// means another process already holds it. The winning instance keeps the mutex in
			// _fMutex while it runs.
			if(_fMutex.WaitOne(0,false) == false)
			{
				// Mutex kan ikke lykkes, så der findes allerede en kørende instans af konsol programmet
				_fMutex.Close();
				_fMutex = null;
				Environment.Exit(0);
				return;
			}


			this.Text = "obdaTecSmartClientController v" + Constants.GetVersion();
			// The tray tooltip mirrors the window caption, including the version.
			NotifyIcon1.Text =this.Text;

			// This default is what Timer1_Tick compares the offline message against, so any
			// different message on the first tick shows a balloon.
			lblNedetid.Text = "Der er i øjeblikket ingen driftsforstyrrelser";

			// Undersøg om maskinnavn findes i registry
			// Hvis den findes benyt denne til at oprette forbindelse til servicen
			try
			{
				// GetSetting reads from the Visual Basic settings area of the current user's
				// registry. The empty default means the local machine.
				machineName = Microsoft.VisualBasic.Interaction.GetSetting(Constants.CN_CONTR_APPNAME, Constants.CN_CONTR_REGSECTION, "Machinename", "");
				tbxMachinename.Text = machineName;
			}
			catch(Exception)
			{
				// An empty name makes GetServiceController fall back to '.', the local machine.
				tbxMachinename.Text = "";
			}

			// Tabelformat for website udvekslingslog
			ts = new DataGridTableStyle();
			ts.MappingName = CN_MAPPINGNAME_LOG;
			dgLog.TableStyles.Add(ts);
			
			// Tabelformat for brugere
			ts = new DataGridTableStyle();
			ts.MappingName = CN_MAPPINGNAME_USERS;
			dgUsers.TableStyles.Add(ts);
			
			// Tabelformat for applikationslog
			ts = new DataGridTableStyle();
			ts.MappingName = CN_MAPPINGNAME_APP;
			dgApplicationLog.TableStyles.Add(ts);

			// Indlæs Icons som skal indikere servicens status
			InitIcons();

			// No connection is made here. The first tick finds _fSvcController null and calls
			// GetServiceController with pShowException false, so connection errors at startup show
			// no dialog.
			Timer1.Interval = Constants.CN_CONTR_TIMERINTERVAL_NORMAL_MS;
			Timer1.Start();

		}

        /// <summary>
        /// Spørger hvis der lukkes formen. Formen skjules i stedet hvis svaret er 'Nej'
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
		private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Answering No cancels the close and minimizes the form, which Form1_Resize turns into
			// hiding it in the tray. Answering Yes lets Form1_Closed release the controller.
			if(MessageBox.Show("Er du sikker på du vil afslutte programmet? Hvis du svarer Nej vil programmet blive minimeret til processlinien", "Afslut program", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No)
			{
				// Der ønskes åbn ikke lukket, så formen skjules i stedet
				e.Cancel = true;
				WindowState = FormWindowState.Minimized;
				return;
			}
			// Formen skal lukkes, og applikationen skal afslutte servicecontrolleren i Closed-event
			e.Cancel = false;
		}

        /// <summary>
        /// Lukker servicencontrolleren
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
		private void Form1_Closed(object sender, System.EventArgs e)
		{
			// The timer is stopped first so that no tick uses the controller after it is closed.
			Timer1.Stop();

			if(_fSvcController != null)
			{
				//Always close the ServiceController object when it is finished.
				_fSvcController.Close();
			}
		}

		/// <summary>
		/// Viser fejlmeddelelse
		/// </summary>
		private void ShowError(string pMessage)
		{
			MessageBox.Show(pMessage, "FejlMeddelelse", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// Viser information
		/// </summary>
		private void ShowMessage(string pMessage)
		{
			MessageBox.Show(pMessage, "Meddelelse", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}		

        /// <summary>
        /// Gør ændringerne permanente, så servicen benytter de nye indstillingsdata.
        /// </summary>
		private void GemÆndringer(bool pShowError)
		{
			// Gem maskinnavnet der benyttes ved kald z service
			try
			{
				// The machine name is saved even when no configuration is loaded, so the next
				// start reconnects to the same machine.
				Microsoft.VisualBasic.Interaction.SaveSetting(Constants.CN_CONTR_APPNAME, Constants.CN_CONTR_REGSECTION, "Machinename", tbxMachinename.Text);
			}
			catch(Exception ex)
			{
				// pShowError only controls whether a dialog appears; both link handlers pass true.
				if(pShowError)
				{
					ShowError(ex.Message);
				}
			}

			// Ændringer i konfigurationen gemmes i xml-filen
			// Det giver også servicen besked om at noget har ændret sig,
			// så service vil hente den nye konfigurationsinformation som
			// den skal arbejde med
			try
			{
				if(_fConfig != null)
				{
					_fConfig.GemKonfiguration();
				}
				// Recording the new write time keeps Timer1_Tick from taking this save for an
				// outside change and dropping the connection.
				_fConfigFileDateTime = File.GetLastWriteTime(_fConfig.ConfigFilnavn);
			}
			catch(Exception ex)
			{
				if(pShowError)
				{
					ShowError(ex.Message);
				}
			}
		}

        #region Event, der benyttes i forbindelse med statusbjælken (ProcessLine information)

        /// <summary>
        /// Handler for processline information
        /// Afslutter applikationen
        /// </summary>
		private void menuItemAfslut_Click(object sender, System.EventArgs e)
		{
			AppExit();
		}

        /// <summary>
        /// Lukker servicencontrolleren og afslutter applikationen
        /// </summary>
		private void AppExit()
		{
			// The finally block makes Application.Exit run even if closing the controller throws.
			try
			{
				// Stop Timer
				Timer1.Stop();
				// Stop service controllerne
				if(_fSvcController != null)
				{
					// Lukker servicecontrolleren
					_fSvcController.Close();
				}
			}
			finally
			{
				// Afslut applikationen
				Application.Exit();
			}
		}
        #endregion
     
        /// <summary>
        /// Henter serviceControlleren
        /// Indlæser også servicens configurationsinformation (i _fConfig)
        /// </summary>
        /// <param name="pShowException">Hvis True vises evt. fejlmeddelelser med opstående undtagelser</param>
        /// <param name="pMachineName">Navnet på die maskine servicen evt. kører på</param>
		private void GetServiceController(bool pShowException, string pMachineName)
		{
			// Sæt af opdatere formens data undervejs i denne metode..
			_fConfig = null;
			ServiceControllerStatus svcStatus;

			// Working with ServiceController-variables. Make sure variable is Close'ed (If necessary) 
			// before assigning to it!!
			if(_fSvcController != null)
			{
				_fSvcController.Close();
			}

			// default value
			_fSvcController = null;

			try
			{
				// Etabler forbindelse til servicen
				// Hvis servicen ikke kører en exception
				if(pMachineName.Trim() == "")
				{
					// '.' is the ServiceController notation for the local computer.
					pMachineName = ".";
				}

				// Forbindelsen oprettes
				_fSvcController = new System.ServiceProcess.ServiceController("obdaTecSmartClientSvc", pMachineName);
				// tvinger forbindelsen
				svcStatus = _fSvcController.Status;
				
				// vis at service er installeret
				// afslut med at hente configurationsinformation til databinding (opdatering af form)
				_fConfig = new LPSmartClientConfigBase(_fSvcController.MachineName, true);
				// The configuration is built for the controller's MachineName, so a remote machine
				// name loads that machine's configuration. The file time becomes the baseline that
				// Timer1_Tick compares against.
				_fConfigFileDateTime = File.GetLastWriteTime(_fConfig.ConfigFilnavn);
			}
			catch(Exception ex)
			{
				// Ingen forbindelse til serveren
				_fConfig = null;
				// After any failure, including reading Status from a missing service, both
				// controller and configuration end up null. The next tick reads that as not
				// installed and retries.
				if(_fSvcController != null)
				{
					_fSvcController.Close();
				}
				_fSvcController = null;
				if(pShowException)
				{
					ShowError(ex.Message);
				}
			}
			finally
			{
				// opdater formens indhold
				DatabindAndConfigureUi();
			}

		}

		#region Event handlers, Control events                
        
        /// <summary>
        /// Henter servicControlleren og serviceConfigurationen
        /// </summary>
		private void btnTilslut_Click(object sender, System.EventArgs e)
		{
			// The timer is stopped so that no tick reconnects while this explicit connect runs,
			// for example while an error dialog is pumping messages.
			Timer1.Stop();
			btnTilslut.Enabled = false;
			// Start and Stop stay disabled until a later tick sets them from the actual service
			// status.
			btnStart.Enabled = false;
			btnStop.Enabled = false;
			lblServiceStatus.Text = "Undersøger status ...";
			try
			{
				// Hent ServiceController, true indikerer at der evt. skal vises evt 
				// fejlmeddelse med evt. exception information
				GetServiceController(true, tbxMachinename.Text);
			}
			catch(Exception ex)
			{
				ShowError(ex.Message);
			}
			finally
			{
				btnTilslut.Enabled = true;
				// The timer is restarted whether or not the connection succeeded.
				Timer1.Start();
			}

		}
        
        /// <summary>
        /// Starter servicen
        /// </summary>
		private void btnStart_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Start only requests the start. Later ticks pick up StartPending and Running, and
				// a null controller ends in the catch as an error dialog.
				_fSvcController.Start();
			}
			catch(Exception ex)
			{
				ShowError(ex.Message);
			}
		}
        
        /// <summary>
        /// Stopper servicen
        /// </summary>
		private void btnStop_Click(object sender, System.EventArgs e)
		{
			try
			{
				// As with Start, the stop is only requested, and ticks report StopPending and
				// Stopped.
				_fSvcController.Stop();
			}
			catch(Exception ex)
			{
				ShowError(ex.Message);
			}
		}
        
        /// <summary>
        /// Gemmer ændringerne i konfigurationen
        /// </summary>
		private void llblGemGlobalConfig_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Saves everything, machine name and the whole configuration, not only the fields on
			// this tab.
			GemÆndringer(true);
		}
        
        /// <summary>
        /// Se llblGemGlobalConfig_LinkClicked
        /// </summary>
		private void llblGemBrugere_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// The same save as the configuration tab, so user grid edits and global settings are
			// written together.
			GemÆndringer(true);
		}

		#endregion

        #region TabPage4 handlers, lokalt logfil

        /// <summary>
        /// Loader en anden logfil
        /// </summary>
		private void llblVælgLokalLog_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				// The dialog starts in the service's log folder, and a null _fConfig throws here
				// and ends in the catch.
				OpenFileDialog1.InitialDirectory = _fConfig.LogFilSti;
				if(OpenFileDialog1.ShowDialog() ==  DialogResult.OK)
				{
					this.Cursor = Cursors.WaitCursor;
					
					// The chosen file replaces the grid source. A missing file gives an empty
					// table, and a read error shows its own dialog inside GetLogfileAsDatatable.
					dgLog.DataSource = GetLogfileAsDatatable(OpenFileDialog1.FileName);
					dgLog.CaptionText = System.IO.Path.GetFileName(OpenFileDialog1.FileName);
				
					AutoSizeDataGrid(dgLog, CN_MAPPINGNAME_LOG);						
				}				
			}
			catch(Exception ex)
			{
				ShowError(ex.Message);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}
        
        /// <summary>
        /// Opdatere dgLog med servicens logfil
        /// </summary>
		private void llblOpdaterLokallog_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// This handler has no catch, so an exception leaves it after the finally block
			// restores the cursor.
			this.Cursor = Cursors.WaitCursor;
			try
			{
				string sLogFilename;
				// The same path that DatabindAndConfigureUi loads: the configured log folder
				// joined with the current log file name from LPSmartClientConfigBase.
				sLogFilename = System.IO.Path.Combine(_fConfig.LogFilSti, LPSmartClientConfigBase.GetCurrentLogfilename());
				dgLog.DataSource = GetLogfileAsDatatable(sLogFilename);
				dgLog.CaptionText = System.IO.Path.GetFileName(sLogFilename);
				
				AutoSizeDataGrid(dgLog, CN_MAPPINGNAME_LOG);						
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}

		}
        
        /// <summary>
        /// Funktionen læser en logfil og returnerer de registrerede records i en DataTable
        /// </summary>
		private dalvoNor.WebUdveksling.KlientLogDst.LogDataTable GetLogfileAsDatatable(string pFilename)
		{
			dalvoNor.WebUdveksling.KlientLogDst ds;

			// A fresh typed dataset on every call, so the returned Log table is empty when the
			// file does not exist.
			ds = new dalvoNor.WebUdveksling.KlientLogDst();
			if(File.Exists(pFilename))
			{
				try
				{
					ds.ReadXml(pFilename);
					// A DataGrid bound to a DataTable shows its DefaultView, so this sort puts the
					// newest Tid first.
					ds.Log.DefaultView.Sort = "Tid DESC";
				}
				catch(Exception ex)
				{
					// After a read error the table is still returned to the caller.
					ShowError(ex.Message);
				}
			}
			return ds.Log;			
		}
		#endregion

        #region TabPage5 handlers, application log

        /// <summary>
        ///  Opdaterer dgApplicationLog med seneste eventlog post fra EventLog
        /// </summary>
		private void llblOpdaterApplicationlog_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Both guards make the click do nothing until DatabindAndConfigureUi has loaded a
			// configuration and created _fAppLog.
			if(_fConfig != null)
			{
				if(_fAppLog != null)
				{
					// The link is disabled during the refresh so repeated clicks do nothing until
					// it finishes.
					llblOpdaterApplicationlog.Enabled = false;
					try
					{
						// The grid stays bound to _fAppLog.Data.EventLog; only a repaint is forced
						// after refreshing.
						_fAppLog.RefreshDataSet();
					
						// Force DataGrid-update (autorefresh does not always work properly)
						dgApplicationLog.Refresh();
					}
					finally
					{
						llblOpdaterApplicationlog.Enabled = true;
					}
				}
			}

		}

		#endregion

        #region Formens event (Minimering og maksimering)

        /// <summary>
        /// Formen skjules hvis status minimerer vinduet
        /// </summary>
		private void Form1_Resize(object sender, System.EventArgs e)
		{
			// This handles both the title-bar minimize and the No answer in Form1_Closing.
			if(WindowState ==  FormWindowState.Minimized)
			{
				//The form is minimized
				SkjulForm();
			}
		}
		
        /// <summary>
        /// Skjuler formen, så den kun er synlig i systemområdet
        /// </summary>
		private void SkjulForm()
		{
			// The timer is stopped and restarted around the interval change so the minimized
			// interval counts from a fresh start.
			Timer1.Stop();
			try
			{
				Timer1.Interval = Constants.CN_CONTR_TIMERINTERVAL_MINIMIZED_MS;
				// Leaving the taskbar keeps only the tray icon. WindowState stays Minimized, which
				// DoTheBalloon, BalloonClicked and the restore handlers test.
				ShowInTaskbar = false;
			}
			finally
			{
				Timer1.Start();
			}
		}
        
        /// <summary>
        /// Dobbeltklik på NotifyIcon gør at formen gengives
        /// </summary>
		private void NotifyIcon1_DoubleClick(object sender, System.EventArgs e)
		{
			// Only a minimized form is restored; a double-click while it is visible does nothing.
			if(WindowState ==  FormWindowState.Minimized)
			{
				// Formen er minimeret, så den skal vises
				VisForm();
			}
		}
        
        /// <summary>
        /// Handler til menuitemVis, gør formen synlig
        /// </summary>
		private void menuitemVis_Click(object sender, System.EventArgs e)
		{
			if(WindowState ==  FormWindowState.Minimized)
			{
				// Formen er minimeret, så den skal vises
				VisForm();
			}
		}
        
        /// <summary>
        /// Gør formen synlig
        /// </summary>
		private void VisForm()
		{
			Timer1.Stop();
			try
			{
				// The normal interval is restored before the form shows again.
				Timer1.Interval = Constants.CN_CONTR_TIMERINTERVAL_NORMAL_MS;
				ShowInTaskbar = true;
				// Any Resize this raises is ignored, because Form1_Resize reacts only to
				// Minimized.
				WindowState = FormWindowState.Normal;
			}
			finally
			{
				Timer1.Start();
			}
		}
		#endregion

        #region Udveksling

        /// <summary>
        /// Undersøger om den valgte brugers (tabellen i afsnit TabPage3):
        /// adgangsrettigheder er ok
        /// </summary>
        /// <remarks>
        /// Adgang er ok hvis der kan etableres forbindelse til html-siden
        /// </remarks>
		private void llblTestBruger_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// _fBindingManagerBase is set only when a configuration is bound, and tab 3 is
			// disabled otherwise.
			if(_fBindingManagerBase.Count == 0)
			{
				ShowError("Der er ikke valgt en bruger");
			}
			else
			{
				if(_fConfig != null)
				{
					// Current is a DataRowView over the Profilnavn-sorted DefaultView, and its Row
					// is the typed ConfigRow of the selected user.
					WebUdveksling.KlientDst.ConfigRow cfgRow = (WebUdveksling.KlientDst.ConfigRow) ((DataRowView) _fBindingManagerBase.Current).Row;
					LPSmartClientWebservice ws;

					ws = new LPSmartClientWebservice(_fConfig.GlobalConfig, cfgRow);
					try
					{
						// The test passes when Authorize and then Unauthorize both succeed. An
						// exception from either one is reported with its message.
						ws.Authorize();
						ws.Unauthorize();
						ShowMessage("Testen forløb uden fejl");
					}
					catch(Exception ex)
					{
						ShowError("Der opstod en fejl under testen: " + ex.Message);
					}
				}
			}
		}

        /// <summary>
        /// Åbner vedligeholdelsessiden i browseren
        /// </summary>
		private void llblVedligeholdUdvekslinger_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			if(_fBindingManagerBase.Count == 0)
			{
				ShowError("Der er ikke valgt en bruger");
			}
			else
			{
				if(_fConfig != null)
				{
					WebUdveksling.KlientDst.ConfigRow cfgRow = (WebUdveksling.KlientDst.ConfigRow) ((DataRowView) _fBindingManagerBase.Current).Row;
					string sUri;

					// A non-empty SetupUri in the configuration replaces the built-in maintenance
					// page.
					if(_fConfig.GlobalConfig.SetupUri != "")
					{
						sUri = _fConfig.GlobalConfig.SetupUri;
					}
					else
					{
						sUri = "https://www.nordvare-partner.example/elpcweb2g/Udvekslinger/UdvekslingSetup.aspx";
					}

					// Placeholders for user id and password are appended as a query string.
					sUri += "?ui={0:g}&pw={1:g}";
					// The password is escaped with Uri.EscapeDataString and the user id is
					// formatted as it is. For example, id 42 and password 'a b' end in
					// ?ui=42&pw=a%20b.
					sUri = string.Format(sUri,cfgRow.Brugerid,Uri.EscapeDataString(cfgRow.Password));
					// On Windows Process.Start opens the URL in the default browser; a
					// Win32Exception hands it to xdg-open instead.
					try { System.Diagnostics.Process.Start(sUri); }
					catch(System.ComponentModel.Win32Exception) { System.Diagnostics.Process.Start("xdg-open", "\"" + sUri + "\""); } // Mono opens no URL itself
				}
			}
		}

		#endregion

        /// <summary>
        /// Skriver det ændrede interval ind i configurationsobjektet
        /// </summary>
		private void numInterval_LostFocus(object sender, System.EventArgs e)
		{
			// Writes the value straight into the configuration row as well as through the binding.
			// It reaches disk only when GemÆndringer saves.
			if(_fConfig != null)
			{
				// Skriver ændringer direkte ind i configurationsobjektet
				_fConfig.GlobalConfig.IntervalInSeconds = (int) numInterval.Value;
			}
		}    

		#region Databind and configuration


        /// <summary>
        /// Undersøger om servicen er installeret, og omkonfigurerer formen deraf
        /// </summary>
		private void DatabindAndConfigureUi()
		{
			// Fjern databindings fra kontrol
			numInterval.DataBindings.Clear();
			// Bindings are cleared before rebinding, because adding a second binding for the same
			// property throws and old bindings would still point at a discarded configuration.
			lblServerUri.DataBindings.Clear();
			tbxProxyserver.DataBindings.Clear();
			tbxProxyPort.DataBindings.Clear();
			tbxProxyBypassUriList.DataBindings.Clear();			
			tbxProxyUsername.DataBindings.Clear();			
			tbxProxyPassword.DataBindings.Clear();			

			// Reset BindingManagerBase
			_fBindingManagerBase = null;
            
			// Fjern datasources fra DataGrid
			dgUsers.DataSource = null;
			// Grids are emptied first so that a failed connection leaves no data from the previous
			// configuration.
			dgLog.DataSource = null;
			dgApplicationLog.DataSource = null;

			// Hvis servicen ikke er installeret, jvf. _fConfig er Nothing, så skal
			// knapper, tabpages, databindings osv. deaktiveres
			Boolean configAvailable;

			// The only test is whether a configuration exists. Tab 1 stays enabled so the user can
			// still change the machine name and reconnect.
			configAvailable = _fConfig != null;

			TabPage2.Enabled = configAvailable;
			TabPage3.Enabled = configAvailable;
			TabPage4.Enabled = configAvailable;
			TabPage5.Enabled = configAvailable;

			if(configAvailable)
			{
				// Values under 60 are raised before binding, because the NumericUpDown minimum is
				// 60 and its Value rejects anything outside its range.
				if(_fConfig.GlobalConfig.IntervalInSeconds < 60)
				{
					_fConfig.GlobalConfig.IntervalInSeconds = 60;
				}

				// Null proxy credentials become empty strings, so the text boxes bind to a string
				// rather than to DBNull.
				if(_fConfig.GlobalConfig.IsProxyUserNameNull())
				{
					_fConfig.GlobalConfig.ProxyUserName = "";
				}

				if(_fConfig.GlobalConfig.IsProxyPasswordNull())
				{
					_fConfig.GlobalConfig.ProxyPassword = "";
				}

				// Databind alle relevante felter og tabeller til kontrollerne
				numInterval.DataBindings.Add("Value", _fConfig.GlobalConfig, "InterValInSeconds");
				// Each binding names a column of the GlobalConfig row. Edits in these controls
				// change the in-memory row until GemÆndringer saves it.
				lblServerUri.DataBindings.Add("Text", _fConfig.GlobalConfig, "ServerUri");
				tbxProxyserver.DataBindings.Add("Text", _fConfig.GlobalConfig, "Proxy");
				tbxProxyPort.DataBindings.Add("Text", _fConfig.GlobalConfig, "ProxyPort");
				tbxProxyBypassUriList.DataBindings.Add("Text", _fConfig.GlobalConfig, "ProxyBypassUriList");			
				tbxProxyUsername.DataBindings.Add("Text", _fConfig.GlobalConfig, "ProxyUserName");			
				tbxProxyPassword.DataBindings.Add("Text", _fConfig.GlobalConfig, "ProxyPassword");

				
				// Tabellen benyttes til brugerhåndtering
				_fConfig.UserConfigs.DefaultView.Sort = "Profilnavn";
				// The grid shows the DefaultView, so users appear sorted by Profilnavn.
				dgUsers.DataSource = _fConfig.UserConfigs;

				// The binding manager uses the same source object as the grid, so Current follows
				// the selected row in the grid.
				_fBindingManagerBase = this.BindingContext[dgUsers.DataSource];
				AutoSizeDataGrid(dgUsers, CN_MAPPINGNAME_USERS);
				
				// Tabellen benyttes til at indikere aktiviteter på
				string sLogFilename;
				sLogFilename = System.IO.Path.Combine(_fConfig.LogFilSti, LPSmartClientConfigBase.GetCurrentLogfilename());
				dgLog.DataSource = GetLogfileAsDatatable(sLogFilename);
				dgLog.CaptionText = System.IO.Path.GetFileName(sLogFilename);
				AutoSizeDataGrid(dgLog, CN_MAPPINGNAME_LOG);

				// Tabellen benyttes til at indikere applikationslog
				// Vis rækker indeholdslende Applikationens navn
				_fAppLog = new ZalleVo.Logutilities.LPEventLogAsDataSet(_fConfig.ApplicationLog, false);
				_fAppLog.SourceFilter = "obdaTecSmartClientSvc";
				_fAppLog.RefreshDataSet();
				dgApplicationLog.DataSource = _fAppLog.Data.EventLog;
				AutoSizeDataGrid(dgApplicationLog, CN_MAPPINGNAME_APP);
			}			
		}

        /// <summary>
        /// Tilpasser kolonnebredderne i et DataGrid efter overskrifter og de synlige rækkers indhold
        /// </summary>
        /// <param name="dgData">DataGrid der skal tilpasses</param>
        /// <param name="sTablename">MappingName for DataGrid'ets tabelformat</param>
		public void AutoSizeDataGrid(System.Windows.Forms.DataGrid dgData, string sTablename)
		{
			DataTable dt;
			Graphics g = null;
			float extraWidth;
			SizeF size;

			if(dgData.DataSource == null)
			{
				return;
			}

			// Only DataSet sources (read through DataMember) and DataTable sources are sized. Any
			// other source leaves the widths unchanged.
			if(dgData.DataSource is DataSet)
			{
				dt = ((DataSet) dgData.DataSource).Tables[dgData.DataMember];
			}
			else if(dgData.DataSource is DataTable)
			{
				dt = (DataTable) dgData.DataSource;
			}
			else
			{
				return;
			}

			// An empty table leaves the columns at their default widths.
			if(dt.Rows.Count == 0)
			{
				return;
			}

			dgData.BeginInit();
			try
			{
				g = dgData.CreateGraphics();
				// The width of one 'M' is the padding added to every measured text.
				extraWidth = g.MeasureString("M", dgData.Font).Width;

				// Bredde efter kolonneoverskrifter, og datoformat for datokolonner
				foreach(DataColumn dc in dt.Columns)
				{
					// DateTime columns show day-month-year with seconds, for example 05-03-2021
					// 14:07:09.
					if(dc.DataType == typeof(DateTime))
					{
						((DataGridTextBoxColumn) dgData.TableStyles[0].GridColumnStyles[dc.Ordinal]).Format = "dd-MM-yyyy HH:mm:ss";
					}
					size = g.MeasureString(dgData.TableStyles[sTablename].GridColumnStyles[dc.Ordinal].HeaderText, dgData.Font);
					// The header sets each column's starting width. For example, a header 40 px
					// wide with an 'M' of 9 px gives 49 px.
					dgData.TableStyles[0].GridColumnStyles[dc.Ordinal].Width = (int) (size.Width + extraWidth);
				}

				// Udvid bredden efter indholdet i de synlige rækker
				for(int i = 0; i <= dgData.VisibleRowCount - 2; i++)
				{
					// Rows 0 to VisibleRowCount-2 are measured in the table's own row order, not
					// the sorted view. For example, 12 visible rows measure rows 0 to 10.
					foreach(DataColumn dc in dt.Columns)
					{
						DataRow dr = dt.Rows[i];
						size = g.MeasureString(dr[dc.Ordinal].ToString(), dgData.Font);
						DataGridColumnStyle columnStyle = dgData.TableStyles[0].GridColumnStyles[dc.Ordinal];
						// Max only widens, so a column is never narrower than its header width.
						columnStyle.Width = (int) Math.Max(size.Width + extraWidth, columnStyle.Width);
					}
				}
			}
			catch(Exception ex)
			{
				// The full exception text, including the stack trace, is shown.
				ShowError(ex.ToString());
			}
			finally
			{
				// EndInit and the disposal of the Graphics object run even after an error.
				dgData.EndInit();
				if(g != null)
				{
					g.Dispose();
				}
			}
		}
        #endregion

        #region Databinding af ikoner

        /// <summary>
        /// Indlæser ICONs der skal indikere forskellige status
        /// </summary>
		protected void InitIcons()
		{
			// Indlæs embedded Icons til systray viser
			_fIconNotInstalled = new Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("obdaTecSmartClient.NotInstalled.ico"));
			// Resource names are the assembly's default namespace plus the file name. A missing
			// resource gives a null stream and the Icon constructor fails inside Form1_Load.
			_fIconRunning = new Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("obdaTecSmartClient.Running.ico"));
			_fIconStopped = new Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("obdaTecSmartClient.Stopped.ico"));
			_fIconYellow = new System.Drawing.Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("obdaTecSmartClient.Yellow.ico"));
		}

        #endregion

        #region Timer og service status

        /// <summary>
        /// Hovedlogikken i applikationen
        /// Initieret af formens timer
        /// </summary>
		private void Timer1_Tick(object sender, System.EventArgs e)
		{
			// Stopped on entry and restarted in the finally block at the end, so a long tick or an
			// open dialog does not stack up further ticks.
			Timer1.Stop();
			string sDriftsforstyrrelse;

			if(_fConfig != null)
			{
				// A configuration file newer than the recorded time means something else changed
				// it. Dropping the controller sends the null branch below to reconnect and reload
				// in this same tick.
				if(System.IO.File.GetLastWriteTime(_fConfig.ConfigFilnavn) > _fConfigFileDateTime)
				{
					// Ny konfigurationsfil
					if(_fSvcController != null)
					{
						// Luk forbindelse til service, 
						// sådan at der forbindes til ny eller
						// udkoblet motor i Sub GetServiceController
						_fSvcController.Close();
						_fSvcController = null;
					}					
				}
			}

			// The same check as in Form1_Load, here shutting down through AppExit.
			if(LPSmartClientWebservice.UpdateInProgress())
			{
				// Der pågår en afsendelse, så applikationen skal afsluttes
				AppExit();
			}

			// Opdater lblNedetid med information om driftsforstyrrelser
			sDriftsforstyrrelse = LPSmartClientWebservice.GetOfflineMessage();
			// A balloon appears only when the text changes, for example from the startup default
			// to an outage message and back.
			if(sDriftsforstyrrelse != lblNedetid.Text)
			{
				lblNedetid.Text = sDriftsforstyrrelse;
				// Vis balloon melding
				DoTheBalloonMessage(sDriftsforstyrrelse);

			}

			try
			{                
				// With no controller, the buttons and icon show not installed before the quiet
				// reconnect attempt. GetServiceController also rebinds the UI whatever the result.
				if(_fSvcController == null)
				{
					// service ikke installeret
					btnStart.Enabled = false;
					btnStop.Enabled = false;
					lblServiceStatus.Text = "Service ikke installeret";
					NotifyIcon1.Icon = _fIconNotInstalled;

					// Hent ServiceController, false indikerer at der ingen evt 
					// fejlmeddelse med evt. exception information
					GetServiceController(false, tbxMachinename.Text);

					// Show balloon
					DoTheBalloon(0);
					// return still passes through finally, so the timer is restarted.
					return;
				}
				else
				{
					try
					{
						// Refresh discards the cached status; without it Status would keep
						// returning the value read earlier.
						_fSvcController.Refresh();
                            
						switch(_fSvcController.Status)
						{
							case System.ServiceProcess.ServiceControllerStatus.Running:
								// Stop is enabled only if the service accepts stop requests.
								btnStop.Enabled = _fSvcController.CanStop;
								btnStart.Enabled = false;
								lblServiceStatus.Text = "Service startet";
								NotifyIcon1.Icon = _fIconRunning;
								DoTheBalloon(_fSvcController.Status);
								break;
							case  System.ServiceProcess.ServiceControllerStatus.Stopped:
								btnStop.Enabled = false;
								btnStart.Enabled = true;
								lblServiceStatus.Text = "Service stoppet";
								NotifyIcon1.Icon = _fIconStopped;
								DoTheBalloon(_fSvcController.Status);
								break;
							case System.ServiceProcess.ServiceControllerStatus.StartPending:
								btnStop.Enabled = false;
								btnStart.Enabled = false;
								lblServiceStatus.Text = "Forsøger at starte service ...";
								NotifyIcon1.Icon = _fIconYellow;

								// Show balloon
								DoTheBalloon(_fSvcController.Status);
								break;
							case System.ServiceProcess.ServiceControllerStatus.StopPending:
								btnStop.Enabled = false;
								btnStart.Enabled = false;
								lblServiceStatus.Text = "Forsøger at stoppe service ...";
								NotifyIcon1.Icon = _fIconYellow;

								// Show balloon
								DoTheBalloon(_fSvcController.Status);
								break;
							default:
								btnStop.Enabled = false;
								btnStart.Enabled = false;
								// Other states, such as Paused, show the enum name.
								lblServiceStatus.Text = _fSvcController.Status.ToString();
								NotifyIcon1.Icon = _fIconYellow;
								// Show balloon
								DoTheBalloon(_fSvcController.Status);
								break;
						}
					}
					catch(Exception)
					{
                            
						// Tilstand ugyldighed i forbindelse med handling
						// pga. evt. registeret fejl ved servicestart (som f.eks.
						// manglende rettigheder til at læse registerdata for initielisering)
						_fSvcController.Close();
						// Any failure while reading status drops both controller and configuration
						// and rebinds, which disables tabs 2 to 5. The next tick retries through
						// the null branch.
						_fSvcController = null;
						_fConfig = null;
						btnStart.Enabled = false;
						btnStop.Enabled = false;
						lblServiceStatus.Text = "Service ikke installeret";
						NotifyIcon1.Icon = _fIconNotInstalled;
						DatabindAndConfigureUi();

						// Show balloon
						DoTheBalloon(0);
						return;
							
					}
				}
			}
			finally
			{
				Timer1.Start();
			}
		}

        /// <summary>
        /// Vis en normal BalloonMessage
        /// </summary>
        /// <remarks>
        /// Man benytter i stedet NotifyIcon1.ShowBalloonTip, men efter Microsoft KB artikel 320380
        /// ser det sådan ud:
        ///  http://support.microsoft.com/default.aspx?scid=kb;en-us;320380
        /// </remarks>
		private void DoTheBalloonMessage(string pMessage)
		{
			ZalleVo.Balloon.NotifyIconBalloon balloon;
			// Both clicking the balloon and its timeout call BalloonClicked, so a timeout also
			// restores a minimized form.
			balloon = ZalleVo.Balloon.HookBalloonEvents(NotifyIcon1);
			balloon.BallonClicked += new ZalleVo.Balloon.NotifyIconBalloon.BallonClickedEventHandler(BalloonClicked);
			balloon.BallonTimedOut += new ZalleVo.Balloon.NotifyIconBalloon.BallonTimedOutEventHandler(BalloonClicked);

			ZalleVo.Balloon.DisplayBalloon(NotifyIcon1, "obdaTecSmartClientController", pMessage, ZalleVo.Balloon.BalloonMessageTypes.Info);
		}

        /// <summary>
        /// Show balloon på NotifyIcon1 hvis formen er "skjult" (pga minimering) og 
        /// status er anderledes fra status ved simpel timertick
        /// </summary>
		private void DoTheBalloon(System.ServiceProcess.ServiceControllerStatus pServiceControllerStatus)
		{
			string sOld;
			string sNew;
			string sMessage;
			ZalleVo.Balloon.NotifyIconBalloon balloon;

			// Balloons appear only while minimized, but _fLastStatus is updated on every call. A
			// change seen while the form is visible is therefore never reported later.
			if(this.WindowState == FormWindowState.Minimized)
			{
				if(_fLastStatus != pServiceControllerStatus)
				{
					// 0 is not a ServiceControllerStatus member. Callers pass 0 for not installed,
					// and _fLastStatus starts at 0.
					if(_fLastStatus == 0)
					{
						sOld = "'Ikke installeret'";
					}
					else
					{
						sOld = "'" +_fLastStatus + "'";
					}

					if(pServiceControllerStatus == 0)
					{
						sNew = "'Ikke installeret'";
					}
					else
					{
						sNew = "'" + pServiceControllerStatus + "'";
					}

					// For example, moving from 0 to Running gives: Servicen har ændret status fra
					// 'Ikke installeret' til 'Running'.
					sMessage = string.Format("Servicen har ændret status fra {0} til {1}", sOld, sNew);

					balloon = ZalleVo.Balloon.HookBalloonEvents(NotifyIcon1);
					balloon.BallonClicked += new ZalleVo.Balloon.NotifyIconBalloon.BallonClickedEventHandler(BalloonClicked);
					balloon.BallonTimedOut += new ZalleVo.Balloon.NotifyIconBalloon.BallonTimedOutEventHandler(BalloonClicked);

					ZalleVo.Balloon.DisplayBalloon(NotifyIcon1, "obdaTecSmartClientController", sMessage, ZalleVo.Balloon.BalloonMessageTypes.Info);

				}
			}

			// Saved on every call, so each tick compares against the previous tick's status.
			_fLastStatus = pServiceControllerStatus;
		}

        /// <summary>
        /// Vis formen igen, så service status og drifts information vises igen
        /// </summary>
		private void BalloonClicked()
		{
			if(this.WindowState == FormWindowState.Minimized)
			{
				VisForm();
				// Opens on the Service tab, where status and offline information are shown.
				TabControl1.SelectedIndex = 0;
			}
		}
		#endregion

        /// <summary>
        /// Nulstiller pausen introduceret af serveren ved at slette offline filen
        /// </summary>
        private void btClearServerPause_Click(object sender, EventArgs e)
        {
            // A loaded configuration and a user selected in the users grid are required, because
            // the web service is built from that user's row.
            if (_fConfig == null || _fBindingManagerBase == null || _fBindingManagerBase.Count == 0)
            {
                ShowError("Der er ikke valgt en bruger");
                return;
            }
            WebUdveksling.KlientDst.ConfigRow cfgRow = (WebUdveksling.KlientDst.ConfigRow) ((DataRowView) _fBindingManagerBase.Current).Row;
            LPSmartClientWebservice ws = new LPSmartClientWebservice(_fConfig.GlobalConfig, cfgRow);
            try
            {
                // Start is enabled and Stop disabled during the delete, then swapped back in
                // finally whatever the result. The next tick overwrites both from the real service
                // status.
                btnStart.Enabled = true;
                btnStop.Enabled = false;
                try
                {
                    ws.DeleteOffline();
                }
                catch (Exception ex)
                {
                    // Errors from DeleteOffline are reported here with their message, so they do
                    // not reach the outer catch.
                    ShowError("Der opstod en fejl under sletning af offline filen: " + ex.Message);
                }
                finally
                {
                    btnStart.Enabled = false;
                    btnStop.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                ShowError("Kunne ikke slette offline filen. Kan være fordi konsol ikke er startet på server der kører smartclient. Teknisk årsag: " + ex.Message);
            }
        }
    }
}
