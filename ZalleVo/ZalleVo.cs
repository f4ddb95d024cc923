/*
 * Wraps a MailBee Smtp object so callers can set a sender, recipients and attachments and then
 * send one message, either straight over SMTP or into a pickup folder. Attachments can be zipped
 * in memory first. The file also holds static string helpers, and LPStrings, an ArrayList of text
 * lines that can read and write files and streams in one encoding and split, group or sort its
 * lines by fixed-position keys and marker records. LpCsvExporter writes a DataTable as delimited
 * text, and LPImportExcel fills a DataTable by running a SELECT on one sheet through an
 * SqlDataAdapter.
 */
using System;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.Mobile;
using System.Data.SqlClient;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.VisualBasic;

using ZalleVo.Extenters;
using MailBee;
using MailBee.Mime;
using MailBee.SmtpMail;


namespace ZalleVo 
{
    /// <summary>
    /// Every member works on one shared Smtp instance, its Message, and the first server entry, so
    /// recipients, attachments and body text stay in place between sends until a Clear method
    /// removes them. The usual order is construct, SetSenderInfo, AddRecipient or
    /// AddRecipientStrList, AddAttachment, then SendMail.
    /// </summary>
    public class LPBasicSmtp
	{
		
			/// <summary>
			/// Default relay address and port, registered as the first server entry by the
			/// parameterless constructor.
			/// </summary>
			private const string DEF_SMTP_SERVER = "127.0.0.1";
			private const int DEF_SMTP_PORT = 25;
			/// <summary>
			/// Pickup folder used by SendMail(true), and only while the directory exists.
			/// </summary>
			private const string DEF_EML_DESTDIR = "C:\\EML_FILES";
			/// <summary>
			/// Assigned to the static Smtp.LicenseKey in every constructor run, so the value is
			/// shared by all Smtp instances in the process.
			/// </summary>
			private const string DEF_KEY_SMTP = "YOUR-MAILBEE-LICENSE-KEY";
			
			/// <summary>
			/// The mailer that holds the message being built; most properties of this class read
			/// and write through to it.
			/// </summary>
			protected Smtp FSmtpMailer;
			/// <summary>
			/// Points at entry 0 of FSmtpMailer.SmtpServers; Server, Port, Username and Password
			/// change this entry in place instead of adding new ones.
			/// </summary>
			protected SmtpServer FSmtpServerSettings;
			
			/// <summary>
			/// Passed to LPSharpZipLibStreamUtils.ZipStreamToStream whenever an attachment is
			/// zipped; empty by default.
			/// </summary>
			protected string FZipPassword;
			protected ZipCompressionLevel FZipCompressionLevel;
			
			/// <summary>
			/// Chooses the To, Cc or Bcc list in AddRecipient and ClearRecipients.
			/// </summary>
			public enum LPRecipient
			{
					Main,
					Cc,
					Bcc
			}

            public LPBasicSmtp()
			{
					// The license key is set before the Smtp object is created.
					Smtp.LicenseKey = DEF_KEY_SMTP.ToString()  ;
					FSmtpMailer = new Smtp();
					FSmtpMailer.SmtpServers.Add(DEF_SMTP_SERVER, DEF_SMTP_PORT);
					// Keeps a reference to the entry just added so later property changes reach
					// the server the mailer will use.
					FSmtpServerSettings = FSmtpMailer.SmtpServers[0];
					FSmtpMailer.Conversion8BitTo7bit = Smtp8bitDataConversion.BestSuitableTransfer;
					// With exceptions switched on, send failures reach SendMail's catch block and
					// the caller instead of being reported only through return values.
					FSmtpMailer.ThrowExceptions = true;

					FZipPassword = "";
					FZipCompressionLevel = ZipCompressionLevel.Low;
			}
			
			/// <summary>
			/// Runs the parameterless constructor first, then overwrites the name and port of that
			/// same server entry, so there is still one server in the list.
			/// </summary>
			public LPBasicSmtp(string pServer, int pPort) : this()
			{
					Server = pServer;
					Port = pPort;
			}
			
			/// <summary>
			/// Goes through the two-argument SetSenderInfo, so From gets the fixed no-reply address
			/// and pFromAddress goes into ReplyTo.
			/// </summary>
			public LPBasicSmtp(string pFromName, string pFromAddress, string pServer, int pPort):this(pServer, pPort)
			{
					SetSenderInfo(pFromName, pFromAddress);
			}

