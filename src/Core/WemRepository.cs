/*
 * Reads and writes the WEM tables over SqlClient, opening a new connection for each public call.
 * GetSites and GetExistingNames support choosing a configuration set and checking which names are
 * already taken. ImportGroup then writes one group as a filter condition plus a filter rule that
 * references the condition's new id, optionally with two change-log rows, all inside one
 * transaction. Values reach the SQL only as parameters, passed through CreateCommand as
 * alternating name and value arguments.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using WemAdImporter.Model;

namespace WemAdImporter.Core
{
    /// <summary>
    /// Zugriff auf die WEM-Datenbank: Konfigurationssets lesen, vorhandene Namen prüfen und
    /// Filterbedingung plus Filterregel je Gruppe anlegen.
    /// </summary>
    public sealed class WemRepository
    {
        private readonly string _connectionString;

        public WemRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Die Konfigurationssets (VUEMSites), nach Name sortiert.
        /// </summary>
        public List<WemSite> GetSites()
        {
            List<WemSite> sites = new List<WemSite>();
            // Connection, command and reader are disposed in reverse order when the block ends, so
            // the connection closes once reading is done.
            using (SqlConnection connection = Open())
            using (SqlCommand command = new SqlCommand("SELECT IdSite, Name, State FROM VUEMSites ORDER BY Name", connection))
            using (SqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Convert.ToInt64 and Convert.ToInt32 accept whichever integer type the column
                    // delivers. A NULL Name becomes null through the "as string" cast.
                    sites.Add(new WemSite(Convert.ToInt64(reader["IdSite"]), reader["Name"] as string,
                        Convert.ToInt32(reader["State"])));
                }
            }
            return sites;
        }

        /// <summary>
        /// Namen der Filterbedingungen und Filterregeln eines Sets, ohne Beachtung der Groß-/Kleinschreibung.
        /// </summary>
        public HashSet<string> GetExistingNames(long idSite)
        {
            // OrdinalIgnoreCase makes "Finance" and "FINANCE" a single entry, so a later lookup
            // finds a taken name in any casing.
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (SqlConnection connection = Open())
            using (SqlCommand command = CreateCommand(connection, null,
                "SELECT Name FROM VUEMFiltersConditions WHERE IdSite = @idSite "
                + "UNION SELECT Name FROM VUEMFiltersRules WHERE IdSite = @idSite", "@idSite", idSite))
            using (SqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    names.Add(reader.GetString(0));
                }
            }
            return names;
        }

        /// <summary>
        /// Legt in einer Transaktion Filterbedingung und Filterregel (optional mit Änderungsprotokoll) an
        /// und liefert die ID der Bedingung. Bei einem Fehler wird alles zurückgerollt und der Fehler geworfen.
        /// </summary>
        public long ImportGroup(long idSite, string name, string downLevelName, string administrator, bool writeChangeLog)
        {
            using (SqlConnection connection = Open())
            using (SqlTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    // The condition must be inserted first because the rule stores its id. For a
                    // new condition id 17, the rule's Conditions column gets the text "17". The
                    // down-level name, such as CORP\Accounting, is written to TestResult.
                    long conditionId = InsertAndGetId(connection, transaction,
                        "INSERT INTO VUEMFiltersConditions (IdSite, Name, Description, State, Type, TestValue, TestResult, RevisionId, Reserved01) "
                        + "VALUES (@idSite, @name, '', 1, 50, 'Active Directory Group Match', @testResult, 1, NULL)",
                        "@idSite", idSite, "@name", name, "@testResult", downLevelName);
                    long ruleId = InsertAndGetId(connection, transaction,
                        "INSERT INTO VUEMFiltersRules (IdSite, Name, Description, State, Conditions, RevisionId, Reserved01) "
                        + "VALUES (@idSite, @name, '', 1, @conditions, 1, NULL)",
                        "@idSite", idSite, "@name", name, "@conditions", conditionId.ToString());

                    // Both change-log inserts run in the same transaction, so a failing log insert
                    // also undoes the condition and the rule.
                    if (writeChangeLog)
                    {
                        // Each log row stores its own element's id as IdElement: the condition's
                        // row gets conditionId and the rule's row gets ruleId.
                        WriteChangeLog(connection, transaction, idSite, conditionId, administrator, name, "Filters\\Filter Condition");
                        WriteChangeLog(connection, transaction, idSite, ruleId, administrator, name, "Filters\\Filter Rule");
                    }

                    transaction.Commit();
                    return conditionId;
                }
                catch
                {
                    // The bare throw passes the original exception and its stack trace on to the
                    // caller.
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns a connection that is already open; the caller owns it and must dispose it.
        /// </summary>
        private SqlConnection Open()
        {
            SqlConnection connection = new SqlConnection(_connectionString);
            connection.Open();
            return connection;
        }

        private static void WriteChangeLog(SqlConnection connection, SqlTransaction transaction, long idSite,
            long idElement, string administrator, string name, string objectType)
        {
            // UserId is the administrator with a prefix, for example "[WemAdImporter] CORP\admin".
            // ChangeDate is taken from the server clock through GETDATE().
            using (SqlCommand command = CreateCommand(connection, transaction,
                "INSERT INTO VUEMChangesLog (IdSite, IdElement, UserId, ChangeType, ObjectName, ObjectType, ChangeDate, NewValue, ChangeDescription, Reserved01) "
                + "VALUES (@idSite, @idElement, @userId, 'Create', @objectName, @objectType, GETDATE(), 'N/A', NULL, NULL)",
                "@idSite", idSite, "@idElement", idElement, "@userId", "[WemAdImporter] " + administrator,
                "@objectName", name, "@objectType", objectType))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Führt ein INSERT aus und liefert die neue Identität aus derselben Anweisungsfolge (SCOPE_IDENTITY).
        /// </summary>
        private static long InsertAndGetId(SqlConnection connection, SqlTransaction transaction, string insert,
            params object[] parameters)
        {
            // SCOPE_IDENTITY in the same batch returns only the identity created by this insert,
            // not one created by a trigger in another scope. The cast to BIGINT lets the scalar
            // convert to long; if no identity was created, the NULL result makes Convert.ToInt64
            // throw.
            using (SqlCommand command = CreateCommand(connection, transaction,
                insert + "; SELECT CAST(SCOPE_IDENTITY() AS BIGINT);", parameters))
            {
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Befehl mit Parametern als abwechselnde Folge von Name und Wert.
        /// </summary>
        private static SqlCommand CreateCommand(SqlConnection connection, SqlTransaction transaction, string sql,
            params object[] parameters)
        {
            // The transaction may be null, as it is from GetExistingNames. Inside ImportGroup
            // every command must carry the open transaction, because SqlClient refuses to run a
            // command on a connection with a pending local transaction unless the command has that
            // transaction.
            SqlCommand command = new SqlCommand(sql, connection, transaction);
            // Steps by two: parameters[i] is the name and parameters[i + 1] is its value, so the
            // argument count must be even.
            for (int i = 0; i < parameters.Length; i += 2)
            {
                // AddWithValue takes the SQL type from the .NET value, so a long becomes bigint
                // and a string becomes nvarchar.
                command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
            }
            return command;
        }
    }
}
