/*
 * Loads XML text into the caller's DataSet through DataSet.ReadXml, reading from a StringReader
 * that is disposed afterward.
 */
using System.Data;

namespace ZalleVo
{
    public sealed class DataSetUtils
    {

        public static void XmlString2Dataset(string pXml, DataSet pDataset)
        {
            using (System.IO.StringReader sr = new System.IO.StringReader(pXml))
                pDataset.ReadXml(sr);

        }


    }
}
