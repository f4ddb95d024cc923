using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;

namespace ZalleVo
{
    /// <summary>
    /// General file, string and data helpers shared by the other parts.
    /// </summary>
    public static class LPFunctions
    {
        private static readonly Random FRandom = new Random();

        /// <summary>
        /// The install folder: where the libraries of the running program stand, the same for the controller and the service.
        /// </summary>
        public static string GetAppPath()
        {
            return Path.GetDirectoryName(new Uri(typeof(LPFunctions).Assembly.CodeBase).LocalPath);
        }

        public static string[] LoadFileToStringArray(string pFilename, Encoding pEncoding)
        {
            return File.ReadAllLines(pFilename, pEncoding);
        }

        public static void SaveStringArray2Disk(string pFilename, string[] pLines, Encoding pEncoding)
        {
            File.WriteAllLines(pFilename, pLines, pEncoding);
        }

        public static void SaveListOfStringsToDisk(string pFilename, List<string> pLines, Encoding pEncoding)
        {
            File.WriteAllLines(pFilename, pLines, pEncoding);
        }

        public static MemoryStream LoadFileToMemoryStream(string pFilename)
        {
            return new MemoryStream(File.ReadAllBytes(pFilename));
        }

        public static void SaveByteArray2Disk(byte[] pData, string pFilename)
        {
            File.WriteAllBytes(pFilename, pData);
        }

        /// <summary>
        /// The text in the system default code page, the one code page 0 names.
        /// </summary>
        public static byte[] stringcharToByteArray(string pText)
        {
            return Encoding.Default.GetBytes(pText);
        }

        /// <summary>
        /// A random number from pMin up to and including pMax.
        /// </summary>
        public static int GetRandomNumber(int pMin, int pMax)
        {
            lock (FRandom)
                return FRandom.Next(pMin, pMax + 1);
        }

        public static FileInfo GetFileInfo(string pFilename)
        {
            return new FileInfo(pFilename);
        }

        public static string[] GetListOfFilenames(string pDirectory, string pMask)
        {
            return Directory.GetFiles(pDirectory, pMask);
        }

        /// <summary>
        /// Deletes the files in pDirectory that match pPattern and were last written before pOlderThan.
        /// </summary>
        public static void CleanUpDirectory(string pDirectory, DateTime pOlderThan, string pPattern)
        {
            foreach (string file in Directory.GetFiles(pDirectory, pPattern))
            {
                if (File.GetLastWriteTime(file) < pOlderThan)
                    File.Delete(file);
            }
        }

        /// <summary>
        /// Copies the object's readable properties into the row's columns of the same name;
        /// with pIgnoreErrors a value that can't be read or stored leaves its column as it was.
        /// </summary>
        public static void RefreshDataRowFromObject(DataRow pRow, object pObject, bool pIgnoreErrors)
        {
            foreach (PropertyInfo property in pObject.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                DataColumn column = pRow.Table.Columns[property.Name];
                if (column == null || !property.CanRead || property.GetIndexParameters().Length > 0)
                    continue;
                try
                {
                    object value = property.GetValue(pObject, null);
                    pRow[column] = value == null ? DBNull.Value : Convert.ChangeType(value, column.DataType);
                }
                catch (Exception)
                {
                    if (!pIgnoreErrors)
                        throw;
                }
            }
        }
    }
}
