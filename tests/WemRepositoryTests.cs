/*
 * Exercises the repository and the connection locator directly against the stub server and the
 * local-machine registry. Each test instance builds its repository from the stub connection
 * string. The locator test writes and removes the registry key that MainFormTests also clears
 * through LocatorKey.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.Win32;
using WemAdImporter.Core;
using WemAdImporter.Model;
using Xunit;

namespace WemAdImporter.Tests
{
    public class WemRepositoryTests
    {
        /// <summary>
        /// Path under HKLM where the locator looks for the server instance and database name
        /// values.
        /// </summary>
        internal const string LocatorKey = @"SOFTWARE\Norskale\Norskale Infrastructure Services";

        private readonly WemRepository _repo = new WemRepository(Stubs.ConnectionString());

        [Fact]
        public void GetSitesListsTheConfigurationSetsByName()
        {
            List<WemSite> sites = _repo.GetSites();

            Assert.Equal(new[] { "Berlin Pilot", "Default Site" }, sites.Select(s => s.Name));
            // IdSite 2 comes first because the list is ordered by name, not by id.
            Assert.Equal(new long[] { 2, 1 }, sites.Select(s => s.IdSite));
        }

        [Fact]
        public void ImportGroupWritesConditionAndRuleAndItsNamesExistIgnoringCase()
        {
            long id = _repo.ImportGroup(1, "Repo_Import", "CORP\\Repo_Import", "CORP\\admin", false);

            // The id returned by ImportGroup is the new condition's key. The rule's Conditions
            // column is expected to hold that same id as text.
            Assert.Equal("CORP\\Repo_Import", Stubs.Scalar("SELECT TestResult FROM VUEMFiltersConditions WHERE IdFilterCondition = @p", "@p", id));
            Assert.Equal(id.ToString(), Stubs.Scalar("SELECT Conditions FROM VUEMFiltersRules WHERE Name = @p", "@p", "Repo_Import"));
            // No change-log entry is expected for an imported group.
            Assert.Equal(0L, Stubs.Scalar("SELECT COUNT(*) FROM VUEMChangesLog WHERE ObjectName = @p", "@p", "Repo_Import"));
            // The lowercase name is found for site 1 but not for site 2, so existing names are
            // kept per site and matched regardless of case.
            Assert.Contains("repo_import", _repo.GetExistingNames(1));
            Assert.DoesNotContain("repo_import", _repo.GetExistingNames(2));
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            SqlException ex = Assert.Throws<SqlException>(() => new WemRepository(Stubs.ConnectionString("wrong")).GetSites());
            Assert.Contains("Login failed for user", ex.Message);
        }

        [Fact]
        public void LocatorReadsServerAndDatabaseFromTheRegistry()
        {
            Registry.LocalMachine.DeleteSubKeyTree(LocatorKey, false);
            Assert.Null(new WemConnectionLocator().TryLocate());

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(LocatorKey))
            {
                key.SetValue("DatabaseServerInstance", "sql01\\WEM");
                // With only the server value written, the locator still returns null, so both
                // values are required.
                Assert.Null(new WemConnectionLocator().TryLocate());
                key.SetValue("DatabaseName", "WEMDB");
            }
            try
            {
                WemConnectionInfo info = new WemConnectionLocator().TryLocate();
                SqlConnectionStringBuilder built = new SqlConnectionStringBuilder(info.BuildConnectionString());
                Assert.Equal("sql01\\WEM", built.DataSource);
                Assert.Equal("WEMDB", built.InitialCatalog);
                // A connection located from the registry uses integrated security, unlike the SQL
                // login used by the stub.
                Assert.True(built.IntegratedSecurity);
            }
            finally
            {
                // Runs even when an assertion fails, so later tests start without the key.
                Registry.LocalMachine.DeleteSubKeyTree(LocatorKey, false);
            }
        }
    }
}
