// Stand-in for the framework's System.Management (WMI), which does not run under Mono. It holds only
// the members that the programs call. Objects come from the text file named by the environment
// variable OBREVIK_WMI_FILE, one object a line: its class, then Property=Value pairs, tab separated.
// No file: no objects. InvokeMethod "Disable" / "Enable" sets Status to "Error" / "OK" and saves it.
// The searcher and its collection hold no handles: Dispose has nothing to release.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        /// <summary>
        /// Objects of the query's class, filtered by its "where PROP = 'VALUE'" condition if it has one.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            Match m = Regex.Match(query, @"\bfrom\s+(\w+)(?:\s+where\s+(\w+)\s*=\s*'([^']*)')?", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                throw new ManagementException("Invalid query");
            }
            ManagementObjectCollection found = new ManagementObjectCollection();
            string file = Environment.GetEnvironmentVariable("OBREVIK_WMI_FILE");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return found;
            }
            string[] lines = File.ReadAllLines(file);
            for (int i = 0; i < lines.Length; i++)
            {
                string[] fields = lines[i].Split('\t');
                if (!string.Equals(fields[0], m.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                ManagementObject obj = new ManagementObject(file, i, fields);
                if (m.Groups[2].Success && !string.Equals(obj.Find(m.Groups[2].Value), m.Groups[3].Value, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                found.Add(obj);
            }
            return found;
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        private readonly string file;
        private readonly int line;
        private readonly string className;
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal ManagementObject(string file, int line, string[] fields)
        {
            this.file = file;
            this.line = line;
            className = fields[0];
            for (int i = 1; i < fields.Length; i++)
            {
                int eq = fields[i].IndexOf('=');
                if (eq > 0)
                {
                    properties[fields[i].Substring(0, eq)] = fields[i].Substring(eq + 1);
                }
            }
        }

        internal string Find(string name)
        {
            string value;
            return properties.TryGetValue(name, out value) ? value : null;
        }

        public object GetPropertyValue(string propertyName)
        {
            string value = Find(propertyName);
            if (value == null)
            {
                throw new ManagementException("Not found");
            }
            return value;
        }

        public object InvokeMethod(string methodName, object[] args)
        {
            if (methodName == "Disable")
            {
                properties["Status"] = "Error";
            }
            else if (methodName == "Enable")
            {
                properties["Status"] = "OK";
            }
            else
            {
                throw new ManagementException("Method not found");
            }
            string[] lines = File.ReadAllLines(file);
            List<string> fields = new List<string> { className };
            foreach (KeyValuePair<string, string> p in properties)
            {
                fields.Add(p.Key + "=" + p.Value);
            }
            lines[line] = string.Join("\t", fields);
            File.WriteAllLines(file, lines);
            return 0u;
        }
    }
}
