using System;
using System.Threading;
using AppScan.Utilities;

namespace Tests
{
    /// <summary>
    /// Run by ParentProcessMonitorTests under a short-lived shell: prints what MonitorParent found,
    /// then whether ParentExited fired once that shell was gone. With "stop" it stops monitoring first.
    /// </summary>
    public static class ParentHelper
    {
        public static void Main(string[] args)
        {
            ParentProcessMonitor monitor = new ParentProcessMonitor();
            ManualResetEvent fired = new ManualResetEvent(false);
            monitor.ParentExited += (sender, e) => { if (e.parentExited) fired.Set(); };
            Console.WriteLine(monitor.MonitorParent() + " " + monitor.parent.Id);
            if (args.Length > 0)
                monitor.StopParentMonitor();
            Console.WriteLine(fired.WaitOne(5000) ? "exited" : "no event");
        }
    }
}