            public string Charset
            {
                get { return FSmtpMailer.Charset; }
                set { FSmtpMailer.Charset = value; }
            }
            public ZipCompressionLevel ZipCompressionLevel
            {
                get 
                {
                    return FZipCompressionLevel;
                }
                set
                {
                    FZipCompressionLevel = value;
                }
            }
            public string ZipPassword
            {
                get
                {
                    return FZipPassword;
                }
                set
                {
                    FZipPassword = value;
                }
            }
            public string Server
            {
                get
                {
                    return FSmtpServerSettings.Name;
                }
                set
                {
                    FSmtpServerSettings.Name = value;
                }
            }
            public int Port
            {
                get
                {
                    return FSmtpServerSettings.Port;
                }
                set
                {
                    FSmtpServerSettings.Port = value;
                }
            }
            public string Subject
            {
                get
                {
                    return FSmtpMailer.Subject;
                }
                set
                {
                    FSmtpMailer.Subject = value;
                }
            }
            /// <summary>
            /// Username and Password both write IgnoreLoginFailure, so the last one set decides it:
            /// setting Username to "bob" and then Password to "" leaves it true.
            /// </summary>
            public string Username
            {
                get
                {
                    return FSmtpServerSettings.AccountName;
                }
                set
                {
                    // An empty name turns IgnoreLoginFailure on and any other value turns it off.
                    if (value == "")
                        FSmtpServerSettings.IgnoreLoginFailure = true;
                    else
                        FSmtpServerSettings.IgnoreLoginFailure = false;

                    FSmtpServerSettings.AccountName = value;
                }
            }
            public string Password
            {
                get
                {
                    return FSmtpServerSettings.Password;
                }
                set
                {
                    if (value == "")
                        FSmtpServerSettings.IgnoreLoginFailure = true;
                    else
                        FSmtpServerSettings.IgnoreLoginFailure = false;
                    FSmtpServerSettings.Password = value;
                }
            }
            /// <summary>
            /// Returns the message's live collection, so changes made through it go straight into
            /// the next send.
            /// </summary>
            public HeaderCollection Headers
            {
                get
                {
                    return FSmtpMailer.Message.Headers;
                }
            }
            public AttachmentCollection Attachments
            {
                get
                {
                    return FSmtpMailer.Message.Attachments;
                }
            }
            public string Body
            {
                get
                {
                    return FSmtpMailer.BodyPlainText;
                }
                set
                {
                    FSmtpMailer.BodyPlainText = value;
                }
            }
            public string BodyHTML
            {
                get
                {
                    return FSmtpMailer.BodyHtmlText;
                }
                set
                {
                    FSmtpMailer.BodyHtmlText = value;
                }
            }
            /// <summary>
            /// Works on the same list that SetSenderInfo clears and refills, so a value set here is
            /// replaced by a later SetSenderInfo call with useNoReplyAsFromAdr true.
            /// </summary>
            public string ReplyTo
            {
                get
                {
                    return FSmtpMailer.ReplyTo.AsString;
                }
                set
                {
                    FSmtpMailer.ReplyTo.AsString = value;
                }
            }

            /// <summary>
            /// Uses useNoReplyAsFromAdr = true, so From gets the fixed no-reply address rather than
            /// pFromAddress.
            /// </summary>
            public void SetSenderInfo(string pFromName, string pFromAddress)
            {
                SetSenderInfo(pFromName, pFromAddress, true);
            }
            /// <summary>
            /// With useNoReplyAsFromAdr set, From always gets the fixed noreply address and the
            /// given address replaces the reply address.
            /// </summary>
            public void SetSenderInfo(string pFromName, string pFromAddress,bool useNoReplyAsFromAdr)
            {
                
                FSmtpMailer.From.DisplayName = pFromName;
                if(useNoReplyAsFromAdr==true)
                {
                    FSmtpMailer.From.Email = "noreply@mailer.example";
                    // Clearing first means repeated calls leave a single reply address instead of
                    // adding another each time.
                    FSmtpMailer.ReplyTo.Clear();
                    FSmtpMailer.ReplyTo.Add(pFromAddress, pFromName);
                }
                else
                {
                    // ReplyTo is left as it was in this branch, so a reply address from an earlier
                    // call stays on the message.
                    FSmtpMailer.From.Email = pFromAddress;
                }
            }
            
            public void AddRecipientStrList(string pAddresses, LPRecipient pRecipient, string pDelimiter = ";")
            {
                string[] strarr;
                strarr = pAddresses.Split(pDelimiter.ToCharArray()[0]);

                foreach (string item in strarr)
                {
                    AddRecipient(item.Split('@')[0], item, pRecipient);
                }
            }
            /// <summary>
            /// An LPRecipient value outside the three cases matches no branch, and nothing is
            /// added.
            /// </summary>
            public void AddRecipient(string pName, string pAddress, LPRecipient pRecipient)
            {
                switch (pRecipient)
                {
                    case LPRecipient.Main:
                        FSmtpMailer.To.Add(pAddress, pName);
                        break;
                    case LPRecipient.Cc:
                        FSmtpMailer.Cc.Add(pAddress, pName);
                        break;
                    case LPRecipient.Bcc:
                        FSmtpMailer.Bcc.Add(pAddress, pName);
                        break;
                }
            }
            /// <summary>
            /// The two branches test the name differently: without zipping only "" counts as
            /// missing, so a name of spaces is used as it is, while the zip branch trims before
            /// testing. With zipping the file is loaded into memory and handed to the stream
            /// overload, and that MemoryStream is disposed as soon as the call returns.
            /// </summary>
            public void AddAttachment(string pFilePath, string pAttachmentName = "", bool pDoZip = false)
            {
                if (pDoZip == false)
                {

                    if (pAttachmentName == "")
                        FSmtpMailer.Message.Attachments.Add(pFilePath, Path.GetFileName(pFilePath));
                    else
                        FSmtpMailer.Message.Attachments.Add(pFilePath, pAttachmentName);
                }
                else
                {
                    using (MemoryStream inStream = LPFunctions.LoadFileToMemoryStream(pFilePath))
                    {
                        if (pAttachmentName.Trim() == "")
                        {
                            AddAttachment(inStream, Path.GetFileName(pFilePath), true);
                        }
                        else
                        {
                            AddAttachment(inStream, pAttachmentName, true);
                        }
                    }
                }
            }
          
