/*
 * Lets the user edit a SQL Server connection for the WEM database and hands it back as a
 * connection string. The constructor parses the current string with SqlConnectionStringBuilder to
 * prefill the fields, lays out labeled rows at fixed coordinates, and wires the Windows radio
 * button to enable or disable the login fields. After the dialog closes, the caller reads
 * ConnectionString and DisplayName, which are rebuilt from the current field contents on every
 * read.
 */
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;

namespace WemAdImporter.UI
{
    /// <summary>
    /// Dialog für die Verbindung zur WEM-Datenbank: Server, Datenbank und Windows- oder SQL-Server-Anmeldung.
    /// </summary>
    public class ConnectionDialog : Form
    {
        private readonly TextBox _txtServer = new TextBox { Name = "txtServer" };
        private readonly TextBox _txtDatabase = new TextBox { Name = "txtDatabase" };
        private readonly RadioButton _rbWindows = new RadioButton { Name = "rbWindows", Text = "Windows authentication" };
        private readonly RadioButton _rbSql = new RadioButton { Name = "rbSql", Text = "SQL Server login" };
        private readonly TextBox _txtUser = new TextBox { Name = "txtUser" };
        private readonly TextBox _txtPassword = new TextBox { Name = "txtPassword", UseSystemPasswordChar = true };

        /// <summary>
        /// Vorbelegt aus der aktuellen Verbindungszeichenfolge (<c>null</c>, wenn keine besteht).
        /// </summary>
        public ConnectionDialog(string currentConnectionString)
        {
            Text = "Connect to WEM database";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(440, 270);
            BackColor = UiTheme.Background;
            Font = UiTheme.BodyFont;
            if (UiTheme.AppIcon != null) Icon = UiTheme.AppIcon;

            // A null string becomes an empty one, which the builder accepts and which leaves every
            // field blank. A malformed string makes the builder throw, so the dialog is not
            // created.
            SqlConnectionStringBuilder current = new SqlConnectionStringBuilder(currentConnectionString ?? string.Empty);
            _txtServer.Text = current.DataSource;
            _txtDatabase.Text = current.InitialCatalog;
            _txtUser.Text = current.UserID;
            _txtPassword.Text = current.Password;
            // Windows login is preselected when the string uses integrated security or names no
            // user, so an empty connection starts on Windows authentication. A string with "User
            // ID=wem" and no integrated security selects the SQL login instead.
            _rbWindows.Checked = current.IntegratedSecurity || string.IsNullOrEmpty(current.UserID);
            // Both buttons are set explicitly because they are not on the form yet, and only there
            // would checking one clear the other.
            _rbSql.Checked = !_rbWindows.Checked;

            AddRow("Server:", _txtServer, 20);
            AddRow("Database:", _txtDatabase, 54);
            _rbWindows.SetBounds(130, 90, 290, 24);
            _rbSql.SetBounds(130, 116, 290, 24);
            Controls.AddRange(new Control[] { _rbWindows, _rbSql });
            AddRow("User:", _txtUser, 148);
            AddRow("Password:", _txtPassword, 182);
            // Only the Windows button is wired. Because the two buttons exclude each other, its
            // CheckedChanged fires on every switch in either direction.
            _rbWindows.CheckedChanged += delegate { UpdateLoginFields(); };
            // Runs once here so that user and password start disabled when Windows login is
            // preselected.
            UpdateLoginFields();

            Button ok = new Button { Name = "btnOk", Text = "OK", Size = new Size(100, 32), Location = new Point(210, 222), DialogResult = DialogResult.OK };
            Button cancel = new Button { Name = "btnCancel", Text = "Cancel", Size = new Size(100, 32), Location = new Point(320, 222), DialogResult = DialogResult.Cancel };
            UiTheme.StylePrimaryButton(ok);
            UiTheme.StyleSecondaryButton(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { ok, cancel });
        }

        /// <summary>
        /// Die gewählte Verbindung als Verbindungszeichenfolge.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                // Server and database are trimmed, while user name and password are taken exactly
                // as typed.
                builder.DataSource = _txtServer.Text.Trim();
                builder.InitialCatalog = _txtDatabase.Text.Trim();
                // With integrated security set, user and password are not copied, so values left
                // in those fields do not reach the string.
                builder.IntegratedSecurity = _rbWindows.Checked;
                if (!_rbWindows.Checked)
                {
                    builder.UserID = _txtUser.Text;
                    builder.Password = _txtPassword.Text;
                }
                return builder.ConnectionString;
            }
        }

        /// <summary>
        /// Anzeige "Server · Datenbank", wie für eine automatisch gefundene Datenbank.
        /// </summary>
        public string DisplayName
        {
            // For example, server "sql01" and database "wemdb" give "sql01 · wemdb".
            get { return _txtServer.Text.Trim() + " · " + _txtDatabase.Text.Trim(); }
        }

        /// <summary>
        /// The caption sits 3 pixels below the row top so it lines up with the text inside the box.
        /// The box goes at x=130 with the same 290-pixel width as the radio buttons.
        /// </summary>
        private void AddRow(string caption, TextBox box, int top)
        {
            Controls.Add(new Label
            {
                AutoSize = true,
                Location = new Point(20, top + 3),
                Font = UiTheme.BodyBold,
                ForeColor = UiTheme.TextMuted,
                Text = caption
            });
            box.SetBounds(130, top, 290, 22);
            box.BorderStyle = BorderStyle.FixedSingle;
            Controls.Add(box);
        }

        private void UpdateLoginFields()
        {
            _txtUser.Enabled = !_rbWindows.Checked;
            _txtPassword.Enabled = !_rbWindows.Checked;
        }
    }
}
