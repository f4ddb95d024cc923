/*
 * Wraps one row of the shared config's Config table, identified by Brugerid. The first constructor
 * adds a new row and saves at once. The second finds an existing row by user id and throws if it
 * is absent. Property setters change only the in-memory row. Update or Delete must be called to
 * persist, and both go through GemKonfiguration, which writes the whole config file, including
 * pending edits to other rows in the same dataset.
 */
using System;

using dalvoNor.WebUdveksling;

namespace dalvoNor
{
    public class LPSmartClientUser
    {
        protected LPSmartClientConfig FConfig;
        protected KlientDst.ConfigRow gUser;

        public LPSmartClientUser(String pProfilnavn, String pBrugerId, String pPassword, LPSmartClientConfig pConfig)
        {
            if (pConfig == null)
            { throw new System.Exception("Konfigurationsobjektet kan ikke være 'Nothing'"); }
            FConfig = pConfig;
            // Int32.Parse throws on a non-numeric id. FindByBrugerid shows that Brugerid is the
            // table's key, so adding an id that already exists throws. New users start with blank
            // mail and SMTP fields and Aktiv set to 1.
            gUser = FConfig.UserConfigs.AddConfigRow(pProfilnavn, Int32.Parse(pBrugerId), pPassword, "", "", "", 1);
            SaveChanges();
        }

        public LPSmartClientUser(Int32 pBrugerId, LPSmartClientConfig pConfig)
        {
            if (pConfig == null)
            { throw new System.Exception("Konfigurationsobjektet kan ikke være 'Nothing'"); }
            FConfig = pConfig;
            // A null result means no row has this id. That includes a row deleted earlier, because
            // GemKonfiguration's AcceptChanges removes deleted rows.
            gUser = FConfig.UserConfigs.FindByBrugerid(pBrugerId);
            if (gUser == null)
            { throw new System.Exception("Den angivne bruger findes ikke"); }
        }

        public Int32 BrugerId
        {
            get { return gUser.Brugerid; }
        }

        public String ProfilNavn
        {
            get { return gUser.Profilnavn; }
            set
            {
                if (value != gUser.Profilnavn)
                {
                    gUser.Profilnavn = value;
                }
            }
        }

        public String Password
        {
            get { return gUser.Password; }
            set
            {
                if (value != gUser.Password)
                {
                    gUser.Password = value;
                }
            }
        }

        public String ServiceMailTo
        {
            get { return gUser.ServiceMailTo; }
            set
            {
                if (value != gUser.ServiceMailTo)
                {
                    gUser.ServiceMailTo = value;
                }
            }
        }

        public String SmtpServer
        {
            get { return gUser.Smtpserver; }
            set
            {
                if (value != gUser.Smtpserver)
                {
                    gUser.Smtpserver = value;
                }
            }
        }

        public String SmtpPort
        {
            get { return gUser.Smtpport; }
            set
            {
                if (value != gUser.Smtpport)
                {
                    gUser.Smtpport = value;
                }
            }
        }

        public Boolean Aktiv
        {
            // Stored as an integer, so any nonzero value such as 2 reads as true. The setter
            // writes only 1 or 0.
            get { if (gUser.Aktiv == 0) { return false; } else { return true; } }
            set { if (value) { gUser.Aktiv = 1; } else { gUser.Aktiv = 0; } }
        }

        /// <summary>
        /// GemKonfiguration's AcceptChanges removes the row from the table. After this, reading
        /// properties of this object throws because the row is deleted.
        /// </summary>
        public void Delete()
        {
            gUser.Delete();
            SaveChanges();
        }

        /// <summary>
        /// Setter changes are not on disk until this method or Delete runs.
        /// </summary>
        public void Update()
        {
            gUser.AcceptChanges();
            SaveChanges();
        }

        protected void SaveChanges()
        {
            FConfig.GemKonfiguration();
        }

    }
}