            #region AddAttachment(System.IO.Stream pInStream, string pAttachmentName)
            /// <summary>
            /// add attachment from  a memorystream
            /// </summary>
            /// <param name="pInStream"></param>
            /// <param name="pAttachmentName"></param>
            public void AddAttachment(System.IO.Stream pInStream, string pAttachmentName, bool pDoZip = false)
            {
                // Rewinds so the whole stream is attached wherever the caller left its position;
                // the stream must therefore be seekable.
                pInStream.Position = 0;
                if (pDoZip == false)
                {
                    FSmtpMailer.Message.Attachments.Add(pInStream, pAttachmentName);
                }
                else
                {
                    // The entry inside the archive gets the file-name part of pAttachmentName, and
                    // the attachment itself gets the base name plus ".zip": "reports/march.csv"
                    // becomes entry "march.csv" in attachment "march.zip".
                    using (MemoryStream outStream = LPSharpZipLibStreamUtils.ZipStreamToStream(pInStream, Path.GetFileName(pAttachmentName), FZipCompressionLevel, FZipPassword))
                    {
                        // Rewinds the archive so it is read from its first byte.
                        outStream.Position = 0;
                        FSmtpMailer.Message.Attachments.Add(outStream, Path.GetFileNameWithoutExtension(pAttachmentName) + ".zip");
                    }    
                }
            }

            #endregion
            public void ClearRecipients(LPRecipient pType)
            {
                switch (pType)
                {
                    case LPRecipient.Main:
                        FSmtpMailer.To.Clear();
                        break;
                    case LPRecipient.Cc:
                        FSmtpMailer.Cc.Clear();
                        break;
                    case LPRecipient.Bcc:
                        FSmtpMailer.Bcc.Clear();
                        break;
                }
            }
            /// <summary>
            /// Empties all three recipient lists; sender, body and attachments are kept.
            /// </summary>
            public void ClearRecipients()
            {
                FSmtpMailer.To.Clear();
                FSmtpMailer.Cc.Clear();
                FSmtpMailer.Bcc.Clear();
            }
            public void ClearAttachments()
            {
                FSmtpMailer.Message.Attachments.Clear();
            }
            /// <summary>
            /// Defaults to the pickup-folder path, so a plain SendMail() writes to the folder
            /// whenever it exists.
            /// </summary>
            public void SendMail()
            {
                SendMail(true);
            }
            /// <summary>
            /// With pUseEmlQueue the message goes to the pickup folder if that directory exists and
            /// is otherwise sent over SMTP. Any exception inside the try, whether from the folder
            /// check, SubmitToPickupFolder or the first Send, leads to one more direct Send.
            /// Because ThrowExceptions is on, a failure of that second Send reaches the caller.
            /// </summary>
            public void SendMail(bool pUseEmlQueue)
            {
                if (pUseEmlQueue)
                {
                    try
                    {
                        System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(DEF_EML_DESTDIR);
                        if (di.Exists)
                        {
                            // Writes the message into DEF_EML_DESTDIR for another process to
                            // deliver; no SMTP connection is made here.
                            FSmtpMailer.SubmitToPickupFolder(DEF_EML_DESTDIR, true);
                        }
                        else
                        {
                            FSmtpMailer.Send();

                        }
                    }
                    catch (Exception)
                    {
                        // A failed Send in the else branch also ends up here, so the message is
                        // sent over SMTP up to two times.
                        FSmtpMailer.Send();
                    }
                }
                else
                {
                    FSmtpMailer.Send();
                }
            }
	}


    /// <summary>
    /// Static helpers for string checks, character removal, escaping, splitting and building SQL IN
    /// lists; none of them keep state.
    /// </summary>
    public sealed class LPStringfunctions
    {
        public static bool ValidateLink(string userLink)
        {//returns true for valid domain; returns false for invalid domain
            return Regex.IsMatch(userLink, @"^[A-Za-z]+://[A-Za-z0-9-_]+\.[A-Za-z0-9-_%&\?\/.=]+$");
        }
        
