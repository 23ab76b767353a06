// Stand-in for System.DirectoryServices (Active Directory cannot be had here, and Mono's assembly takes no
// serverless path): only the members that AdBrowser calls. It does nothing itself and hands each call on to
// the local OpenLDAP server of stubs/ad through Mono's Novell.Directory.Ldap. The server is the setting
// AD_STUB_LDAP ("host:port"), by default 127.0.0.1:3890.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Novell.Directory.Ldap;
using Novell.Directory.Ldap.Controls;

namespace System.DirectoryServices
{
    public enum SearchScope
    {
        Base = 0,
        OneLevel = 1,
        Subtree = 2
    }

    public enum SortDirection
    {
        Ascending = 0,
        Descending = 1
    }

    public class SortOption
    {
        public SortOption()
        {
        }

        public SortOption(string propertyName, SortDirection direction)
        {
            PropertyName = propertyName;
            Direction = direction;
        }

        public string PropertyName { get; set; }
        public SortDirection Direction { get; set; }
    }

    /// <summary>
    /// Verbindung zum OpenLDAP-Server der Attrappe und Umwandlung seiner Einträge.
    /// </summary>
    internal static class LdapServer
    {
        // One connection serves the whole process. Disconnecting closes the socket under the library's
        // reader thread, and on Mono that can end the process with an unhandled SocketException.
        private static LdapConnection _connection;

        public static List<Dictionary<string, object[]>> Search(string baseDn, SearchScope scope, string filter,
            string[] attributes, SortOption sort)
        {
            if (_connection == null || !_connection.Connected)
            {
                string address = Environment.GetEnvironmentVariable("AD_STUB_LDAP");
                if (string.IsNullOrEmpty(address)) address = "127.0.0.1:3890";
                int colon = address.LastIndexOf(':');

                LdapConnection connection = new LdapConnection();
                connection.Connect(address.Substring(0, colon), int.Parse(address.Substring(colon + 1)));
                _connection = connection;
            }

            LdapSearchConstraints constraints = _connection.SearchConstraints;
            if (sort != null && !string.IsNullOrEmpty(sort.PropertyName))
            {
                // The server sorts, as Active Directory does for DirectorySearcher.Sort.
                constraints.setControls(new LdapSortControl(
                    new LdapSortKey(sort.PropertyName, sort.Direction == SortDirection.Descending), true));
            }

            List<Dictionary<string, object[]>> entries = new List<Dictionary<string, object[]>>();
            LdapSearchResults results = _connection.Search(baseDn, (int)scope, filter, attributes, false, constraints);
            while (results.hasMore())
            {
                entries.Add(ToValues(results.next()));
            }
            return entries;
        }

        private static Dictionary<string, object[]> ToValues(LdapEntry entry)
        {
            Dictionary<string, object[]> values = new Dictionary<string, object[]>(StringComparer.OrdinalIgnoreCase);
            foreach (LdapAttribute attribute in entry.getAttributeSet())
            {
                if (string.Equals(attribute.Name, "objectSid", StringComparison.OrdinalIgnoreCase))
                {
                    sbyte[] raw = attribute.ByteValue;
                    byte[] bytes = new byte[raw.Length];
                    Buffer.BlockCopy(raw, 0, bytes, 0, raw.Length);
                    values[attribute.Name] = new object[] { bytes };
                }
                else
                {
                    // Every other attribute comes back as strings here, numeric ones such as
                    // groupType included. System.DirectoryServices returns such values in their
                    // syntax type, for example Int32.
                    values[attribute.Name] = attribute.StringValueArray;
                }
            }
            // Every entry gets distinguishedName in this stub, even when PropertiesToLoad does not
            // name it. Real DirectorySearcher results hold only the requested properties plus
            // adspath, which this stub never supplies.
            values["distinguishedName"] = new object[] { entry.DN };
            return values;
        }
    }

    public class DirectoryEntry : IDisposable
    {
        private PropertyCollection _properties;

        public DirectoryEntry(string path)
        {
            // "LDAP://RootDSE" is the server's root DSE, "LDAP://" + DN that entry.
            string dn = path.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase) ? path.Substring(7) : path;
            DistinguishedName = string.Equals(dn, "RootDSE", StringComparison.OrdinalIgnoreCase) ? string.Empty : dn;
        }

        internal string DistinguishedName { get; private set; }

        public PropertyCollection Properties
        {
            get
            {
                if (_properties == null)
                {
                    List<Dictionary<string, object[]>> found = LdapServer.Search(DistinguishedName, SearchScope.Base,
                        "(objectClass=*)", null, null);
                    _properties = new PropertyCollection(found[0]);
                }
                return _properties;
            }
        }

