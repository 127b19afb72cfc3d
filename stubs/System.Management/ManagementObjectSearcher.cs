// Stand-in for Windows Management Instrumentation (System.Management) on machines without it.
// A Win32_PnPEntity query gives one object per name in the setting WMI_PNP_ENTITIES (names
// separated by ';'); no setting gives none.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObject : IDisposable
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> values)
        {
            properties = values;
        }

        /// <summary>
        /// A name with no value gives null here, while System.Management throws a
        /// ManagementException for a property the object does not have.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                object value;
                properties.TryGetValue(propertyName, out value);
                return value;
            }
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementObject>, IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> found)
        {
            objects = found;
        }

        public IEnumerator<ManagementObject> GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string queryString;

        /// <summary>
        /// The scope is ignored here, while the real searcher runs the query in the WMI namespace
        /// that the scope names.
        /// </summary>
        public ManagementObjectSearcher(string scope, string queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            List<ManagementObject> found = new List<ManagementObject>();
            Match match = Regex.Match(queryString ?? "", @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase);
            if (!match.Success || String.Compare(match.Groups[1].Value, "Win32_PnPEntity", true) != 0)
            {
                return new ManagementObjectCollection(found);
            }

            string setting = Environment.GetEnvironmentVariable("WMI_PNP_ENTITIES");
            if (!String.IsNullOrWhiteSpace(setting))
            {
                foreach (string name in setting.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    values["Name"] = name.Trim();
                    found.Add(new ManagementObject(values));
                }
            }
            return new ManagementObjectCollection(found);
        }

        public void Dispose()
        {
        }
    }
}
