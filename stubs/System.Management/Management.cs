// Stand-in for System.Management, whose WMI queries Mono does not implement: the members the
// program calls, answering "select * from Win32_Process" from this machine's real processes.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace System.Management
{
    public class ConnectionOptions
    {
    }

    public class ManagementScope
    {
        public ManagementScope(string path, ConnectionOptions options)
        {
        }
    }

    public class ObjectQuery
    {
        public readonly string QueryString;

        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }
    }

    public class ManagementObject : Dictionary<string, object>
    {
    }

    public class ManagementObjectCollection : List<ManagementObject>
    {
    }

    public class ManagementObjectSearcher
    {
        private readonly ObjectQuery _query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            _query = query;
        }

        public ManagementObjectCollection Get()
        {
            if (!string.Equals(_query.QueryString, "select * from Win32_Process", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException(_query.QueryString);
            }
            ManagementObjectCollection processes = new ManagementObjectCollection();
            foreach (Process process in Process.GetProcesses())
            {
                string path = null;
                try
                {
                    path = process.MainModule.FileName;
                }
                catch (Exception)
                {
                    // The image of a process that is not ours to read stays unknown.
                }
                try
                {
                    processes.Add(new ManagementObject
                    {
                        { "Name", Path.GetFileName(path ?? process.ProcessName) },
                        { "ExecutablePath", path },
                        { "ProcessId", (uint)process.Id },
                        { "WorkingSetSize", (ulong)process.WorkingSet64 }
                    });
                }
                catch (InvalidOperationException)
                {
                    // The process ended after the list was taken.
                }
            }
            return processes;
        }
    }
}
