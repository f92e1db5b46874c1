/*
 * Installs a Windows call-window-procedure-return hook on one thread and watches for WM_SHOWWINDOW
 * messages, passing matching windows to a caller-supplied delegate. A window matches when its
 * title, or its parent's title, equals the given string exactly. When that string is empty, a
 * window matches instead when its style has both WS_POPUP and WS_SYSMENU set. The constructors
 * pick the thread, Init stores the settings and installs the hook, and Stop or the finalizer
 * removes it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace AppScan.Utilities
{
    public class WindowHook
    {
        // hook types
        public enum HookType : int
        {
            WH_JOURNALRECORD = 0,
            WH_JOURNALPLAYBACK = 1,
            WH_KEYBOARD = 2,
            WH_GETMESSAGE = 3,
            WH_CALLWNDPROC = 4,
            WH_CBT = 5,
            WH_SYSMSGFILTER = 6,
            WH_MOUSE = 7,
            WH_HARDWARE = 8,
            WH_DEBUG = 9,
            WH_SHELL = 10,
            WH_FOREGROUNDIDLE = 11,
            WH_CALLWNDPROCRET = 12,
            WH_KEYBOARD_LL = 13,
            WH_MOUSE_LL = 14
        }

        // callback prototype
        public delegate IntPtr HookProcDelegate(int nCode, IntPtr wParam, IntPtr lParam);

        // callback prototype
        public delegate void ProcessWindowDelegate(IntPtr hwnd);
        
        private const int GW_ENABLEDPOPUP = 6;
        private const int GW_OWNER = 4;
        private const int GWL_HWNDPARENT = -8;
        
        private const int WM_SHOWWINDOW = 0x18;
        private const int WM_CLOSE = 0x10;

        private const int IDOK = 1;
        private const int IDCANCEL = 2;
        private const int IDYES = 6;
        private const int IDNO = 7;

        private const int GW_HWNDNEXT = 2;

        /// <summary>
        /// Same value as 0x111.
        /// </summary>
        private const int WM_COMMAND = 0x00111;


        public static readonly int GWL_STYLE = (-16);
        [Flags()]
        public enum WindowStyles : long
        {
            WS_OVERLAPPED = 0x00000000L,
            WS_POPUP = (0x80000000L),
            WS_CHILD = (0x40000000L),
            WS_MINIMIZE = (0x20000000L),
            WS_VISIBLE = (0x10000000L),
            WS_DISABLED = (0x08000000L),
            WS_CLIPSIBLINGS = (0x04000000L),
            WS_CLIPCHILDREN = (0x02000000L),
            WS_MAXIMIZE = (0x01000000L),
            WS_BORDER = (0x00800000L),
            WS_DLGFRAME = (0x00400000L),
            WS_VSCROLL = (0x00200000L),
            WS_HSCROLL = (0x00100000L),
            WS_SYSMENU = (0x00080000L),
            WS_THICKFRAME = (0x00040000L),
            WS_GROUP = (0x00020000L),
            WS_TABSTOP = (0x00010000L),

            /// <summary>
            /// These share bit values with WS_GROUP and WS_TABSTOP, so a flags test cannot tell
            /// them apart.
            /// </summary>
            WS_MINIMIZEBOX = (0x00020000L),
            WS_MAXIMIZEBOX = (0x00010000L),

            WS_CAPTION = (WS_BORDER | WS_DLGFRAME),
            WS_TILED = (WS_OVERLAPPED),
            WS_ICONIC = (WS_MINIMIZE),
            WS_SIZEBOX = (WS_THICKFRAME),

            WS_TILEDWINDOW = (WS_OVERLAPPEDWINDOW),

            /// <summary>
            /// Combines six styles. WS_TILEDWINDOW above refers to it by name, which C# allows
            /// regardless of declaration order.
            /// </summary>
            WS_OVERLAPPEDWINDOW = (WS_OVERLAPPED | WS_CAPTION | WS_SYSMENU | WS_THICKFRAME | WS_MINIMIZEBOX | WS_MAXIMIZEBOX),
            /// <summary>
            /// Defined here as WS_POPUP plus WS_SYSMENU only, and the hook's style test requires
            /// both bits.
            /// </summary>
            WS_POPUPWINDOW = (WS_POPUP | WS_SYSMENU),
            WS_CHILDWINDOW = (WS_CHILD),
        }

        /// <summary>
        /// Returns the id of the thread that created hwnd. Passing IntPtr.Zero for ProcessId skips
        /// the process id output.
        /// </summary>
        [DllImport("user32")]
        public static extern IntPtr GetWindowThreadProcessId(IntPtr hwnd, IntPtr ProcessId);

        /// <summary>
        /// With hMod zero, the hook is tied to the single thread of this process given by
        /// dwThreadId.
        /// </summary>
        [DllImport("user32")]
        public static extern IntPtr SetWindowsHookEx(HookType hook, HookProcDelegate callback, IntPtr hMod, uint dwThreadId);

        [DllImport("user32")]
        internal static extern long GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId")]
        public static extern System.UInt32 GetCurrentThreadId();

        [DllImport("user32")]
        public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32")]
        public static extern IntPtr GetWindow(IntPtr hwnd,
            [MarshalAs(UnmanagedType.U4)] int flag);

        /// <summary>
        /// Binds the same user32 GetWindow entry point under another name, with SetLastError
        /// enabled.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindow", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr GetNextWindow(IntPtr hwnd,
            [MarshalAs(UnmanagedType.U4)] int wFlag);

        [DllImport("user32")]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder text,
            [MarshalAs(UnmanagedType.U4)] int maxLength);

        [DllImport("user32")]
        public static extern IntPtr GetTopWindow(IntPtr hWnd);
 
        [DllImport("user32")]
        public static extern IntPtr UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("User32.dll")]
        public static extern int SendMessage(IntPtr hwnd, uint Msg, int wParam,
            [MarshalAs(UnmanagedType.U4)] int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int PostMessage(IntPtr hWnd, uint msg, int wParam,
            [MarshalAs(UnmanagedType.U4)] int lParam);

        [DllImport("User32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);
        
        // Internal hook procedure passed to the window.
        private IntPtr ProcessHookedWindow(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // if nCode is less than zero, we can't do anything
            // but relay the msg
            if (nCode < 0)
                return CallNextHookEx(hook_id, nCode, wParam, lParam);
            else
            {
                // Get the msg struct out
                CWPRETSTRUCT wMsg = (CWPRETSTRUCT)Marshal.PtrToStructure(lParam, typeof(CWPRETSTRUCT));
                // Only show-window messages are inspected. Every other message, and any call with
                // negative nCode, goes straight to CallNextHookEx.
                if (wMsg.message == WM_SHOWWINDOW)
                {
                    // magicString must not be null, since its Length is read on each show message.
                    if (magicString.Length > 0)
                    {
                        bool showWindow = FindString(wMsg.hwnd);
                        if (false == showWindow)
                        {   //sometimes the dialog has no caption, so we also search its parent window.
                            IntPtr hwndParent = GetParent(wMsg.hwnd);
                            // For a window with no parent, GetParent returns zero and the title
                            // read comes back empty, which cannot equal the non-empty magic string
                            // in this branch.
                            showWindow = FindString(hwndParent);
                        }
                        if (showWindow)
                        {
                            if (ProcessWindowHandler != null)
                                this.ProcessWindowHandler(wMsg.hwnd);
                        }
                    }
                    else
                    {
                        //Process all the window if there is no magic string.
                        long winStyle = GetWindowStyle(wMsg.hwnd);
                        // Both bits must be set, so a window with WS_POPUP but no WS_SYSMENU is
                        // skipped. For example, style 0x80080000 passes and 0x80000000 does not.
                        if ((winStyle & (long)WindowStyles.WS_POPUPWINDOW) == (long)WindowStyles.WS_POPUPWINDOW)
                        {
                            if (ProcessWindowHandler != null)
                                this.ProcessWindowHandler(wMsg.hwnd);
                        }
                    }
                }

                // Always passed on, so other hooks in the chain still see the message.
                return CallNextHookEx(hook_id, nCode, wParam, lParam);
            }
        }

        /// <summary>
        /// Field order mirrors the native CWPRETSTRUCT so that Marshal.PtrToStructure can read it
        /// from lParam.
        /// </summary>
        public struct CWPRETSTRUCT
        {
            public IntPtr lResult;
            public IntPtr lParam;
            public IntPtr wParam;
            public uint message;
            public IntPtr hwnd;
        };

        private void Init(IntPtr ownerWindow, string magicString, ProcessWindowDelegate ProcessWindowHandler, uint threadId)
        {
            // The handler is required, but magicString and ownerWindow are stored without checks.
            if (null == ProcessWindowHandler)
                throw new Exception("processWindow cannot be null!");

            this.ProcessWindowHandler = ProcessWindowHandler;

            this.magicString = magicString;

            this.ownerWindow = ownerWindow;

            // Kept in a field so the delegate stays reachable while native code holds the
            // callback. A delegate referenced only by the native hook could be garbage-collected.
            callBackFunc = ProcessHookedWindow;
            // WH_CALLWNDPROCRET calls back after each window procedure on that thread returns.
            // hook_id is zero if installation fails, and Stop and the finalizer check for that
            // before unhooking.
            hook_id = SetWindowsHookEx(HookType.WH_CALLWNDPROCRET, callBackFunc, IntPtr.Zero, threadId);
        }

        public WindowHook(IntPtr ownerWindow, string magicString, ProcessWindowDelegate ProcessWindowHandler, IntPtr hWnd)
        {
            // Hooks the thread that created the given window.
            IntPtr threadId = GetWindowThreadProcessId(hWnd, IntPtr.Zero);
            // The thread id comes back in an IntPtr and is narrowed through int to uint.
            Init(ownerWindow, magicString, ProcessWindowHandler, (uint)(int)threadId);
        }

        public WindowHook(IntPtr ownerWindow, string magicString, ProcessWindowDelegate ProcessWindowHandler)
        {
            // Hooks the thread that constructs the object, so only windows owned by that thread
            // are seen.
            uint threadId = GetCurrentThreadId();
            Init(ownerWindow, magicString, ProcessWindowHandler, threadId);
        }

        public string GetNextWindowText(IntPtr hwnd)
        {
            // GW_HWNDNEXT gives the window below hwnd in z-order. Titles are read into a
            // 255-character buffer, so at most 254 characters come back.
            IntPtr nextWindow = GetNextWindow(hwnd, GW_HWNDNEXT);
            StringBuilder sb = new StringBuilder(255);

            GetWindowText(nextWindow, sb, 255);
            return sb.ToString();
        }

        public string GetWindowText(IntPtr hwnd)
        {
            StringBuilder sb = new StringBuilder(255);

            GetWindowText(hwnd, sb, 255);
            return sb.ToString();
        }

        public void CloseWindow(IntPtr hwnd)
        {
            // SendMessage waits until the window has handled WM_CLOSE.
            SendMessage(hwnd, WM_CLOSE, 0, 0);
        }

        public void SendOkToWindow(IntPtr hwnd)
        {
            // Sends WM_COMMAND with IDOK as wParam, the message a dialog receives when its OK
            // button is clicked. SendYesToWindow does the same with IDYES.
            SendMessage(hwnd, WM_COMMAND, IDOK, 0);
        }

        public void SendYesToWindow(IntPtr hwnd)
        {
            SendMessage(hwnd, WM_COMMAND, IDYES, 0);
        }

        public void Stop()
        {
            if (hook_id != IntPtr.Zero)
            {
                UnhookWindowsHookEx(hook_id);
            }

            // Cleared so that a second Stop and the finalizer don't unhook again.
            hook_id = IntPtr.Zero;
        }

        /// <summary>
        /// Backstop for instances that are never stopped.
        /// </summary>
        ~WindowHook()
        {
            if (hook_id != IntPtr.Zero)
            {
                UnhookWindowsHookEx(hook_id);
            }
        }

        // our hook handle
        private IntPtr hook_id = IntPtr.Zero;
        private IntPtr ownerWindow = IntPtr.Zero;

        // our callback function
        private HookProcDelegate callBackFunc;
        /// <summary>
        /// Receives each matching window handle; Init rejects null.
        /// </summary>
        private ProcessWindowDelegate ProcessWindowHandler;
        /// <summary>
        /// The title to match exactly. An empty string means match by popup style instead.
        /// </summary>
        private string magicString;
        private bool FindString(IntPtr hwnd)
        {
            StringBuilder sb = new StringBuilder(255);

            GetWindowText(hwnd, sb, 255);

            // Case-sensitive, whole-title match: "Error" does not match "Error - Page".
            if (magicString.Equals(sb.ToString()))
                return true;

            return false;
        }

        private long GetWindowStyle(IntPtr hWnd)
        {
            // These style bits are compared against WindowStyles in the hook.
            return GetWindowLong(hWnd, GWL_STYLE);
        }
    }
}
