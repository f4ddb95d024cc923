using System;
using System.Collections;
using System.IO;
using System.Data;
using System.Xml;
using System.Xml.Schema;


namespace ZalleVo
{
	public class LPDatasetValidator
	{
		private string g_InputFilename;
		private string g_SchemaFilename;
		private XmlSchemaCollection g_SchemaCollection;
		private ArrayList g_errors = new ArrayList();
		private bool g_IsValid;

		public LPDatasetValidator(DataSet pDataset, string pXMLfilename)
		{
			// Load input filename for validation
			g_InputFilename = pXMLfilename;

			// Create an XSD string from the dataset.
			g_SchemaFilename = Path.GetTempFileName();
			// Validation checks documents against the dataset's structure, not against its data.
			pDataset.WriteXmlSchema(g_SchemaFilename);

			// Create Schema Collection for validation 
			g_SchemaCollection = new XmlSchemaCollection();
			// A null namespace lets the schema's own target namespace apply.
			g_SchemaCollection.Add(null, g_SchemaFilename);

			// Assume validity
			g_IsValid = true;
		}

		public ArrayList Errors
		{
			get
			{
				return g_errors;
			}
		}

		private void ValidationCallBack(object sender, ValidationEventArgs args)
		{
			// Errors are collected rather than thrown, so reading continues past the first
			// problem.
			g_IsValid = false;
			g_errors.Add(args.Message);
		}

		public bool Validate()
		{
			// Reset per call, so Errors reflects only the latest run.
			g_errors.Clear();
			g_IsValid = true;

			// Open input document 
			XmlTextReader aXmlTextReader = new XmlTextReader(g_InputFilename);
			try
			{
				// Create validating reader object
				XmlValidatingReader aValidatingReader = new XmlValidatingReader(aXmlTextReader);
				try
				{
					// Set validation handling handled by method below
					aValidatingReader.Schemas.Add(g_SchemaCollection);
					aValidatingReader.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);

					// Validate the XML document by reading it
					// Xml data is discarded in this case, we just want to validate the document
					while (aValidatingReader.Read()) ;

					return g_IsValid;
				}
				catch (Exception ex)
				{
					// Failures such as a missing or malformed file are reported as errors instead
					// of propagating.
					g_errors.Add(ex.Message);
					g_IsValid = false;
					return g_IsValid;
				}
				finally
				{
					aValidatingReader.Close();

					// Clean up after ourselves and delete the temp schema file
					if (File.Exists(g_SchemaFilename))
					{
						// The temp schema file is removed at the end of every Validate call,
						// whatever its outcome.
						File.Delete(g_SchemaFilename);
					}
				}
			}
			finally
			{
				aXmlTextReader.Close();
			}
		}
	}
}
