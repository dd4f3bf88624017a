// Stand-in for Windows WMI (System.Management), which Mono leaves unimplemented. Referenced in
// place of the framework's assembly only when not building on Windows. It answers the few
// queries SerialNums and ProcessExtensions make from this machine's own files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObject : IDisposable
    {
        private readonly string _path;
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ManagementObject(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        /// <summary>Only the path form "win32_process.handle='pid'" is known.</summary>
        public ManagementObject(string path)
        {
            _path = path;
        }

        public object this[string propertyName] => _properties.TryGetValue(propertyName, out var value) ? value : null;

        /// <summary>
        /// Only a process path works here, and only Handle and ParentProcessId are filled, from
        /// /proc; the real Get loads every property of any object path.
        /// </summary>
        public void Get()
        {
            var match = Regex.Match(_path ?? "", @"^win32_process\.handle='(\d+)'$", RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new ManagementException("Not found: " + _path);
            string stat;
            try { stat = File.ReadAllText($"/proc/{match.Groups[1].Value}/stat"); }
            catch (IOException) { throw new ManagementException("Not found: " + _path); }
            // The fields after the parenthesised command name are: state, parent pid, ...
            var fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
            _properties["Handle"] = match.Groups[1].Value;
            _properties["ParentProcessId"] = uint.Parse(fields[1]);
        }

        public void Dispose() { }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator() => _objects.GetEnumerator();

        public void Dispose() { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _property;
        private readonly string _className;

        /// <summary>Takes "select Property from Class".</summary>
        public ManagementObjectSearcher(string queryString)
        {
            // A query this pattern does not match throws here, at construction; the real searcher
            // accepts any string and fails only when Get runs it.
            var match = Regex.Match(queryString ?? "", @"^\s*select\s+(\w+)\s+from\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new ManagementException("Invalid query: " + queryString);
            _property = match.Groups[1].Value;
            _className = match.Groups[2].Value;
        }

        public ManagementObjectCollection Get()
        {
            var objects = new List<ManagementObject>();
            var value = ReadValue();
            if (value != null)
                objects.Add(new ManagementObject(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { [_property] = value }));
            return new ManagementObjectCollection(objects);
        }

        private string ReadValue()
        {
            if (_className.Equals("Win32_Processor", StringComparison.OrdinalIgnoreCase) && _property.Equals("ProcessorId", StringComparison.OrdinalIgnoreCase))
            {
                // The first processor's identifying lines, hashed into 16 hex digits as WMI shows it.
                var lines = File.ReadAllLines("/proc/cpuinfo")
                    .TakeWhile(line => line.Trim().Length > 0)
                    .Where(line => Regex.IsMatch(line, @"^(vendor_id|cpu family|model|stepping|model name)\s*:"));
                using (var sha = SHA256.Create())
                {
                    var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(string.Join("\n", lines)));
                    return BitConverter.ToString(hash, 0, 8).Replace("-", "");
                }
            }
            if (_className.Equals("Win32_BaseBoard", StringComparison.OrdinalIgnoreCase) && _property.Equals("SerialNumber", StringComparison.OrdinalIgnoreCase))
            {
                foreach (var path in new[] { "/sys/class/dmi/id/board_serial", "/etc/machine-id", "/var/lib/dbus/machine-id" })
                {
                    try
                    {
                        var serial = File.ReadAllText(path).Trim();
                        if (serial.Length > 0)
                            return serial;
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { }
                }
                return Environment.MachineName;
            }
            // Other classes and properties give an empty collection here, whereas WMI returns
            // their instances or throws for an unknown class.
            return null;
        }

        public void Dispose() { }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }
}
