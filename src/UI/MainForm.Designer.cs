using System.Drawing;
using System.Windows.Forms;

namespace WemAdImporter.UI
{
    public partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        private MenuStrip menuStrip;
        private ToolStripMenuItem miFile, miExit, miConnection, miConnect, miHelp, miAbout;

        private Panel pnlHeader;
        private Label lblAppTitle, lblAppSubtitle, lblStatusDot, lblConnState;

        private ToolStrip toolStrip;
        private ToolStripButton tbReload, tbSelectAll, tbSelectNone, tbDryRun, tbExportSql;
        private ToolStripSeparator tbSep1;

        private Panel pnlConn, pnlConnBorder;
        private Label lblDb, lblDomain, lblSite;
        private TextBox txtDb;
        private ComboBox cmbDomain, cmbSite;
        private Button btnConnect;

        private SplitContainer split;
        private TreeView treeOu;
        private DataGridView grid;
        private DataGridViewCheckBoxColumn colSel;
        private DataGridViewTextBoxColumn colName, colDownLevel, colStatus;

        private Panel pnlWarn;
        private Label lblWarn, lblWarnDisclaimer;

        private Panel pnlFooter, pnlFooterBorder;
        private Label lblSummary;
        private Button btnImport;

        private StatusStrip statusStrip;
        private ToolStripStatusLabel lblStatus;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.menuStrip = new MenuStrip();
            this.miFile = new ToolStripMenuItem();
            this.miExit = new ToolStripMenuItem();
            this.miConnection = new ToolStripMenuItem();
            this.miConnect = new ToolStripMenuItem();
            this.miHelp = new ToolStripMenuItem();
            this.miAbout = new ToolStripMenuItem();

            this.pnlHeader = new Panel();
            this.lblAppTitle = new Label();
            this.lblAppSubtitle = new Label();
            this.lblStatusDot = new Label();
            this.lblConnState = new Label();

            this.pnlConn = new Panel();
            this.lblDb = new Label();
            this.txtDb = new TextBox();
            this.lblDomain = new Label();
            this.cmbDomain = new ComboBox();
            this.lblSite = new Label();
            this.cmbSite = new ComboBox();
            this.btnConnect = new Button();
            this.pnlConnBorder = new Panel();

            this.toolStrip = new ToolStrip();
            this.tbReload = new ToolStripButton();
            this.tbSelectAll = new ToolStripButton();
            this.tbSelectNone = new ToolStripButton();
            this.tbSep1 = new ToolStripSeparator();
            this.tbDryRun = new ToolStripButton();
            this.tbExportSql = new ToolStripButton();

            this.split = new SplitContainer();
            this.treeOu = new TreeView();
            this.grid = new DataGridView();
            this.colSel = new DataGridViewCheckBoxColumn();
            this.colName = new DataGridViewTextBoxColumn();
            this.colDownLevel = new DataGridViewTextBoxColumn();
            this.colStatus = new DataGridViewTextBoxColumn();

            this.pnlWarn = new Panel();
            this.lblWarn = new Label();
            this.lblWarnDisclaimer = new Label();

            this.pnlFooter = new Panel();
            this.lblSummary = new Label();
            this.btnImport = new Button();
            this.pnlFooterBorder = new Panel();

            this.statusStrip = new StatusStrip();
            this.lblStatus = new ToolStripStatusLabel();

