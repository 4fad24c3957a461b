/*
 * Wraps a single SQLite connection and one reusable command object behind open, execute,
 * transaction and close calls, with the database file defaulting to TuningData.db beside the
 * running program. One of the open methods must run first, because every other method goes through
 * SQL_Connect or SQL_Cmd and would throw on null otherwise. Each execute call overwrites the
 * CommandText of the shared SQL_Cmd, so the instance runs one statement at a time. CloseDataBase
 * releases the command and the connection and clears SQL_Connect, after which an open method has
 * to run again.
 */
using System;

using System.Windows.Forms;
using System.IO;

using System.Data.SQLite;
using System.Data.OleDb;

namespace WELROVIK
{
    class ILI_SQLDatabase
    {
        static readonly object obj = new object();
        private SQLiteConnection SQL_Connect;
        private SQLiteCommand SQL_Cmd;
        private SQLiteTransaction SQL_Transaction;

        /// <summary>
        /// Builds the default path by appending the file name straight onto BaseDirectory, which
        /// normally ends with a separator, so for a program under C:\App\ it opens
        /// C:\App\TuningData.db.
        /// </summary>
        public void OpenDataBase()
        {
            OpenDataBase(AppDomain.CurrentDomain.BaseDirectory  + "TuningData.db");
        }

        public void OpenDataBase(string FileName)
        {
            // A blank or whitespace-only name falls back to the default path through the
            // parameterless overload, so OpenDataBase("  ") opens TuningData.db. A null name
            // throws on Trim instead.
            if (FileName.Trim() == "") 
            {
                OpenDataBase();
                return; 
            };
            if (!File.Exists(FileName))
            {
                // When the file is missing, CreateFile makes an empty file so that Open below
                // attaches to that path.
                SQLiteConnection.CreateFile(FileName);
            }
            // The connection string carries a password, and ChangePassword is called with the same
            // value right after Open, so both the open and the re-key use one password.
            SQL_Connect = new SQLiteConnection("Data source=" + FileName + ";Password=DB_PASSWORD_PLACEHOLDER;");
            SQL_Connect.Open();
            SQL_Connect.ChangePassword("DB_PASSWORD_PLACEHOLDER");
            // This single command is shared by every Execute method until CloseDataBase disposes
            // it.
            SQL_Cmd = SQL_Connect.CreateCommand();
        }

        public void OpenDataBaseWithoutPassword()
        {
            OpenDataBaseWithoutPassword(AppDomain.CurrentDomain.BaseDirectory + "TuningData.db");
        }

        /// <summary>
        /// Follows the same blank-name fallback and create-if-missing steps as
        /// OpenDataBase(string), but puts no password in the connection string and calls no
        /// ChangePassword.
        /// </summary>
        public void OpenDataBaseWithoutPassword(string FileName)
        {
            if (FileName.Trim() == "")
            {
                OpenDataBaseWithoutPassword();
                return;
            };
            if (!File.Exists(FileName))
            {
                SQLiteConnection.CreateFile(FileName);
            }
            SQL_Connect = new SQLiteConnection("Data source=" + FileName + ";");
            SQL_Connect.Open();
            SQL_Cmd = SQL_Connect.CreateCommand();
        }

        /// <summary>
        /// Opens the default TuningData.db with no password, which gives the same result as
        /// OpenDataBaseWithoutPassword().
        /// </summary>
        public void OpenDataBaseNoEncrypt()
        {
            if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + "TuningData.db"))
            {
                SQLiteConnection.CreateFile(AppDomain.CurrentDomain.BaseDirectory + "TuningData.db");
            }
            SQL_Connect = new SQLiteConnection("Data source=" + AppDomain.CurrentDomain.BaseDirectory + "TuningData.db;");
            SQL_Connect.Open();
            SQL_Cmd = SQL_Connect.CreateCommand();
        }

        public void BeginTransaction()
        {
            // Needs an open connection. Statements then run through SQL_Cmd on that connection
            // until CommitTransaction is called.
            SQL_Transaction = SQL_Connect.BeginTransaction();
        }

        public void CommitTransaction()
        {
            // Throws if BeginTransaction was never called. The field still refers to the disposed
            // transaction afterwards, so every commit must follow its own BeginTransaction.
            SQL_Transaction.Commit();
            SQL_Transaction.Dispose();
            // Forces a collection and waits for pending finalizers before the method returns.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public void CloseDataBase()
        {
            if (SQL_Connect != null)
            {
                // A connection that exists but is not open is left untouched, and so is its
                // command.
                if (SQL_Connect.State == System.Data.ConnectionState.Open)
                {
                    SQL_Cmd.Dispose();
                    SQL_Connect.Close();
                    SQL_Connect.Dispose();
                    // A disposed connection throws on State, so it is dropped.
                    SQL_Connect = null;

                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
        }

        public void ExecuteSQLCommandNonQuery(string SQL_Command)
        {
            SQL_Cmd.CommandText = SQL_Command;
            SQL_Cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs SQL_Command with Values bound in order to the parameters @p0, @p1, ...
        /// </summary>
        public void ExecuteSQLCommandNonQuery(string SQL_Command, params object[] Values)
        {
            SQL_Cmd.CommandText = SQL_Command;
            // Clears first so that parameters left by an earlier call cannot bind to this
            // statement. For example, ("INSERT INTO T VALUES(@p0,@p1)", 5, "x") binds @p0 to 5 and
            // @p1 to "x".
            SQL_Cmd.Parameters.Clear();
            for (int i = 0; i < Values.Length; i++)
            {
                SQL_Cmd.Parameters.AddWithValue("@p" + i, Values[i]);
            }
            SQL_Cmd.ExecuteNonQuery();
            // Clears again so that a later call to the plain overload runs with no parameters left
            // over.
            SQL_Cmd.Parameters.Clear();
        }

        public SQLiteDataReader ExecuteSQLCommandWithQuery(string SQL_Command)
        {
            SQL_Cmd.CommandText = SQL_Command;
            // The returned reader runs over the shared SQL_Cmd, and the caller is responsible for
            // closing it.
            return SQL_Cmd.ExecuteReader();
        }

        public int ExecuteSQLCommandWithQueryScalarINT(string SQL_Command)
        {
            SQL_Cmd.CommandText = SQL_Command;
            // Parses the text form of the first column of the first row. For example, SELECT
            // COUNT(*) giving 5 returns 5. With no rows, ExecuteScalar yields null and ToString
            // throws; text that is not an integer throws FormatException.
            return int.Parse(SQL_Cmd.ExecuteScalar().ToString());
        }

        public double ExecuteSQLCommandWithQueryScalarDOU(string SQL_Command)
        {
            SQL_Cmd.CommandText = SQL_Command;
            // double.Parse uses the current culture, so the decimal separator in the scalar's text
            // form has to match that culture.
            return double.Parse(SQL_Cmd.ExecuteScalar().ToString());
        }

        public void ChangePassword(string NewPassword)
        {
            // Re-keys the open database with NewPassword and needs an open connection.
            SQL_Connect.ChangePassword(NewPassword);
        }
    }

}
