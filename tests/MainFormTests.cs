/*
 * Drives the main window as a user would, reading its private controls by reflection and answering
 * its modal dialogs through Ui.Answer, against the stub SQL server and the local-machine registry.
 * The constructor deletes the locator registry key before starting each form, so a form begins
 * with no located database, and Dispose deletes the key again before disposing the form. Most
 * tests first call Connect to fill the connection dialog with the stub credentials. They then
 * reach an OU through Node and SelectOu and read the grid back as text through Rows. Groups that
 * tests import are written into the shared stub database.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using WemAdImporter.Core;
using WemAdImporter.UI;
using Xunit;

namespace WemAdImporter.Tests
{
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own window.
        /// Only the database and the registry outlive a test.
        /// </summary>
        private readonly MainForm _form;

        public MainFormTests()
        {
            // The false argument keeps a missing key from throwing. The key is deleted before
            // Start so the new form cannot locate a database left over from another test.
            Registry.LocalMachine.DeleteSubKeyTree(WemRepositoryTests.LocatorKey, false);
            _form = Start();
        }

        public void Dispose()
        {
            // Removes a key that a test such as DatabaseIsLocatedFromTheRegistryOrAskedFor may
            // have written, then disposes the form.
            Registry.LocalMachine.DeleteSubKeyTree(WemRepositoryTests.LocatorKey, false);
            _form.Dispose();
        }

        private static MainForm Start()
        {
            MainForm form = new MainForm();
            form.Show();
            // Processes queued messages once, so whatever the form does when it is shown has
            // finished before a test inspects it.
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Reads a private field of the form by name; a misspelled name fails inside Ui.Field,
        /// because GetField then returns null.
        /// </summary>
        private T Get<T>(string name)
        {
            return Ui.Field<T>(_form, name);
        }

        private void Connect(string password = null)
        {
            // Clicking Connect opens a modal dialog, which is filled from a builder that parses
            // the stub connection string. A non-null password replaces the stub one, which lets a
            // test force a login failure.
            Ui.Answer(() => Get<Button>("btnConnect").PerformClick(), dialog =>
            {
                SqlConnectionStringBuilder stub = new SqlConnectionStringBuilder(Stubs.ConnectionString(password));
                Ui.Find<TextBox>(dialog, "txtServer").Text = stub.DataSource;
                Ui.Find<TextBox>(dialog, "txtDatabase").Text = stub.InitialCatalog;
                Ui.Find<RadioButton>(dialog, "rbSql").Checked = true;
                Ui.Find<TextBox>(dialog, "txtUser").Text = stub.UserID;
                Ui.Find<TextBox>(dialog, "txtPassword").Text = stub.Password;
                Ui.Click(dialog, "OK");
            });
        }

        /// <summary>
        /// Walks down from the first root node by node text and returns the root itself when no
        /// path is given. Single throws if a name is missing or occurs twice at one level.
        /// </summary>
        private TreeNode Node(params string[] path)
        {
            TreeNode node = Get<TreeView>("treeOu").Nodes[0];
            foreach (string name in path)
            {
                // Expands each level before searching it, because children are loaded on
                // expansion, as ExpandingAnOuLoadsItsChildrenOnce checks.
                node.Expand();
                node = node.Nodes.Cast<TreeNode>().Single(n => n.Text == name);
            }
            return node;
        }

        private void SelectOu(params string[] path)
        {
            Get<TreeView>("treeOu").SelectedNode = Node(path);
        }

        /// <summary>
        /// Joins the cell values of each row with single spaces, so a row reads like "False
        /// GG_IT_Helpdesk CORP\GG_IT_Helpdesk NEW". A null cell becomes an empty string and leaves
        /// a double space.
        /// </summary>
        private string[] Rows()
        {
            return Get<DataGridView>("grid").Rows.Cast<DataGridViewRow>()
                .Select(r => string.Join(" ", r.Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value)))).ToArray();
        }

        private string Status
        {
            get { return Get<ToolStripStatusLabel>("lblStatus").Text; }
        }

        /// <summary>
        /// Matches by prefix because items read like "Default Site  (IdSite 1)". Single throws when
        /// the prefix matches no item or several.
        /// </summary>
        private void SelectSite(string name)
        {
            ComboBox sites = Get<ComboBox>("cmbSite");
            sites.SelectedItem = sites.Items.Cast<object>().Single(s => s.ToString().StartsWith(name));
        }

        [Fact]
        public void ProgramMainOpensTheMainWindow()
        {
            // Main is non-public and static, so it is looked up by name and invoked by reflection.
            // The window it opens is checked and then closed from the answer callback.
            MethodInfo main = typeof(MainForm).Assembly.GetType("WemAdImporter.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            Ui.Answer(() => main.Invoke(null, null), form =>
            {
                Assert.IsType<MainForm>(form);
                foreach (string part in new[] { "pnlHeader", "pnlConn", "treeOu", "grid", "pnlWarn", "pnlFooter", "statusStrip" })
                {
                    Assert.True(Ui.Field<Control>(form, part).Visible, part);
                }
                form.Close();
            });
        }

        [Fact]
        public void DatabaseIsLocatedFromTheRegistryOrAskedFor()
        {
            // The constructor deleted the key, so the form shows no database and a disconnected
            // state.
            Assert.Equal("(not found — please connect)", Get<TextBox>("txtDb").Text);
            Assert.Equal("Disconnected", Get<Label>("lblConnState").Text);

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(WemRepositoryTests.LocatorKey))
            {
                key.SetValue("DatabaseServerInstance", "127.0.0.1,1");
                key.SetValue("DatabaseName", "WEM");
            }
            // A second form is started because the first one, created before the key was written,
            // does not show the new location. This one is expected to name the located server and
            // database and to report a failed connection to them.
            using (MainForm located = Start())
            {
                Assert.Equal("127.0.0.1,1 · WEM", Ui.Field<TextBox>(located, "txtDb").Text);
                Assert.Equal("Connection failed", Ui.Field<Label>(located, "lblConnState").Text);
            }
        }

        [Fact]
        public void ConnectionDialogConnectsOrReportsTheFailure()
        {
            // The wrong password is tried first, so the later successful Connect shows the form
            // recovering from a failed login.
            Connect("wrong");
            Assert.StartsWith("Connection failed: Login failed for user", Status);

            Connect();
            Assert.Equal("Connected", Get<Label>("lblConnState").Text);
            // Sites are expected to be ordered by name, not by IdSite, matching
            // GetSitesListsTheConfigurationSetsByName.
            Assert.Equal(new[] { "Berlin Pilot  (IdSite 2)", "Default Site  (IdSite 1)" },
                Get<ComboBox>("cmbSite").Items.Cast<object>().Select(s => s.ToString()));
            Assert.EndsWith(" · WEM", Get<TextBox>("txtDb").Text);
        }

        [Fact]
        public void ChoosingAnotherDomainReRootsTheTreeAndClearsTheGrid()
        {
            ComboBox domains = Get<ComboBox>("cmbDomain");
            Assert.Equal(new[] { "corp.local  (CORP)", "emea.corp.local  (EMEA)" }, domains.Items.Cast<object>().Select(d => d.ToString()));
            SelectOu("Citrix");
            Assert.Equal(3, Rows().Length);

            // Choosing the second domain must re-root the tree at that domain's DN and empty the
            // grid that still holds the three rows from the first domain.
            domains.SelectedIndex = 1;
            Assert.Equal("DC=emea,DC=corp,DC=local", Node().Text);
            Assert.Empty(Rows());
            SelectOu("Groups");
            Assert.Equal(new[] { "False EMEA_Admins EMEA\\EMEA_Admins NEW", "False EMEA_Sales EMEA\\EMEA_Sales NEW" }, Rows());
        }

        [Fact]
        public void ExpandingAnOuLoadsItsChildrenOnce()
        {
            TreeNode departments = Node("Departments");
            departments.Expand();
            Assert.Equal(new[] { "Finance", "IT" }, departments.Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(n => n));

            // Collapsing and expanding again must not add the children a second time: the count
            // stays 2.
            departments.Collapse();
            departments.Expand();
            Assert.Equal(2, departments.Nodes.Count);
        }

        [Fact]
        public void SelectingAnOuListsItsGroupsWithBadges()
        {
            Connect();
            // Imports one of the two IT groups into site 2 through a separate repository. Site 2
            // sorts first by name and is the selected site after Connect, so that group must be
            // badged EXISTS and the other NEW.
            new WemRepository(Stubs.ConnectionString()).ImportGroup(2, "GG_IT_Admins", "CORP\\GG_IT_Admins", "test", false);

            SelectOu("Departments", "IT");
            Assert.Equal(new[] { "False GG_IT_Admins CORP\\GG_IT_Admins EXISTS", "False GG_IT_Helpdesk CORP\\GG_IT_Helpdesk NEW" }, Rows());
        }

        [Fact]
        public void SwitchingTheConfigurationSetReBadgesTheGroups()
        {
            Connect();
            // The group is written to site 1 while IdSite 2 is selected, so it reads NEW until
            // Default Site is chosen.
            new WemRepository(Stubs.ConnectionString()).ImportGroup(1, "GG_Server_Ops", "CORP\\GG_Server_Ops", "test", false);
            SelectOu("Departments", "IT", "Servers");
            Assert.EndsWith(" NEW", Rows().Single());

            SelectSite("Default Site");
            Assert.EndsWith(" EXISTS", Rows().Single());
        }

        [Fact]
        public void SelectionUpdatesSummaryAndImportButton()
        {
            Connect();
            SelectOu("Departments", "Finance");
            Label summary = Get<Label>("lblSummary");
            Button import = Get<Button>("btnImport");

            // Finance holds three groups and none of them exist yet, so selecting all gives 3
            // selected, 3 to import and 0 skipped.
            Get<ToolStripButton>("tbSelectAll").PerformClick();
            Assert.Equal("3 selected · 3 will be imported · 0 existing (skipped)", summary.Text);
            Assert.Equal("▶  Import 3 groups", import.Text);
            Assert.True(import.Enabled);

            Get<ToolStripButton>("tbSelectNone").PerformClick();
            Assert.Equal("0 selected · 0 will be imported · 0 existing (skipped)", summary.Text);
            Assert.False(import.Enabled);

            // Ticking a checkbox cell directly must also update the summary. For a count of 1 the
            // button text switches to the singular "group".
            Get<DataGridView>("grid").Rows[1].Cells[0].Value = true;
            Assert.Equal("1 selected · 1 will be imported · 0 existing (skipped)", summary.Text);
            Assert.Equal("▶  Import 1 group", import.Text);
        }

        [Fact]
        public void DryRunShowsTheSqlOfTheChosenNewGroups()
        {
            Connect();
            SelectOu("Departments", "Finance");
            // Ticks only the first Finance row, so the dry-run text is expected to cover exactly
            // one group.
            Get<DataGridView>("grid").Rows[0].Cells[0].Value = true;

            string shown = null;
            // The dry run opens a message box; its text is read from the box's private field
            // before OK closes it.
            Ui.Answer(() => Get<ToolStripButton>("tbDryRun").PerformClick(), box =>
            {
                shown = Ui.MessageText(box);
                Ui.Click(box, "OK");
            });
            Assert.StartsWith("-- Zu importieren: 1 Gruppe(n)", shown);
            Assert.Contains("'Accounting', '', 1, 50, 'Active Directory Group Match', 'CORP\\Accounting'", shown);
        }

        [Fact]
        public void ExportSavesTheSqlToAFile()
        {
            Connect();
            SelectOu("Departments", "Finance");
            Get<ToolStripButton>("tbSelectAll").PerformClick();
            // A random file name in the temp folder keeps repeated runs from reading an earlier
            // export.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sql");

            Ui.Answer(() => Get<ToolStripButton>("tbExportSql").PerformClick(), dialog =>
            {
                // The save dialog's editable combo box is taken as the file-name box. Single
                // requires exactly one combo box with DropDown style.
                Ui.All<ComboBox>(dialog).Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                Ui.Click(dialog, "Save");
            });
            Assert.StartsWith("-- Zu importieren: 3 Gruppe(n)", File.ReadAllText(path));
            File.Delete(path);
        }

        [Fact]
        public void ImportWritesTheChosenNewGroupsAfterConfirmation()
        {
            Connect();
            SelectOu("Citrix");
            Get<ToolStripButton>("tbSelectAll").PerformClick();

            // Import asks for confirmation in a message box, which is answered Yes.
            Ui.Answer(() => Get<Button>("btnImport").PerformClick(), box => Ui.Click(box, "Yes"));
            Assert.Equal("Done: 3 imported, 0 failed.", Status);
            Assert.All(Rows(), row => Assert.EndsWith(" EXISTS", row));
            // Counts the rules in the stub database directly rather than trusting the grid,
            // expecting three CTX_ rules in site 2.
            Assert.Equal(3L, Stubs.Scalar("SELECT COUNT(*) FROM VUEMFiltersRules WHERE IdSite = 2 AND Name LIKE 'CTX_%'"));
        }

        [Fact]
        public void AboutOpensAndClosesAndExitClosesTheProgram()
        {
            Ui.Answer(() => Get<ToolStripMenuItem>("miAbout").PerformClick(), dialog =>
            {
                Assert.IsType<AboutDialog>(dialog);
                Ui.Click(dialog, "OK");
            });
            Assert.True(_form.Visible);

            // Exit must dispose the form, not merely hide it.
            Get<ToolStripMenuItem>("miExit").PerformClick();
            Assert.True(_form.IsDisposed);
        }
    }
}
