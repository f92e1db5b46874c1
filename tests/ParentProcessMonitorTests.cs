/*
 * Runs ParentHelper under sh so that its parent is a shell that exits after two seconds, then
 * reads what the helper prints. The monitored run must report the shell's own id and then the exit
 * event. The run given "stop" must still find its parent but report no event.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class ParentProcessMonitorTests
    {
        /// <summary>
        /// Starts ParentHelper under a shell that exits after two seconds, and gives the shell's id
        /// followed by what the helper printed.
        /// </summary>
        private static Process StartUnderShortLivedShell(string helperArgs)
        {
            string helper = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ParentHelper.exe");
            // $$ prints the shell's pid first; the helper path arrives as $0, and the helper runs
            // in the background while the shell sleeps and then exits.
            ProcessStartInfo info = new ProcessStartInfo("sh", "-c \"echo $$; mono \\\"$0\\\" " + helperArgs + " & sleep 2\" \"" + helper + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            return Process.Start(info);
        }

        [Fact]
        public void ParentExitedFiresWhenTheRealParentExitsUnlessStopped()
        {
            Process monitored = StartUnderShortLivedShell("");
            Process stopped = StartUnderShortLivedShell("stop");
            string shell = monitored.StandardOutput.ReadLine();
            Assert.Equal("True " + shell, monitored.StandardOutput.ReadLine());
            Assert.Equal("exited", monitored.StandardOutput.ReadLine());

            Assert.NotNull(stopped.StandardOutput.ReadLine());
            Assert.StartsWith("True ", stopped.StandardOutput.ReadLine());
            Assert.Equal("no event", stopped.StandardOutput.ReadLine());
        }
    }
}
