using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;

namespace ZalleVo
{
    /// <summary>
    /// Base parser: Loader holds the file lines, Parse turns them into a DataTable with one column
    /// per field of the first line. Subclasses change how a line is split and how column names are
    /// found.
    /// </summary>
    public class LPParser
    {
        protected LPStrings gStrings;
        protected DataTable gOutputtable;
        protected bool gFieldNames ;
        protected bool gAllowRagged ;
        /// <summary>
        /// The field delimiter is stored as a regex fragment, because SplitString inserts it into a
        /// regular expression pattern; SplitString escapes a plain quote text delimiter itself.
        /// </summary>
        protected String gtextdelimiter = "\"";
        protected String gfielddelimiter = ";";
        public Boolean AllowRagged
        {
            get{return gAllowRagged;}
            set{gAllowRagged=value;}
        }
        public String textdelmiter
        {
            get{return gtextdelimiter;}
            set{
                // An empty text delimiter falls back to a double quote, so the split pattern
                // always has a quote character to balance against.
                if (value=="")
                    gtextdelimiter = "\"";
                    else gtextdelimiter=value;
            }
        }

        public String fielddelimiter
        {
            get
            {
                return gfielddelimiter;
            }
            set
            {
                // The literal "{tab}" is accepted, case-insensitively, and becomes the regex
                // escape for a tab character.
                if (value.ToLower() == "{tab}")
                    gfielddelimiter = "\\t";
                else
                    gfielddelimiter = value;
            }
        }

        public Boolean FieldNames
        {
            get{ return gFieldNames;}
            set
            {
                gFieldNames = value;
            }
        }
        // Metoden splitter en enkelt tekststreng som er en linie fra filen op i felt - virker kun for 1 record ad gangen
        public static Array SplitString( string  strInput,string afielddel,string atxtdel, Boolean RemoveEmptyEntries=false)
        {
            string pattern;
            Regex rgx;
            string Midstring;
            Array leftSplit;
            // Konstruerer det regulære udtryk ud fra my felt og tekstseperatorer
            pattern = ",(?=([^']*'[^']*')*(?![^']*'))";
            // A field delimiter given as "\b" is treated as a tab. In a regex, \b would otherwise
            // match word boundaries.
            if (afielddel=="\\b") // Hvis bar et enkelt "\"
                afielddel = "\\t";
            // The comma in the template is swapped for the field delimiter, and the apostrophe for
            // the text delimiter. A delimiter therefore only splits when it is followed by an even
            // number of text delimiters, that is, when it stands outside quotes.
            pattern = pattern.Replace(",", afielddel);

            string fulltxtdel = atxtdel;
            // The unescaped value is kept in fulltxtdel so the quotes can be trimmed after the
            // split. Only the copy placed in the pattern is escaped.
            if (atxtdel=="\"")
                atxtdel = "\\\"";

            pattern = pattern.Replace("'", atxtdel);

            rgx = new Regex(pattern,RegexOptions.IgnoreCase);

            // Bytter om på det regulære udtryk og erstatter det med kilde strengen
            // herved bliver der placeret et motytet tegn - dvs de IKKE væsentlige tegn
            // erstattes af CHR(8)..
            Midstring = rgx.Replace(strInput, "\x0008");

            //Nu splittes den krype med det nye regulære udtryk navnlig [CHR(8)]
            leftSplit = Midstring.Split("\x0008".ToCharArray()[0]);
            
            // Teksterne i fonten kommmer dog med i hver param - disse skal fjernes.
            // Resultatet af splitting returneres først i næste ..
            List<string> le = new List<string>();
            // With an empty text delimiter the loop is skipped completely, so RemoveEmptyEntries
            // then returns an empty array.
            if (fulltxtdel != "")
            {
                for (int i = 0; i <= leftSplit.Length-1; i++)
                {
                    string tt = (string)leftSplit.GetValue(i);
                    // Quotes are only removed from fields that both start and end with them.
                    // TrimStart/TrimEnd remove every repeated quote character, so a field such as
                    // """a""" becomes "a".
                    if (tt.StartsWith(fulltxtdel) && tt.EndsWith(fulltxtdel))
                    {
                        tt = tt.TrimStart(fulltxtdel.ToCharArray());
                        tt = tt.TrimEnd(fulltxtdel.ToCharArray());
                        leftSplit.SetValue(tt, i);
                    }
                    if (RemoveEmptyEntries)
                    {
                      if( ((string)leftSplit.GetValue(i)).Trim() != "" )
                        le.Add((string)leftSplit.GetValue(i));
                    }
                }
            }
            if (RemoveEmptyEntries)
                return le.ToArray();
            else
                return leftSplit;    
        }
        public Array SplitRegExp(string aString)
        {
            return SplitString(aString, gfielddelimiter, gtextdelimiter);
        }
        // Denne funktion splitter den første record op. Indholdet bliver til felt/kolonnenavne i tabellens kolonner
        public virtual ArrayList GetFieldsFromFirstRecord()
        {
            ArrayList myFields = new ArrayList();
            // An empty loader and an empty first line are both rejected here, because the column
            // count is taken from this line.
            if (gStrings.Count == 0)
                throw new Exception("Filen der importeres indenholder ingen data.");
            if (Strings.Trim(Convert.ToString(gStrings[0])) == "")
                throw new Exception("Første linie i filen indenholder ingen data. Dette er ikke korrekt for csv, flv eller xls");
            if (FieldNames)
            {
                foreach (string record in SplitRegExp(Convert.ToString(gStrings[0])))
                {
                    // Column names are the first-line fields with any leftover text delimiter text
                    // removed.
                    myFields.Add(record.Replace(gtextdelimiter, ""));
                }
            }
            else
            {
                int i = 0;
                foreach (string record in SplitRegExp(Convert.ToString(gStrings[0])))
                {
                    // Without header names, columns are numbered from zero: three fields give
                    // Felt0, Felt1, Felt2.
                    myFields.Add("Felt" + i.ToString());
                    i = i + 1;
                }
            }
            return myFields;
        }