        /// <summary>
        /// Keeps each character of p_Tekst that has no occurrence in p_UlovligeTegn, since IndexOf
        /// + 1 == 0 means IndexOf returned -1. Example: ("a-b_c", "-_") gives "abc".
        /// </summary>
        public static string StripCharsFraStreng(string p_Tekst, string p_UlovligeTegn)
        {
            string p_output = "";

            int i;
            for (i = 0; i <= p_Tekst.Length - 1; i++)
            {
                string v_tegn = p_UlovligeTegn;
                if (v_tegn.IndexOf(p_Tekst[i].ToString()) + 1 == 0)
                    p_output = p_output + p_Tekst[i];
            }

            return p_output;
        }
        /// <summary>
        /// Removes the words one after another in list order, so an earlier removal can change what
        /// a later word matches. Example: ["b", "ab"] on "ab" removes "b" first and leaves "a".
        /// String.Replace throws ArgumentException for an empty word.
        /// </summary>
        public static string RemoveWords(string pString, List<string> pWords)
        {
            foreach (string item in pWords)
            {
                pString = pString.Replace(item, "");
            }
            return pString;
        }
        /// <summary>
        /// True when pString is made only of repeats of pThis: ("ab", "abab") gives true and ("ab",
        /// "aba") false. An empty pString gives true, and an empty pThis makes Replace throw.
        /// </summary>
        public static bool ContainsOnlyThis(string pThis, string pString)
        {
            return pString.Replace(pThis, "") == "";
        }
        public static string Escape2JScript(string astring)
        {
            // Backslashes are escaped first, so the escapes added below stay single. Quotes become
            // spaces instead of being escaped, so the result can sit inside a JavaScript string
            // literal of either quote kind.
            astring = astring.Replace("\\", "\\\\");
            astring = astring.Replace("'", " ");
            astring = astring.Replace("\"", " ");
            // The "\r\n" pair is handled first so it becomes one \n escape; the two lines after it
            // then catch lone "\r" and "\n".
            astring = astring.Replace("\r\n", "\\n");
            astring = astring.Replace("\r", "\\n");
            astring = astring.Replace("\n", "\\n");
            return astring;
        }
        /// <summary>
        /// A plain Replace; undoing an earlier escape means calling UnescapeCharFromString with the
        /// two strings swapped.
        /// </summary>
        public static string EscapeCharFromString(string astring, string achar2escape, string aescapewith)
        {
            astring = astring.Replace(achar2escape, aescapewith);
            return astring;
        }
        public static string UnescapeCharFromString(string astring, string achar2unescape, string aunescapewith)
        {
            astring = astring.Replace(achar2unescape, aunescapewith);
            return astring;
        }

        /// <summary>
        /// Splits at each character of pDelimiter, not at the whole string: ", " splits "a, b" into
        /// "a", "" and "b".
        /// </summary>
        public static ArrayList SplitString2Strings(string astring2split, string pDelimiter)
        {
            ArrayList vList = new ArrayList();
            string[] str = astring2split.Split(pDelimiter.ToCharArray());
            vList.AddRange(str);
            return vList;
        }
        /// <summary>
        /// Joins the pieces from the SplitBy extension with "\n" after every piece, so a non-empty
        /// result ends in a newline and an empty piece list gives "".
        /// </summary>
        public static string WordBreakString(string astring2split, int psubstringlength, bool pstripstartendspaces)
        {
            List<string> vList;

            string vString2Return = "";
            vList = new List<string>(astring2split.SplitBy(psubstringlength,pstripstartendspaces));

            foreach (string item in vList)
            {
                vString2Return += (item +"\n");
            }
            return vString2Return;
        }

        public static Byte[] EncodeString(string SourceData, string CharSet)
        {
            // Takes the UTF-16 bytes of the string and re-encodes them into CharSet; characters
            // the target cannot hold go through that encoding's replacement fallback, and an
            // unknown charset name makes GetEncoding throw.
            Byte[] oBytes = Encoding.Unicode.GetBytes(SourceData);

            //ASCII for North America "us-ascii";
            Encoding ccsid = Encoding.GetEncoding(CharSet);
            return Encoding.Convert(Encoding.Unicode, ccsid, oBytes);
        }
        /// <summary>
        /// Drops every character whose Strings.Asc value is below 32, so tab, CR and LF are removed
        /// along with the other control characters.
        /// </summary>
        public static string FjernUlovligeTegn(string pStr)
        {
            System.Text.StringBuilder tmp = new System.Text.StringBuilder();
            for (int i = 0; i <= pStr.Length - 1; i++)
            {
                char valchar = pStr[i];
                if (Strings.Asc(valchar) >= 32)
                {
                    tmp.Append(valchar);
                }
            }
            return tmp.ToString();

        }
        public static bool IsUlovligeTegn(string pStr)
        {
            // Returns true as soon as any character has a code below 32, one that FjernUlovligeTegn
            // removes. An empty string gives false.
            for (int i = 0; i <= pStr.Length - 1; i++)
            {
                char vChar = pStr[i];
                if (Strings.Asc(vChar) < 32)
                {
                    return true;
                }
            }
            return false;

        }
        /// <summary>
        /// Splits a search-style text into tokens at spaces. Double-quoted text stays one token
        /// with its quotes, and a "-" before a word or quote is kept as its prefix. Example: foo
        /// -bar "a b" -"c d" gives foo, -bar, "a b" and -"c d".
        /// </summary>
        public static List<string> SplitSætninger(string p_sTekst)
        {
            List<string> v_oOrdListe = new List<string>();

            bool b_Mellemrum = false;
            string v_sOrd = "";
            string v_sT = "";

            string v_kMinus = "";
            int i;
            for (i = 0; i <= p_sTekst.Length - 1; i++)
            {

                v_sT = p_sTekst.Substring(i, 1);

                // Inside quotes, spaces are kept as part of the phrase, and the next quote closes
                // it and emits it with quotes around it; "" with nothing between emits a token of
                // two quotes.
                if (b_Mellemrum == true)
                {
                    if (v_sT == "" + Convert.ToChar(34) + "")
                    {

                        b_Mellemrum = false;
                        v_oOrdListe.Add((v_kMinus + "" + Convert.ToChar(34) + "" + v_sOrd + "" + Convert.ToChar(34) + ""));
                        v_kMinus = "";
                        v_sOrd = "";

                    }
                    else
                    {
                        v_sOrd = v_sOrd + "" + v_sT + "";

                    }
                }
                else if (v_sT == "-" && v_sOrd == "")
                {
                    // A "-" counts as a prefix only at the start of a token; inside "a-b" it stays
                    // part of the word. The prefix is kept across following spaces, so "- foo"
                    // gives "-foo".
                    v_kMinus = v_sT;
                }
                else if (v_sT == "" + Convert.ToChar(34) + "")
                {
                    // An opening quote right after a word ends that word, so abc"x y" gives abc
                    // and "x y".
                    if (v_sOrd != "")
                    {
                        v_oOrdListe.Add(v_kMinus + v_sOrd);
                        v_kMinus = "";
                        v_sOrd = "";

                    }
                    b_Mellemrum = true;
                }
                else if (v_sT == " ")
                {
                    if (v_sOrd != "")
                    {
                        v_oOrdListe.Add(v_kMinus + v_sOrd);
                        v_kMinus = "";
                        v_sOrd = "";

                    }

                }
                else
                {

                    v_sOrd = v_sOrd + "" + v_sT + "";
                }

            }

            // Emits the last token; a quote left open at the end gives its text without quotes, so
            // "abc gives abc.
            if (v_sOrd != "")
            {
                v_oOrdListe.Add(v_kMinus + v_sOrd);
            }

            return v_oOrdListe;

        }
        /// <summary>
        /// Null comes back as null. "\r\n" is replaced first so a pair gives one replacement:
        /// "a\r\nb\nc" with " " gives "a b c".
        /// </summary>
        public static string EnsureSingleLine(string pText, string  pReplaceLinefeedWith)
        {
            if(pText==null)
            {
                return null;
            }
            else
            {
                return pText.Replace("\r\n", pReplaceLinefeedWith ).Replace("\r", pReplaceLinefeedWith).Replace("\n", pReplaceLinefeedWith);
            }
        }
        

