// Stand-in for the exchange server's web service: the methods that dalvoNor's proxy calls, working on
// the data folder given at start (layout in the README).
using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Web.Services;
using System.Web.Services.Protocols;
using dalvoNor.WebUdveksling;
using ZalleVo;

namespace ExchangeServer
{
    [WebService(Namespace = "http://tempuri.org/")]
    public class WebUdveksling : WebService
    {
        public const string CN_DATA = "ExchangeData";

        private static string DataFolder { get { return (string)AppDomain.CurrentDomain.GetData(CN_DATA); } }

        // The folder of the session's user; a call without a session is refused.
        private string UserFolder()
        {
            object user = Session["Brugerid"];
            if (user == null)
                throw new SoapException("Ikke logget på", SoapException.ClientFaultCode);
            return Directory.CreateDirectory(Path.Combine(DataFolder, user.ToString())).FullName;
        }

        [WebMethod(EnableSession = true)]
        public bool Authorize_v2(int brugerid, string password, string version, string installGuid)
        {
            foreach (string line in File.ReadAllLines(Path.Combine(DataFolder, "users.txt")))
            {
                string[] user = line.Split(new[] { ';' }, 2);
                if (user.Length == 2 && user[0].Trim() == brugerid.ToString() && LPCryptoUtil.EncryptTripleDES(user[1]) == password)
                {
                    Session["Brugerid"] = brugerid;
                    return true;
                }
            }
            return false;
        }

        [WebMethod(EnableSession = true)]
        public void LogOut()
        {
            Session.Abandon();
        }

        [WebMethod(EnableSession = true)]
        public void ReportOS(string osVersion, string installGuid)
        {
            File.AppendAllText(Path.Combine(UserFolder(), "os.txt"), installGuid + ";" + osVersion + Environment.NewLine);
        }

        [WebMethod(EnableSession = true)]
        public VersionsOpdateringDst HentNyVersion_v2(string version, string installGuid)
        {
            UserFolder();
            var result = new VersionsOpdateringDst();
            string updates = Path.Combine(DataFolder, "update");
            if (Directory.Exists(updates))
            {
                string newest = Directory.GetFiles(updates, "*.zip")
                    .Where(f => new Version(Path.GetFileNameWithoutExtension(f)) > new Version(version))
                    .OrderBy(f => new Version(Path.GetFileNameWithoutExtension(f))).LastOrDefault();
                if (newest != null)
                    result.Versionsopdatering.AddVersionsopdateringRow(File.ReadAllBytes(newest));
            }
            return result;
        }

        [WebMethod(EnableSession = true)]
        public OfflineDst CheckOffline()
        {
            var result = new OfflineDst();
            string notice = Path.Combine(DataFolder, "offline.xml");
            if (File.Exists(notice))
                result.ReadXml(notice);
            return result;
        }

        [WebMethod(EnableSession = true)]
        public void SendEmail(string mailTo, string message)
        {
            UserFolder();
            string pickup = Directory.CreateDirectory(Path.Combine(DataFolder, "mail")).FullName;
            var client = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = pickup };
            client.Send("servicedesk@exchangehost.example", mailTo, "Servicemeddelelse fra obdaTecSmartClient", message);
        }

        [WebMethod(EnableSession = true)]
        public Til_KlientDst HentKlientTransaktioner()
        {
            string folder = UserFolder();
            var result = new Til_KlientDst();
            string transactions = Path.Combine(folder, "Til_KlientDst.xml");
            if (File.Exists(transactions))
                result.ReadXml(transactions);
            foreach (string id in Delivered(folder))
                foreach (var row in result.WebUdveksling2Klient.Cast<Til_KlientDst.WebUdveksling2KlientRow>().Where(r => r.Id.ToString() == id).ToArray())
                    result.WebUdveksling2Klient.RemoveWebUdveksling2KlientRow(row);
            result.AcceptChanges();
            return result;
        }

        [WebMethod(EnableSession = true)]
        public void KvitterForTransaktioner(ToClientKvittering kvittering)
        {
            string folder = UserFolder();
            var delivered = Delivered(folder).ToList();
            foreach (ToClientKvittering.KlientKvitteringRow row in kvittering.KlientKvittering)
                if (row.Status == 0 && !delivered.Contains(row.Id.ToString()))
                {
                    delivered.Add(row.Id.ToString());
                    File.AppendAllText(Path.Combine(folder, "delivered.txt"), row.Id + Environment.NewLine);
                }
        }

        [WebMethod(EnableSession = true)]
        public ServerKvitteringDst ModtagKlientData(To_Server data)
        {
            string received = Directory.CreateDirectory(Path.Combine(UserFolder(), "received")).FullName;
            var result = new ServerKvitteringDst();
            foreach (To_Server.WebUdveksling2ServerRow row in data.WebUdveksling2Server)
            {
                string file = Path.Combine(received, Path.GetFileName(row.Id));
                if (row.PakketData != 0)
                    using (var zipped = new MemoryStream(row.Data))
                        LPSharpZipLibStreamUtils.UnzipStreamToFile(zipped, "", file);
                else
                    File.WriteAllBytes(file, row.Data);
                result.Kvitteringer.AddKvitteringerRow(row.Id, row.UdvekslingsId, row.KompletFilnavn);
            }
            return result;
        }

        private static string[] Delivered(string pFolder)
        {
            string delivered = Path.Combine(pFolder, "delivered.txt");
            return File.Exists(delivered) ? File.ReadAllLines(delivered) : new string[0];
        }
    }
}
