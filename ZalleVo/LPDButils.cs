using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;


namespace ZalleVo
{
	public sealed class LPDButils
	{

		/// <summary>
		/// Copy an a row of the data retuls to HashTable
		/// </summary>
		public static void CopyATable(DataTable aSrcTable, Hashtable aHashTabel, string pKeyField, string pValueField)
		{
			foreach (DataRow aDataRow in aSrcTable.Rows)
			{
				// Hashtable.Add throws on a duplicate key, and keys are compared as strings, so
				// two values that print the same collide.
				aHashTabel.Add(aDataRow[pKeyField].ToString(), aDataRow[pValueField]);
			}
		}

		/// <summary>
		/// Copy an a row of the data retuls to HashTable
		/// </summary>
		public static void CopyAArray(DataRow[] aSrcArray, Hashtable aHashTabel, string pKeyField, string pValueField)
		{
			foreach (DataRow aDataRow in aSrcArray)
			{
				aHashTabel.Add(aDataRow[pKeyField].ToString(), aDataRow[pValueField]);
			}
		}

		/// <summary>
		/// Copy a row of the data from datatable object to a data dables
		/// </summary>

		public static void CopyATable(DataView aSrcView, DataTable aDestTable)
		{
			// BeginLoadData suspends notifications, index upkeep and constraint checks during the
			// loop. EndLoadData in finally turns them back on even if a row fails, and may itself
			// throw on a constraint breach.
			aDestTable.BeginLoadData();
			try
			{
                foreach (DataRowView aSrcRow in aSrcView)
				{
					// ItemArray is matched by position, so the destination columns must follow the
					// source's order and types.
					aDestTable.Rows.Add(aSrcRow.Row.ItemArray);
				}
			}
			finally
			{
				aDestTable.EndLoadData();
			}
			// Only reached when loading succeeded; marks added rows Unchanged, so a later adapter
			// update will not insert them.
			aDestTable.AcceptChanges();
		}

		/// <summary>
		/// Copy a row of the data from datatable object to a data dables
		/// </summary>

		public static void CopyATable(Array aSrcArray, DataTable aDestTable)
		{
			aDestTable.BeginLoadData();
			try
			{
				// Every element must be a DataRow or the cast throws.
				foreach (DataRow aSrcRow in aSrcArray)
				{
					aDestTable.Rows.Add(aSrcRow.ItemArray);
				}
			}
			finally
			{
				aDestTable.EndLoadData();
			}
			aDestTable.AcceptChanges();
		}

		/// <summary>
		/// Copy a row of the data from a data table object to another data table
		/// </summary>

		public static void CopyATable(DataTable aSrcTable, DataTable aDestTable)
		{
			aDestTable.BeginLoadData();
			try
			{
				foreach (DataRow aSrcRow in aSrcTable.Rows)
				{
					aDestTable.Rows.Add(aSrcRow.ItemArray);
				}
			}
			finally
			{
				aDestTable.EndLoadData();
			}
			aDestTable.AcceptChanges();
		}

		/// <summary>
		/// Build HashTable from an SQL string
		/// </summary>
		public static Hashtable GetHashTable(string pKey, string pValue, string pSql, string pConnectString)
		{
			SqlConnection a_Connection;
			SqlCommand lcmdlocal = null;
			SqlDataReader lReader = null;
			Hashtable a_HashEffective = new Hashtable();

			a_Connection = new SqlConnection(pConnectString);
			// Open sits outside try, so a failed open leaves nothing to close.
			a_Connection.Open();
			try
			{
				lcmdlocal = new SqlCommand(pSql);
				lcmdlocal.Connection = a_Connection;
				lReader = lcmdlocal.ExecuteReader();
				while (lReader.Read())
				{
					// Only the first row per key is kept and later duplicates are skipped, so the
					// query's row order decides the value. Keys stay as column objects, not
					// strings.
					if (!a_HashEffective.ContainsKey(lReader[pKey]))
					{
						a_HashEffective.Add(lReader[pKey], lReader[pValue]);
					}
				}
				return a_HashEffective;
			}
			finally
			{
				if (lReader != null)
				{
					lReader.Close();
				}
				if (lcmdlocal != null)
				{
					lcmdlocal.Dispose();
					lcmdlocal = null;
				}
				// Reader is closed before the connection, and the connection closes even when the
				// query throws.
				a_Connection.Close();
			}
		}

		/// <summary>
		/// Build HashTable from an SQL string, first column is Key, 2nd is Value
		/// </summary>
		public static Hashtable GetHashTable(string pSql, string pConnectString)
		{
			SqlConnection a_Connection;
			SqlCommand lcmdlocal = null;
			SqlDataReader lReader = null;
			Hashtable a_HashEffective = new Hashtable();

			a_Connection = new SqlConnection(pConnectString);
			a_Connection.Open();
			try
			{
				lcmdlocal = new SqlCommand(pSql);
				lcmdlocal.Connection = a_Connection;
				lReader = lcmdlocal.ExecuteReader();
				while (lReader.Read())
				{
					// The query needs at least two columns; any further ones are ignored.
					if (!a_HashEffective.ContainsKey(lReader[0]))
					{
						a_HashEffective.Add(lReader[0], lReader[1]);
					}
				}
				return a_HashEffective;
			}
			finally
			{
				if (lReader != null)
				{
					lReader.Close();
				}
				if (lcmdlocal != null)
				{
					lcmdlocal.Dispose();
					lcmdlocal = null;
				}
				a_Connection.Close();
			}
		}
	}
}
