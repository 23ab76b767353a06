using System.Collections.Generic;
using System.Linq;
using WemAdImporter.Core;
using WemAdImporter.Model;
using Xunit;

namespace WemAdImporter.Tests
{
    public class WemRepositoryTests
    {
        private readonly WemRepository _repo = new WemRepository(Stubs.ConnectionString());

        [Fact]
        public void GetSitesListsTheConfigurationSetsByName()
        {
            List<WemSite> sites = _repo.GetSites();
            Assert.Equal(new[] { "Berlin Pilot", "Default Site" }, sites.Select(s => s.Name));
            Assert.Equal(new long[] { 2, 1 }, sites.Select(s => s.IdSite));
        }

        [Fact]
        public void ImportGroupWritesConditionRuleAndChangeLog()
        {
            long id = _repo.ImportGroup(1, "Repo_Import", "CORP\\Repo_Import", "CORP\\admin", true);

            Assert.Equal("CORP\\Repo_Import", Stubs.Scalar("SELECT TestResult FROM VUEMFiltersConditions WHERE IdFilterCondition = @p", "@p", id));
            Assert.Equal(id.ToString(), Stubs.Scalar("SELECT Conditions FROM VUEMFiltersRules WHERE Name = @p", "@p", "Repo_Import"));
            Assert.Equal(2L, Stubs.Scalar("SELECT COUNT(*) FROM VUEMChangesLog WHERE UserId = '[WemAdImporter] CORP\\admin' AND ObjectName = @p", "@p", "Repo_Import"));
            Assert.Contains("repo_import", _repo.GetExistingNames(1));
            Assert.DoesNotContain("repo_import", _repo.GetExistingNames(2));
        }
    }
}