        public void Dispose()
        {
        }
    }

    public class PropertyCollection
    {
        private readonly Dictionary<string, object[]> _values;

        internal PropertyCollection(Dictionary<string, object[]> values)
        {
            _values = values;
        }

        public PropertyValueCollection this[string propertyName]
        {
            get
            {
                object[] values;
                return new PropertyValueCollection(_values.TryGetValue(propertyName, out values) ? values : new object[0]);
            }
        }
    }

    public class PropertyValueCollection
    {
        private readonly object[] _values;

        internal PropertyValueCollection(object[] values)
        {
            _values = values;
        }

        /// <summary>
        /// null ohne Wert, der Wert selbst bei einem, sonst alle Werte als Array.
        /// </summary>
        public object Value
        {
            get { return _values.Length == 0 ? null : _values.Length == 1 ? _values[0] : _values; }
        }
    }

    public class DirectorySearcher : IDisposable
    {
        private readonly DirectoryEntry _searchRoot;

        public DirectorySearcher(DirectoryEntry searchRoot)
        {
            _searchRoot = searchRoot;
            Filter = "(objectClass=*)";
            SearchScope = SearchScope.Subtree;
            PropertiesToLoad = new StringCollection();
            Sort = new SortOption();
        }

        public string Filter { get; set; }
        public SearchScope SearchScope { get; set; }
        public StringCollection PropertiesToLoad { get; private set; }
        /// <summary>
        /// PageSize is stored but never used, so the search runs unpaged. System.DirectoryServices
        /// pages the search for any value above zero and so also returns results beyond the
        /// server's size limit.
        /// </summary>
        public int PageSize { get; set; }
        public SortOption Sort { get; set; }

        public SearchResultCollection FindAll()
        {
            string[] attributes = null;
            if (PropertiesToLoad.Count > 0)
            {
                attributes = new string[PropertiesToLoad.Count];
                PropertiesToLoad.CopyTo(attributes, 0);
            }
            return new SearchResultCollection(LdapServer.Search(_searchRoot.DistinguishedName, SearchScope, Filter,
                attributes, Sort));
        }

        public SearchResult FindOne()
        {
            SearchResultCollection all = FindAll();
            return all.Count > 0 ? all[0] : null;
        }

        public void Dispose()
        {
        }
    }

    public class SearchResultCollection : ReadOnlyCollectionBase, IDisposable
    {
        internal SearchResultCollection(List<Dictionary<string, object[]>> entries)
        {
            foreach (Dictionary<string, object[]> entry in entries)
            {
                InnerList.Add(new SearchResult(entry));
            }
        }

        public SearchResult this[int index]
        {
            get { return (SearchResult)InnerList[index]; }
        }

        public void Dispose()
        {
        }
    }

    public class SearchResult
    {
        internal SearchResult(Dictionary<string, object[]> values)
        {
            Properties = new ResultPropertyCollection(values);
        }

        public ResultPropertyCollection Properties { get; private set; }
    }

    public class ResultPropertyCollection
    {
        private readonly Dictionary<string, object[]> _values;

        internal ResultPropertyCollection(Dictionary<string, object[]> values)
        {
            _values = values;
        }

        public bool Contains(string propertyName)
        {
            return _values.ContainsKey(propertyName);
        }

        public ResultPropertyValueCollection this[string name]
        {
            get
            {
                object[] values;
                return new ResultPropertyValueCollection(_values.TryGetValue(name, out values) ? values : new object[0]);
            }
        }
    }

    public class ResultPropertyValueCollection : ReadOnlyCollectionBase
    {
        internal ResultPropertyValueCollection(object[] values)
        {
            InnerList.AddRange(values);
        }

        public object this[int index]
        {
            get { return InnerList[index]; }
        }
    }
}

namespace System.DirectoryServices.ActiveDirectory
{
    public class Forest : IDisposable
    {
        private Forest(DomainCollection domains)
        {
            Domains = domains;
        }

        public DomainCollection Domains { get; private set; }

        /// <summary>
        /// Die Domänen der Gesamtstruktur: die crossRef-Einträge (nCName) unter CN=Partitions der Konfiguration.
        /// </summary>
        public static Forest GetCurrentForest()
        {
            string config;
            using (DirectoryEntry rootDse = new DirectoryEntry("LDAP://RootDSE"))
            {
                config = (string)rootDse.Properties["configurationNamingContext"].Value;
            }

            DomainCollection domains = new DomainCollection();
            using (DirectoryEntry partitions = new DirectoryEntry("LDAP://CN=Partitions," + config))
            using (DirectorySearcher searcher = new DirectorySearcher(partitions))
            {
                // Every crossRef counts as a domain here, while the real Forest.Domains lists only
                // domain partitions. In Active Directory, CN=Partitions also holds crossRefs for
                // the configuration, schema and application partitions.
                searcher.Filter = "(objectClass=crossRef)";
                searcher.SearchScope = SearchScope.OneLevel;
                searcher.PropertiesToLoad.Add("nCName");
                foreach (SearchResult sr in searcher.FindAll())
                {
                    domains.Add(new Domain(DnToDnsName((string)sr.Properties["nCName"][0])));
                }
            }
            return new Forest(domains);
        }

        public void Dispose()
        {
        }

        private static string DnToDnsName(string dn)
        {
            List<string> labels = new List<string>();
            foreach (string part in dn.Split(','))
            {
                string p = part.Trim();
                if (p.StartsWith("DC=", StringComparison.OrdinalIgnoreCase)) labels.Add(p.Substring(3));
            }
            return string.Join(".", labels);
        }
    }

    public class DomainCollection : ReadOnlyCollectionBase
    {
        internal void Add(Domain domain)
        {
            InnerList.Add(domain);
        }
    }

    public class Domain : IDisposable
    {
        internal Domain(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public void Dispose()
        {
        }
    }
}
