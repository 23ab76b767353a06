/*
 * Runs ImportEngine over a WemRepository on the test database and checks the written rows with
 * counts through Stubs.Scalar. It covers the change-log rows for chosen new groups, the rollback
 * of one failing group while the next one is still written, and the SQL preview text. xUnit
 * creates a new instance per test, so each test gets its own engine and its own Progress handler.
 */
using System.Collections.Generic;
using System.Linq;
using WemAdImporter.Core;
using WemAdImporter.Model;
using Xunit;

namespace WemAdImporter.Tests
{
    public class ImportEngineTests
    {
        private readonly ImportEngine _engine = new ImportEngine(new WemRepository(Stubs.ConnectionString()));
        private readonly WemSite _site = new WemSite(2, "Berlin Pilot", 1);

        private static ImportItem Item(string name, bool selected, WemObjectStatus status = WemObjectStatus.New)
        {
            // Down-level names take the form CORP\ plus the name, for example CORP\Log_A.
            return new ImportItem(new AdGroup { Name = name, DownLevelName = "CORP\\" + name }) { Selected = selected, Status = status };
        }

        [Fact]
        public void RunWithChangeLogWritesTwoLogRowsPerChosenNewGroup()
        {
            List<string> progress = new List<string>();
            _engine.Progress += (i, total, name) => progress.Add(i + "/" + total + " " + name);

            List<ImportResult> results = _engine.Run(new[]
            {
                Item("Log_A", true), Item("Log_Skipped", false), Item("Log_Exists", true, WemObjectStatus.Exists), Item("Log_B", true)
            }, _site, "CORP\\admin", true);

            // Only selected items with status New are imported. Of the four items, Log_Skipped is
            // not selected and Log_Exists already exists, so progress counts to 2.
            Assert.Equal(new[] { "1/2 Log_A", "2/2 Log_B" }, progress);
            Assert.True(results.All(r => r.Success && r.ConditionId > 0));
            // Two imported groups with two log rows each (condition and rule) give 4. Each row has
            // the prefixed administrator as UserId.
            Assert.Equal(4L, Stubs.Scalar("SELECT COUNT(*) FROM VUEMChangesLog WHERE IdSite = 2 AND ObjectName LIKE 'Log_%' AND UserId = '[WemAdImporter] CORP\\admin'"));
            // The rule's log row must carry the rule's own id as IdElement, not the condition id.
            Assert.Equal(1L, Stubs.Scalar("SELECT COUNT(*) FROM VUEMChangesLog WHERE ObjectName = 'Log_B' AND ObjectType = 'Filters\\Filter Rule' AND IdElement = (SELECT IdFilterRule FROM VUEMFiltersRules WHERE Name = 'Log_B')"));
            Assert.Equal(0L, Stubs.Scalar("SELECT COUNT(*) FROM VUEMFiltersConditions WHERE Name IN ('Log_Skipped', 'Log_Exists')"));
        }

        [Fact]
        public void FailingGroupIsReportedAndRolledBackWhileTheOthersAreWritten()
        {
            // The trigger aborts only the rule insert for Fail_Bad, which runs after that group's
            // condition was already inserted in the same transaction.
            Stubs.Scalar("CREATE TRIGGER FailRule BEFORE INSERT ON VUEMFiltersRules WHEN NEW.Name = 'Fail_Bad' BEGIN SELECT RAISE(ABORT, 'rule refused'); END");

            List<ImportResult> results = _engine.Run(new[] { Item("Fail_Bad", true), Item("Fail_Good", true) }, _site, "CORP\\admin", false);

            Assert.False(results[0].Success);
            Assert.Contains("rule refused", results[0].Message);
            Assert.True(results[1].Success);
            // No Fail_Bad condition remains, which shows that the rollback in
            // WemRepository.ImportGroup also removed the condition inserted before the failing
            // rule.
            Assert.Equal(0L, Stubs.Scalar("SELECT COUNT(*) FROM VUEMFiltersConditions WHERE Name = 'Fail_Bad'"));
            Assert.Equal(1L, Stubs.Scalar("SELECT COUNT(*) FROM VUEMFiltersRules WHERE Name = 'Fail_Good'"));
        }

        [Fact]
        public void PreviewShowsOnlyChosenNewGroupsEscapedAndTheChangeLogWhenAsked()
        {
            ImportItem[] items = { Item("O'Brien", true), Item("Skipped", false), Item("Existing", true, WemObjectStatus.Exists) };

            string sql = _engine.GenerateSqlPreview(items, _site, false);
            Assert.StartsWith("-- Zu importieren: 1 Gruppe(n)", sql);
            // The apostrophe appears doubled, as SqlTemplates.Escape does it, in both the name and
            // the down-level name. The leading 2 is the site id of _site.
            Assert.Contains("VALUES (2, 'O''Brien', '', 1, 50, 'Active Directory Group Match', 'CORP\\O''Brien', 1, NULL);", sql);
            Assert.DoesNotContain("Skipped", sql);
            Assert.DoesNotContain("Existing", sql);
            Assert.DoesNotContain("VUEMChangesLog", sql);

            string logged = _engine.GenerateSqlPreview(items, _site, true);
            Assert.Contains("'Filters\\Filter Condition'", logged);
            // The change-log lines keep @rid and @admin as literal text in place of the rule id
            // and the administrator.
            Assert.Contains("VALUES (2, @rid, '[WemAdImporter] @admin', 'Create', 'O''Brien', 'Filters\\Filter Rule'", logged);
        }
    }
}
