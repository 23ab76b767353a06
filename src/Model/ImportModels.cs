using System;

namespace WemAdImporter.Model
{
    /// <summary>
    /// Domäne aus der AD-Gesamtstruktur.
    /// </summary>
    public sealed class AdDomain
    {
        public AdDomain(string fqdn, string distinguishedName, string netBiosName)
        {
            Fqdn = fqdn;
            DistinguishedName = distinguishedName;
            NetBiosName = netBiosName;
        }

        /// <summary>FQDN der Domäne, z. B. <c>meinefirma.local</c>.</summary>
        public string Fqdn { get; private set; }

        /// <summary>Distinguished Name der Domäne für LDAP-Abfragen, z. B. <c>DC=meinefirma,DC=local</c>.</summary>
        public string DistinguishedName { get; private set; }

        /// <summary>NetBIOS-Kurzname der Domäne.</summary>
        public string NetBiosName { get; private set; }

        public override string ToString()
        {
            // With no NetBIOS name, only the FQDN is shown.
            return String.IsNullOrEmpty(NetBiosName) ? Fqdn : Fqdn + "  (" + NetBiosName + ")";
        }
    }

    /// <summary>
    /// Eine AD-Gruppe als Kandidat für den Import.
    /// </summary>
    public sealed class AdGroup
    {
        /// <summary>Inhalt des sAMAccountName-Attributs (SamAccountName).</summary>
        public string Name { get; set; }

        /// <summary>Gruppenname in Down-level-Schreibweise, z. B. <c>DOMAENE\meinegruppe01</c>.</summary>
        public string DownLevelName { get; set; }

        /// <summary>Distinguished Name der Gruppe – informativ.</summary>
        public string DistinguishedName { get; set; }

        /// <summary>Objektidentifikator (SID) in lesbarer Form.</summary>
        public string Sid { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// In WEM registrierte Site.
    /// </summary>
    public sealed class WemSite
    {
        public long IdSite { get; }
        public string Name { get; }
        public int State { get; }

        public WemSite(long idSite, string name, int state)
        {
            // Zero and negative IDs are rejected, so every WemSite holds a site ID that can be
            // used in the generated SQL.
            if (idSite <= 0) throw new ArgumentOutOfRangeException(nameof(idSite), "IdSite muss positiv sein. Ein Import ohne gültige Site ist nicht zulässig.");
            IdSite = idSite;
            // A null name becomes empty, so ToString and the preview header never print "null".
            Name = name ?? string.Empty;
            State = state;
        }

        public override string ToString()
        {
            return string.Format("{0}  (IdSite {1})", Name, IdSite);
        }
    }

    /// <summary>
    /// Vorhandenheitsstatus eines Objekts in WEM.
    /// </summary>
    public enum WemObjectStatus
    {
        /// <summary>Noch nicht in WEM vorhanden; Import wird angelegt.</summary>
        New = 0,
        /// <summary>Bereits in WEM vorhanden; Zeile wird nur lesend angezeigt.</summary>
        Exists = 1,
    }

    /// <summary>
    /// Eine Zeile der Import-Vorschau.
    /// </summary>
    public sealed class ImportItem
    {
        public AdGroup Group { get; }

        /// <summary>
        /// Vom Benutzer für den Import ausgewählt.
        /// </summary>
        public bool Selected { get; set; }

        public WemObjectStatus Status { get; set; }

        public ImportItem(AdGroup group)
        {
            if (group == null) throw new ArgumentNullException("group");
            Group = group;
            // New rows start unselected with status New, so nothing is imported until the user
            // selects it.
            Selected = false;
            Status = WemObjectStatus.New;
        }

        /// <summary>
        /// Both conditions must hold. A selected row with status Exists is never imported, and Run
        /// and the preview both filter on this.
        /// </summary>
        public bool WillImport { get { return Selected && Status == WemObjectStatus.New; } }
    }

    /// <summary>
    /// Ergebnis einer einzelnen Import-Aktion.
    /// </summary>
    public sealed class ImportResult
    {
        public string GroupName { get; set; }
        public bool Success { get; set; }
        public long ConditionId { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Die Gruppe war bereits in WEM vorhanden und wurde nicht angelegt.
        /// </summary>
        public bool Skipped { get; set; }

        public static ImportResult Ok(string name, long conditionId)
        {
            return new ImportResult { GroupName = name, Success = true, ConditionId = conditionId, Message = "OK" };
        }

        public static ImportResult Skip(string name)
        {
            // A skipped result still counts as success, so code that counts failures has to check
            // Skipped separately.
            return new ImportResult { GroupName = name, Success = true, Skipped = true, Message = "Übersprungen (bereits vorhanden)" };
        }

        public static ImportResult Fail(string name, string message)
        {
            // ConditionId stays 0 on failure. The message is the exception text, passed through
            // unchanged.
            return new ImportResult { GroupName = name, Success = false, Message = message };
        }
    }
}