        /// <summary>
        /// One item gives " = 'x'", and any other count gives " in ( 'a' ,'b' ) " with single
        /// quotes doubled, so ["O'Neil", "x"] becomes " in ( 'O''Neil' ,'x' ) ". An empty list
        /// gives " in (  ) ". A null item becomes '', and in the loop a non-string item throws
        /// InvalidCastException.
        /// </summary>
        public static string ConvertList2In(ArrayList inputList)
        {
            // Bruges ved sql sætning med where in...
            StringBuilder result = new StringBuilder();
            int i = 0;
            if ((inputList.Count == 1))
            {
                result.Append(" = ");
                result.AppendFormat("'{0}'", Convert.ToString(inputList[0]).Replace("'", "''"));
            }
            else
            {
                result.Append(" in ( ");
                foreach (string inputString in inputList)
                {
                    result.AppendFormat("'{0}'", (inputString ?? "").Replace("'", "''"));
                    i=i+1;
                    if ((i < inputList.Count))
                    {
                        result.Append(" ,");
                    }
                }
                result.Append(" ) ");
            }
            return result.ToString();

        }
    }



    #region LPString classes
    /// <summary>
    /// Orders lines by the slice ExSubstring takes at the configured position and length, compared
    /// with the culture-sensitive string.Compare; Convert.ToString turns a null item into "" first.
    /// </summary>
    public class LPStrings_KeyComparer : IComparer
    {
        private int g_keypos;
        private int g_keylength;
        public LPStrings_KeyComparer(int pkeypos, int pkeylength)
        {
            g_keypos = pkeypos;
            g_keylength = pkeylength;
        }

        public int Compare(object x, object y)
        {
            string xString = Convert.ToString(x);
            string yString = Convert.ToString(y);

            string xFieldValue = xString.ExSubstring(g_keypos, g_keylength);
            string yFieldValue = yString.ExSubstring(g_keypos, g_keylength);

            return string.Compare(xFieldValue, yFieldValue);
        }


    }

    /// <summary>
    /// An ArrayList of text lines plus the Encoding used when they are read or written as bytes.
    /// Line-level operations treat a "record" as a line whose first occurrence of a marker string
    /// begins at a given offset.
    /// </summary>
    public class LPStrings : ArrayList
    {

        protected Encoding gEncoding;


