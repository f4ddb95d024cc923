/*
 * Defines the record shape CsvHelper fills when reading CSV rows, binding the LmGroupNumber and
 * CustomerNumber header columns to string properties.
 */
using System.Windows.Forms;
using System.Data.SqlClient;

using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;

namespace ZalleVo
{
    public class CsvParentMapping
    {
        public class PunchoutMapping
        {
            [Name("LmGroupNumber")]
            public string LmGroupNumber { get; set; }
            [Name("CustomerNumber")]
            public string CustomerNumber { get; set; }
        }
    }
}
