// Stand-in for the device that exports a security data file; the device itself cannot be had here.
// Usage: DeviceExport <file> <key> [version] [ComplexPassword]
// Writes a new SQLite file encrypted with <key> holding the tables that UserManagementTool reads,
// three groups and one user in each. The users' passwords are their names followed by "Pass1!".
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;

namespace DeviceExport
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: DeviceExport <file> <key> [version] [ComplexPassword]");
                return 1;
            }
            string version = args.Length > 2 ? args[2] : "1.0.3";
            string complexPassword = args.Length > 3 ? args[3] : "1";
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            string connectionString = new SqliteConnectionStringBuilder
            {
                DataSource = args[0],
                Password = args[1],
                Mode = SqliteOpenMode.ReadWriteCreate,
                Pooling = false
            }.ToString();
            using (SqliteConnection connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                Run(connection, "CREATE TABLE db_information (KEY TEXT PRIMARY KEY, value TEXT);"
                    + "CREATE TABLE user_group (group_id INTEGER PRIMARY KEY, name TEXT NOT NULL, security_level INTEGER, access_right INTEGER DEFAULT 0);"
                    + "CREATE TABLE users (user_id INTEGER PRIMARY KEY, name TEXT NOT NULL, group_id INTEGER NOT NULL, password TEXT, last_update INTEGER, FOREIGN KEY(group_id) REFERENCES user_group);");
                Run(connection, "INSERT INTO db_information VALUES (@p0, @p1)", "Version", version);
                Run(connection, "INSERT INTO db_information VALUES (@p0, @p1)", "DownloadLevel", "1");
                Run(connection, "INSERT INTO db_information VALUES (@p0, @p1)", "ComplexPassword", complexPassword);
                string[] groups = { "Administrator", "Operator", "Viewer" };
                string[] users = { "admin", "operator", "viewer" };
                for (int i = 0; i < groups.Length; i++)
                {
                    Run(connection, "INSERT INTO user_group VALUES (@p0, @p1, @p2, @p3)", i + 1, groups[i], groups.Length - i, Math.Min(2, groups.Length - i));
                    Run(connection, "INSERT INTO users VALUES (@p0, @p1, @p2, @p3, @p4)", i + 1, users[i], i + 1, Hash(users[i] + "Pass1!"), now);
                }
            }
            Console.WriteLine("wrote " + args[0]);
            return 0;
        }

        // Values bind to @p0, @p1, ... in their order.
        static void Run(SqliteConnection connection, string sql, params object[] values)
        {
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                command.ExecuteNonQuery();
            }
        }

        static string Hash(string password)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                StringBuilder hex = new StringBuilder();
                foreach (byte b in sha256.ComputeHash(Encoding.UTF8.GetBytes(password)))
                {
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }
        }
    }
}
