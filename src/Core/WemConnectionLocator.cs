/*
 * Reads the WEM database server and database name from registry values under HKEY_LOCAL_MACHINE
 * and wraps them in a WemConnectionInfo. WemConnectionInfo then turns them into a connection
 * string that uses Windows authentication. TryLocate checks the plain key first and the
 * Wow6432Node key second.
 */
using System.Data.SqlClient;
using Microsoft.Win32;

namespace WemAdImporter.Core
{
    /// <summary>
    /// Findet die WEM-Datenbank über die Registry-Werte, die der WEM-Infrastrukturdienst auf dem lokalen
    /// Rechner hinterlegt.
    /// </summary>
    public sealed class WemConnectionLocator
    {
        /// <summary>
        /// Tried in this order, and the first key that holds both values wins. A key that has only
        /// one of the two values is passed over.
        /// </summary>
        private static readonly string[] KeyPaths =
        {
            @"SOFTWARE\Norskale\Norskale Infrastructure Services",
            @"SOFTWARE\Wow6432Node\Norskale\Norskale Infrastructure Services"
        };

        /// <summary>
        /// Datenbankserver und Datenbankname aus der Registry, oder <c>null</c>, wenn sie fehlen.
        /// </summary>
        public WemConnectionInfo TryLocate()
        {
            foreach (string path in KeyPaths)
            {
                // OpenSubKey opens the key read-only and gives null for a missing key, which the
                // next line skips. The using block closes each key that was opened.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
                {
                    if (key == null) continue;
                    // The "as string" cast turns a value of any other registry type into null, so
                    // such a value counts as missing.
                    string server = key.GetValue("DatabaseServerInstance") as string;
                    string database = key.GetValue("DatabaseName") as string;
                    if (!string.IsNullOrEmpty(server) && !string.IsNullOrEmpty(database))
                    {
                        return new WemConnectionInfo(server, database);
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Gefundene WEM-Datenbank.
    /// </summary>
    public sealed class WemConnectionInfo
    {
        public WemConnectionInfo(string sqlServer, string database)
        {
            SqlServer = sqlServer;
            Database = database;
        }

        public string SqlServer { get; private set; }
        public string Database { get; private set; }

        /// <summary>
        /// Verbindungszeichenfolge mit Windows-Authentifizierung.
        /// </summary>
        public string BuildConnectionString()
        {
            // Only server, catalog and integrated security are set; every other option keeps the
            // builder's default.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = SqlServer;
            builder.InitialCatalog = Database;
            builder.IntegratedSecurity = true;
            return builder.ConnectionString;
        }
    }
}