        public LPStrings()
        {
            // Code page 0 gives the system's default code page.
            gEncoding = Encoding.GetEncoding(0);
        }
        public Encoding Encoding
        {
            get { return gEncoding; }
            set { gEncoding = value; }
        }
        /// <summary>
        /// Clears the list, then splits the text with ReadLine at CR, LF or CRLF, so a trailing
        /// line break adds no empty last line. Each line is turned into bytes by
        /// LPFunctions.stringcharToByteArray and decoded with the current Encoding, so the result
        /// depends on that property.
        /// </summary>
        public void LoadFromString(string pstring)
        {
            string linedata = string.Empty;
            this.Clear();

            using (StringReader sr = new StringReader(pstring))
            {
                do
                {
                    linedata = sr.ReadLine();
                    if (linedata != null)
                    {
                        this.Add(gEncoding.GetString(LPFunctions.stringcharToByteArray(linedata)));
                    }
                } while (linedata != null);
            }
        }
        /// <summary>
        /// Clear runs before the existence check, so asking for a missing file still empties the
        /// list before the exception is thrown.
        /// </summary>
        public void LoadFromFile(string pfilename)
        {
            string linedata = string.Empty;
            this.Clear();
            if (File.Exists(pfilename) == false)
                throw new Exception(this.GetType().ToString() + ". Filen " + pfilename + " eksisterer ikke.");

            using (StreamReader sr = new StreamReader(pfilename, gEncoding))
            {
                do
                {
                    linedata = sr.ReadLine();
                    if (linedata != null)
                    {
                        this.Add(linedata);
                    }
                } while (linedata != null);
            }
        }
        /// <summary>
        /// Same as LoadFromFile but keeps the lines already in the list and adds the new ones after
        /// them.
        /// </summary>
        public void AppendFromfile(string pfilename)
        {
            string linedata = string.Empty;

            if (File.Exists(pfilename) == false)
                throw new Exception(this.GetType().ToString() + ". Filen " + pfilename + " eksisterer ikke.");

            using (StreamReader sr = new StreamReader(pfilename, gEncoding))
            {
                do
                {
                    linedata = sr.ReadLine();
                    if (linedata != null)
                    {
                        this.Add(linedata);
                    }
                } while (linedata != null);
            }
        }
        /// <summary>
        /// A code page other than -1 replaces gEncoding for good, so later reads and writes on this
        /// list use it too. The file is overwritten, not appended to.
        /// </summary>
        public void WriteToFile(string pfilename, int aEncoding = -1)
        {
            if (aEncoding != -1)
                this.gEncoding = Encoding.GetEncoding(aEncoding);

            using (StreamWriter sw = new StreamWriter(pfilename, false, gEncoding))
            {
                foreach (string linedata in this)
                    sw.WriteLine(linedata);
            }
        }
        
