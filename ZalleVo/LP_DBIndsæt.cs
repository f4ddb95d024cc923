/*
 * Builds and runs a parameterized SQL insert into one table. Each Tilføj overload records a column
 * name in g_oFelter and adds a matching @name parameter to the shared command. DBIndsæt or
 * DBIndsætIdentity then has BygSQL turn the recorded names into an insert statement and runs it on
 * that command. The second constructor binds the command to an existing transaction and its
 * connection, and while that transaction is set DBLuk refuses to close. DbFelterModel pairs a
 * column name with its value for GetDbFelter.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.VisualBasic;
using System.Collections.Generic;

namespace ZalleVo
{
    /// <summary>
    /// One column as read back from the command: the parameter name without its @ prefix and the
    /// value as text.
    /// </summary>
    public class DbFelterModel
    {
        public string Feltnavn { get; set; }

        public string FeltValue { get; set; }
    }

   /// <summary>
	/// Funktion : LP_DBIndsæt
	/// Indsætter nye linier i databasen.
	/// </summary>
	public class LP_DBIndsæt
	{
		//**************************************************
		//*****  globale variables
		private string g_sConStr;
		private Collection g_oFelter;
		/// <summary>
		/// Receives one parameter per added column. With the connection-string constructor its
		/// Connection stays null until an insert attaches one.
		/// </summary>
		private SqlCommand g_oSQLCommand;
		private SqlConnection g_oSQLConnection;
		private string g_sTableName;

	    /// <summary>
	    /// Reads back every parameter added so far, stripping the @ so Feltnavn equals the column
	    /// name, and turns each value into its string form.
	    /// </summary>
	    public List<DbFelterModel> GetDbFelter()
	    {
	        var lstFelter = new List<DbFelterModel>();
	        for (int x = 0; x < g_oSQLCommand.Parameters.Count; x++)
	        {
	            var objFelt = new DbFelterModel();
	            objFelt.Feltnavn = g_oSQLCommand.Parameters[x].ParameterName.Replace("@","");
	            objFelt.FeltValue = g_oSQLCommand.Parameters[x].SqlValue.ToString();
	            lstFelter.Add(objFelt);
	        }
	        return lstFelter;
	    }

	    //
		//***************************************************
		//*****   Constructors
		//***************************************************

		public LP_DBIndsæt( string p_sConnectionString , string p_sTableName )
		{
			g_sConStr = p_sConnectionString;
			g_oFelter = new Collection();
			// This connection is neither opened nor attached to the command here. Because the
			// command has no connection, an insert replaces this field with a fresh, opened
			// connection.
			g_oSQLConnection = new System.Data.SqlClient.SqlConnection( g_sConStr );
			g_oSQLCommand = new System.Data.SqlClient.SqlCommand();
			//
			g_sTableName = p_sTableName;
			//
		}
		
		//*****************************************************
		//**** Procedurer til at tilføje en kolonne til sql insert.
		//*****************************************************
		public void Tilføj(  string p_sFeltnavn , string p_sData )
		{
			g_oFelter.Add(p_sFeltnavn );
			// A null string is stored as an empty string rather than NULL. AddWithValue infers the
			// SQL type from the .NET value, so "abc" becomes an NVarChar parameter.
			g_oSQLCommand.Parameters.AddWithValue( "@"+p_sFeltnavn , ( p_sData == null ) ? "" : p_sData );
		}
		//
		public void Tilføj( string p_sFeltnavn , int p_iData )
		{
			g_oFelter.Add(p_sFeltnavn);
			g_oSQLCommand.Parameters.AddWithValue( "@" +p_sFeltnavn , p_iData);
		}

        public void Tilføj(string p_sFeltnavn, long p_iData)
        {
            g_oFelter.Add(p_sFeltnavn);
            g_oSQLCommand.Parameters.AddWithValue("@" + p_sFeltnavn, p_iData);
        }
        public void Tilføj(string p_sFeltnavn, byte p_iData)
        {
            g_oFelter.Add(p_sFeltnavn);
            g_oSQLCommand.Parameters.AddWithValue("@" + p_sFeltnavn, p_iData);
        }

        public void Tilføj(string p_sFeltNavn, double p_dData)
        {
            g_oFelter.Add(p_sFeltNavn);
            g_oSQLCommand.Parameters.AddWithValue("@"  + p_sFeltNavn, p_dData);
        }
		//
		public void Tilføj( string p_sFeltNavn , System.DateTime p_oData )
		{
			g_oFelter.Add( p_sFeltNavn );
            // A DateTime with zero ticks (default(DateTime), which is DateTime.MinValue) is
            // written as NULL, which lets callers leave a date unset; any other value is sent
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

		public void Tilføj( string p_sFeltNavn , decimal p_dData )
		{
			g_oFelter.Add( p_sFeltNavn );
			g_oSQLCommand.Parameters.AddWithValue( "@" +p_sFeltNavn , p_dData);
		}

		public void Tilføj( string p_sFeltNavn , bool p_bData)
		{
			g_oFelter.Add( p_sFeltNavn );
			g_oSQLCommand.Parameters.AddWithValue( "@" + p_sFeltNavn , p_bData );
		}

        public void TilføjImage(string p_sFeltNavn, byte[] p_bData)
        {
            g_oFelter.Add(p_sFeltNavn);
            // The parameter uses the Image type and is sized to the array length. The array must
            // not be null, because its Length is read before the value is set.
            SqlParameter param = g_oSQLCommand.Parameters.Add("@" + p_sFeltNavn, System.Data.SqlDbType.Image, p_bData.Length);
            param.Value = p_bData;
        }

        public void Tilføj(string p_sFeltNavn, byte[] p_bData)
        {
            g_oFelter.Add(p_sFeltNavn);
            // Same as TilføjImage but typed VarBinary; a 10-byte array gives a parameter of size
            // 10.
            SqlParameter param = g_oSQLCommand.Parameters.Add("@" + p_sFeltNavn, System.Data.SqlDbType.VarBinary, p_bData.Length);
            param.Value = p_bData;
        }

		public void Tilføj( string p_sFeltNavn , DBNull p_Data)
		{
			g_oFelter.Add( p_sFeltNavn );
			// The DBNull argument only selects this overload, so the effect is the same as
			// TilføjNull.
			g_oSQLCommand.Parameters.AddWithValue("@" + p_sFeltNavn , DBNull.Value );
		}
        public void TilføjNull(string p_sFeltNavn)
        {
            g_oFelter.Add(p_sFeltNavn);
            g_oSQLCommand.Parameters.AddWithValue("@" + p_sFeltNavn, DBNull.Value);
        }
		//

		public void DBLuk()
		{
			// Closing is refused while the command carries a transaction. Otherwise the connection
			// field is closed; after an insert that is the connection the insert opened.
			if( g_oSQLCommand.Transaction == null )
			{
				g_oSQLConnection.Close();
			}
			else
			{
				throw new Exception( "lp_DBIndsæt. Du kan ikke lukke en database connection, der har ucommited transaktioner.");
			}
		}
		//
		//******************************************************
		//***** procedure til at generere SQl
		//******************************************************
		private string GetSqlSyntax()
		{
			// Builds an insert with literal values in place of placeholders. String parameters are
			// quoted, binary ones are shown as byte(), and all others use ToString. This text is
			// not sent to the database.
			string sSqlCols, sSqlData, sfelt;
			bool bFirst;
			string retval = "";
			string sTemp = "";
			//
			bFirst = true;
			sSqlCols = "(";
			//
			foreach(string felt in g_oFelter)
			{
				sfelt = felt;
				//
				if( bFirst == true )
				{
					bFirst = false;
				}
				else
				{
					sSqlCols += ", ";
				}
				//
				sSqlCols += sfelt;
				//
			}
			//
			sSqlCols += ")";
			//
			
			try
			{
				//
				for( int i = 0; i<= g_oSQLCommand.Parameters.Count - 1 ; i++)
				{
                   // DbType comes from the type AddWithValue inferred, so Tilføj("Navn","abc")
                   // contributes 'abc' and Tilføj("Alder",5) contributes 5.
                   switch (g_oSQLCommand.Parameters[i].DbType)
                    {
                        case DbType.Binary:
                         sTemp +="byte(), ";
                            break;
                        case DbType.String:
                            sTemp += "'";
                            sTemp += g_oSQLCommand.Parameters[i].Value.ToString();
                            sTemp += "', ";
                            break;
                        default:
                            sTemp += g_oSQLCommand.Parameters[i].Value.ToString();
                            sTemp += ", ";
                            break;
                    }
					
				}
				//
				//
				//******* fjerner sidste , val og sæt i ()
				//
				sTemp = sTemp.Remove(sTemp.Length - 2);
				//
				sSqlData = "( " + sTemp + " )";
				//
				retval = "insert into " + g_sTableName + " " + sSqlCols + " values " + sSqlData;
				//
			}
			catch( Exception ex )
			{
				// Any failure makes the method return the exception message instead of SQL. With
				// no parameters added, for example, Remove gets a negative length and throws.
				retval = ex.Message;
			}
			return retval;
		}
		//
		//*******************************************************************************
		//****** indsæt og læs identity
		//*******************************************************************************
		public int DBIndsætIdentity()
		{
            string sErr;
		    // The literal text is only kept in sErr; the statement that actually runs comes from
		    // BygSQL with @ placeholders.
		    sErr = this.GetSqlSyntax();
			//
			string sSql = this.BygSQL() + " select scope_identity() as lobenr";
			//
			if( g_oSQLCommand.Connection == null )
			{
				// A missing connection means the connection-string constructor was used. A new
				// connection replaces the field, is opened and attached, and stays open until
				// DBLuk.
				g_oSQLConnection = new System.Data.SqlClient.SqlConnection(g_sConStr);
				g_oSQLConnection.Open();				
				g_oSQLCommand.Connection = g_oSQLConnection;
			}
			//
			g_oSQLCommand.CommandText = sSql;
            //
			var dsReader = g_oSQLCommand.ExecuteReader();
            // The batch is the insert followed by select scope_identity(), so the reader's first
            // row holds the identity value created by this insert. Convert.ToInt32 narrows that
            // decimal to an int, and throws when the table has no identity and NULL comes back.
            int lobenr;
            try
            {
                dsReader.Read();
                lobenr = Convert.ToInt32(dsReader["lobenr"]);
            }
            finally
            {
                // Closed in finally so later commands can use the connection even if reading
                // fails; the connection itself stays open.
                dsReader.Close();
            }
			return lobenr;
		}
		//
		//******************************************************
		//******* indsæt via parameters til sql udtryk
		//******************************************************
		public void DBIndsæt()
		{
			//
			//
			string sErr;
			// As in DBIndsætIdentity, the literal text is built but the command runs the BygSQL
			// statement.
			sErr = this.GetSqlSyntax();
			//
			string sSql = this.BygSQL();
			//
			if( g_oSQLCommand.Connection == null )
			{
				g_oSQLConnection = new System.Data.SqlClient.SqlConnection(g_sConStr);
				g_oSQLConnection.Open();
				// Once attached, the same connection is reused, so a second DBIndsæt call on this
				// object does not open another one.
				g_oSQLCommand.Connection = g_oSQLConnection;
			}
			//
			g_oSQLCommand.CommandText = sSql;
			
			//
			g_oSQLCommand.ExecuteNonQuery();
			//
		}
		//******************************************************
		//****   Building
		//******************************************************
		protected string BygSQL()
		{
			// Turns the recorded names into an insert statement. For example, Tilføj("Navn",…)
			// then Tilføj("Alder",…) on table T gives insert into T (Navn, Alder) values (@Navn,
			// @Alder). With no columns added, both lists come out as ().
			string retval, sSqlCols, sSqlData, sfelt;
			//
			bool bFirst = true;
			//
			//
			string sKolNavn;
			sSqlCols = "(";
			//
			foreach (string felt in g_oFelter)
			{
				sKolNavn = felt;
				//
				if( bFirst == true )
				{
					bFirst = false;
				}
				else
				{
					sSqlCols += ", ";
				}
				//
				sSqlCols += sKolNavn;
				//
			}
			//
			sSqlCols += ")";
			//
			//
			//
			//****** Data ********
			//
			bFirst = true;	
			// The second pass over the same collection gives each column its @name placeholder,
			// matching the parameter names that Tilføj created.
			sSqlData = "(";
			//
			foreach( string felt in g_oFelter)
			{
				sfelt = felt;
				//
				if( bFirst == true )
				{
					bFirst = false;
				}
				else
				{
					sSqlData += ", ";
				}
				//
				sSqlData += "@" + sfelt;
				
			}
			//
			sSqlData += ")";
			//
			//
			//***** Kommando string
			retval = "insert into " + g_sTableName + " " + sSqlCols + " values " + sSqlData;
			//
			return retval;
		}
		//
		//**********************************************************
		//*********  wrappers til sql connection
		//**********************************************************
		//** nyttigt til at starte transaktioner og slå parallelle transaktioner til.
		//**
		public System.Data.SqlClient.SqlConnection Connection()
		{
			// Returns the current field. After an insert that used the connection-string
			// constructor, this is the connection the insert opened, not the one created in the
			// constructor.
			return g_oSQLConnection;
		}
		//
		public System.Data.SqlClient.SqlCommand Command()
		{
			return g_oSQLCommand;
		}
		//
		public LP_DBIndsæt( System.Data.SqlClient.SqlTransaction p_sTransaction , string p_sTableName  )
		{
			//
			g_sConStr = p_sTransaction.Connection.ConnectionString;
			g_oFelter = new Collection();
			//
			g_oSQLConnection = p_sTransaction.Connection;
			// The transaction's connection is opened here only if it is closed. The command
			// receives both the connection and the transaction, so every insert runs inside that
			// transaction.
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
		//*********************************************************
		//***** WRAPPERS
		//********************************************************
		public SqlTransaction Transaction()
		{
			// Null unless the transaction constructor was used; DBLuk checks this same property.
			return g_oSQLCommand.Transaction;
		}
		//
	}
}
