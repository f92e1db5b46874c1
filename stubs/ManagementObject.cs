// Stand-in for System.Management.ManagementObject (WMI), whose Get() Mono does not implement.
// It answers a win32_process object path from Linux's /proc: only ParentProcessId is read.
using System.IO;

namespace System.Management
{
    public class ManagementObject : IDisposable
    {
        private string path;
        private uint parentProcessId;

        public ManagementObject(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Loads the process named by the path ("win32_process.handle='pid'"). Throws when there
        /// is no such process.
        /// </summary>
        public void Get()
        {
            string pid = path.Split('\'')[1];
            string stat = File.ReadAllText("/proc/" + pid + "/stat");
            // "pid (name) state ppid ...": the name may hold spaces, so fields count from its ')'.
            string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
            parentProcessId = uint.Parse(fields[1]);
        }

        public object this[string propertyName]
        {
            get { return propertyName == "ParentProcessId" ? (object)parentProcessId : null; }
        }

        public void Dispose()
        {
        }
    }
}
