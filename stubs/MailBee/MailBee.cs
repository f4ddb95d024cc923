// Stand-in for the MailBee SMTP component (not served by any registry): only the members that
// ZalleVo.LPBasicSmtp calls, handing the real work on to System.Net.Mail.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using MailBee.Mime;
using Net = System.Net;

namespace MailBee.Mime
{
    public class HeaderCollection : NameValueCollection { }

    public class AttachmentCollection : List<KeyValuePair<string, byte[]>>
    {
        public void Add(string filePath, string name) { Add(new KeyValuePair<string, byte[]>(name, File.ReadAllBytes(filePath))); }

        // The data is copied at once: the callers dispose their stream right after adding it.
        public void Add(Stream data, string name)
        {
            var copy = new MemoryStream();
            data.CopyTo(copy);
            Add(new KeyValuePair<string, byte[]>(name, copy.ToArray()));
        }
    }

    public class MailMessage
    {
        public HeaderCollection Headers { get; } = new HeaderCollection();
        public AttachmentCollection Attachments { get; } = new AttachmentCollection();
    }

    public class EmailAddress
    {
        public string DisplayName { get; set; } = "";
        public string Email { get; set; } = "";
    }

    public class EmailAddressCollection : List<EmailAddress>
    {
        public void Add(string email, string displayName) { Add(new EmailAddress { Email = email, DisplayName = displayName }); }

        public string AsString
        {
            get { return string.Join(", ", this.Select(a => new Net.Mail.MailAddress(a.Email, a.DisplayName).ToString())); }
            set
            {
                Clear();
                if (!string.IsNullOrEmpty(value))
                    foreach (Net.Mail.MailAddress a in new Net.Mail.MailAddressCollection { value }) Add(a.Address, a.DisplayName);
            }
        }
    }
}

namespace MailBee.SmtpMail
{
    public enum Smtp8bitDataConversion { None, BestSuitableTransfer }

    public class SmtpServer
    {
        public string Name { get; set; }
        public int Port { get; set; }
        public string AccountName { get; set; } = "";
        public string Password { get; set; } = "";
        /// <summary>
        /// This is stored only and nothing here reads it, unlike MailBee, where setting it lets
        /// sending go on when the SMTP login fails.
        /// </summary>
        public bool IgnoreLoginFailure { get; set; }
    }

    public class SmtpServerCollection : List<SmtpServer>
    {
        public void Add(string name, int port) { Add(new SmtpServer { Name = name, Port = port }); }
    }

    public class Smtp
    {
        // Only stored: the stand-in has no licensing of its own.
        public static string LicenseKey { get; set; }

        public SmtpServerCollection SmtpServers { get; } = new SmtpServerCollection();
        public Smtp8bitDataConversion Conversion8BitTo7bit { get; set; }
        public bool ThrowExceptions { get; set; }
        public string Charset { get; set; } = "utf-8";
        public string Subject { get; set; } = "";
        public string BodyPlainText { get; set; } = "";
        public string BodyHtmlText { get; set; } = "";
        public MailMessage Message { get; } = new MailMessage();
        public EmailAddress From { get; } = new EmailAddress();
        public EmailAddressCollection ReplyTo { get; } = new EmailAddressCollection();
        public EmailAddressCollection To { get; } = new EmailAddressCollection();
        public EmailAddressCollection Cc { get; } = new EmailAddressCollection();
        public EmailAddressCollection Bcc { get; } = new EmailAddressCollection();

        [DllImport("libc", SetLastError = true)]
        private static extern int rename(string oldPath, string newPath);

        // Under MONO_IOMAP Mono's file streams turn the backslashes of a path into folders, while
        // DirectoryInfo.Exists and CreateDirectory take the name as it stands (C:\EML_FILES is one
        // folder of that name): the message is written to a folder of its own and renamed into the
        // pickup folder by its plain name.
        public bool SubmitToPickupFolder(string pickupFolder, bool createFolder)
        {
            if (createFolder) Directory.CreateDirectory(pickupFolder);
            string staging = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            try
            {
                var client = new Net.Mail.SmtpClient { DeliveryMethod = Net.Mail.SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = staging };
                bool delivered = Deliver(client);
                string target = Path.GetFullPath(pickupFolder);
                foreach (string file in Directory.GetFiles(staging))
                    if (rename(file, Path.Combine(target, Path.GetFileName(file))) != 0)
                        throw new IOException("The message could not be put into " + pickupFolder + " (errno " + Marshal.GetLastWin32Error() + ")");
                return delivered;
            }
            finally
            {
                Directory.Delete(staging, true);
            }
        }

        public bool Send()
        {
            SmtpServer server = SmtpServers[0];
            var client = new Net.Mail.SmtpClient(server.Name, server.Port);
            if (!string.IsNullOrEmpty(server.AccountName))
                client.Credentials = new Net.NetworkCredential(server.AccountName, server.Password);
            return Deliver(client);
        }

        private bool Deliver(Net.Mail.SmtpClient client)
        {
            try
            {
                using (Net.Mail.MailMessage mail = BuildMessage())
                    client.Send(mail);
                return true;
            }
            catch
            {
                if (ThrowExceptions) throw;
                return false;
            }
        }

        private Net.Mail.MailMessage BuildMessage()
        {
            Encoding encoding = Encoding.GetEncoding(Charset);
            var mail = new Net.Mail.MailMessage { From = new Net.Mail.MailAddress(From.Email, From.DisplayName), Subject = Subject, SubjectEncoding = encoding, BodyEncoding = encoding };
            foreach (EmailAddress a in To) mail.To.Add(new Net.Mail.MailAddress(a.Email, a.DisplayName));
            foreach (EmailAddress a in Cc) mail.CC.Add(new Net.Mail.MailAddress(a.Email, a.DisplayName));
            foreach (EmailAddress a in Bcc) mail.Bcc.Add(new Net.Mail.MailAddress(a.Email, a.DisplayName));
            foreach (EmailAddress a in ReplyTo) mail.ReplyToList.Add(new Net.Mail.MailAddress(a.Email, a.DisplayName));
            mail.Headers.Add(Message.Headers);
            if (!string.IsNullOrEmpty(BodyHtmlText))
            {
                mail.Body = BodyHtmlText;
                mail.IsBodyHtml = true;
                if (!string.IsNullOrEmpty(BodyPlainText))
                    mail.AlternateViews.Add(Net.Mail.AlternateView.CreateAlternateViewFromString(BodyPlainText, encoding, "text/plain"));
            }
            else
                mail.Body = BodyPlainText;
            foreach (KeyValuePair<string, byte[]> a in Message.Attachments)
                mail.Attachments.Add(new Net.Mail.Attachment(new MemoryStream(a.Value), a.Key));
            return mail;
        }
    }
}
