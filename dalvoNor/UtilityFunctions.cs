/*
 * Provides a helper that joins a list of strings, each followed by CRLF, and a validator that
 * checks an XML file against the schema a DataSet describes. The validator writes that schema to a
 * temp file and loads it in its constructor. Validate then reads the whole file, collects every
 * message and deletes the temp file.
 */
namespace dalvoNor {
    using System;
    using Microsoft.VisualBasic;
    using System.Collections;
    using System.Xml;
    using System.Xml.Schema;
    using System.Text;
    using System.IO;
    using System.Data;
    
    public class UtilityFunctions {

        public static string ArrayListString2String(ArrayList aList, string pAddVbCrLf="") {
            StringBuilder sb = new StringBuilder();
            // Every item must be a string, or the cast throws. Example: items a and b give a,
            // CRLF, b, CRLF; an empty list gives an empty string.
            foreach (string sItem in aList) {
                sb.Append(sItem + "\r\n");
            }
            return sb.ToString();
        }

        public class LmDatasetValidator {

            private string g_InputFilename;
            private string g_SchemaFilename;
            private XmlSchemaCollection g_SchemaCollection;
            private bool g_IsValid;

            private ArrayList g_errors = new ArrayList();
            
            public LmDatasetValidator(DataSet pDataset, string pXMLfilename) {
                g_InputFilename = pXMLfilename;
                g_SchemaFilename = Path.GetTempFileName();
                pDataset.WriteXmlSchema(g_SchemaFilename);

                g_SchemaCollection = new XmlSchemaCollection();
                g_SchemaCollection.Add(null, g_SchemaFilename);
                g_IsValid = true; 
            }
            
            public ArrayList Errors {
                get {
                    return g_errors;
                }
            }

            private void ValidationCallBack(object sender, ValidationEventArgs args) {

                // Called for each validation problem. The reader keeps going, so all messages are
                // gathered in one pass.
                g_IsValid = false;
                g_errors.Add(args.Message);
                
            }

            public bool Validate() {


                g_errors.Clear();
                g_IsValid = true;

                XmlTextReader reader = new XmlTextReader(g_InputFilename);

                try {
                    XmlValidatingReader validator = new XmlValidatingReader(reader);
                    validator.Schemas.Add(g_SchemaCollection);
                    validator.ValidationEventHandler += new ValidationEventHandler(this.ValidationCallBack);

                    // Reading to the end is what does the validating. With a handler attached,
                    // schema errors go to the callback instead of being thrown, while malformed
                    // XML or a missing file throws and is caught below.
                    while (validator.Read()) {
                    }

                    return g_IsValid;

                }catch (Exception e) {
                    g_errors.Add(e.Message);
                    g_IsValid = false;
                    return g_IsValid;

                }finally {
                    reader.Close();

                    if (File.Exists(g_SchemaFilename)) {
                        File.Delete(g_SchemaFilename);
                    }
                }
            }


        }
    }
}