        // Denne metode opretter datatablel og ændrer 
        // indlæses den først og returnerer Datatable
        protected void CreateTable()
        {
            // Tabel strukturen bliver her oprtettet TablStruktur
            gOutputtable = new DataTable("ParsedFile");
            // The column count is fixed by the first line. Every following line is checked against
            // it in Import2Table.
            ArrayList parameter = GetFieldsFromFirstRecord();
            foreach (string col in parameter)
                gOutputtable.Columns.Add(col);
        }

        protected virtual System.Array SplitRecord2Array(string astring)
        {
            return(SplitRegExp(astring));
        }

        // Metode indlæser de optiske tabeldata til datatabellen
        protected virtual void Import2Table()
        {
            // Start indlæsning af value i DataTabellen.
            int i;
            i = 0;
            CreateTable();
            // Data starts at line 1 when the first line holds field names, otherwise at line 0.
            if (FieldNames)
                i = 1;
            else
                i = 0;
            // Sidste linie kan kun være en fejl.
            if (gStrings[gStrings.Count - 1] == "" && gStrings.Count > 1) {
                gStrings.RemoveAt(gStrings.Count - 1);
            }
            // A file holding only a header produces an empty table here, and Parse then throws on
            // zero rows.
            if (FieldNames && gStrings.Count == 1)
            {
                gOutputtable.Clear();
                return;
            }

            for (int ctr = i; ctr <= gStrings.Count-1; ctr++)
            {
                // An empty line is only rejected when the table has more than one column. In a
                // one-column table it becomes a row with an empty value.
                if (gStrings[ctr] == "" && gOutputtable.Columns.Count>1)
                    throw new Exception(string.Format("Linie {0} overholder ikke det nødvendige antal oplysninger/kolonner", (object)ctr));
                var values = SplitRecord2Array(Convert.ToString(gStrings[ctr]));

                if (!gAllowRagged && values.Length != gOutputtable.Columns.Count)
                    throw new Exception(string.Format("LPParse. Struktur fejl. Record {0:g} indenholder et forkert antal felter i forhold til angivne tabel struktur", (object)ctr));

                DataRow row = gOutputtable.NewRow();
                // Every row gets exactly one slot per column. In ragged mode, missing fields stay
                // null and surplus fields are cut off by mylen.
                object[] rowvalues = new object[gOutputtable.Columns.Count-1+1];
                int mylen;
                if (gAllowRagged)
                {
                   if (gOutputtable.Columns.Count > values.Length)
                       mylen = values.Length;
                   else
                       mylen = gOutputtable.Columns.Count;

                }
                else mylen = gOutputtable.Columns.Count;

                Array.Copy(values, rowvalues, mylen);
                row.ItemArray = rowvalues;
                gOutputtable.Rows.Add(row);
            }
        }

        public LPParser()
        {
            gStrings = new LPStrings();
            gOutputtable = null;
            
        }
        public LPStrings Loader { get { return gStrings; } set { gStrings =value; } }

        // Metoden indlæser den aktuelle loader og opretter tabel 
        // returnerer data som datatable..
        public DataTable Parse()
        {
            Import2Table();
            // Zero rows is always treated as an error, so callers never receive an empty table
            // from Parse.
            if (gOutputtable.Rows.Count == 0)
                throw new Exception(".Parsing af fil gav 0 records. Dette er en fejl.");
            return gOutputtable;
        }

    }
}
