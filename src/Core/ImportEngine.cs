/*
 * Turns the selected AD groups into one filter condition plus one linked filter rule each.
 * GenerateSqlPreview only renders equivalent SQL text, and Run has the repository perform the
 * writes. Both consider only items whose WillImport is true, meaning selected and in status New.
 * Run announces each group through Progress before importing it. Run catches each group's
 * exception separately, so one failure does not stop the others, and returns one ImportResult per
 * processed item in input order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WemAdImporter.Model;

namespace WemAdImporter.Core
{
    /// <summary>
    /// Erzeugt zu den ausgewählten AD-Gruppen die Filter-Bedingung und die
    /// zugehörige Filter-Regel – als SQL-Vorschau (Trockenlauf) oder als
    /// Echtlauf über das Repository.
    /// </summary>
    public sealed class ImportEngine
    {
        /// <summary>
        /// Performs the actual writes for Run; it is required, so null is rejected in the
        /// constructor.
        /// </summary>
        private readonly WemRepository _repo;

        public ImportEngine(WemRepository repo)
        {
            if (repo == null) throw new ArgumentNullException("repo");
            _repo = repo;
        }

        /// <summary>
        /// Wird vor der Verarbeitung jeder Gruppe aufgerufen (laufende Nummer, Gesamtzahl, Gruppenname).
        /// </summary>
        public event Action<int, int, string> Progress;

        /// <summary>
        /// Rein erklärender Trockenlauf: liefert den SQL-Text, der bei Import-Start erzeugt würde.
        /// </summary>
        public string GenerateSqlPreview(IEnumerable<ImportItem> items, WemSite site, bool writeChangeLog)
        {
            if (site == null) throw new ArgumentNullException("site");

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("-- WEM AD Group Import – Trockenlauf");
            sb.AppendLine("-- Ziel-Site: " + site + "  (IdSite " + site.IdSite + ")");
            sb.AppendLine("-- ACHTUNG: direkter DB-Zugriff ist nicht von Citrix supported.");
            sb.AppendLine("-- Hinweis: SCOPE_IDENTITY() wird im Echtlauf je Transaktion ausgewertet;");
            sb.AppendLine("--         hier als @cid platzhalterhaft dargestellt.");
            sb.AppendLine();

            int count = 0;
            foreach (ImportItem item in items)
            {
                // Unselected items and items whose status is Exists produce no SQL.
                if (!item.WillImport) continue;
                count++;

                string name = item.Group.Name;
                // Names are escaped because they are embedded inside single-quoted SQL literals.
                string nameEsc = SqlTemplates.Escape(name);
                string downLevelEsc = SqlTemplates.Escape(item.Group.DownLevelName);

                sb.AppendLine("BEGIN TRAN;  -- " + name);
                sb.AppendLine("DECLARE @cid INT, @rid INT;");
                sb.AppendLine("INSERT INTO VUEMFiltersConditions");
                sb.AppendLine("  (IdSite, Name, Description, State, Type, TestValue, TestResult, RevisionId, Reserved01)");
                // State, Type and RevisionId are fixed constants, and TestResult carries the
                // down-level name, for example "CORP\grp01".
                sb.AppendLine(string.Format(
                    "  VALUES ({0}, '{1}', '', {2}, {3}, 'Active Directory Group Match', '{4}', {5}, NULL);",
                    site.IdSite, nameEsc, 1, 50,
                    downLevelEsc, 1));
                // The rule's Conditions column stores the condition's identity as text, which is
                // how the rule is linked to its condition.
                sb.AppendLine("SET @cid = SCOPE_IDENTITY();");
                sb.AppendLine("INSERT INTO VUEMFiltersRules");
                sb.AppendLine("  (IdSite, Name, Description, State, Conditions, RevisionId, Reserved01)");
                sb.AppendLine(string.Format(
                    "  VALUES ({0}, '{1}', '', {2}, CAST(@cid AS NVARCHAR(256)), {3}, NULL);",
                    site.IdSite, nameEsc, 1, 1));
                // @rid is only needed for the second change-log row.
                sb.AppendLine("SET @rid = SCOPE_IDENTITY();");

                // Writes two log rows, one for the condition (@cid) and one for the rule (@rid).
                if (writeChangeLog)
                {
                    sb.AppendLine("INSERT INTO VUEMChangesLog (IdSite, IdElement, UserId, ChangeType, ObjectName, ObjectType, ChangeDate, NewValue, ChangeDescription, Reserved01)");
                    sb.AppendLine(string.Format(
                        "  VALUES ({0}, @cid, '[WemAdImporter] @admin', 'Create', '{1}', 'Filters\\Filter Condition', GETDATE(), 'N/A', NULL, NULL);",
                        site.IdSite, nameEsc));
                    sb.AppendLine("INSERT INTO VUEMChangesLog (IdSite, IdElement, UserId, ChangeType, ObjectName, ObjectType, ChangeDate, NewValue, ChangeDescription, Reserved01)");
                    sb.AppendLine(string.Format(
                        "  VALUES ({0}, @rid, '[WemAdImporter] @admin', 'Create', '{1}', 'Filters\\Filter Rule', GETDATE(), 'N/A', NULL, NULL);",
                        site.IdSite, nameEsc));
                }

                // Each group gets its own transaction in the script, so one failing group would
                // not undo the others.
                sb.AppendLine("COMMIT;");
                sb.AppendLine();
            }

            // The count is known only after the loop, so the header is prepended at the end; three
            // groups give "-- Zu importieren: 3 Gruppe(n)" as the first line.
            sb.Insert(0, "-- Zu importieren: " + count + " Gruppe(n)" + Environment.NewLine);
            return sb.ToString();
        }

        /// <summary>
        /// Legt die Filterbedingung und -regel für alle ausgewählten Gruppen (Status <see cref="WemObjectStatus.New"/>) an.
        /// </summary>
        public List<ImportResult> Run(IList<ImportItem> items, WemSite site, string administrator, bool writeChangeLog)
        {
            if (site == null) throw new ArgumentNullException("site");

            List<ImportResult> results = new List<ImportResult>();
            // Filtering first makes the total known before the first Progress call.
            List<ImportItem> todo = new List<ImportItem>();
            foreach (ImportItem item in items)
            {
                if (item.WillImport) todo.Add(item);
            }

            int total = todo.Count;
            int step = 0;

            foreach (ImportItem item in todo)
            {
                step++;
                string name = item.Group.Name;
                // step is 1-based, so the third of five groups raises (3, 5, name); with no
                // subscribers nothing is raised.
                if (Progress != null) Progress(step, total, name);

                try
                {
                    // The returned id is recorded as the result's ConditionId.
                    long id = _repo.ImportGroup(site.IdSite, name, item.Group.DownLevelName,
                        administrator, writeChangeLog);
                    results.Add(ImportResult.Ok(name, id));
                }
                catch (Exception ex)
                {
                    // Only the exception message is kept, and the loop continues with the next
                    // group; groups already imported stay in place.
                    results.Add(ImportResult.Fail(name, ex.Message));
                }
            }

            return results;
        }
    }
}