            this.menuStrip.SuspendLayout();
            this.pnlHeader.SuspendLayout();
            this.pnlConn.SuspendLayout();
            this.toolStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.split)).BeginInit();
            this.split.Panel1.SuspendLayout();
            this.split.Panel2.SuspendLayout();
            this.split.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            this.pnlWarn.SuspendLayout();
            this.pnlFooter.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();

            // ===== menuStrip =====
            this.menuStrip.BackColor = UiTheme.Surface;
            this.menuStrip.Font = UiTheme.BodyFont;
            this.menuStrip.Items.AddRange(new ToolStripItem[] { this.miFile, this.miConnection, this.miHelp });
            this.menuStrip.Location = new Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new Size(1020, 24);
            this.miFile.Text = "&File";
            this.miFile.DropDownItems.AddRange(new ToolStripItem[] { this.miExit });
            this.miExit.Text = "E&xit";
            this.miExit.Click += new System.EventHandler(this.miExit_Click);
            this.miConnection.Text = "&Connection";
            this.miConnection.DropDownItems.AddRange(new ToolStripItem[] { this.miConnect });
            this.miConnect.Text = "&Connect…";
            this.miConnect.Click += new System.EventHandler(this.btnConnect_Click);
            this.miHelp.Text = "&Help";
            this.miHelp.DropDownItems.AddRange(new ToolStripItem[] { this.miAbout });
            this.miAbout.Text = "&About…";
            this.miAbout.Click += new System.EventHandler(this.miAbout_Click);

            // ===== pnlHeader =====
            this.pnlHeader.BackColor = UiTheme.PrimaryDark;
            this.pnlHeader.Dock = DockStyle.Top;
            this.pnlHeader.Height = 62;
            this.pnlHeader.Padding = new Padding(20, 10, 20, 10);
            this.pnlHeader.Controls.Add(this.lblAppTitle);
            this.pnlHeader.Controls.Add(this.lblAppSubtitle);
            this.pnlHeader.Controls.Add(this.lblStatusDot);
            this.pnlHeader.Controls.Add(this.lblConnState);

            this.lblAppTitle.AutoSize = true;
            this.lblAppTitle.Location = new Point(20, 8);
            this.lblAppTitle.Font = UiTheme.TitleFont;
            this.lblAppTitle.ForeColor = UiTheme.TextOnPrimary;
            this.lblAppTitle.Text = "WEM AD Group Importer";

            this.lblAppSubtitle.AutoSize = true;
            this.lblAppSubtitle.Location = new Point(22, 34);
            this.lblAppSubtitle.Font = UiTheme.SubtitleFont;
            this.lblAppSubtitle.ForeColor = Color.FromArgb(200, 220, 240);
            this.lblAppSubtitle.Text = "Import Active Directory groups as Conditions + Filters into a Citrix WEM configuration set";

            this.lblStatusDot.AutoSize = false;
            this.lblStatusDot.Size = new Size(14, 14);
            this.lblStatusDot.Font = new Font("Segoe UI", 11f);
            this.lblStatusDot.ForeColor = UiTheme.StatusOff;
            this.lblStatusDot.Text = UiTheme.GlyphDot;
            this.lblStatusDot.TextAlign = ContentAlignment.MiddleLeft;
            this.lblStatusDot.Anchor = AnchorStyles.Top | AnchorStyles.Right;

            this.lblConnState.AutoSize = true;
            this.lblConnState.Font = UiTheme.BodyFont;
            this.lblConnState.ForeColor = UiTheme.TextOnPrimary;
            this.lblConnState.Text = "Disconnected";
            this.lblConnState.Anchor = AnchorStyles.Top | AnchorStyles.Right;

            // ===== toolStrip =====
            this.toolStrip.BackColor = UiTheme.Surface;
            this.toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip.ImageScalingSize = new Size(16, 16);
            this.toolStrip.Padding = new Padding(8, 4, 8, 4);
            this.toolStrip.RenderMode = ToolStripRenderMode.System;
            this.toolStrip.Font = UiTheme.ToolFont;
            this.toolStrip.Items.AddRange(new ToolStripItem[] { this.tbReload, this.tbSelectAll, this.tbSelectNone, this.tbSep1, this.tbDryRun, this.tbExportSql });
            this.tbReload.Text = "  ↻  Reload OU";
            this.tbReload.ToolTipText = "Re-read groups for the selected OU";
            this.tbReload.Click += new System.EventHandler(this.tbReload_Click);
            this.tbSelectAll.Text = "  ☑  Select all";
            this.tbSelectAll.Click += new System.EventHandler(this.tbSelectAll_Click);
            this.tbSelectNone.Text = "  ☐  Clear";
            this.tbSelectNone.Click += new System.EventHandler(this.tbSelectNone_Click);
            this.tbDryRun.Text = "  ▷  Dry run";
            this.tbDryRun.ToolTipText = "Preview the SQL that would be executed (no DB writes)";
            this.tbDryRun.Click += new System.EventHandler(this.tbDryRun_Click);
            this.tbExportSql.Text = "  ⬇  Export SQL";
            this.tbExportSql.ToolTipText = "Save the generated SQL to a .sql file";
            this.tbExportSql.Click += new System.EventHandler(this.tbExportSql_Click);

            // ===== pnlConn =====
            this.pnlConn.BackColor = UiTheme.Surface;
            this.pnlConn.Dock = DockStyle.Top;
            this.pnlConn.Height = 80;
            this.pnlConn.Padding = new Padding(20, 8, 20, 8);
            this.pnlConn.Controls.Add(this.btnConnect);
            this.pnlConn.Controls.Add(this.cmbSite);
            this.pnlConn.Controls.Add(this.lblSite);
            this.pnlConn.Controls.Add(this.cmbDomain);
            this.pnlConn.Controls.Add(this.lblDomain);
            this.pnlConn.Controls.Add(this.txtDb);
            this.pnlConn.Controls.Add(this.lblDb);

            this.lblDb.AutoSize = true;
            this.lblDb.Location = new Point(20, 14);
            this.lblDb.Font = UiTheme.BodyBold;
            this.lblDb.ForeColor = UiTheme.TextMuted;
            this.lblDb.Text = "WEM DB:";
            this.txtDb.Location = new Point(120, 11);
            this.txtDb.Size = new Size(280, 22);
            this.txtDb.ReadOnly = true;
            this.txtDb.BorderStyle = BorderStyle.FixedSingle;
            this.txtDb.BackColor = UiTheme.SurfaceAlt;
            this.txtDb.Font = UiTheme.BodyFont;

            this.btnConnect.Size = new Size(160, 28);
            this.btnConnect.Text = "Change connection…";
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            this.lblDomain.AutoSize = true;
            this.lblDomain.Location = new Point(20, 48);
            this.lblDomain.Font = UiTheme.BodyBold;
            this.lblDomain.ForeColor = UiTheme.TextMuted;
            this.lblDomain.Text = "AD Domain:";
            this.cmbDomain.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbDomain.Location = new Point(120, 45);
            this.cmbDomain.Size = new Size(280, 24);
            this.cmbDomain.Font = UiTheme.BodyFont;
            this.cmbDomain.FlatStyle = FlatStyle.Flat;
            this.cmbDomain.SelectedIndexChanged += new System.EventHandler(this.cmbDomain_SelectedIndexChanged);
            this.lblSite.AutoSize = true;
            this.lblSite.Location = new Point(420, 48);
            this.lblSite.Font = UiTheme.BodyBold;
            this.lblSite.ForeColor = UiTheme.TextMuted;
            this.lblSite.Text = "Configuration Set:";
            this.cmbSite.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbSite.Location = new Point(540, 45);
            this.cmbSite.Size = new Size(280, 24);
            this.cmbSite.Font = UiTheme.BodyFont;
            this.cmbSite.FlatStyle = FlatStyle.Flat;
            this.cmbSite.SelectedIndexChanged += new System.EventHandler(this.cmbSite_SelectedIndexChanged);

            this.pnlConnBorder.Dock = DockStyle.Top;
            this.pnlConnBorder.Height = 1;
            this.pnlConnBorder.BackColor = UiTheme.Border;

            // ===== split =====
            this.split.Dock = DockStyle.Fill;
            this.split.BackColor = UiTheme.Border;
            this.split.SplitterWidth = 1;
            this.split.FixedPanel = FixedPanel.Panel1;
            this.split.Panel1.Controls.Add(this.treeOu);
            this.split.Panel2.Controls.Add(this.grid);
            this.split.Panel1.BackColor = UiTheme.Surface;
            this.split.Panel2.BackColor = UiTheme.Surface;
            this.split.Panel1.Padding = new Padding(0);
            this.split.Panel2.Padding = new Padding(0);

            this.treeOu.Dock = DockStyle.Fill;
            this.treeOu.BorderStyle = BorderStyle.None;
            this.treeOu.BackColor = UiTheme.Surface;
            this.treeOu.ForeColor = UiTheme.TextPrimary;
            this.treeOu.Font = UiTheme.BodyFont;
            this.treeOu.HideSelection = false;
            this.treeOu.ShowLines = false;
            this.treeOu.FullRowSelect = true;
            this.treeOu.ItemHeight = 22;
            this.treeOu.BeforeExpand += new TreeViewCancelEventHandler(this.treeOu_BeforeExpand);
            this.treeOu.AfterSelect += new TreeViewEventHandler(this.treeOu_AfterSelect);

            this.grid.Dock = DockStyle.Fill;
            this.grid.BorderStyle = BorderStyle.None;
            this.grid.BackgroundColor = UiTheme.Surface;
            this.grid.GridColor = UiTheme.Border;
            this.grid.AllowUserToAddRows = false;
            this.grid.AllowUserToDeleteRows = false;
            this.grid.AllowUserToResizeRows = false;
            this.grid.RowHeadersVisible = false;
            this.grid.EnableHeadersVisualStyles = false;
            this.grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.grid.RowTemplate.Height = 28;
            this.grid.Font = UiTheme.BodyFont;
            this.grid.ColumnHeadersDefaultCellStyle.BackColor = UiTheme.SurfaceAlt;
            this.grid.ColumnHeadersDefaultCellStyle.ForeColor = UiTheme.TextMuted;
            this.grid.ColumnHeadersDefaultCellStyle.Font = UiTheme.BodyBold;
            this.grid.ColumnHeadersDefaultCellStyle.SelectionBackColor = UiTheme.SurfaceAlt;
            this.grid.ColumnHeadersHeight = 32;
            this.grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.grid.AlternatingRowsDefaultCellStyle.BackColor = UiTheme.SurfaceAlt;
            this.grid.DefaultCellStyle.SelectionBackColor = Color.FromArgb(0xd9, 0xeb, 0xfa);
            this.grid.DefaultCellStyle.SelectionForeColor = UiTheme.TextPrimary;
            this.grid.DefaultCellStyle.Padding = new Padding(4, 0, 4, 0);
            this.grid.Columns.AddRange(new DataGridViewColumn[] { this.colSel, this.colName, this.colDownLevel, this.colStatus });

            // Checkbox column: fixed width, excluded from fill.
            this.colSel.HeaderText = "";
            this.colSel.Width = 36;
            this.colSel.MinimumWidth = 36;
            this.colSel.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            // Name + DownLevel: FillWeight 45/45 shares the width evenly.
            this.colName.HeaderText = "Group name";
            this.colName.FillWeight = 45;
            this.colName.MinimumWidth = 160;
            this.colDownLevel.HeaderText = "Down-level (Domain\\Group)";
            this.colDownLevel.FillWeight = 45;
            this.colDownLevel.MinimumWidth = 180;
            this.colStatus.HeaderText = "Status";
            this.colStatus.ReadOnly = true;
            this.colStatus.FillWeight = 10;
            this.colStatus.MinimumWidth = 100;

            this.grid.CellValueChanged += new DataGridViewCellEventHandler(this.grid_CellValueChanged);
            this.grid.CurrentCellDirtyStateChanged += new System.EventHandler(this.grid_CurrentCellDirtyStateChanged);
            this.grid.CellPainting += new DataGridViewCellPaintingEventHandler(this.grid_CellPainting);

            // ===== pnlWarn =====
            this.pnlWarn.BackColor = UiTheme.WarnBg;
            this.pnlWarn.Dock = DockStyle.Bottom;
            this.pnlWarn.Height = 52;
            this.pnlWarn.Padding = new Padding(0);
            this.pnlWarn.Controls.Add(this.lblWarn);
            this.pnlWarn.Controls.Add(this.lblWarnDisclaimer);
            this.lblWarn.AutoSize = true;
            this.lblWarn.Location = new Point(20, 8);
            this.lblWarn.ForeColor = UiTheme.WarnText;
            this.lblWarn.Font = UiTheme.BodyFont;
            this.lblWarn.Text =
                "⚠   Direct SQL access to the WEM database - not supported by Citrix. Back up the DB before importing.";
            this.lblWarnDisclaimer.AutoSize = true;
            this.lblWarnDisclaimer.Location = new Point(40, 28);
            this.lblWarnDisclaimer.ForeColor = UiTheme.WarnText;
            this.lblWarnDisclaimer.Font = UiTheme.BodyBold;
            this.lblWarnDisclaimer.Text = "Disclaimer: use at your own risk!";

            // ===== pnlFooter =====
            this.pnlFooterBorder.Dock = DockStyle.Bottom;
            this.pnlFooterBorder.Height = 1;
            this.pnlFooterBorder.BackColor = UiTheme.Border;

            this.pnlFooter.BackColor = UiTheme.Surface;
            this.pnlFooter.Dock = DockStyle.Bottom;
            this.pnlFooter.Height = 56;
            this.pnlFooter.Padding = new Padding(20, 10, 20, 10);
            this.pnlFooter.Controls.Add(this.btnImport);
            this.pnlFooter.Controls.Add(this.lblSummary);
            this.lblSummary.AutoSize = true;
            this.lblSummary.Location = new Point(20, 20);
            this.lblSummary.Font = UiTheme.BodyFont;
            this.lblSummary.ForeColor = UiTheme.TextMuted;
            this.lblSummary.Text = "0 selected";
            this.btnImport.Size = new Size(220, 36);
            this.btnImport.Text = "▶  Import groups";
            this.btnImport.Enabled = false;
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);

            // ===== statusStrip =====
            this.statusStrip.BackColor = UiTheme.SurfaceAlt;
            this.statusStrip.Items.AddRange(new ToolStripItem[] { this.lblStatus });
            this.statusStrip.SizingGrip = false;
            this.lblStatus.Text = "Ready";
            this.lblStatus.ForeColor = UiTheme.TextMuted;
            this.lblStatus.Font = UiTheme.BodyFont;

            // ===== Form =====
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1020, 660);
            this.BackColor = UiTheme.Background;
            this.Font = UiTheme.BodyFont;
            this.Controls.Add(this.split);
            this.Controls.Add(this.pnlWarn);
            this.Controls.Add(this.pnlFooterBorder);
            this.Controls.Add(this.pnlFooter);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.toolStrip);
            this.Controls.Add(this.pnlConnBorder);
            this.Controls.Add(this.pnlConn);
            this.Controls.Add(this.pnlHeader);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;
            this.MinimumSize = new Size(960, 640);
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "WEM  AD-Group(s) Importer - by Garsaren - Copyright 2026";
            if (UiTheme.AppIcon != null) this.Icon = UiTheme.AppIcon;
            this.Load += new System.EventHandler(this.MainForm_Load);

            // Install the shared button look on top of the designer's generic ones.
            UiTheme.StylePrimaryButton(this.btnImport);
            UiTheme.StyleSecondaryButton(this.btnConnect);

            this.menuStrip.ResumeLayout(false);
            this.pnlHeader.ResumeLayout(false);
            this.pnlHeader.PerformLayout();
            this.pnlConn.ResumeLayout(false);
            this.pnlConn.PerformLayout();
            this.toolStrip.ResumeLayout(false);
            this.split.Panel1.ResumeLayout(false);
            this.split.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.split)).EndInit();
            this.split.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            this.pnlWarn.ResumeLayout(false);
            this.pnlFooter.ResumeLayout(false);
            this.pnlFooter.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);

            this.PerformLayout();
        }
    }
}
