/*
 * Static helpers for the web pages: filtering characters out of text, making random letters,
 * turning text into HTML, building a character string for an EAN-13 barcode font, filling
 * DataTables from SQL Server and sending files to the browser as downloads. Ean13FontCodeConverter
 * first computes the check digit and then calls EANLeft for each of digits 2 to 7. EANLeft refills
 * the shared static parity table on every call. The SQL helpers open and close their own
 * connection around a single Fill, and both download helpers write the response and then end it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.VisualBasic;

namespace ZalleVo
{
    public sealed class Global
    {
        //Frasorterer alle tegn der IKKE skal være der
        public static String StripUønskedeTegn(String p_sTekst, String p_sLovligeTegn)
        {
            // Builds the result by appending each character of p_sTekst that also occurs in
            // p_sLovligeTegn, in input order. IndexOf gives -1 for a missing character, so the +1
            // != 0 test means "found". For example, "12-34 a" with allowed "0123456789" gives
            // "1234".
            String sNytTekst = "";
            for (int i = 0; i <= p_sTekst.Length-1; i++)
            {
                if (p_sLovligeTegn.IndexOf(p_sTekst[i].ToString())+1 != 0)
                    sNytTekst = sNytTekst + p_sTekst[i];
            }
            return sNytTekst;
        }

        // Tilføjer rundt om teksten i HTML
        public static String HTMLScramble(String p_sClearText, String p_sHTMLSpaceColor)
        {
            // Efter alle mellemrum skal der indsætes, html fontsize 0, tegn <span  style="font-family:impact" style="font-size:0"> </span>  
            String [] arrOfStrings;
            String sHtml = String.Empty;
            // Splitting on single spaces drops the spaces themselves. Two spaces in a row give an
            // empty word, which still gets its own span.
            arrOfStrings = p_sClearText.Split(" ".ToCharArray());


            // Opret et random ord i input-aray som ordene skal placeres imellem
            // Et ord placeres før eller efter seperatoren (med store bogstaver)
            // Derefter placeres et ord med mindre bogstaver NB!! inden for begge parenteser af HTMN
            // Den sorte farve fjernes så vi kun ser disse afvigende ord.
            // Vi sætter tegnet i randow mellem tegn 65 og 91 i ascii
            // Okay denne implementation er måske ikke den mest optimale men den virker.
            System.Random rRandom = new System.Random();
            System.Random rx = new System.Random();
            System.Random ry = new System.Random();
            
            // Denne løkke sætter bogstavet i ordende op
            char cTegn;
            String sRandTegn;
            foreach (String sOrd in arrOfStrings)
            {
            String sOrdTegn = sOrd;
            // Next excludes its upper bound, so the code runs from 65 to 90, an uppercase letter A
            // to Z; DanRandomStreng uses the same range.
            cTegn = Strings.Chr(rRandom.Next(65,91));
            // Vælg det ene af to ord der skal placeres alfabetisk første kan tilføjes foran eller bagved
            if (ry.Next(0,2)==0)
                {
                if (rx.Next(0, 2) == 0)
                    sRandTegn = " " + cTegn;
                else
                    sRandTegn = cTegn + " ";
                }
            else
                {
                if (rx.Next(0, 2) == 0)
                    sRandTegn = (" " + cTegn).ToLower();
                else
                    sRandTegn = (cTegn + " ").ToLower();
                }

             // Every word, the last one included, is followed by a span with a font size of 0px,
             // the colour from p_sHTMLSpaceColor and one random letter with a space on one side.
             // For example, "ab cd" becomes ab<span …> Q</span>cd<span …>q </span>. The colour
             // text is inserted exactly as given.
             sHtml = sHtml + sOrdTegn + "<span style=\"color:" + p_sHTMLSpaceColor + ";font-size:0px\">" + sRandTegn + "</span>";
            }
            return sHtml;
        }
        /// <summary>
        /// Returns p_iAntalTegn random lowercase letters; a count of zero or less gives an empty
        /// string.
        /// </summary>
        public static String DanRandomStreng(int p_iAntalTegn)
        {
            String sRandomStreng = "";
            System.Random rRandom = new System.Random();
            for (int iPos = 1; iPos <= p_iAntalTegn; iPos++)
                sRandomStreng = sRandomStreng + Strings.Chr(rRandom.Next(65, 91));
            return sRandomStreng.ToLower();
        }

        public static String ConvertCrLfToHtml(String p_sText)
        {
            // CRLF pairs must be replaced first so each pair becomes a single <br>; doing "\n"
            // first would leave a "\r" in front of every break. A lone "\r" is not changed.
            return p_sText.Replace("\r\n", "<br>").Replace("\n", "<br>");
        }

        // 1. Lav EAN13 Viewerkode
        public static String Ean13FontCodeConverter(String sEan)
        {
            String sBarCodeData = String.Empty;
            int i;
            int tally = 0;
            int weighted = 0;
            int checksum;
            // A 13-digit input loses its last digit, which is computed again below. Any length
            // other than 12 or 13 returns an empty string.
            if (sEan.Length == 13)
                sEan = sEan.Substring(0, 12);
            if (sEan.Length == 12)
            {
                // Digits at odd positions count once and digits at even positions count three
                // times. For 123456789012 the odd sum is 26 and the even sum is 22 × 3 = 66. Then
                // 92 mod 10 is 2, so the check digit is 10 − 2 = 8; a remainder of 0 gives check
                // digit 0.
                for (i = 1; i <= sEan.Length; i = i + 2)
                {
                    tally = tally + (int) Conversion.Val(sEan.Substring(i - 1, 1));
                }
                for (i = 2; i <= sEan.Length; i = i + 2)
                {
                    weighted = weighted + (int) Conversion.Val(sEan.Substring(i - 1, 1));
                }
                weighted = weighted*3;
                weighted = (weighted + tally)%10;
                if (weighted > 0)
                    weighted = 10 - weighted;
                // Output order: the first digit offset by 117, then "<", then digits 2–7 through
                // EANLeft, then "=", then digits 8–12 offset by 97, then the check digit offset by
                // 97, then "<". A valid input gives 16 characters.
                for (i = 1; i <= sEan.Length; i++)
                {
                    if (i == 1)
                    {
                        // Fonten skal skrues sammen hvad angår EAN-13 så først
                        // udskrives  <  som center marker
                        // kun de lige positioner bruges til venstre side af streegkode
                        sBarCodeData = new String(
                            new[] {Strings.Chr(Convert.ToInt32((Conversion.Val(sEan.Substring(0, 1)) + 117)))});
                    }
                    if (i == 1) sBarCodeData = sBarCodeData + "<";
                    if (i > 1 && i < 8) sBarCodeData = EANLeft(i, weighted, sEan, sBarCodeData);
                    // This must run before the next test, because at i == 8 both tests apply and
                    // the "=" has to come before digit 8.
                    if (i == 8) sBarCodeData = sBarCodeData + "=";
                    if (i > 7 && i < 13)
                        sBarCodeData = sBarCodeData +
                                       Strings.Chr(Convert.ToInt32((Conversion.Val(sEan.Substring(i - 1, 1)) + 97)));
                }
                sBarCodeData = sBarCodeData + Strings.Chr(weighted + 97);
                sBarCodeData = sBarCodeData + "<";
                return sBarCodeData;
            }
            else
                return "";
        }

        private static string[] EANLeft_EAN_Parity = new string[11];

        /// <summary>
        /// Appends one character for the digit at 1-based position Offset (2 to 7). The first digit
        /// d of sEan selects table row d + 1, and the letter at index Offset − 2 of that row
        /// chooses an offset of 33 ("A") or 107 ("B"). For a first digit of 1 the row is AABABB, so
        /// position 4 gets its digit + 107.
        /// </summary>
        public static String EANLeft(int Offset, int Check, String sEan, String sBarCodeData)
        {
            EANLeft_EAN_Parity[1] = "AAAAAA";
            EANLeft_EAN_Parity[2] = "AABABB";
            EANLeft_EAN_Parity[3] = "AABBAB";
            EANLeft_EAN_Parity[4] = "AABBBA";
            EANLeft_EAN_Parity[5] = "ABAABB";
            EANLeft_EAN_Parity[6] = "ABBAAB";
            EANLeft_EAN_Parity[7] = "ABBBAA";
            EANLeft_EAN_Parity[8] = "ABABAB";
            EANLeft_EAN_Parity[9] = "ABABBA";
            EANLeft_EAN_Parity[10] = "ABBABA";
            String EAN_Parity_Item = EANLeft_EAN_Parity[(int) Conversion.Val(sEan.Substring(0, 1)) + 1];
            String EAN_Parity_Parity_Item = EAN_Parity_Item.Substring(Offset - 1 - 1, 1);
            if (EAN_Parity_Parity_Item == "A")
                sBarCodeData = sBarCodeData + Strings.Chr(Convert.ToInt32((Conversion.Val(sEan.Substring(Offset - 1, 1)) + 33)));
            // Offset er iterations variablen
            if (EAN_Parity_Parity_Item == "B")
                sBarCodeData = sBarCodeData + Strings.Chr(
                    Convert.ToInt32((Conversion.Val(sEan.Substring(Offset - 1, 1)) + 107)));
            return sBarCodeData;
        }

        /// <summary>
        /// A timeout of 0 or less leaves the command's default timeout in place.
        /// </summary>
        public static DataTable CreateDataTableFromSql(String p_sSql, String p_sConStr, int p_iCommandTimeout = 0)
        {
            var cmd = new SqlCommand(p_sSql);
            if (p_iCommandTimeout > 0)
                cmd.CommandTimeout = p_iCommandTimeout;
            return CreateDataTableFromSql(cmd, p_sConStr);
        }

        public static DataTable CreateDataTableFromSql(SqlCommand p_oCommand, String p_sConStr)
        {
            DataTable dt = new DataTable();
            SqlConnection con = new SqlConnection(p_sConStr);
            // Attaches a new connection to the caller's command. The connection is closed in
            // finally even when Fill throws, and the command still refers to it afterwards.
            p_oCommand.Connection = con;
            con.Open();
            try
            {
                SqlDataAdapter da = new SqlDataAdapter(p_oCommand);
                dt = new DataTable();
                da.Fill(dt);
            }
            finally
            {
                con.Close();
            }
            return dt;
        }

        /// <summary>
        /// Same pattern as above, but fills the caller's ptable rather than a new one, so rows it
        /// already holds are not cleared first.
        /// </summary>
        public static void FillDataTableFromSql(DataTable ptable, SqlCommand pcommand, String pconstr)
        {
            var con = new SqlConnection(pconstr);
            pcommand.Connection = con;
            con.Open();
            try
            {
                var da = new SqlDataAdapter(pcommand);
                da.Fill(ptable);
            }
            finally
            {
                con.Close();
            }
        }


        public static void JsAddOnEnterDoLinkButton(TextBox p_oTextbox, LinkButton p_oLinkButton)
        {
            // Key presses other than Enter (key code 13) go through unchanged. Enter is cancelled
            // and instead raises a postback whose event target is the link button's ID.
            String scriptString =
                "if (window.event.keyCode != 13) return true; else {event.returnValue = false; __doPostBack('" +
                p_oLinkButton.ID + "',''); return false;}";
            p_oTextbox.Attributes.Add("OnKeyPress", scriptString);
        }


                                     public static void ForceDownloadFile(string pFilePath, string pOutputFilename, Page pPage, bool pUseUrl)
        {
            if (pUseUrl)
                pFilePath = pPage.Server.MapPath("~/" + pFilePath);

            FileInfo objImage = new FileInfo(pFilePath);
            if (objImage.Exists)
            {
                var filetype = objImage.Extension.TrimStart('.');

                pPage.Response.Clear();
                // The extension is compared case-insensitively. .fla is sent as text/plain, and
                // any unlisted extension as application/octet-stream.
                switch (filetype.ToLower())
                {
                    case "xml":
                        pPage.Response.ContentType = "text/xml";
                        break;
                    case "zip":
                        pPage.Response.ContentType = "application/zip";
                        break;
                    case "xls":
                        pPage.Response.ContentType = "application/vnd.ms-excel";
                        break;
                    case "txt":
                        pPage.Response.ContentType = "text/plain";
                        break;
                    case "fla":
                        pPage.Response.ContentType = "text/plain";
                        break;
                    default:
                        pPage.Response.ContentType = "application/octet-stream";
                        break;

                }

                try
                {
                    pPage.Response.AddHeader("content-disposition",
                        "attachment;filename=\"" + pOutputFilename + "\"");
                    pPage.Response.AddHeader("content-length", objImage.Length.ToString());
                    pPage.Response.WriteFile(pFilePath);
                    // Response.End ends the request by throwing ThreadAbortException, and the
                    // empty catch takes that one alone: a failed write or header reaches the caller.
                    pPage.Response.End();
                }
                catch (System.Threading.ThreadAbortException)
                {

                }
            }
            
        }

        /// <summary>
        /// Sends all bytes of the stream, because ToArray ignores Position. Unlike
        /// ForceDownloadFile, it does not clear earlier output, and the exception Response.End
        /// throws reaches the caller.
        /// </summary>
        public static void ForceDownloadFileFromMemoryStream(MemoryStream pMemoryStream, string pOutputFilename, Page pPage, string pResponeContentType)
        {
            pPage.Response.ContentType = pResponeContentType;
            pPage.Response.AddHeader("content-disposition",
                "attachment;filename=\"" + pOutputFilename + "\"");
            pPage.Response.AddHeader("content-length", pMemoryStream.Length.ToString());

            pPage.Response.BinaryWrite(pMemoryStream.ToArray());
            pPage.Response.End();
        }

    }
}
