using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace WemAdImporter.UI
{
    /// <summary>
    /// Info-Dialog: Programmtitel, Version, Copyright und Haftungsausschluss.
    /// </summary>
    public class AboutDialog : Form
    {
        public AboutDialog()
        {
            Text = "About";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(520, 230);
            BackColor = UiTheme.Background;
            Font = UiTheme.BodyFont;
            // The icon is set only when UiTheme provides one; otherwise the form keeps the default
            // Windows Forms icon.
            if (UiTheme.AppIcon != null) Icon = UiTheme.AppIcon;

            Panel header = new Panel { Dock = DockStyle.Top, Height = 62, BackColor = UiTheme.PrimaryDark };
            header.Controls.Add(new Label
            {
                AutoSize = true,
                Location = new Point(20, 8),
                Font = UiTheme.TitleFont,
                ForeColor = UiTheme.TextOnPrimary,
                Text = "WEM AD Group Importer"
            });
            // The version label reads the four-part version of the executing assembly at run time,
            // so it changes with each build without any edit here.
            header.Controls.Add(new Label
            {
                AutoSize = true,
                Location = new Point(22, 34),
                Font = UiTheme.SubtitleFont,
                ForeColor = Color.FromArgb(200, 220, 240),
                Text = string.Format("Version {0}", Assembly.GetExecutingAssembly().GetName().Version)
            });

            Label copyright = new Label
            {
                AutoSize = true,
                Location = new Point(20, 78),
                ForeColor = UiTheme.TextPrimary,
                Text = "by Garsaren - Copyright 2026"
            };
            // This label has no AutoSize, so its fixed 480×64 box makes the two-line text wrap
            // inside the padding on the warning background.
            Label disclaimer = new Label
            {
                Location = new Point(20, 106),
                Size = new Size(480, 64),
                ForeColor = UiTheme.WarnText,
                BackColor = UiTheme.WarnBg,
                Padding = new Padding(8, 6, 8, 6),
                Text = "Direct SQL access to the WEM database - not supported by Citrix. Back up the DB before importing."
                    + "\r\nDisclaimer: use at your own risk!"
            };

            Button ok = new Button { Text = "OK", Size = new Size(100, 32), Location = new Point(400, 184), DialogResult = DialogResult.OK };
            UiTheme.StylePrimaryButton(ok);
            // OK is both the accept button and the cancel button, so Enter and Esc each close the
            // dialog with DialogResult.OK.
            AcceptButton = ok;
            CancelButton = ok;

            // The header is docked to the top. The other controls use absolute positions placed
            // below its 62-pixel height.
            Controls.Add(header);
            Controls.Add(copyright);
            Controls.Add(disclaimer);
            Controls.Add(ok);
        }
    }
}
