/*
 * Exercises WindowHook through user32 calls. Windows are made as zero-sized STATIC windows and
 * shown with ShowWindow, and each hook reports the handles it matches to a callback that appends
 * them to a list. The tests cover caption matching, the empty-caption popup case, answering a
 * MessageBox from the callback, chaining two hooks, and hooking another thread's window. Each hook
 * is stopped before its list is checked.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using AppScan.Utilities;
using Xunit;
using Styles = AppScan.Utilities.WindowHook.WindowStyles;

namespace Tests
{
    /// <summary>
    /// Windows come from the user32 stand-in's host part; every test stops its hooks.
    /// </summary>
    public class WindowHookTests
    {
        private const int IDOK = 1, IDCANCEL = 2, IDYES = 6;

        [DllImport("user32")]
        private static extern IntPtr CreateWindowEx(uint exStyle, string className, string caption, uint style,
            int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32")]
        private static extern bool ShowWindow(IntPtr hwnd, int show);

        [DllImport("user32")]
        private static extern int MessageBox(IntPtr hwnd, string text, string caption, uint type);

        private static IntPtr Create(string caption, Styles style, IntPtr parent)
        {
            return CreateWindowEx(0, "STATIC", caption, (uint)style, 0, 0, 0, 0, parent, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        }

        [Fact]
        public void CaptionHookSeesExactCaptionsAndCaptionlessDialogsOfThem()
        {
            List<IntPtr> seen = new List<IntPtr>();
            WindowHook hook = new WindowHook(IntPtr.Zero, "Save As", seen.Add);
            IntPtr exact = Create("Save As", Styles.WS_OVERLAPPEDWINDOW, IntPtr.Zero);
            IntPtr otherCase = Create("save as", Styles.WS_OVERLAPPEDWINDOW, IntPtr.Zero);
            IntPtr dialog = Create("", Styles.WS_POPUPWINDOW, exact);
            ShowWindow(exact, 1);
            ShowWindow(otherCase, 1);
            ShowWindow(dialog, 1);
            Assert.Equal("save as", hook.GetWindowText(otherCase));
            Assert.Equal("Save As", hook.GetNextWindowText(otherCase));
            hook.Stop();
            // The match is case-sensitive: otherCase is left out, while the captionless popup
            // owned by exact is reported after it.
            Assert.Equal(new[] { exact, dialog }, seen);
        }

        [Fact]
        public void EmptyStringHookSeesPopupWindowsWithASystemMenu()
        {
            List<IntPtr> seen = new List<IntPtr>();
            WindowHook hook = new WindowHook(IntPtr.Zero, "", seen.Add);
            IntPtr popup = Create("", Styles.WS_POPUPWINDOW, IntPtr.Zero);
            ShowWindow(Create("main", Styles.WS_OVERLAPPEDWINDOW, IntPtr.Zero), 1);
            ShowWindow(Create("", Styles.WS_POPUP, IntPtr.Zero), 1);
            ShowWindow(popup, 1);
            hook.Stop();
            // Only the WS_POPUPWINDOW window counts, because the plain WS_POPUP one lacks the
            // system menu that WS_POPUPWINDOW adds, and "main" has a caption.
            Assert.Equal(new[] { popup }, seen);
        }

        private static int Answer(Action<WindowHook, IntPtr> answer)
        {
            WindowHook hook = null;
            // The hook is declared first so that the lambda captures the variable and sees the
            // assigned hook when it runs.
            hook = new WindowHook(IntPtr.Zero, "Confirm", hwnd => answer(hook, hwnd));
            IntPtr owner = Create("main", Styles.WS_OVERLAPPEDWINDOW, IntPtr.Zero);
            // MessageBox blocks until the callback answers the box, so the result shows which
            // button the handler chose.
            int result = MessageBox(owner, "Go on?", "Confirm", 0);
            hook.Stop();
            return result;
        }

        [Fact]
        public void HandlerAnswersMessageBoxes()
        {
            Assert.Equal(IDYES, Answer((hook, hwnd) => hook.SendYesToWindow(hwnd)));
            Assert.Equal(IDOK, Answer((hook, hwnd) => hook.SendOkToWindow(hwnd)));
            Assert.Equal(IDCANCEL, Answer((hook, hwnd) => hook.CloseWindow(hwnd)));
        }

        [Fact]
        public void HooksChainAndStayOnTheirThread()
        {
            List<IntPtr> first = new List<IntPtr>(), second = new List<IntPtr>(), ofWindow = new List<IntPtr>();
            IntPtr popup = Create("", Styles.WS_POPUPWINDOW, IntPtr.Zero);
            WindowHook a = new WindowHook(IntPtr.Zero, "", first.Add);
            WindowHook b = new WindowHook(IntPtr.Zero, "", second.Add);
            // Both hooks see the show; after b stops, only a sees the hide, so the hooks chain and
            // stopping one leaves the other working.
            ShowWindow(popup, 1);
            b.Stop();
            ShowWindow(popup, 0);
            Assert.Equal(new[] { popup, popup }, first);
            Assert.Equal(new[] { popup }, second);

            IntPtr elsewhere = IntPtr.Zero;
            ManualResetEvent created = new ManualResetEvent(false), hooked = new ManualResetEvent(false);
            // The window is created on another thread and shown only after c exists, so c must
            // hook the thread that owns elsewhere, which is passed as its last argument.
            Thread other = new Thread(() =>
            {
                elsewhere = Create("", Styles.WS_POPUPWINDOW, IntPtr.Zero);
                created.Set();
                hooked.WaitOne();
                ShowWindow(elsewhere, 1);
            });
            other.Start();
            created.WaitOne();
            WindowHook c = new WindowHook(IntPtr.Zero, "", ofWindow.Add, elsewhere);
            hooked.Set();
            other.Join();
            a.Stop();
            c.Stop();
            // a is still running when the other thread shows its window, yet its list is
            // unchanged, so a sees only windows of its own thread.
            Assert.Equal(new[] { popup, popup }, first);
            Assert.Equal(new[] { elsewhere }, ofWindow);
            // A null handler is refused when the hook is constructed.
            Assert.Throws<Exception>(() => new WindowHook(IntPtr.Zero, "", null));
        }
    }
}
