// Stand-in for System.Management (Windows' WMI service), built off Windows only.
// It answers WQL on Win32_LogicalDisk from this machine's drives; no other machine can be reached.
namespace System.Management
{
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Credentials for the connection; this machine needs none, so the stand-in doesn't read them.
    /// </summary>
    public class ConnectionOptions
    {
        /// <summary>
        /// The stub never reads these, unlike System.Management, which sends them when connecting
        /// to another machine.
        /// </summary>
        public string Username { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Where queries run: a path \\server\namespace, or this machine when the path is null, empty or has no server.
    /// </summary>
    public class ManagementScope
    {
        internal string Path { get; private set; }

        /// <summary>
        /// The options are ignored here; System.Management uses them to connect.
        /// </summary>
        public ManagementScope(string path, ConnectionOptions options)
        {
            Path = path;
        }
    }

    /// <summary>
    /// A WQL query, read when it runs.
    /// </summary>
    public class ObjectQuery
    {
        internal string QueryString { get; private set; }

        public ObjectQuery(string query)
        {
            QueryString = query;
        }
    }

    /// <summary>
    /// Runs "SELECT * or a list FROM Win32_LogicalDisk [WHERE property = 'value']" on this machine's drives.
    /// </summary>
    public class ManagementObjectSearcher
    {
        private static readonly Regex _wql = new Regex(
            @"^\s*SELECT\s+(?<select>\*|\w+(\s*,\s*\w+)*)\s+FROM\s+(?<class>\w+)(\s+WHERE\s+(?<where>\w+)\s*=\s*'(?<value>[^']*)')?\s*$",
            RegexOptions.IgnoreCase);
        private static readonly string[] _properties = { "DeviceID", "FileSystem", "FreeSpace", "Size" };

        private readonly ManagementScope _scope;
        private readonly ObjectQuery _query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            _scope = scope;
            _query = query;
        }

        /// <summary>
        /// Runs the query: one object a drive that matches, holding only the selected properties.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            string path = _scope.Path ?? string.Empty;
            string server = path.StartsWith(@"\\") ? path.Substring(2).Split('\\')[0] : ".";
            if (!new[] { ".", "localhost", Environment.MachineName }.Contains(server, StringComparer.OrdinalIgnoreCase))
            {
                // System.Management surfaces this as a COMException, not an
                // InvalidOperationException.
                throw new InvalidOperationException("The RPC server is unavailable.");
            }

            Match match = _wql.Match(_query.QueryString ?? string.Empty);
            if (!match.Success)
            {
                // System.Management throws ManagementException for a bad query or class, not
                // InvalidOperationException.
                throw new InvalidOperationException("Invalid query");
            }
            if (!string.Equals(match.Groups["class"].Value, "Win32_LogicalDisk", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Invalid class");
            }
            string select = match.Groups["select"].Value;
            string[] selected = select == "*" ? _properties : select.Split(',').Select(p => p.Trim()).ToArray();
            string where = match.Groups["where"].Value;
            Func<string, bool> isProperty = p => _properties.Contains(p, StringComparer.OrdinalIgnoreCase);
            if (!selected.All(isProperty) || (where.Length > 0 && !isProperty(where)))
            {
                throw new InvalidOperationException("Invalid query");
            }

            var objects = new List<ManagementObject>();
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                var properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                {
                    { "DeviceID", drive.Name },
                    { "FileSystem", drive.IsReady ? drive.DriveFormat : null },
                    { "FreeSpace", drive.IsReady ? (object)(ulong)drive.TotalFreeSpace : null },
                    { "Size", drive.IsReady ? (object)(ulong)drive.TotalSize : null }
                };
                if (where.Length == 0 || string.Equals(Convert.ToString(properties[where]), match.Groups["value"].Value, StringComparison.OrdinalIgnoreCase))
                {
                    objects.Add(new ManagementObject(selected.ToDictionary(p => p, p => properties[p], StringComparer.OrdinalIgnoreCase)));
                }
            }
            return new ManagementObjectCollection(objects);
        }
    }

    /// <summary>
    /// The objects a query returned.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public int Count { get { return _objects.Count; } }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }
    }

    /// <summary>
    /// One object of a query's result, holding only the properties the query selected.
    /// </summary>
    public class ManagementObject
    {
        private readonly Dictionary<string, object> _properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// The value of a selected property; any other is not found.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                object value;
                if (!_properties.TryGetValue(propertyName, out value))
                {
                    // System.Management throws ManagementException here.
                    throw new InvalidOperationException("Not found");
                }
                return value;
            }
        }
    }
}
