using System;
using System.Diagnostics;
using System.Management;

namespace AppScan.Utilities
{
    public class ParentProcessMonitor
    {
        public Process parent;

        public bool MonitorParent()
        {
            bool started = false;
            int ppid = GetMyParentProcess();
            // Zero means no parent id was found, and the parent field is then left as it was.
            if (0 != ppid)
            {
                // GetProcessById throws if the parent is no longer running.
                parent = Process.GetProcessById(ppid);
            }
            if (parent != null)
            {
                // Without this setting the Exited event is never raised.
                parent.EnableRaisingEvents = true;

                parent.Exited += new EventHandler(this.parent_Exited);
                started = true;
            }

            return started;
        }

        /// <summary>
        /// Fires the ParentExited event.
        /// </summary>
        void parent_Exited(object sender, EventArgs e)
        {
            WaitForParentAbandoned parentExitedArgs = new WaitForParentAbandoned();
            parentExitedArgs.parentExited = true;

            // Fire the event so the owner can shut us down.
            // If the event is null, we're trying to stop the listener from
            // listening.  We just don't care at this point since
            // we've already stopped listening.
            EventHandler<WaitForParentAbandoned> handler = parentExited;
            if (handler != null)
                handler(this, parentExitedArgs);
        }

        public void StopParentMonitor()
        {
            // Removing a new delegate instance works because delegates compare by target and
            // method. This needs MonitorParent to have set parent first.
            parent.Exited -= new EventHandler(this.parent_Exited);
        }

        /// <summary>
        /// Create a public event to encapsulates itself
        /// </summary>
        public event EventHandler<WaitForParentAbandoned> ParentExited
        {
            add
            {
                parentExited += value;
            }
            remove
            {
                parentExited -= value;
            }
        }


        /// <summary>
        /// Create a private event member to access the encapsulated event itself
        /// </summary>
        private event EventHandler<WaitForParentAbandoned> parentExited;

        public class WaitForParentAbandoned : System.EventArgs
        {
            public bool parentExited;
        }

        private int GetMyParentProcess()
        {
            int ppid = 0;

            // WMI object path for this process. Get loads its properties, including
            // ParentProcessId.
            ManagementObject mo = new ManagementObject("win32_process.handle='" + Process.GetCurrentProcess().Id + "'");
            try
            {
                mo.Get();
                ppid = Convert.ToInt32(mo["ParentProcessId"]);
            }
            finally
            {
                // Disposed even when the WMI query throws, and the exception still propagates.
                if (mo != null)
                    mo.Dispose();
            }
            return ppid;
        }
    }
}
