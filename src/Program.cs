/*
 * Starts the Windows Forms application. Both Application settings must be made before any window
 * is created; then MainForm runs the message loop until it closes.
 */
using System;
using System.Windows.Forms;
using WemAdImporter.UI;

namespace WemAdImporter
{
    internal static class Program
    {
        /// <summary>
        /// Einstiegspunkt der Anwendung.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
