/*
 * Splits an EDIFACT interchange into its invoice messages and writes a new interchange that holds
 * only the chosen ones. Each constructor reads the input as code page 1252 lines with one segment
 * per line, unzipping it first when it is a zip archive, and ParseAndSplit indexes each UNH-to-UNT
 * message by the invoice number in its BGM segment. Callers then pick invoices with AddInvoice or
 * AddAllInvoices, and each Result method calls GenerateOutput, which wraps the picked messages in
 * the original UNA and UNB and an adjusted UNZ. ParseAndSplit runs only from the constructors, so
 * one instance serves one input.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;
using System.Text;

using System.IO;
using System.Windows.Forms;
using ZalleVo.Extenters;

namespace ZalleVo
{
    public class LMEdiSplitter
    {
        private const int CN_CODEPAGE = 1252;
        /// <summary>
        /// Invoice numbers in the order their BGM segments appear.
        /// </summary>
        private List<string> gInvoices;
        /// <summary>
        /// Maps each invoice number to the lines of its message, UNH through UNT, as a
        /// List&lt;string&gt;.
        /// </summary>
        private Hashtable gInvoicesData;
        /// <summary>
        /// The picked invoices in the order they were added; GenerateOutput writes the messages in
        /// this order.
        /// </summary>
        private List<string> gInvoicesToExtract;
        /// <summary>
        /// Message count read from the UNZ segment; it stays 0 when no UNZ line is present.
        /// </summary>
        private int gInvoicesCount;
        private string gUNA = "";
        private string gUNB = "";
        private string gUNZ = "";

        public LMEdiSplitter(MemoryStream inStream)
        {
            gInvoices = new List<string>();
            gInvoicesToExtract = new List<string>();
            gInvoicesData = new Hashtable();
            ParseAndSplit(ReadFile(inStream));

            // Zero covers both an explicit count of 0 and a file with no UNZ line; the second
            // check compares the declared count with the number of BGM segments found.
            if (gInvoicesCount == 0)
                throw new Exception("Filen indeholder ingen faktura");
            if (gInvoicesCount != gInvoices.Count)
                throw new Exception(string.Format("Filen indeholder ikke det rigtige antal faktura. Antal faktura i UNZ+ = {0}, antal faktura i fil = {1}", gInvoicesCount.ToString(), gInvoices.Count.ToString()));

        }

        public LMEdiSplitter(string inStream)
        {
            gInvoices = new List<string>();
            gInvoicesToExtract = new List<string>();
            gInvoicesData = new Hashtable();
            ParseAndSplit(ReadFile(inStream));

            if (gInvoicesCount == 0)
                throw new Exception("Filen indeholder ingen faktura");
            if (gInvoicesCount != gInvoices.Count)
                throw new Exception(string.Format("Filen indeholder ikke det rigtige antal faktura. Antal faktura i UNZ+ = {0}, antal faktura i fil = {1}", gInvoicesCount.ToString(), gInvoices.Count.ToString()));
        }

        
        private List<string> ReadFile(string pEdiFilename)
        {
            List<string> vOutList = new List<string>();
            StreamReader vsr = null;
            MemoryStream vFileAsMemoryStream = null;
            string vRecord = "";

            vFileAsMemoryStream = new MemoryStream();
            try
            {
                // The zip branch unzips into the stream created above, while the other branch
                // replaces it with the loaded one.
                if (LPSharpZipLib.IsZipFile(pEdiFilename, ""))
                {
                    LPSharpZipLibStreamUtils.UnzipFileToStream(pEdiFilename, "", vFileAsMemoryStream);
                }
                else
                {
                    vFileAsMemoryStream = LPFunctions.LoadFileToMemoryStream(pEdiFilename); 
                }

                // Rewinds so reading starts at the first byte, whatever position loading left.
                vFileAsMemoryStream.Position = 0;
                vsr = new StreamReader(vFileAsMemoryStream, System.Text.Encoding.GetEncoding(CN_CODEPAGE));
                vRecord = vsr.ReadLine();
                while (vRecord != null)
                {
                    vOutList.Add(vRecord);
                    vRecord = vsr.ReadLine();
                }
            }
            finally
            {
                if (vsr != null) vsr.Close();
                if (vFileAsMemoryStream != null) vFileAsMemoryStream.Close();
            }

            return vOutList;
        }

        private List<string> ReadFile(MemoryStream inMemoryStream)
        {
            List<string> vOutList = new List<string>();
            StreamReader vsr = null;
            MemoryStream vFileAsMemoryStream = null;
            string vRecord = "";

            vFileAsMemoryStream = new MemoryStream();
            try
            {
                // The position is reset to 0 before unzipping, whatever position the IsZipFile
                // check left.
                if (LPSharpZipLib.IsZipFile(inMemoryStream, ""))
                {
                    inMemoryStream.Position = 0;
                    LPSharpZipLibStreamUtils.UnzipStreamToStream(inMemoryStream, "", vFileAsMemoryStream);
                }
                else
                {
                    // ToArray copies the whole buffer regardless of Position, and the finally
                    // block closes only this new stream, never the caller's.
                    vFileAsMemoryStream = new MemoryStream(inMemoryStream.ToArray());
                }

                vFileAsMemoryStream.Position = 0;
                vsr = new StreamReader(vFileAsMemoryStream, System.Text.Encoding.GetEncoding(CN_CODEPAGE));
                vRecord = vsr.ReadLine();
                while (vRecord != null)
                {
                    vOutList.Add(vRecord);
                    vRecord = vsr.ReadLine();
                }
            }
            finally
            {
                if (vsr != null) vsr.Close();
                if (vFileAsMemoryStream != null) vFileAsMemoryStream.Close();
            }

            return vOutList;
        }

        
        private void ParseAndSplit(List<string> pInputList)
        {
            
            List<string> vTextArea = new List<string>();
            string vFaktnr = "";

            gUNA = "";
            gUNB = "";
            gUNZ = "";

            gInvoices.Clear();
            gInvoicesData.Clear();
            gInvoicesToExtract.Clear();
            
            gInvoicesCount = 0;

            foreach (string vRecord in pInputList)
            {
                // The segment tag comes from the first four characters, so UNA is matched with its
                // colon and the others with their plus sign; blank lines are skipped.
                switch (vRecord.Left(4).Trim())
                {
                    case "":
                        break;
                    case "UNA:":
                        gUNA = vRecord;
                        break;
                    case "UNB+":
                        gUNB = vRecord;
                        break;
                    case "UNZ+":
                        gUNZ = vRecord;
                        // Example: "UNZ+3+REF'" splits on '+' into "UNZ", "3", "REF'" and gives a
                        // count of 3; a non-numeric count makes Convert.ToInt32 throw.
                        gInvoicesCount = Convert.ToInt32(vRecord.Split("+".ToCharArray())[1]);
                        break;
                    case "UNH+":
                        // Each UNH starts a fresh list, so messages already stored keep their own
                        // lines.
                        vTextArea = new List<string>();
                        vTextArea.Add(vRecord);
                        break;
                    case "BGM+":
                        // The invoice number is the third '+' element. Example: "BGM+380+12345+9'"
                        // gives "12345".
                        vFaktnr = vRecord.Split("+".ToCharArray())[2];
                        vTextArea.Add(vRecord);
                        gInvoices.Add(vFaktnr);
                        break;
                    case "UNT+":
                        vTextArea.Add(vRecord);
                        // A message is indexed only once its UNT is reached; Hashtable.Add throws
                        // if the same invoice number was stored before.
                        gInvoicesData.Add(vFaktnr, vTextArea);
                        break;
                    default:
                        vTextArea.Add(vRecord);
                        break;
                }
             }
        }

        
        private List<string> GenerateOutput()
        {
            List<string> vOutList = new List<string>();

            // Asking for output with nothing selected throws instead of producing an empty
            // interchange.
            if (gInvoicesToExtract.Count > 0)
            {
                // UNA and UNB are written as read, so an input that lacks one of them gets an
                // empty line in its place.
                vOutList.Add(gUNA);
                vOutList.Add(gUNB);
                foreach( string vFaktnr in gInvoicesToExtract)
                {
                    foreach (String vRecord in (List<String>)gInvoicesData[vFaktnr])
                    {
                        vOutList.Add(vRecord);
                    }
                }
                // Rewrites the control count to the number of picked messages. Example:
                // "UNZ+3+REF'" with one invoice picked becomes "UNZ+1+REF'".
                string vUNZ = gUNZ.Replace("UNZ+" + gInvoicesCount.ToString(), "UNZ+" + gInvoicesToExtract.Count.ToString());
                vOutList.Add(vUNZ);
                return vOutList;
            }
            else {
                throw new Exception("Der er ikke angivet nogen fakturanr");
            }
        }

        public List<string> InvoicesInFile
        {
            // Returns the live list, so changes made through it also change what AddAllInvoices
            // copies.
            get { return gInvoices; }
        }
       
        public void AddInvoice(string pFakturanr)
        {
             // Only invoices whose message reached UNT can be picked, and picking one twice has no
             // effect.
             if (gInvoicesData.ContainsKey(pFakturanr))
             {
                if (gInvoicesToExtract.IndexOf(pFakturanr) == -1)
                    gInvoicesToExtract.Add(pFakturanr);
             }
             else 
            {
                throw new Exception("Den angivne fakturanr findes ikke.");
            }
        }

        public void AddAllInvoices()
        {
            gInvoicesToExtract.Clear();
            // Replaces the selection with every invoice, in file order.
            gInvoicesToExtract.AddRange(gInvoices);
        }

        public void ClearAllInvoices()
        {
            gInvoicesToExtract.Clear();
        }

        public void ResultSaveToFile(string pOutputFilename)
        {
            LPFunctions.SaveListOfStringsToDisk(pOutputFilename, GenerateOutput(), System.Text.Encoding.GetEncoding(CN_CODEPAGE));
        }

        public List<string> ResultAsStringList()
        {
            return GenerateOutput();
        }

        public MemoryStream ResultAsMemoryStream()
        {
            MemoryStream vOutput;
            vOutput = new MemoryStream();
            List<string> vEdiInstream;
            string vAllText = "";
            vEdiInstream = GenerateOutput();

            foreach (string vTextLine in vEdiInstream)
            {
                // Every line, the last included, ends with CR LF.
                vAllText = vAllText + vTextLine + "\r\n";
            }

            // The bytes are written one at a time and the stream is rewound so the caller reads
            // from the start.
            byte[] vByteArr = LPFunctions.stringcharToByteArray(vAllText);
            for (int i = 0; i <= vByteArr.Length - 1; i++)
                vOutput.WriteByte(vByteArr[i]);
            vOutput.Position = 0;

            return vOutput;
        }
    }
}