        /// <summary>
        /// The using block disposes the caller's reader once all lines are read.
        /// </summary>
        public void AppendFromStream(StreamReader astream)
        {
            string linedata = string.Empty;
            using (astream)
            {
                do
                {
                    linedata = astream.ReadLine();
                    if (linedata != null)
                    {
                        this.Add(linedata);
                    }
                } while (linedata != null);
            }
        }
        /// <summary>
        /// Setting Position to 0 requires a seekable stream. The reader is created before the
        /// rewind but has read nothing yet, so every line is loaded from the start, and the stream
        /// is disposed at the end.
        /// </summary>
        public void ReadFromStream(Stream astream)
        {
            string linedata = string.Empty;
            using (StreamReader sr = new StreamReader(astream, gEncoding))
            {
                astream.Position = 0;
                this.Clear();
                using (astream)
                {
                    do
                    {
                        linedata = sr.ReadLine();
                        if (linedata != null)
                        {
                            this.Add(linedata);
                        }
                    } while (linedata != null);
                }

            }
        }
        /// <summary>
        /// Replaces the list contents and disposes the given reader.
        /// </summary>
        public void ReadFromStream(StreamReader astream)
        {
            string linedata = string.Empty;
            this.Clear();
            using (astream)
            {
                do
                {
                    linedata = astream.ReadLine();
                    if (linedata != null)
                    {
                        this.Add(linedata);
                    }
                } while (linedata != null);
            }
        }
        /// <summary>
        /// Disposing the StreamWriter also closes astream, so the caller cannot use the stream
        /// after this call.
        /// </summary>
        public void WriteToStream(Stream astream)
        {
            using (StreamWriter sw = new StreamWriter(astream, gEncoding))
            {
                foreach (string linedata in this)
                    sw.WriteLine(linedata);
            }

        }
        /// <summary>
        /// Writes every line and then disposes the writer it was given.
        /// </summary>
        public void WriteToStream(StreamWriter astream)
        {
            using (astream)
            {
                foreach (string linedata in this)
                    astream.WriteLine(linedata);
            }

        }
        /// <summary>
        /// A missing file is created through WriteToFile with the current encoding. For an existing
        /// file the writer opens in append mode, and WriteToStream disposes it after writing.
        /// </summary>
        public void AppendToFile(string pfilename)
        {
            if (File.Exists(pfilename) == false)
            {
                WriteToFile(pfilename);
                return;
            }
            StreamWriter sw = new StreamWriter(pfilename, true, gEncoding);
            WriteToStream(sw);
        }
        /// <summary>
        /// Splits only at the first character of aDelimeter, whereas SplitString2Strings splits at
        /// every character of its delimiter.
        /// </summary>
        public static ArrayList splitstringbycharacter(string aString, string aDelimeter)
        {
            ArrayList vList;

            vList = new ArrayList(aString.Split(aDelimeter.ToCharArray()[0]));
            return vList;

        }
        /// <summary>
        /// ArrayList.Sort is not stable, so lines with equal keys may change their order.
        /// </summary>
        public void SortByKeyRecord(int pkeypos, int pkeylength)
        {
            this.Sort(new LPStrings_KeyComparer(pkeypos, pkeylength));
        }
        /// <summary>
        /// The decimal text of plength is passed to SplitByRecord as the marker value. Each line
        /// lands in exactly one group, the groups come back in sequence, and they are appended to
        /// the cleared list in that order.
        /// </summary>
        public void SplitAndSortByRecord(int poffset, int plength, bool RecordMarksEnd)
        {
            ArrayList tmpWrkOri = default(ArrayList);
            tmpWrkOri = SplitByRecord(poffset, plength.ToString(), RecordMarksEnd);

            this.Clear();
            foreach (LPStrings tmp1 in tmpWrkOri)
            {
                this.AddRange(tmp1);
            }

        }
        /// <summary>
        /// Lines with the same key end up next to each other. The group order comes from
        /// Hashtable.Values and is unspecified, while lines inside a group keep their original
        /// order.
        /// </summary>
        public void GroupByKey(int poffset, int plength)
        {
            ArrayList tmpWrkOri = default(ArrayList);
            tmpWrkOri = SplitByKey(poffset, plength);

            this.Clear();
            foreach (LPStrings tmp1 in tmpWrkOri)
            {
                this.AddRange(tmp1);
            }

        }
        /// <summary>
        /// Keys are taken with ExSubstring at poffset and plength. OldKey remembers the previous
        /// key so that a run of equal keys reuses newWrkOri without a hash lookup. Example: keys A,
        /// A, B, A give group A with three lines in order and group B with one.
        /// </summary>
        public ArrayList SplitByKey(int poffset, int plength)
        {
            ArrayList vList = new ArrayList();
            Hashtable tmpHash = new Hashtable();
            LPStrings newWrkOri = null;
            string OldKey = null;

            foreach (string valueloop in this)
            {
                string tmpKey = valueloop.ExSubstring(poffset, plength);

                if (tmpKey != OldKey)
                {
                    OldKey = tmpKey;
                    // Ny
                    if (tmpHash.ContainsKey(tmpKey))
                    {
                        newWrkOri = (LPStrings)tmpHash[tmpKey];
                        newWrkOri.Add(valueloop);
                    }
                    else
                    {
                        newWrkOri = new LPStrings();
                        tmpHash.Add(tmpKey, newWrkOri);
                        newWrkOri.Add(valueloop);
                    }
                }
                else
                {
                    newWrkOri.Add(valueloop);
                }
            }
            return new ArrayList(tmpHash.Values);
        }
        /// <summary>
        /// A marker line is one whose first occurrence of pvalue starts at poffset. With
        /// RecordMarksEnd false a marker opens a new group: H1, x, H2, y gives [H1, x] and [H2, y],
        /// and lines before the first marker form their own group. With RecordMarksEnd true a
        /// marker closes the current group: x, E1, y, E2 gives [x, E1] and [y, E2].
        /// </summary>
        public ArrayList SplitByRecord(int poffset, string pvalue, bool RecordMarksEnd)
        {
            ArrayList vList = new ArrayList();
            LPStrings newWrkOri = null;

            foreach (string valueloop in this)
            {
                if (valueloop.IndexOf(pvalue) == poffset)
                {
                    if (RecordMarksEnd)
                    {
                        if (newWrkOri == null)
                            vList.Add(newWrkOri = new LPStrings());
                        newWrkOri.Add(valueloop);
                        newWrkOri = null;

                    }
                    else
                    {
                        newWrkOri = new LPStrings();
                        vList.Add(newWrkOri);
                        newWrkOri.Add(valueloop);
                    }
                }
                else
                {
                    if (newWrkOri == null)
                    {
                        newWrkOri = new LPStrings();
                        vList.Add(newWrkOri);
                    }
                    newWrkOri.Add(valueloop);
                }
            }
            return vList;
        }
     
        /// <summary>
        /// Counts the lines that meet the same marker test as SplitByRecord.
        /// </summary>
        public long CountFiles(int poffset, int plength, string pNewSetRec)
        {
            int i = 0;
            foreach (string value in this)
            {
                if (value.IndexOf(pNewSetRec) == poffset)
                {
                    i = i + 1;
                }
            }
            return i;
        }
     
