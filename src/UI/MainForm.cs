/*
 * Connects the main window to a WEM database and Active Directory, and lets the user pick groups
 * to import into a configuration set. MainForm_Load locates a connection, builds the repository
 * and engine, then loads the forest domains and the OU tree. Selecting an OU fetches its groups
 * into _items and marks each one NEW or EXISTS against the names already in the selected set.
 * BindGrid then mirrors _items into grid rows whose Tag points back to each item. Checkbox edits
 * flow back into the items, and UpdateSummary recounts them and enables Import. The _bindingGrid
 * and _bindingDomains flags stop event handlers from reacting while the code fills controls
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WemAdImporter.Core;
using WemAdImporter.Model;

namespace WemAdImporter.UI
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Repository over the WEM database. Only InitFromConnection assigns it, and it is replaced
        /// on every connect attempt, including one that then fails while loading sites.
        /// </summary>
        private WemRepository _repo;
        /// <summary>
        /// Engine built on _repo. Its Progress handler is attached once per connection and writes
        /// "Import i/total: name" to the status bar.
        /// </summary>
        private ImportEngine _engine;
        /// <summary>
        /// Stays null if the AdBrowser constructor throws in MainForm_Load. The domain and OU-group
        /// handlers then return early through their null checks.
        /// </summary>
        private AdBrowser _ad;
        /// <summary>
        /// Comes from auto-location or from ConnectionDialog, and is handed back to that dialog as
        /// its starting value. It is null when nothing was located and no connection was picked.
        /// </summary>
        private string _connectionString;
        private List<WemSite> _sites = new List<WemSite>();
        /// <summary>
        /// Source of truth for the grid, with one ImportItem per group of the selected OU. The same
        /// list is cleared and refilled, and each grid row's Tag refers to its item.
        /// </summary>
        private readonly List<ImportItem> _items = new List<ImportItem>();
        /// <summary>
        /// Compared case-insensitively, so "Sales" and "SALES" count as the same existing object.
        /// Rebuilt on each OU load and on each configuration-set switch.
        /// </summary>
        private HashSet<string> _existingNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public MainForm()
        {
            InitializeComponent();
            // These handlers are hooked here rather than in InitializeComponent. Resize keeps the
            // header status and the two buttons pinned to the right edge.
            this.Resize += MainForm_Resize;
            this.Shown += MainForm_Shown;
        }

        // Final splitter setup runs AFTER the form is fully shown, so the split
        // width (and therefore the available range for Panel1/Panel2 sizes) is
        // final.
        private void MainForm_Shown(object sender, EventArgs e)
        {
            // Asks for a 280 px tree, with at least 220 px for the tree and 300 px for the grid.
            ConfigureSplitter(treeWidth: 280, panel1Min: 220, panel2Min: 300);
        }

        // Apply per-panel minimums and keep the visible panel sizes consistent.
        private void ConfigureSplitter(int treeWidth, int panel1Min, int panel2Min)
        {
            try
            {
                // With panel1Min 220 and treeWidth 280, the tree asks for 280.
                int minForTree = Math.Max(panel1Min, treeWidth);

                // Pass 1: establish a distance that passes the built-in constraint
                // against the current Width, then set the MinSize values.
                int minForGrid = split.Width - panel2Min - split.SplitterWidth;
                // Example: split width 560, panel2Min 300, splitter 1 gives minForGrid 259. That
                // is below 280, so the tree is relaxed to Max(220, 259) = 259.
                int effectiveTree = minForTree;
                if (minForGrid < effectiveTree)
                {
                    // form too narrow for both — relax tree to keep grid usable
                    effectiveTree = Math.Max(panel1Min, minForGrid);
                }
                // The distance is set before the minimum sizes, so the setter checks it against
                // the old minimums rather than the new ones.
                split.SplitterDistance = effectiveTree;
                split.Panel1MinSize = panel1Min;
                split.Panel2MinSize = panel2Min;

                // Pass 2: re-apply SplitterDistance so the setter validates against
                // the freshly-set MinSize values.
                int minForGrid2 = split.Width - split.Panel2MinSize - split.SplitterWidth;
                // The distance is clamped to at most treeWidth and the grid limit, and at least
                // Panel1MinSize. At width 1020: 1020 - 300 - 1 = 719, Min(719, 280) = 280,
                // Max(220, 280) = 280.
                split.SplitterDistance = Math.Max(split.Panel1MinSize, Math.Min(minForGrid2, treeWidth));
            }
            catch { }
        }

        /// <summary>
        /// Null when the dropdown is empty or has no selection.
        /// </summary>
        private WemSite SelectedSite
        {
            get { return cmbSite.SelectedItem as WemSite; }
        }

        /// <summary>
        /// The database phase and the AD phase are independent, so either can fail while the other
        /// still loads.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            PositionHeaderStatus();
            var locator = new WemConnectionLocator();
            // A null result means no WEM database was found. The form then stays disconnected
            // until the user picks a connection through the dialog.
            var info = locator.TryLocate();
            if (info != null)
            {
                _connectionString = info.BuildConnectionString();
                txtDb.Text = info.SqlServer + " · " + info.Database;
                InitFromConnection();
            }
            else
            {
                txtDb.Text = "(not found — please connect)";
                SetConnState(false, "Disconnected");
                SetStatus("No WEM DB located automatically. Pick a connection manually.");
            }

            try
            {
                // Created inside the try block, so an AD failure leaves _ad null and only reports
                // the error in the status bar.
                _ad = new AdBrowser();
                LoadForestDomains();
                LoadAdRoot();
            }
            catch (Exception ex)
            {
                SetStatus("AD unreachable: " + ex.Message);
            }
        }

        // Populate the forest-domain dropdown from AD, defaulting to the browser's
        // current domain or the first domain found.
        private void LoadForestDomains()
        {
            // Stops cmbDomain_SelectedIndexChanged from switching domain and clearing the grid
            // when SelectedIndex is set below.
            _bindingDomains = true;
            try
            {
                cmbDomain.Items.Clear();
                var domains = AdBrowser.GetForestDomains();
                foreach (var d in domains)
                    cmbDomain.Items.Add(d);

                // Matches the browser's current domain by Fqdn, ignoring case, and otherwise falls
                // back to index 0. If the forest returned no domains, nothing is selected.
                int initialIndex = -1;
                if (_ad != null && _ad.CurrentDomain != null)
                {
                    for (int i = 0; i < domains.Count; i++)
                        if (string.Equals(domains[i].Fqdn, _ad.CurrentDomain.Fqdn, StringComparison.OrdinalIgnoreCase))
                        {
                            initialIndex = i;
                            break;
                        }
                }
                if (initialIndex < 0 && cmbDomain.Items.Count > 0) initialIndex = 0;
                if (initialIndex >= 0) cmbDomain.SelectedIndex = initialIndex;

                SetStatus(string.Format("Forest scan: {0} domain(s) found.", domains.Count));
            }
            finally
            {
                // Resets the guard even when GetForestDomains throws; the exception still reaches
                // MainForm_Load's catch.
                _bindingDomains = false;
            }
        }

        private bool _bindingDomains;

        /// <summary>
        /// Fires on a user domain change. It points the browser at the new domain, drops the
        /// current groups and rebuilds the OU tree from that domain's root.
        /// </summary>
        private void cmbDomain_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_bindingDomains) return;
            var d = cmbDomain.SelectedItem as AdDomain;
            if (d == null || _ad == null) return;

            _ad.UseDomain(d);
            // Items are cleared before browsing, so groups from the previous domain do not stay
            // listed if LoadAdRoot fails.
            _items.Clear();
            BindGrid();
            try
            {
                LoadAdRoot();
                SetStatus(string.Format("Domain switched to {0} ({1}).", d.Fqdn, d.NetBiosName));
            }
            catch (Exception ex)
            {
                SetStatus("Failed to browse " + d.Fqdn + ": " + ex.Message);
            }
        }

        private void MainForm_Resize(object sender, EventArgs e)
        {
            PositionRightAlignedControls();
        }

        private void PositionRightAlignedControls()
        {
            // Keeps a 20 px right margin. The label is placed from its PreferredWidth, so a longer
            // text such as "Connection failed" grows leftward.
            int rightEdge = pnlHeader.ClientSize.Width - 20;
            lblConnState.Location = new Point(rightEdge - lblConnState.PreferredWidth, 22);
            // The status dot sits 18 px left of the label text.
            lblStatusDot.Location = new Point(lblConnState.Location.X - 18, 21);

            // The buttons' x positions are recomputed from their panels' current widths on every
            // resize.
            btnConnect.Location = new Point(pnlConn.ClientSize.Width - btnConnect.Width - 20, 11);
            btnImport.Location = new Point(pnlFooter.ClientSize.Width - btnImport.Width - 20, 10);
        }

        private void PositionHeaderStatus()
        {
            PositionRightAlignedControls();
        }

        /// <summary>
        /// Setting SelectedIndex to 0 raises cmbSite_SelectedIndexChanged, which re-checks the
        /// current items against the first set. Any exception marks the header as failed.
        /// </summary>
        private void InitFromConnection()
        {
            try
            {
                _repo = new WemRepository(_connectionString);
                _engine = new ImportEngine(_repo);
                _engine.Progress += (i, total, name) =>
                    SetStatus(string.Format("Import {0}/{1}: {2}", i, total, name));

                _sites = _repo.GetSites();
                // The site list is emptied and refilled, so reconnecting does not duplicate
                // entries.
                cmbSite.Items.Clear();
                foreach (var s in _sites) cmbSite.Items.Add(s);
                if (cmbSite.Items.Count > 0) cmbSite.SelectedIndex = 0;

                SetConnState(true, "Connected");
                SetStatus(string.Format("Connected. {0} configuration set(s) loaded.", _sites.Count));
            }
            catch (Exception ex)
            {
                SetConnState(false, "Connection failed");
                SetStatus("Connection failed: " + ex.Message);
            }
        }

        /// <summary>
        /// The dot color shows the state. Positions are recomputed because the label width changes
        /// with the text.
        /// </summary>
        private void SetConnState(bool ok, string text)
        {
            lblStatusDot.ForeColor = ok ? UiTheme.StatusOk : UiTheme.StatusOff;
            lblConnState.Text = text;
            PositionHeaderStatus();
        }

        // ----- OU tree -----

        private void LoadAdRoot()
        {
            // The root is tagged with the naming context. The "…" placeholder child makes it
            // expandable, and Expand triggers BeforeExpand to load the first level.
            treeOu.Nodes.Clear();
            string nc = _ad.GetDefaultNamingContext();
            var root = new TreeNode(nc) { Tag = nc };
            root.Nodes.Add(new TreeNode("…"));
            treeOu.Nodes.Add(root);
            root.Expand();
        }

        private void treeOu_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            var node = e.Node;
            // Lazy loading: only a node whose single child is the placeholder is queried. Once the
            // node is filled, collapsing and expanding it again does not query AD.
            if (node.Nodes.Count == 1 && node.Nodes[0].Text == "…")
            {
                // The node is cleared before the query, so if GetChildOus throws it stays empty
                // and is not retried.
                node.Nodes.Clear();
                try
                {
                    foreach (var child in _ad.GetChildOus((string)node.Tag))
                    {
                        var childNode = new TreeNode(child.Name) { Tag = child.DistinguishedName };
                        // A placeholder is added only for OUs reported to have children, so leaf
                        // OUs show no expand glyph.
                        if (child.HasChildren) childNode.Nodes.Add(new TreeNode("…"));
                        node.Nodes.Add(childNode);
                    }
                }
                catch (Exception ex)
                {
                    SetStatus("Failed to load OUs: " + ex.Message);
                }
            }
        }

        private void treeOu_AfterSelect(object sender, TreeViewEventArgs e)
        {
            LoadGroupsForSelectedOu();
        }

        private void tbReload_Click(object sender, EventArgs e)
        {
            LoadGroupsForSelectedOu();
        }

        private void LoadGroupsForSelectedOu()
        {
            // The node's Tag holds the distinguished name that GetGroupsInOu searches.
            if (treeOu.SelectedNode == null || _ad == null) return;
            string ou = (string)treeOu.SelectedNode.Tag;
            try
            {
                // Existing names are fetched before the groups, so each new item is marked against
                // the current set. With no set selected, every group is NEW.
                _existingNames = SelectedSite != null ? _repo.GetExistingNames(SelectedSite.IdSite) : new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var groups = _ad.GetGroupsInOu(ou);
                _items.Clear();
                foreach (var g in groups)
                {
                    var item = new ImportItem(g)
                    {
                        Status = _existingNames.Contains(g.Name) ? WemObjectStatus.Exists : WemObjectStatus.New
                    };
                    _items.Add(item);
                }
                BindGrid();
                SetStatus(string.Format("{0}: {1} group(s) loaded.", ou, _items.Count));
            }
            catch (Exception ex)
            {
                SetStatus("Failed to load groups: " + ex.Message);
            }
        }

        // Recompute EXISTS/NEW badges against the currently-selected configuration
        // set. Called when the user switches the Sets dropdown so badges reflect
        // the new target instead of the set that was selected at scan time.
        private void RecomputeStatusForCurrentSite()
        {
            // Skips the database query when there is nothing to re-mark, for example when sites
            // load at connect time before any OU is chosen.
            if (_items.Count == 0) return;
            try
            {
                _existingNames = SelectedSite != null && _repo != null
                    ? _repo.GetExistingNames(SelectedSite.IdSite)
                    : new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                foreach (var item in _items)
                    item.Status = _existingNames.Contains(item.Group.Name)
                        ? WemObjectStatus.Exists : WemObjectStatus.New;

                BindGrid();
                SetStatus(string.Format("Site switched. Status refreshed for {0} group(s).", _items.Count));
            }
            catch (Exception ex)
            {
                SetStatus("Status refresh failed: " + ex.Message);
            }
        }

        // ----- grid -----

        private bool _bindingGrid;

        /// <summary>
        /// Rebuilds every row from _items. The status text "EXISTS" or "NEW" written here is what
        /// grid_CellPainting reads back to choose the badge colors.
        /// </summary>
        private void BindGrid()
        {
            // Keeps CellValueChanged from writing values back into items while the rows are being
            // added.
            _bindingGrid = true;
            grid.Rows.Clear();
            foreach (var item in _items)
            {
                int rowIx = grid.Rows.Add(
                    item.Selected,
                    item.Group.Name,
                    item.Group.DownLevelName,
                    item.Status == WemObjectStatus.Exists ? "EXISTS" : "NEW");
                grid.Rows[rowIx].Tag = item;
            }
            _bindingGrid = false;
            UpdateSummary();
        }

        /// <summary>
        /// Without the commit, a clicked checkbox stays in edit mode until focus leaves the cell,
        /// so CellValueChanged would not fire on each click.
        /// </summary>
        private void grid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Push any uncommitted checkbox edit through to the underlying cell immediately
            // so row.Tag (our ImportItem) sees the current Selected value when
            // subsequent counters (UpdateSummary) iterate _items.
            if (grid.IsCurrentCellDirty)
                grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        private void grid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (_bindingGrid) return;
            // Ignores the header row (index -1) and every column except the checkbox.
            if (e.RowIndex < 0 || e.ColumnIndex != colSel.Index) return;
            var item = grid.Rows[e.RowIndex].Tag as ImportItem;
            // The row's Tag links the cell back to its ImportItem. Convert.ToBoolean turns the
            // cell value into the item's Selected flag.
            if (item != null)
                item.Selected = Convert.ToBoolean(grid.Rows[e.RowIndex].Cells[colSel.Index].Value);
            UpdateSummary();
        }

        // NEW / EXISTS as a colored pill inside the cell.
        private void grid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Only status cells of data rows with a value are custom-drawn; all other cells use
            // default painting.
            if (e.RowIndex < 0) return;
            if (e.ColumnIndex != colStatus.Index) return;
            if (e.Value == null) return;
            var s = e.Value.ToString();

            bool isNew = string.Equals(s, "NEW", StringComparison.OrdinalIgnoreCase);
            Color bg = isNew ? UiTheme.BadgeNewBg : UiTheme.BadgeExistsBg;
            Color fg = isNew ? UiTheme.BadgeNewFg : UiTheme.BadgeExistsFg;

            // Fills the background with the cell style's color, so alternate-row and selection
            // colors still show behind the pill.
            using (var b = new SolidBrush(e.CellStyle.BackColor))
                e.Graphics.FillRectangle(b, e.CellBounds);

            const int hPad = 8;
            const int vPad = 4;
            var textFont = UiTheme.BodyBold;
            var textSize = TextRenderer.MeasureText(e.Graphics, s, textFont);
            // The pill is the text size plus 8 px each side and 4 px top and bottom, centered in
            // the cell. Example: 30x15 text in a 100x28 cell gives a 46x23 pill offset 27 px right
            // and 2 px down.
            int w = textSize.Width + hPad * 2;
            int h = textSize.Height + vPad * 2;
            int x = e.CellBounds.Left + (e.CellBounds.Width - w) / 2;
            int y = e.CellBounds.Top + (e.CellBounds.Height - h) / 2;
            var pill = new Rectangle(x, y, w, h);

            using (var pillBrush = new SolidBrush(bg))
                e.Graphics.FillRectangle(pillBrush, pill);
            TextRenderer.DrawText(e.Graphics, s, textFont, pill, fg,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);

            // The bottom grid line is redrawn because Handled = true suppresses the default
            // painting, including the cell border.
            using (var pen = new Pen(grid.GridColor))
                e.Graphics.DrawLine(pen,
                    e.CellBounds.Left, e.CellBounds.Bottom - 1,
                    e.CellBounds.Right, e.CellBounds.Bottom - 1);
            e.Handled = true;
        }

        private void tbSelectAll_Click(object sender, EventArgs e) { SetAllSelected(true); }
        private void tbSelectNone_Click(object sender, EventArgs e) { SetAllSelected(false); }

        /// <summary>
        /// Updates both the cell and the item directly, so the item's state matches what is shown
        /// before the summary is recounted.
        /// </summary>
        private void SetAllSelected(bool value)
        {
            foreach (DataGridViewRow row in grid.Rows)
            {
                var item = row.Tag as ImportItem;
                if (item == null) continue;
                row.Cells[colSel.Index].Value = value;
                item.Selected = value;
            }
            UpdateSummary();
        }

        /// <summary>
        /// Counts come from _items, not from grid cells. The button reads "Import 1 group" or
        /// "Import 3 groups", and is enabled only with at least one importable item and a set
        /// selected.
        /// </summary>
        private void UpdateSummary()
        {
            int sel = _items.Count(i => i.Selected);
            int imp = _items.Count(i => i.WillImport);
            int exi = _items.Count(i => i.Status == WemObjectStatus.Exists);
            lblSummary.Text = string.Format("{0} selected · {1} will be imported · {2} existing (skipped)", sel, imp, exi);
            btnImport.Text = string.Format("{0}  Import {1} group{2}", UiTheme.GlyphPlay, imp, imp == 1 ? "" : "s");
            btnImport.Enabled = imp > 0 && SelectedSite != null;
        }

        private void cmbSite_SelectedIndexChanged(object sender, EventArgs e)
        {
            RecomputeStatusForCurrentSite();
        }

        private void btnConnect_Click(object sender, EventArgs e)
        {
            // The dialog starts from the current connection string. Cancel leaves the connection
            // and loaded data unchanged, while OK reconnects and reloads the set list.
            using (var dlg = new ConnectionDialog(_connectionString))
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    _connectionString = dlg.ConnectionString;
                    txtDb.Text = dlg.DisplayName;
                    InitFromConnection();
                }
            }
        }

        // ----- SQL / import -----

        private void tbDryRun_Click(object sender, EventArgs e) { ShowSql(preview: true); }

        /// <summary>
        /// Generates the same SQL as the dry run. File.WriteAllText replaces any existing file of
        /// the chosen name.
        /// </summary>
        private void tbExportSql_Click(object sender, EventArgs e)
        {
            if (SelectedSite == null) { SetStatus("No configuration set selected."); return; }
            var sql = _engine.GenerateSqlPreview(_items, SelectedSite, false);
            using (var dlg = new SaveFileDialog { Filter = "SQL file (*.sql)|*.sql", FileName = "wem-import.sql" })
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    File.WriteAllText(dlg.FileName, sql);
                    SetStatus("SQL exported: " + dlg.FileName);
                }
            }
        }

        /// <summary>
        /// Shows the generated SQL in a message box without writing to the database.
        /// </summary>
        private void ShowSql(bool preview)
        {
            if (SelectedSite == null) { SetStatus("No configuration set selected."); return; }
            var sql = _engine.GenerateSqlPreview(_items, SelectedSite, false);
            MessageBox.Show(sql, "Dry run — generated SQL", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Asks for confirmation, runs the engine, reloads the groups and then reports the counts.
        /// </summary>
        private void btnImport_Click(object sender, EventArgs e)
        {
            var site = SelectedSite;
            if (site == null) { SetStatus("No configuration set selected."); return; }

            // This count is used only in the confirmation text; the engine receives the full
            // _items list.
            var willImport = _items.Count(i => i.WillImport);

            if (MessageBox.Show(
                    string.Format(
                        "{0} group(s) will be written as Condition + Filter into the set\n\n  {1}  (IdSite {2})\n\nDirect DB access is NOT supported by Citrix.\n\nProceed?",
                        willImport, site.Name, site.IdSite),
                    "Confirm import", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                return;

            try
            {
                var results = _engine.Run(
                    _items, site,
                    Environment.UserDomainName + "\\" + Environment.UserName,
                    writeChangeLog: false);

                // Groups are reloaded before the report, so newly written groups show as EXISTS and
                // the reload message does not replace the "Done" line in the status bar.
                LoadGroupsForSelectedOu();

                // Successful but skipped results are counted in neither number, so ok plus fail
                // can be less than the result count.
                int ok = results.Count(r => r.Success && !r.Skipped);
                int fail = results.Count(r => !r.Success);
                SetStatus(string.Format("Done: {0} imported, {1} failed.", ok, fail));

                if (fail > 0)
                {
                    // Lists one line per failed group, in the form "name: message".
                    var msg = string.Join(Environment.NewLine,
                        results.Where(r => !r.Success).Select(r => r.GroupName + ": " + r.Message));
                    MessageBox.Show(msg, "Import errors", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                // The status bar shows the abort reason, and the grid is not reloaded.
                SetStatus("Import aborted: " + ex.Message);
            }
        }

        // ----- menu -----

        private void miExit_Click(object sender, EventArgs e) { Close(); }

        /// <summary>
        /// The About dialog is modal and is disposed after it closes.
        /// </summary>
        private void miAbout_Click(object sender, EventArgs e)
        {
            using (var dlg = new AboutDialog())
                dlg.ShowDialog(this);
        }

        // ----- status -----

        private void SetStatus(string text)
        {
            // Every status message replaces the previous one; no history is kept.
            lblStatus.Text = text;
        }
    }
}
