// A plain stand-in for Windows' WMI (System.Management), which Mono leaves unimplemented, written
// from the callers: the process list of Win32_Process (ComServerLauncher) and a registry change
// watcher (AdvinstInstallMonitor). The process list is read from this machine's processes; the
// watcher raises nothing.
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementObject : IDisposable
    {
        private readonly Dictionary<string, object> mProperties;

        internal ManagementObject(Dictionary<string, object> aProperties)
        {
            mProperties = aProperties;
        }

        public object this[string aPropertyName]
        {
            get { return mProperties.TryGetValue(aPropertyName, out object value) ? value : null; }
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> mObjects;

        internal ManagementObjectCollection(List<ManagementObject> aObjects)
        {
            mObjects = aObjects;
        }

        public IEnumerator GetEnumerator()
        {
            return mObjects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementClass : IDisposable
    {
        private readonly string mPath;

        public ManagementClass(string aPath)
        {
            mPath = aPath;
        }

        /// <summary>
        /// Win32_Process only: Name (the image's file name; the program's for a process Mono runs),
        /// CommandLine and ProcessId of each process of this machine.
        /// </summary>
        public ManagementObjectCollection GetInstances()
        {
            if (mPath != "Win32_Process")
                throw new NotSupportedException(mPath);
            var objects = new List<ManagementObject>();
            foreach (var process in Process.GetProcesses())
            {
                string[] args;
                try
                {
                    args = File.ReadAllText("/proc/" + process.Id + "/cmdline").Split('\0').Where(a => a.Length > 0).ToArray();
                }
                catch (IOException)
                {
                    continue;
                }
                if (args.Length == 0)
                    continue;
                // Mono runs a program as "mono <options> program.exe <args>": the program is the image.
                int image = Path.GetFileName(args[0]).StartsWith("mono") ? Array.FindIndex(args, a => a.EndsWith(".exe")) : 0;
                if (image < 0)
                    image = 0;
                objects.Add(new ManagementObject(new Dictionary<string, object>
                {
                    { "Name", Path.GetFileName(args[image]) },
                    { "CommandLine", string.Join(" ", args.Skip(image)) },
                    { "ProcessId", (uint)process.Id }
                }));
            }
            return new ManagementObjectCollection(objects);
        }

        public void Dispose()
        {
        }
    }

    public class WqlEventQuery
    {
        public WqlEventQuery(string aQueryOrEventClassName)
        {
            QueryString = aQueryOrEventClassName;
        }

        public string QueryString { get; set; }
    }

    public class EventArrivedEventArgs : EventArgs
    {
    }

    public delegate void EventArrivedEventHandler(object aSender, EventArrivedEventArgs aArgs);

    /// <summary>
    /// Holds its query and handlers; no event arrives.
    /// </summary>
    public class ManagementEventWatcher : IDisposable
    {
        public WqlEventQuery Query { get; set; }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
        }

        public void Stop()
        {
        }

        public void Dispose()
        {
        }
    }
}
