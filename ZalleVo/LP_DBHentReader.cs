using System;
using System.Data;
using System.Data.SqlClient;

namespace ZalleVo
{
	/// <summary> Denne klasse håndterer databasehentninger, og stiller et datareader objekt til rådighed.
	/// </summary>
	/// <description> Du skal forstå SQL for korrekt brug af denne klasse. </description>
	public class LP_DBHentReader
	{
		//************************************************
		//****** Globale fields
		//************************************************
		private SqlConnection  g_oConnection = null;
		private SqlCommand g_oCommand = null;
		private SqlDataReader g_oReader = null;
		//
		/// <summary> Konstruktor
		/// </summary>
		/// <param name="p_sConStr">Ved instansiering skal en connectionstring overdrages til klassen.</param>
		/// <param name="p_sSql">SQL kommandoen, der skal udføres.</param>
		public LP_DBHentReader( string p_sConStr , string p_sSql)
		{
			// The connection is opened in the constructor and stays open until DBLuk is called.
			g_oConnection = new SqlConnection( p_sConStr );
			try
			{
				g_oCommand = new SqlCommand( p_sSql, g_oConnection );
				g_oConnection.Open();
				//
			}
			catch( Exception ex )
			{
				// On any failure the command is disposed and the connection closed before the
				// exception is passed on, so a failed constructor leaves no open connection.
				if( g_oCommand != null)
				{
					g_oCommand.Dispose();
					g_oCommand = null;
				}
				if( g_oConnection.State == System.Data.ConnectionState.Open )
				{
					g_oConnection.Close();
				}
				g_oConnection = null;
				throw ex;
			}
			//
		}
		//
		//**********************************************************
		//**********************************************************
		//********* Egenskaber **************************************
		//**********************************************************
		//**********************************************************
		/// <summary>
		/// Egenskab: Command
		/// Returnere den interne SqlCommand instans.
		/// </summary>
		public SqlCommand Command
		{
			get{ return g_oCommand; }
		}
		//
		//**********************************************************
		//**********************************************************
		//********* Metoder   **************************************
		//**********************************************************
		//**********************************************************
		//
		/// <summary>
		/// Funktion: Reader
		/// Returnerere et SqlDataReader objekt for kommandoen.
		/// </summary>
		public SqlDataReader Reader()
		{
			// The reader is created once and cached. Later calls return the same reader, already
			// advanced, and do not run the query again.
			if( g_oReader == null )
			{
				g_oReader = g_oCommand.ExecuteReader();
			}
			return g_oReader;
		}
		//
		//
		public void DBLuk()
		{
			//
			if( g_oReader != null )
			{
				if( g_oReader.IsClosed == false )
				{
					g_oReader.Close();
				}
				g_oReader = null;
			}
			// The connection is closed after the reader and only if it is open. A second DBLuk
			// call does nothing.
			if( g_oConnection != null && g_oConnection.State == ConnectionState.Open  )
			{
				g_oConnection.Close();
				g_oConnection = null;					
			}
		}
	}
}
