// Stand-in for Windows Installer's managed API (Microsoft.Deployment.WindowsInstaller), which only
// wraps the Windows-only msi.dll: just the members that the custom actions call. A Session keeps its
// properties in memory and writes each message to standard output instead of to an installer's UI.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Deployment.WindowsInstaller
{
    public enum ActionResult { Success, Failure }

    public enum InstallMessage { ActionStart, ActionData }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute { }

    public class Record
    {
        private readonly object[] fields;

        public Record(int fieldCount)
        {
            fields = new object[fieldCount + 1];
        }

        public object this[int field]
        {
            get { return fields[field]; }
            set { fields[field] = value; }
        }

        internal IEnumerable<object> Fields
        {
            get { return fields.Skip(1); }
        }
    }

    public class Session
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        public string this[string property]
        {
            get { string value; return properties.TryGetValue(property, out value) ? value : ""; }
            set { properties[property] = value; }
        }

        public void Message(InstallMessage messageType, Record record)
        {
            Console.WriteLine(messageType + ": " + string.Join(" | ", record.Fields));
        }
    }
}
