/*
 * Builds and runs a parameterized SQL update on one table. Each Tilføj overload records a column
 * name and adds an @name parameter to the shared command, and Where holds the raw condition text.
 * DBOpdater has BygSQL build the statement and returns the number of affected rows. With the
 * transaction constructor the command is bound to that transaction, and DBLuk then refuses to
 * close the connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.VisualBasic;
using System.Collections.Generic;

namespace ZalleVo
{
	public class LP_DBOpdater
	{
		//*******************************************************************************
		//**** globale variable
		//
		private string g_sConStr;
		private Collection g_oFelter;
		private SqlCommand g_oSQLCommand;
		private SqlConnection g_oSQLConnection;
		private string g_sTableName;
		/// <summary>
		/// Must be set before DBOpdater runs. BygSQL adds it verbatim after where, so any values in
		/// it are part of the SQL text, not parameters.
		/// </summary>
		private string g_sWhere;
	    public string Where
	    {
	        set { g_sWhere = value; }
            get { return g_sWhere; }
	    }
	   
        public LP_DBOpdater(string p_sConnectionString, string p_sTableName)
		{
			g_sConStr = p_sConnectionString;
			g_oFelter = new Collection();
			// Not attached to the command; DBOpdater opens its own connection when the command has
			// none.
			g_oSQLConnection = new SqlConnection( g_sConStr );
			g_oSQLCommand = new System.Data.SqlClient.SqlCommand();
			//
			g_sTableName = p_sTableName;
			//
		}

        public List<DbFelterModel> GetDbFelter()
        {
            var lstFelter = new List<DbFelterModel>();
            // Reads back each parameter added so far, with the @ stripped and the value as text.
            for (int x = 0; x <= g_oSQLCommand.Parameters.Count -1 ; x++)
            {
                var objFelt = new DbFelterModel();
                objFelt.Feltnavn = g_oSQLCommand.Parameters[x].ParameterName.Replace("@", "");
                objFelt.FeltValue = g_oSQLCommand.Parameters[x].SqlValue.ToString();
                lstFelter.Add(objFelt);
            }
            return lstFelter;
        }
        
		//********************************************************************
		//***** Procedurer til at tilføje felter til opdateringskommando.
		//********************************************************************
		public void Tilføj( string p_sFeltnavn , string p_sData )
		{
			g_oFelter.Add(p_sFeltnavn );
			// A null string is stored as an empty string rather than NULL.
			g_oSQLCommand.Parameters.AddWithValue( "@"+p_sFeltnavn , ( p_sData == null ) ? "" : p_sData );
		}
		//
		public void Tilføj( string p_sFeltnavn , int p_iData )
		{
			g_oFelter.Add(p_sFeltnavn);
			g_oSQLCommand.Parameters.AddWithValue( "@" +p_sFeltnavn , p_iData);
		}

		public void Tilføj( string p_sFeltNavn , decimal p_dData )
		{
			g_oFelter.Add( p_sFeltNavn );
			g_oSQLCommand.Parameters.AddWithValue( "@" +p_sFeltNavn , p_dData);
		}

		public void Tilføj( string p_sFeltNavn , double p_dData )
		{
			g_oFelter.Add( p_sFeltNavn );
			g_oSQLCommand.Parameters.AddWithValue( "@" + p_sFeltNavn , p_dData );
		}
        //
        public void TilføjNull(string p_sFeltNavn)
        {
            g_oFelter.Add(p_sFeltNavn);
            g_oSQLCommand.Parameters.AddWithValue("@" + p_sFeltNavn, DBNull.Value);
        }
		//
		public void Tilføj( string p_sFeltNavn , System.DateTime p_oData )
		{
			g_oFelter.Add( p_sFeltNavn );
            // Zero ticks, as in default(DateTime), is written as NULL; any other date is sent
            // unchanged.
            if (p_oData.Ticks == 0)
            {
                g_oSQLCommand.Parameters.AddWithValue("@" + p_sFeltNavn, DBNull.Value);
            }
            else
            {
                g_oSQLCommand.Parameters.AddWithValue("@" + p_sFeltNavn, p_oData);
            }
		}

		public void Tilføj( string p_sFeltNavn , bool p_bData )
		{
			g_oFelter.Add( p_sFeltNavn );
			g_oSQLCommand.Parameters.AddWithValue( "@" + p_sFeltNavn , p_bData );
		}

        public void Tilføj(string p_sFeltNavn, byte[] p_bData)
        {
            g_oFelter.Add(p_sFeltNavn);
            // The parameter is sized to the array length, then its value is set by looking it up
            // by name. A null array throws when its Length is read.
            g_oSQLCommand.Parameters.Add("@" + p_sFeltNavn, System.Data.SqlDbType.VarBinary, p_bData.Length);
            g_oSQLCommand.Parameters["@" + p_sFeltNavn].Value = p_bData;
        }
		//
		//***********************************************************************
		//**** lukker db connection
		//***********************************************************************
		public void DBLuk()
		{
			// Refuses to close while the command carries a transaction; otherwise closes whichever
			// connection the field currently holds.
			if( g_oSQLCommand.Transaction == null )
			{
				g_oSQLConnection.Close();
			}
			else
			{
				throw new Exception( "lp_DBOpdater. Du kan ikke lukke en database connection, der har ucommited transaktioner.");
			}
		}

        /// <summary>
        /// SQL kommando, der er blevet genereret.
        /// </summary>
        public SqlCommand Command
		{
			get { return g_oSQLCommand; }
		}
		//
		//***********************************************************************
		//**** Opdaterer database
		//***********************************************************************
		public long DBOpdater()
		{
			//
			string sSql = this.BygSQL();
			//
			if( g_oSQLCommand.Connection == null )
			{
				// A missing connection means the connection-string constructor was used, so a new
				// connection replaces the field, is opened and attached, and stays open until
				// DBLuk.
				g_oSQLConnection = new System.Data.SqlClient.SqlConnection(g_sConStr);
				g_oSQLConnection.Open();
				g_oSQLCommand.Connection = g_oSQLConnection;
			}
			// ExecuteNonQuery's row count is widened to long; 0 means the where condition matched
			// no rows.
			g_oSQLCommand.CommandText = sSql;
		
			//
			return g_oSQLCommand.ExecuteNonQuery();

		}
		//***********************************************************************
		//**** CommandString til updates
		//***********************************************************************
		protected string BygSQL()
		{
			// Produces one column=@column pair per added column, in order. For example,
			// Tilføj("Navn",…) with Where "Id=5" on table T gives update T set Navn=@Navn where
			// Id=5.
			string retval ;
			string sKolNavn = "";
			//
			bool bFirst;

			bFirst = true;	
			//
			foreach (string felt in g_oFelter)
			{
				string sFeltNavn = felt;
				//
				if( bFirst == true )
				{
					bFirst = false;
				}
				else
				{
					sKolNavn +=", ";
				}
				sKolNavn += sFeltNavn + "=@"+ sFeltNavn;
			}
			//
			retval = "update " + g_sTableName + " set " + sKolNavn + " where " + g_sWhere;
			//
			return retval;
		}
		//*************************************************************
		//***** wrappers til SqlConnection. Brugbart ved fx. transactions
		//*************************************************************
		public SqlConnection Connection()
		{
			// After DBOpdater this returns the connection it opened, not the one created in the
			// constructor.
			return g_oSQLConnection;
		}

        public LP_DBOpdater(SqlTransaction p_sTransaction, string p_sTableName)
		{
			//
			g_sConStr = p_sTransaction.Connection.ConnectionString;
			g_oFelter = new Collection();
			//
			g_oSQLConnection = p_sTransaction.Connection;
			// The transaction's connection is opened only if closed, then bound to the command
			// together with the transaction.
			if( g_oSQLConnection.State == ConnectionState.Closed )
			{
				g_oSQLConnection.Open();
			}
			//
			g_oSQLCommand = new System.Data.SqlClient.SqlCommand();
			g_oSQLCommand.Connection = g_oSQLConnection;
			g_oSQLCommand.Transaction = p_sTransaction;
			//
			g_sTableName = p_sTableName;
		}
		//
		public SqlTransaction Transaction()
		{
			// Null unless the transaction constructor was used.
			return g_oSQLCommand.Transaction;
		}
		
	}
}
