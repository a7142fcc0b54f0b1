using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace Mice.Utility.DataManagement
{
    /// <summary>
    /// Wraps one SQLite file connection; each query opens it, reads everything into a DataTable and
    /// closes it again.
    /// </summary>
    internal class SQLiteManager
    {
        private SQLiteConnection dbConnection;
        private const int dbVersion = 3;

        public SQLiteManager()
        {
        }

        public void OpenConnection(string dbFilename)
        {
            // Only builds the connection object; the file is not opened until a query runs.
            // Calling this again replaces the previous connection object.
            this.dbConnection = new SQLiteConnection($"Data Source = {dbFilename}; Version = {dbVersion};");
        }

        public void CloseConnection()
        {
            this.dbConnection?.Close();

            // Setting null marks "no connection", which makes both SelectQuery overloads throw
            // until OpenConnection is called again.
            this.dbConnection = null;
        }

        /// <summary>
        /// Selects contents from a database table and returns them in a DataTable.
        /// </summary>
        /// <param name="query">An SQL query for all content to be selected in a database.</param>
        /// <example>
        /// This example shows how to read a database table into a DataTable.
        /// <code>
        /// // create query
        /// string query = $"SELECT * FROM EventData";
        /// DataTable eventDatabase= SelectQuery(query);
        ///
        /// // read events from table
        /// foreach(DataRow dataRow in eventDatabase.Rows)
        ///     string eventName = (string)dataRow[0];
        ///     label.Text = eventName;
        ///
        /// </code>
        /// </example>
        public DataTable SelectQuery(string query)
        {
            // Fails before any database work if OpenConnection was never called or CloseConnection
            // ran last.
            if (this.dbConnection == null)
            {
                throw new Exception("Create a database connection first!");
            }

            DataTable dataTable = new DataTable();

            try
            {
                // The connection stays closed between calls, so every query opens it here and
                // closes it again below.
                this.dbConnection.Open();
                    
                SQLiteCommand cmd = this.dbConnection.CreateCommand();
                cmd.CommandText = query;
                    
                var dataAdapter = new SQLiteDataAdapter(cmd);
                // Columns come from the result set, so a query with no matching rows still returns
                // a table, just with zero rows.
                dataAdapter.Fill(dataTable);
            }
            catch (SQLiteException)
            {
                // Closed before rethrowing so the next query can open the connection again. The
                // caller gets only the generic message, not the SQLite error.
                this.dbConnection.Close();
                throw new Exception("Can't select from database.");
            }
            finally
            {
                this.dbConnection.Close();
            }

            return dataTable;
        }
        
        
        /// <summary>
        /// Selects contents from a database table and returns them in a DataTable.
        /// </summary>
        /// <param name="query">An SQL command.</param>
        /// <param name="parameterValues">A list of parameter names for the query and the parameter values itself.</param>
        /// <example>
        /// This example shows how to read a database table into a DataTable.
        /// <code>
        /// // create query
        /// string query = $"SELECT path FROM {tableName} WHERE category = (@category) AND type = (@type)";
        ///
        /// // create parameter values
        /// List&lt;Tuple&lt;string, string>> listParameters = new List&lt;Tuple&lt;string, string>>
        /// {
        ///     Tuple.Create(&quot;@category&quot;, category.ToString()),
        ///     Tuple.Create(&quot;@type&quot;, type.ToString())
        /// };
        ///
        /// DataTable eventDatabase= SelectQuery(query, listParameters);
        ///
        /// // read paths from table
        /// foreach(DataRow dataRow in eventDatabase.Rows)
        ///     string path = (string)dataRow[0];
        ///     label.Text = path;
        ///
        /// </code>
        /// </example>
        public DataTable SelectQuery(string query, List<Tuple<string, string>> parameterValues)
        {
            if (this.dbConnection == null)
            {
                throw new Exception("Create a database connection first!");
            }

            DataTable dataTable = new DataTable();

            try
            {
                this.dbConnection.Open();

                SQLiteCommand cmd = this.dbConnection.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = query;

                // An empty list runs the query with no bound parameters.
                foreach (var parameter in parameterValues)
                {
                    // Every value is bound as a string. The cast selects the name-and-value
                    // constructor. Names must match the placeholders in the query, e.g.
                    // "@category".
                    cmd.Parameters.Add(new SQLiteParameter(parameter.Item1, (object)parameter.Item2));
                }

                var dataAdapter = new SQLiteDataAdapter(cmd);
                dataAdapter.Fill(dataTable);
            }
            catch (SQLiteException)
            {
                // Closed before rethrowing so the next query can open the connection again. The
                // caller gets only the generic message, not the SQLite error.
                this.dbConnection.Close();
                throw new Exception("Can't select from database.");
            }
            finally
            {
                this.dbConnection.Close();
            }

            return dataTable;
        }
        

        /// <summary>
        /// ExceptionClass when reading the Database
        /// </summary>
        public class DatabaseValueException : Exception
        {
            public DatabaseValueException() { }
            public DatabaseValueException(string message) : base(message) { }
            public DatabaseValueException(string message, Exception inner) : base(message, inner) { }
        }
    }
}
