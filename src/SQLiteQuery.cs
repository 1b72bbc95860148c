using System;
using System.Data;
using System.IO;
using Microsoft.Data.Sqlite;

namespace UserManagementTool
{
    /// <summary>
    /// Runs Query on a SQLite file encrypted with key. An empty key opens a plain file.
    /// </summary>
    public class SQLiteQuery
    {
        private readonly string connectionString;

        public SQLiteQuery(string dbPath, string key)
        {
            connectionString = new SqliteConnectionStringBuilder
            {
                // The full path is the one the runtime maps, so the native library opens the same file.
                DataSource = Path.GetFullPath(dbPath),
                Password = key,
                Pooling = false
            }.ToString();
        }

        public string Query { get; set; }

        /// <summary>
        /// Rows of the query after Execute. An empty table where no statement returns rows.
        /// </summary>
        public DataTable QueryResult { get; private set; }

        /// <summary>
        /// Runs every statement of Query. False on any failure, a wrong key included.
        /// </summary>
        public bool Execute()
        {
            try
            {
                using (SqliteConnection connection = new SqliteConnection(connectionString))
                using (SqliteCommand command = new SqliteCommand(Query, connection))
                {
                    connection.Open();
                    DataTable result = new DataTable();
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        result.Load(reader);
                    }
                    QueryResult = result;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
