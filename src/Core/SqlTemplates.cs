namespace WemAdImporter.Core
{
    /// <summary>
    /// Hilfen für den SQL-Text der Vorschau.
    /// </summary>
    public static class SqlTemplates
    {
        /// <summary>
        /// Macht einen Wert innerhalb eines T-SQL-Literals in einfachen Anführungszeichen sicher
        /// (einfaches Anführungszeichen verdoppelt; null ergibt eine leere Zeichenkette).
        /// </summary>
        public static string Escape(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }
    }
}
