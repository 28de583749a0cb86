// Stand-in for the Windows directory (a domain controller reached through System.DirectoryServices
// and System.DirectoryServices.AccountManagement), which these machines lack. It holds only the
// members that RiskyProjectAV calls and reads the directory from the LDIF file named by the
// environment variable DIRECTORY_LDIF: "dn:" then "attribute: value" lines ("attribute:: base64"
// for binary values such as objectGUID), a blank line between entries.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.DirectoryServices
{
    public enum SearchScope { Base, OneLevel, Subtree }

    // One entry of the file; attribute names match without regard to case, as in the directory.
    internal class LdifEntry
    {
        readonly Dictionary<string, List<object>> attributes = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);

        public string Dn => (string)Get("distinguishedName")[0];

        public List<object> Get(string name) => attributes.TryGetValue(name, out List<object> values) ? values : new List<object>();

        public void Add(string name, object value)
        {
            if (!attributes.ContainsKey(name))
                attributes[name] = new List<object>();
            attributes[name].Add(value);
        }

        public string First(string name) => Get(name).FirstOrDefault() as string;

        public Guid? Guid => Get("objectGUID").FirstOrDefault() is byte[] bytes ? new Guid(bytes) : (Guid?)null;
    }

    internal static class LdifDirectory
    {
        static List<LdifEntry> entries;

        public static List<LdifEntry> Entries => entries ?? (entries = Load(Environment.GetEnvironmentVariable("DIRECTORY_LDIF")));

        static List<LdifEntry> Load(string path)
        {
            List<LdifEntry> list = new List<LdifEntry>();
            LdifEntry entry = null;
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim() == "")
                {
                    entry = null;
                    continue;
                }
                if (line.StartsWith("#"))
                    continue;
                int colon = line.IndexOf(':');
                bool base64 = line.IndexOf("::", StringComparison.Ordinal) == colon;
                string name = line.Substring(0, colon);
                string text = line.Substring(colon + (base64 ? 2 : 1)).Trim();
                if (entry == null)
                {
                    // The "dn:" line opens an entry; the directory also keeps it as distinguishedName.
                    entry = new LdifEntry();
                    entry.Add("distinguishedName", text);
                    list.Add(entry);
                    continue;
                }
                entry.Add(name, base64 ? (object)Convert.FromBase64String(text) : text);
            }
            // The directory derives memberOf from the groups' member values.
            foreach (LdifEntry group in list)
            {
                foreach (string member in group.Get("member"))
                    list.FirstOrDefault(e => string.Equals(e.Dn, member, StringComparison.OrdinalIgnoreCase))?.Add("memberOf", group.Dn);
            }
            return list;
        }

        public static LdifEntry Find(string dn)
        {
            return Entries.FirstOrDefault(e => string.Equals(e.Dn, dn, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException("There is no such object on the server: " + dn);
        }

        // An LDAP filter: "(&(a=b)(c=d))", "(|(a=b)(c=d))" or "(a=b)", where b matches any of the
        // attribute's values without regard to case and "\28"-style escapes stand for characters.
        public static bool Matches(LdifEntry entry, string filter)
        {
            string inner = filter.Substring(1, filter.Length - 2);
            if (inner[0] == '&' || inner[0] == '|')
            {
                List<string> parts = new List<string>();
                int depth = 0, start = 1;
                for (int i = 1; i < inner.Length; i++)
                {
                    if (inner[i] == '(' && depth++ == 0)
                        start = i;
                    else if (inner[i] == ')' && --depth == 0)
                        parts.Add(inner.Substring(start, i - start + 1));
                }
                return inner[0] == '&' ? parts.All(p => Matches(entry, p)) : parts.Any(p => Matches(entry, p));
            }
            int equals = inner.IndexOf('=');
            string value = Regex.Replace(inner.Substring(equals + 1), @"\\([0-9a-fA-F]{2})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
            return entry.Get(inner.Substring(0, equals)).OfType<string>().Any(v => string.Equals(v, value, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class PropertyValueCollection
    {
        readonly List<object> values;

        internal PropertyValueCollection(List<object> values) { this.values = values; }

        // A missing value throws, as in the directory.
        public object this[int index] => values[index];

        public object Value => values.Count == 0 ? null : values.Count == 1 ? values[0] : values.ToArray();
    }

    public class PropertyCollection
    {
        readonly LdifEntry entry;
        readonly StringCollection loaded;

        internal PropertyCollection(LdifEntry entry, StringCollection loaded) { this.entry = entry; this.loaded = loaded; }

        // A search returns only the attributes it was asked to load; a missing attribute is empty.
        public PropertyValueCollection this[string name] =>
            new PropertyValueCollection(loaded == null || loaded.Cast<string>().Contains(name, StringComparer.OrdinalIgnoreCase) ? entry.Get(name) : new List<object>());
    }

    public class DirectorySearcher
    {
        readonly string root;

        // Without a search root every entry of the file is searched.
        public DirectorySearcher(string filter) { Filter = filter; }

        // The root's entry and the entries below it, whose DN ends in the root's.
        public DirectorySearcher(DirectoryEntry searchRoot) { root = searchRoot.dn; }

        public string Filter { get; set; }
        public StringCollection PropertiesToLoad { get; } = new StringCollection();
        public SearchScope SearchScope { get; set; }

        public SearchResultCollection FindAll()
        {
            return new SearchResultCollection(LdifDirectory.Entries
                .Where(e => root == null || string.Equals(e.Dn, root, StringComparison.OrdinalIgnoreCase) || e.Dn.EndsWith("," + root, StringComparison.OrdinalIgnoreCase))
                .Where(e => LdifDirectory.Matches(e, Filter)).Select(e => new SearchResult(e, PropertiesToLoad)).ToList());
        }
    }

    public class SearchResultCollection : Collections.IEnumerable, IDisposable
    {
        readonly List<SearchResult> results;

        internal SearchResultCollection(List<SearchResult> results) { this.results = results; }

        public Collections.IEnumerator GetEnumerator() => results.GetEnumerator();

        // Nothing unmanaged is held.
        public void Dispose() { }
    }

    public class SearchResult
    {
        readonly LdifEntry entry;

        internal SearchResult(LdifEntry entry, StringCollection loaded)
        {
            this.entry = entry;
            Properties = new PropertyCollection(entry, loaded);
        }

        public PropertyCollection Properties { get; }

        public DirectoryEntry GetDirectoryEntry() => new DirectoryEntry("LDAP://" + entry.Dn);
    }

    public class DirectoryEntry : IDisposable
    {
        internal readonly string dn;

        public DirectoryEntry(string path)
        {
            dn = path.StartsWith("LDAP://") ? path.Substring(7) : path;
        }

        // Binds on first use: a DN that is not in the directory throws then.
        public PropertyCollection Properties => new PropertyCollection(LdifDirectory.Find(dn), null);

        public Guid Guid => LdifDirectory.Find(dn).Guid.Value;

        public void Dispose() { }
    }
}

namespace System.DirectoryServices.AccountManagement
{
    public class Principal
    {
        internal readonly LdifEntry entry;

        internal Principal(LdifEntry entry) { this.entry = entry; }

        public string Name => entry.First("cn");

        // Null for an entry without objectGUID.
        public Guid? Guid => entry.Guid;
    }

    public class UserPrincipal : Principal
    {
        UserPrincipal(LdifEntry entry) : base(entry) { }

        // The person whose sAMAccountName is the login name; it throws when there is none.
        public static UserPrincipal Current =>
            new UserPrincipal(LdifDirectory.Entries.FirstOrDefault(e => LdifDirectory.Matches(e, "(&(objectClass=person)(sAMAccountName=" + Environment.UserName + "))"))
                ?? throw new InvalidOperationException("The current user is not in the directory: " + Environment.UserName));

        public string EmailAddress => entry.First("mail");
        public string SamAccountName => entry.First("sAMAccountName");
        public string Surname => entry.First("sn");
        public string GivenName => entry.First("givenName");
        public string VoiceTelephoneNumber => entry.First("telephoneNumber");
        public string DisplayName => entry.First("displayName");
        public string Description => entry.First("description");

        // The groups that the user belongs to, directly or through nested groups.
        public IEnumerable<Principal> GetAuthorizationGroups()
        {
            List<LdifEntry> groups = new List<LdifEntry>();
            Queue<string> pending = new Queue<string>(entry.Get("memberOf").Cast<string>());
            while (pending.Count > 0)
            {
                LdifEntry group = LdifDirectory.Find(pending.Dequeue());
                if (groups.Contains(group))
                    continue;
                groups.Add(group);
                foreach (string dn in group.Get("memberOf"))
                    pending.Enqueue(dn);
            }
            return groups.Select(g => new Principal(g)).ToList();
        }
    }
}
