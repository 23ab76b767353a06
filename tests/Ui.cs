using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace WemAdImporter.Tests
{
    /// <summary>
    /// Hilfen, um Formulare wie ein Benutzer zu bedienen, auch modale Dialoge.
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// Führt <paramref name="trigger"/> aus und bedient das erste Fenster, das sich dabei öffnet.
        /// </summary>
        public static void Answer(Action trigger, Action<Form> answer)
        {
            List<Form> before = Application.OpenForms.Cast<Form>().ToList();
            bool answered = false;
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += delegate
                {
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !before.Contains(f) && f.Visible);
                    if (dialog == null || answered) return;
                    answered = true;
                    timer.Stop();
                    answer(dialog);
                };
                timer.Start();
                trigger();
            }
            if (!answered) throw new InvalidOperationException("No window opened.");
        }

        /// <summary>
        /// Klickt die Schaltfläche mit diesem Text (ohne Zugriffstasten-Zeichen).
        /// </summary>
        public static void Click(Form form, string text)
        {
            All<Button>(form).First(b => b.Text.Replace("&", "") == text).PerformClick();
        }

        /// <summary>
        /// Text eines Meldungsfensters (Monos MessageBoxForm hält ihn in einem privaten Feld).
        /// </summary>
        public static string MessageText(Form messageBox)
        {
            return (string)messageBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(messageBox);
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        public static IEnumerable<T> All<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T) yield return (T)child;
                foreach (T inner in All<T>(child)) yield return inner;
            }
        }
    }
}
