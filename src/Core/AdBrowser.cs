/*
 * Reads domains, organizational units and groups from Active Directory over LDAP. An instance
 * holds one current domain, which the constructors and UseDomain set. That domain supplies the
 * root DN from GetDefaultNamingContext and the NetBIOS prefix of every group's down-level name.
 * GetForestDomains is static and enumerates the forest, deriving each DN from the FQDN. It reads
 * NetBIOS names from the configuration's Partitions container and falls back to a name guessed
 * from the FQDN. GetChildOus and GetGroupsInOu each run a paged one-level search below a given DN
 * and map the results through GetProp and GetSid, which return an empty string for absent
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using WemAdImporter.Model;

namespace WemAdImporter.Core
{
    /// <summary>
    /// Liest Domänen, Organisationseinheiten und Gruppen aus Active Directory.
    /// </summary>
    public sealed class AdBrowser
    {
        /// <summary>
        /// Never null after construction, because both constructors and UseDomain reject null and
        /// ResolveLocalDomain always returns an instance.
        /// </summary>
        private AdDomain _current;

        /// <summary>
        /// Standard-Konstruktor: ermittelt die Domäne des lokalen Benutzers. Scheitert die Abfrage,
        /// wird auf einen aus dem Domänennamen des Benutzers gebildeten Namen zurückgefallen.
        /// </summary>
        public AdBrowser()
        {
            // ResolveLocalDomain cannot return null: if RootDSE fails, a user domain "CORP" yields
            // FQDN "CORP", DN "DC=CORP" and NetBIOS "CORP".
            _current = ResolveLocalDomain();
        }

        /// <summary>
        /// Vom Aufrufer vorgegebene Domäne.
        /// </summary>
        public AdBrowser(AdDomain domain)
        {
            // Rejected here so that BuildDownLevel and GetDefaultNamingContext can dereference
            // _current without checks.
            if (domain == null) throw new ArgumentNullException("domain");
            _current = domain;
        }

        public AdDomain CurrentDomain { get { return _current; } }

        /// <summary>
        /// Only groups listed after the switch get the new NetBIOS prefix; AdGroup objects already
        /// returned keep their old DownLevelName.
        /// </summary>
        public void UseDomain(AdDomain domain)
        {
            if (domain == null) throw new ArgumentNullException("domain");
            _current = domain;
        }

        /// <summary>
        /// Distinguished Name der aktuellen Domäne, Einstiegspunkt für RootLevel-OUs.
        /// </summary>
        public string GetDefaultNamingContext()
        {
            // Passing this DN to GetChildOus yields the domain's top-level OUs.
            return _current.DistinguishedName;
        }

        /// <summary>
        /// Listet die in der Gesamtstruktur bekannten Domänen (Name + FQDN + NetBIOS).
        /// </summary>
        public static List<AdDomain> GetForestDomains()
        {
            List<AdDomain> result = new List<AdDomain>();
            System.DirectoryServices.ActiveDirectory.Forest forest;

            try
            {
                // Throws when the forest cannot be contacted; the catch below takes any exception.
                forest = System.DirectoryServices.ActiveDirectory.Forest.GetCurrentForest();
            }
            catch (Exception)
            {
                // Falls die Forest-API nicht erreichbar ist, wird nur die lokale Domäne geliefert.
                AdDomain local = TryResolveLocalDomain();
                // TryResolveLocalDomain signals failure with null, so the returned list may be
                // empty.
                if (local != null)
                {
                    result.Add(local);
                }
                return result;
            }

            // Forest and each Domain are disposable and are released after their names are read.
            using (forest)
            {
                foreach (System.DirectoryServices.ActiveDirectory.Domain domain in forest.Domains)
                {
                    using (domain)
                    {
                        string fqdn = domain.Name;
                        // For example, "corp.example.com" becomes "DC=corp,DC=example,DC=com",
                        // which matches the nCName looked up in ResolveNetBiosForDn.
                        string dn = "DC=" + fqdn.Replace(".", ",DC=");
                        string netBios = ResolveNetBiosForDn(dn);
                        // If no crossRef is found, "corp.example.com" falls back to "CORP".
                        result.Add(new AdDomain(fqdn, dn, netBios ?? GuessNetBiosFromFqdn(fqdn)));
                    }
                }
            }

            // Ordinal case-insensitive order by FQDN, so "a.local" comes before "B.local"; the
            // fallback path above returns before this sort with at most one entry.
            result.Sort(delegate(AdDomain a, AdDomain b)
            {
                return string.Compare(a.Fqdn, b.Fqdn, StringComparison.OrdinalIgnoreCase);
            });

            return result;
        }

        /// <summary>
        /// Unmittelbar untergeordnete OUs einer bestimmten OU oder eines Containers (z. B. die Domänenwurzel).
        /// </summary>
        public List<OuNode> GetChildOus(string parentDn)
        {
            List<OuNode> result = new List<OuNode>();

            // parentDn is appended verbatim to the LDAP path, and no explicit credentials are
            // given.
            using (DirectoryEntry root = new DirectoryEntry("LDAP://" + parentDn))
            using (DirectorySearcher searcher = new DirectorySearcher(root))
            {
                searcher.Filter = "(objectClass=organizationalUnit)";
                // OneLevel returns only direct children, neither the base object nor deeper
                // levels, so the tree is filled one level per call.
                searcher.SearchScope = SearchScope.OneLevel;
                searcher.PropertiesToLoad.Add("ou");
                searcher.PropertiesToLoad.Add("distinguishedName");
                // A nonzero PageSize turns on paged searching, so results beyond the server's size
                // limit arrive across several pages.
                searcher.PageSize = 1000;

                using (SearchResultCollection results = searcher.FindAll())
                {
                    foreach (SearchResult sr in results)
                    {
                        // HasChildren is set without a check, so a leaf OU shows an expander and
                        // then yields an empty list from the next GetChildOus call.
                        result.Add(new OuNode
                        {
                            Name = GetProp(sr, "ou"),
                            DistinguishedName = GetProp(sr, "distinguishedName"),
                            // Jede OU wird in der Baumansicht als aufklappbar markiert.
                            HasChildren = true
                        });
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// AD-Gruppen (unmittelbar) innerhalb einer OU, sortiert nach Name.
        /// </summary>
        public List<AdGroup> GetGroupsInOu(string ouDn)
        {
            List<AdGroup> result = new List<AdGroup>();

            using (DirectoryEntry root = new DirectoryEntry("LDAP://" + ouDn))
            using (DirectorySearcher searcher = new DirectorySearcher(root))
            {
                searcher.Filter = "(objectClass=group)";
                searcher.SearchScope = SearchScope.OneLevel;
                searcher.PropertiesToLoad.Add("sAMAccountName");
                searcher.PropertiesToLoad.Add("distinguishedName");
                searcher.PropertiesToLoad.Add("objectSid");
                searcher.PageSize = 1000;
                // The server is asked to sort by sAMAccountName, so results are ordered without a
                // client-side sort.
                searcher.Sort = new SortOption("sAMAccountName", SortDirection.Ascending);

                using (SearchResultCollection results = searcher.FindAll())
                {
                    foreach (SearchResult sr in results)
                    {
                        // If the attribute is absent this is an empty string, and the down-level
                        // name becomes just "NETBIOS\".
                        string sam = GetProp(sr, "sAMAccountName");
                        result.Add(new AdGroup
                        {
                            Name = sam,
                            DistinguishedName = GetProp(sr, "distinguishedName"),
                            Sid = GetSid(sr),
                            DownLevelName = BuildDownLevel(sam)
                        });
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Baut den DOWN-level-Namen (NetBIOS\SamAccountName) für die aktuell gewählte Domäne zusammen.
        /// </summary>
        private string BuildDownLevel(string sam)
        {
            // The prefix comes from _current, not from the domain of the searched OU; for example,
            // "CORP" and "grp01" give "CORP\grp01".
            return _current.NetBiosName + "\\" + sam;
        }

        private static AdDomain ResolveLocalDomain()
        {
            AdDomain d = TryResolveLocalDomain();
            if (d != null) return d;

            // Last-resort: aus dem Domänennamen des Benutzers gebildet (grob, aber besser als Absturz)
            string domain = Environment.UserDomainName;
            return new AdDomain(domain, "DC=" + domain, domain);
        }

        private static AdDomain TryResolveLocalDomain()
        {
            try
            {
                using (DirectoryEntry rootDse = new DirectoryEntry("LDAP://RootDSE"))
                {
                    // Serverless RootDSE binds to a domain controller of the caller's domain and
                    // reports that domain's DN.
                    string dn = (string)rootDse.Properties["defaultNamingContext"].Value;
                    // Without a crossRef hit, the user's domain name serves as the NetBIOS name.
                    string netBiosName = ResolveNetBiosForDn(dn) ?? Environment.UserDomainName;
                    // The FQDN is derived from the DN text via DnToFqdn rather than from a lookup.
                    return new AdDomain(DnToFqdn(dn), dn, netBiosName);
                }
            }
            catch
            {
                // Any failure maps to null, which callers treat as "local domain unknown".
                return null;
            }
        }

        /// <summary>
        /// Liest den NetBIOS-Namen einer Domäne aus dem Partitions-Container der Konfiguration (crossRef/nETBIOSName).
        /// Gibt <c>null</c> zurück, wenn der Wert nicht ermittelt werden kann (keine Partition vorhanden, offline, ...).
        /// </summary>
        private static string ResolveNetBiosForDn(string partitionDn)
        {
            try
            {
                string config;
                using (DirectoryEntry rootDse = new DirectoryEntry("LDAP://RootDSE"))
                {
                    // The Partitions container lives directly under the configuration naming
                    // context read here.
                    config = (string)rootDse.Properties["configurationNamingContext"].Value;
                }
                string partitionPath = "CN=Partitions," + config;

                using (DirectoryEntry partitions = new DirectoryEntry("LDAP://" + partitionPath))
                using (DirectorySearcher searcher = new DirectorySearcher(partitions))
                {
                    // crossRef objects map a partition DN (nCName) to its NetBIOS name; the
                    // nETBIOSName=* term skips crossRefs without one, and escaping keeps
                    // parentheses or asterisks in the DN from altering the filter.
                    searcher.Filter = "(&(objectClass=crossRef)(nCName=" + EscapeLdapFilterValue(partitionDn) + ")(nETBIOSName=*))";
                    searcher.SearchScope = SearchScope.OneLevel;
                    searcher.PropertiesToLoad.Add("nETBIOSName");
                    SearchResult sr = searcher.FindOne();
                    if (sr != null)
                    {
                        string v = GetProp(sr, "nETBIOSName");
                        // An empty attribute value counts as not found and falls through to null.
                        if (!string.IsNullOrEmpty(v)) return v;
                    }
                }
            }
            catch
            {
                // Nicht fatal: NetBIOS ist eine abgeleitete Zusatzinformation
            }

            return null;
        }

        /// <summary>
        /// Maskiert Sonderzeichen eines Werts für die Verwendung in einem LDAP-Suchfilter.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            // Null and empty input both give an empty string.
            if (string.IsNullOrEmpty(value)) return string.Empty;
            System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    // Each special character becomes a backslash plus two hex digits, so "a(b)*"
                    // becomes "a\28b\29\2a".
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Wandelt einen DN in einen FQDN ohne zusätzlichen DNS-Lookup um.
        /// </summary>
        private static string DnToFqdn(string dn)
        {
            if (string.IsNullOrEmpty(dn)) return string.Empty;
            // Only DC= components are kept: "OU=x,DC=corp,DC=local" gives "corp.local".
            string[] parts = dn.Split(',');
            System.Text.StringBuilder fqdn = new System.Text.StringBuilder();
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i].Trim();
                if (part.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
                {
                    if (fqdn.Length > 0) fqdn.Append('.');
                    // Substring(3) drops the "DC=" prefix, whatever its case.
                    fqdn.Append(part.Substring(3));
                }
            }
            return fqdn.ToString();
        }

        /// <summary>
        /// Grob abgeleiteter NetBIOS-Name als Rückfall, wenn die Partitions-Abfrage fehlschlägt.
        /// </summary>
        private static string GuessNetBiosFromFqdn(string fqdn)
        {
            if (string.IsNullOrEmpty(fqdn)) return string.Empty;
            // Uses the first label in upper case: "corp.example.com" gives "CORP", and a name
            // without dots is upper-cased whole.
            int dot = fqdn.IndexOf('.');
            return (dot < 0 ? fqdn : fqdn.Substring(0, dot)).ToUpperInvariant();
        }

        private static string GetProp(SearchResult sr, string name)
        {
            // Only the first value of a multi-valued attribute is used; a missing or empty
            // attribute gives an empty string.
            if (sr.Properties.Contains(name) && sr.Properties[name].Count > 0)
            {
                return sr.Properties[name][0].ToString();
            }
            return string.Empty;
        }

        private static string GetSid(SearchResult sr)
        {
            if (sr.Properties.Contains("objectSid") && sr.Properties["objectSid"].Count > 0)
            {
                // objectSid is binary; parsing from offset 0 and calling ToString gives the
                // "S-1-5-…" string form.
                System.Security.Principal.SecurityIdentifier sid =
                    new System.Security.Principal.SecurityIdentifier((byte[])sr.Properties["objectSid"][0], 0);
                return sid.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Knoten im Organisationseinheiten-Baum (Strukturansicht im Domänenbaum).
        /// </summary>
        public sealed class OuNode
        {
            public string Name { get; set; }
            public string DistinguishedName { get; set; }
            /// <summary>
            /// Always true when built by GetChildOus, as no child lookup is done.
            /// </summary>
            public bool HasChildren { get; set; }
        }
    }
}
