namespace obdaTecSmartClientSvc
{
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        /// <summary> 
        /// Påkrævet designervariabel.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        /// <summary> 
        /// Ryd alle anvendte ressourcer.
        /// </summary>
        /// <param name="disposing">sand hvis de administrerede ressourcer skal bortskaffes; ellers falsk.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

    #region Kode der er genereret af Komponentdesigner

        /// <summary> 
        /// Nødvendig metode til support af designeren - du må ikke ændre 
        /// indholdet af denne metode med code editoren.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.ServiceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.ServiceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            //
            // ServiceProcessInstaller1
            //
            this.ServiceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.ServiceProcessInstaller1.Password = null;
            this.ServiceProcessInstaller1.Username = null;
            //
            // ServiceInstaller1
            //
            this.ServiceInstaller1.DisplayName = "obdaTecSmartClientSvc";
            this.ServiceInstaller1.ServiceName = "obdaTecSmartClientSvc";
            this.ServiceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            //
            // ProjectInstaller
            //
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.ServiceProcessInstaller1,
            this.ServiceInstaller1});

        }

            #endregion
        internal System.ServiceProcess.ServiceProcessInstaller ServiceProcessInstaller1;

        internal System.ServiceProcess.ServiceInstaller ServiceInstaller1;
    }
}
