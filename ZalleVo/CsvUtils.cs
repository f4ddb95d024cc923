/*
 * Reads a whole CSV stream into a list of typed records through CsvHelper, replacing the default
 * delimiter when one is given.
 */
using CsvHelper;
using CsvHelper.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ZalleVo
{
    public class CsvUtils
    {
        public List<T> ReadCsvFile<T>(TextReader pSReader, string pNonStandardDelimiter) where T : class
        {
            var csv = new CsvReader(pSReader);
            if (pNonStandardDelimiter != null)
            {
                csv.Configuration.Delimiter = pNonStandardDelimiter;
            }
            try
            {
                // ToList reads every row inside the try, so any CsvHelper parse error is rethrown
                // as a plain Exception carrying only its message.
                return csv.GetRecords<T>().ToList();
            }
            catch (CsvHelper.CsvHelperException e)
            {
                throw new System.Exception("CsvReaderException " + e.Message);
            }
        }

    }
}
