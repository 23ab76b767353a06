/*
 * Builds the stub server's connection string from environment variables and runs single-value
 * queries over a separate connection. This lets tests check database state independently of the
 * code under test.
 */
using System;
using System.Data.SqlClient;

namespace WemAdImporter.Tests
{
    /// <summary>
    /// Verbindung zur SQL-Server-Attrappe, wie stubs/with-stubs.sh sie startet.
    /// </summary>
    internal static class Stubs
    {
        public static string ConnectionString(string password = null)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = "127.0.0.1," + Environment.GetEnvironmentVariable("WEM_STUB_PORT");
            builder.InitialCatalog = Environment.GetEnvironmentVariable("WEM_STUB_DATABASE");
            builder.UserID = Environment.GetEnvironmentVariable("WEM_STUB_USER");
            // A given password overrides the one from the environment, which is how tests provoke
            // a login failure while every other setting stays the same.
            builder.Password = password ?? Environment.GetEnvironmentVariable("WEM_STUB_PASSWORD");
            return builder.ConnectionString;
        }

        /// <summary>
        /// Führt SQL über eine zweite Verbindung aus und liefert den ersten Wert.
        /// </summary>
        public static object Scalar(string sql, string name = "@p", object value = null)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString()))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                connection.Open();
                // The parameter is added only for a non-null value, so a query without
                // placeholders can be run with its SQL alone.
                if (value != null) command.Parameters.AddWithValue(name, value);
                return command.ExecuteScalar();
            }
        }
    }
}
