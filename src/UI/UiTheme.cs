/*
 * Holds the shared colors, fonts and toolbar glyph strings for the Windows Forms interface as
 * static fields, created once when the class is first used. Two styling methods apply these tokens
 * to a Button, giving either a filled primary look or a bordered secondary look. The application
 * icon is read on demand from an embedded manifest resource and cached in a private field.
 */
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace WemAdImporter.UI
{
    /// <summary>
    /// Gemeinsame Theme-Tokens (Farben, Schriften, Glyphen) und
    /// Button-Styles der Oberflaeche.
    /// </summary>
    internal static class UiTheme
    {
        // Primaerfarbe: Windows-11/Fluent-Blau (#0078D4).
        public static readonly Color Primary = Color.FromArgb(0x00, 0x78, 0xD4);
        /// <summary>
        /// PrimaryDark is the pressed color and PrimaryHover the hover color in StylePrimaryButton.
        /// </summary>
        public static readonly Color PrimaryDark = Color.FromArgb(0x00, 0x5A, 0x9E);
        public static readonly Color PrimaryHover = Color.FromArgb(0x10, 0x6E, 0xBE);

        // Flaechen (Fluent-Light: Mica-Grau + Card-Weiss).
        public static readonly Color Background = Color.FromArgb(0xF3, 0xF3, 0xF3);
        public static readonly Color Surface = Color.White;
        public static readonly Color SurfaceAlt = Color.FromArgb(0xF9, 0xF9, 0xF9);
        public static readonly Color Border = Color.FromArgb(0xDC, 0xDC, 0xDC);
        public static readonly Color TextPrimary = Color.FromArgb(0x1F, 0x1F, 0x1F);
        public static readonly Color TextMuted = Color.FromArgb(0x6B, 0x6B, 0x6B);
        public static readonly Color TextOnPrimary = Color.White;

        /// <summary>
        /// Warning tokens: background, text and border colors meant to be used together for notice
        /// panels.
        /// </summary>
        public static readonly Color WarnBg = Color.FromArgb(0xFF, 0xF4, 0xCE);
        public static readonly Color WarnText = Color.FromArgb(0x7A, 0x5A, 0x00);
        public static readonly Color WarnBorder = Color.FromArgb(0xE8, 0xC8, 0x57);

        // "bereits vorhanden"-Badgezustaende
        public static readonly Color BadgeNewBg = Color.FromArgb(0x10, 0x7C, 0x10);
        public static readonly Color BadgeNewFg = Color.White;
        public static readonly Color BadgeExistsBg = Color.FromArgb(0xE6, 0xE6, 0xE6);
        public static readonly Color BadgeExistsFg = Color.FromArgb(0x5A, 0x5A, 0x5A);

        /// <summary>
        /// Status indicator colors: green for an active state, light gray for an inactive one.
        /// </summary>
        public static readonly Color StatusOk = Color.FromArgb(0x38, 0xB0, 0x52);
        public static readonly Color StatusOff = Color.FromArgb(0xB4, 0xB4, 0xB4);

        /// <summary>
        /// Fonts are shared static instances, so a control given one must not dispose it, or every
        /// other control using the same font would lose it.
        /// </summary>
        public static readonly Font TitleFont = new Font("Segoe UI Semibold", 13F, FontStyle.Regular);
        public static readonly Font SubtitleFont = new Font("Segoe UI", 9F, FontStyle.Regular);
        public static readonly Font BodyFont = new Font("Segoe UI", 9F, FontStyle.Regular);
        public static readonly Font BodyBold = new Font("Segoe UI Semibold", 9F, FontStyle.Regular);
        // Menues / Toolbar: Segoe UI
        public static readonly Font ToolFont = new Font("Segoe UI", 9F, FontStyle.Regular);

        /// <summary>
        /// Makes a borderless filled button: BorderSize 0 removes the flat frame, and the hover and
        /// pressed colors take effect only because FlatStyle is Flat.
        /// </summary>
        public static void StylePrimaryButton(Button b)
        {
            b.FlatStyle = FlatStyle.Flat;
            b.FlatAppearance.BorderSize = 0;
            b.BackColor = Primary;
            b.ForeColor = TextOnPrimary;
            b.Font = BodyBold;
            b.Cursor = Cursors.Hand;
            b.FlatAppearance.MouseOverBackColor = PrimaryHover;
            b.FlatAppearance.MouseDownBackColor = PrimaryDark;
        }

        /// <summary>
        /// Bordered white button; only the hover color is set, so the pressed color stays at the
        /// control default.
        /// </summary>
        public static void StyleSecondaryButton(Button b)
        {
            b.FlatStyle = FlatStyle.Flat;
            b.FlatAppearance.BorderColor = Border;
            b.FlatAppearance.BorderSize = 1;
            b.BackColor = Surface;
            b.ForeColor = TextPrimary;
            b.Font = BodyFont;
            b.Cursor = Cursors.Hand;
            b.FlatAppearance.MouseOverBackColor = Color.FromArgb(245, 245, 245);
        }

        /// <summary>
        /// Cache for AppIcon; it stays null until a load succeeds.
        /// </summary>
        private static Icon _appIcon;

        /// <summary>
        /// Programm-Icon, eingebettet als WemAdImporter.Resources.app.ico.
        /// </summary>
        public static Icon AppIcon
        {
            get
            {
                // After a successful load, the resource is not read again.
                if (_appIcon != null) return _appIcon;
                using (Stream s = Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream("WemAdImporter.Resources.app.ico"))
                {
                    // If the resource name is not found, the stream is null, no icon is created
                    // and the getter returns null, so the next call tries again. The Icon is built
                    // while the stream is still open, because the using block disposes the stream
                    // afterward.
                    if (s != null) _appIcon = new Icon(s);
                }
                return _appIcon;
            }
        }

        // Glyphen fuer Toolbar-Buttons
        public const string GlyphReload = "\u21BB";      // Aktualisieren
        /// <summary>
        /// Each glyph is a single Unicode symbol used as button text, and how it looks depends on
        /// the font that renders it.
        /// </summary>
        public const string GlyphCheckAll = "\u2611";    // Alle auswaehlen
        public const string GlyphCheckNone = "\u2610";   // Nichts auswaehlen
        public const string GlyphDryRun = "\u25B7";      // Vorschau
        public const string GlyphExport = "\u2B07";      // Export
        public const string GlyphPlay = "\u25B6";        // Ausfuehren
        public const string GlyphWarn = "\u26A0";        // Hinweis
        public const string GlyphDot = "\u25CF";         // Bullet
    }
}
