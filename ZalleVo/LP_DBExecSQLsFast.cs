/*
 * Collects SQL statements and runs them together as one batch inside a single transaction. On
 * error the transaction is rolled back and the exception rethrown, so either all statements take
 * effect or none do. AddSQL and Clear manage the list. Execute needs a connection string, set
 * through the constructor or SetConnectionString.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace ZalleVo
{
    public class LP_DBExecSQLsFast
        {
        private string gConnectstring;
        private List<string> gListOfSqls;

        public LP_DBExecSQLsFast()
        { gListOfSqls = new List<string>();
            gConnectstring = "";
        }

        public LP_DBExecSQLsFast(string pConnectString)
        {
            gListOfSqls = new List<string>();
            gConnectstring = pConnectString;
        }

        public void SetConnectionString(string pConnectString)
        {
           gConnectstring = pConnectString;
        }
        public void AddSQL(string pSqlCommand)
        {
            // Empty or whitespace-only text is rejected, so every queued statement has content.
            if (pSqlCommand.Trim() == "")
                throw new Exception("Der er ikke muligt at tilføje en tom streng");
            gListOfSqls.Add(pSqlCommand);
        }
        public void Clear()
        { gListOfSqls.Clear(); }

        public Boolean HasCommands()
        { return gListOfSqls.Count > 0; }

        public int NumCommands()
        { return gListOfSqls.Count; }

        public void Execute(int pConnectionTimeoutInSecs=300)
            {
                // An empty list returns before any connection is made, even when no connection
                // string is set.
                if (!HasCommands()) return;
            if (gConnectstring == "") throw new Exception("Connectionstreng ikke angivet");
                String lsqls = "";
                // Statements are joined with three spaces and no separator, so each one must be
                // complete when run back to back in one batch. The list is not cleared afterwards,
                // so calling Execute again reruns everything unless Clear is called first.
                foreach (var lsql in gListOfSqls)
                    //str + c, concat 2 objekter som strenge
                    lsqls = lsqls + lsql + "   ";
                var sqlConnection = new SqlConnection();
                sqlConnection.ConnectionString = gConnectstring;
                sqlConnection.Open();
                SqlCommand cmd = new SqlCommand();
                SqlTransaction transaction = sqlConnection.BeginTransaction();

                cmd.Connection = sqlConnection;
                cmd.Transaction = transaction;
                cmd.CommandText = lsqls;
                // The parameter is the command timeout in seconds, 300 by default.
                cmd.CommandTimeout = pConnectionTimeoutInSecs;

                try
                {
                    
                    cmd.ExecuteNonQuery();
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    throw ex;
                    // Der skete en fejl der blev rullet tilbage
                }
                finally
                {
                    if (cmd != null)
                    {
                        cmd.Dispose();
                        cmd = null;
                    }
                    if (transaction != null)
                    {
                        transaction.Dispose();
                        transaction = null;
                    }
                    sqlConnection.Close();
                    sqlConnection = null;

                }
        }
    }
}