        /// <summary>
        /// Returns the first line that meets the marker test, or string.Empty when none does.
        /// </summary>
        public string ReturnRecord(int poffset, int plength, string pvalue)
        {
            foreach (string valueloop in this)
            {
                if (valueloop.IndexOf(pvalue) == poffset)
                {
                    return valueloop;
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Puts CRLF after every line, including the last one; an empty list gives "".
        /// </summary>
        public string AsString()
        {
            System.Text.StringBuilder vBuilder = new System.Text.StringBuilder();
            foreach (string item in this)
            {
                vBuilder.Append(item + "\r\n");
            }
            return vBuilder.ToString();
        }
	}
    #endregion
    class LpTemplateMerge
    {
        public LpTemplateMerge()
        {

        }

    }
}

namespace evriTor
{
    /// <summary>
    /// Writes a DataTable as delimited text: first a row of column names wrapped in the text
    /// delimiter, then one line per row.
    /// </summary>
    public class LpCsvExporter
    {
        protected Encoding g_encoding;
        protected string g_txtdelimiter;
        protected string g_fielddelimiter;
        protected string g_escapecrlf;

        public LpCsvExporter()
        {
            // Defaults are the system default encoding, a double quote as text delimiter and ';'
            // as field delimiter.
            g_encoding = System.Text.Encoding.Default;
            g_txtdelimiter = "\"";
            g_fielddelimiter = ";";
            g_escapecrlf = "";
        }

        public string TekstDelimiter
        {
            get { return g_txtdelimiter; }
            set { g_txtdelimiter = value; }
        }
        public string FieldDelimiter
        {
            get { return g_fielddelimiter; }
            set { g_fielddelimiter = value; }
        }
        public string EscapeString4CrLf
        {
            get { return g_escapecrlf; }
            set { g_escapecrlf = value; }
        }
        public Encoding TextEncoding
        {
            get { return g_encoding; }
            set { g_encoding = value; }
        }

        protected object EscapeCrLfWithString(string astring, string aEscapeString)
        {
            // "\r\n" is replaced first so a pair becomes one escape string instead of two.
            astring = astring.Replace("\r\n", aEscapeString);
            astring = astring.Replace("\r", aEscapeString);
            astring = astring.Replace("\n", aEscapeString);
            return astring;
        }

        /// <summary>
        /// Each field is written after the separator held from the one before, so the first field
        /// gets none and no line ends in a delimiter. Column names are written without any
        /// escaping. The writer is flushed but never disposed, so astream stays open for the
        /// caller.
        /// </summary>
        public void Export2Stream(Stream astream, DataTable table)
        {
            StreamWriter SW;
            string p_string;

            SW = new StreamWriter(astream, TextEncoding);

            // kolonnenavne
            p_string = "";
            foreach (DataColumn DC in table.Columns)
            {
                SW.Write(p_string);
                SW.Write(g_txtdelimiter + DC.ColumnName + g_txtdelimiter);
                p_string = g_fielddelimiter;
            }
            SW.WriteLine();

            // dataene
            foreach (DataRow dr in table.Rows)
            {
                p_string = "";
                string tmpString = string.Empty;

                foreach (object valueof in dr.ItemArray)
                {
                    SW.Write(p_string);
                    p_string = g_fielddelimiter;
                    // Non-string values are written with ToString, except DateTime, which uses
                    // "dd-MM-yyyy HH:mm"; DBNull writes as an empty field.
                    if (!((valueof is string)))
                    {
                        if (valueof is DateTime)
                        {
                            SW.Write(Convert.ToDateTime(valueof).ToString("dd-MM-yyyy HH:mm"));
                        }
                        else
                        {
                            SW.Write(valueof);
                        }
                    }
                    else
                    {
                        // Double quotes turn into the letter T whatever TekstDelimiter is set to,
                        // so say "hi" becomes "say ThiT". Environment.NewLine and then "\n" become
                        // spaces, and a lone "\r" stays.
                        string tmpWork = Convert.ToString(valueof).Replace("\"", "T");
                        SW.Write(g_txtdelimiter + tmpWork.Replace(Environment.NewLine, " ").Replace("\n", " ") + g_txtdelimiter);
                    }
                }
                SW.WriteLine();
            }
            SW.Flush();
        }
        /// <summary>
        /// Opens the file through a StreamWriter and hands its BaseStream to Export2Stream, which
        /// writes through a second writer of its own; the finally block closes the file even when
        /// the export throws.
        /// </summary>
        public void Export(string path, DataTable table)
        {
            StreamWriter SW;

            SW = new StreamWriter(path, false, g_encoding);
            try
            {
                Export2Stream(SW.BaseStream, table);
            }
            finally
            {
                SW.Flush();
                SW.Close();
            }
        }
    }
}

namespace ZalleVo
{
    /// <summary>
    /// Holds a sheet name, "Ark1" unless Ark is set, and a DataTable that Import2Table fills with
    /// every row of that sheet.
    /// </summary>
    public class LPImportExcel
    {
        protected DataTable gOutputtable;
        protected string gFileName;
        protected MemoryStream gLoader;
        protected StreamWriter gWriter;
        protected string gArk;
        protected string gTempWrittenfilename;

        public LPImportExcel()
        {
            gOutputtable = new DataTable();
            gArk = "Ark1";
        }
        public string Ark
        {
            get { return gArk; }
            set { gArk = value; }
        }
        public string file
        {
            get { return gFileName; }
            set { gFileName = value; }
        }

        protected string BuildConnectStringXls()
        {
            string connectString =
            string.Format(" connection string for ado excel driver ", null);
            return connectString;
        }
        /// <summary>
        /// The sheet name is put in brackets in the SELECT text. Fill adds rows to gOutputtable,
        /// which is created only once in the constructor, so a second import adds to the rows
        /// already there.
        /// </summary>
        protected void Import2Table()
        {
            string queryString =
            string.Format("Select * from [{0}]", gArk);

            using (SqlConnection conn = new SqlConnection(BuildConnectStringXls()))
            {
                try
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(queryString, conn);
                    adapter.Fill(gOutputtable);

                }
                catch (Exception exp)
                {

                    throw exp;
                }
                finally
                {
                    conn.Close();
                }
            }
        }
        public void LoadData(string afilename)
        {
        }
    }
}
