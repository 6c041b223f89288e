// Stand-in for WMI's System.Management, which Mono leaves unimplemented (it throws NotImplementedException).
// Only what the programs bind to: ManagementObjectSearcher(scope, query).Get() enumerated as ManagementObjects,
// with each object's properties read by name. It answers "SELECT * FROM <class>" from the state file
// System.Management.txt in the folder $STUB_STATE (default: current folder), lines "<class>.<property>=<value>";
// Win32_OperatingSystem.Version defaults to this machine's Environment.OSVersion.Version.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Management
{
    public class ManagementBaseObject
    {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            get
            {
                object value;
                if (!Properties.TryGetValue(propertyName, out value))
                    throw new ManagementException("Not found");
                return value;
            }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
    }

    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementObjectSearcher
    {
        readonly string query;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            // The scope is ignored and every query is answered from the state file, where WMI
            // connects to the namespace it names.
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            // Only the query's last word is read as the class, so a WHERE clause or column list
            // has no effect; WMI evaluates the whole WQL query.
            string wmiClass = query.Split(' ').Last();
            var found = new ManagementObject();
            if (wmiClass.Equals("Win32_OperatingSystem", StringComparison.OrdinalIgnoreCase))
                found.Properties["Version"] = Environment.OSVersion.Version.ToString();
            string dir = Environment.GetEnvironmentVariable("STUB_STATE");
            string path = Path.Combine(string.IsNullOrEmpty(dir) ? "." : dir, "System.Management.txt");
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    int dot = line.IndexOf('.'), equals = line.IndexOf('=');
                    if (dot > 0 && equals > dot && line.Substring(0, dot).Equals(wmiClass, StringComparison.OrdinalIgnoreCase))
                        found.Properties[line.Substring(dot + 1, equals - dot - 1)] = line.Substring(equals + 1);
                }
            }
            // A class yields at most one object, with every value a string, where WMI returns each
            // instance with typed values.
            return new ManagementObjectCollection(found.Properties.Count == 0 ? new ManagementBaseObject[0] : new ManagementBaseObject[] { found });
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        readonly ManagementBaseObject[] objects;

        internal ManagementObjectCollection(ManagementBaseObject[] objects)
        {
            this.objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(objects);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            readonly ManagementBaseObject[] objects;
            int index = -1;

            internal ManagementObjectEnumerator(ManagementBaseObject[] objects)
            {
                this.objects = objects;
            }

            public ManagementBaseObject Current { get { return objects[index]; } }

            object IEnumerator.Current { get { return Current; } }

            public bool MoveNext()
            {
                return ++index < objects.Length;
            }

            public void Reset()
            {
                index = -1;
            }

            public void Dispose()
            {
            }
        }
    }
}
