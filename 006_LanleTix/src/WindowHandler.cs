/*
 * Helps a WinForms app bring its own windows to the front. WindowWrapper lets a raw window handle
 * be used where an IWin32Window owner is expected. WindowActivator.ActivateForm raises a form and
 * activates it. When another thread owns the foreground window, it attaches that thread's input to
 * the app thread around the BringWindowToTop and ShowWindow calls, then detaches it.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace LanleTix
{
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        private IntPtr _hwnd;
        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }
        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }

    public static class WindowActivator
    {
        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        /// <summary>
        /// Passing IntPtr.Zero through this overload returns only the thread ID and skips the
        /// process ID.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr ProcessId);

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool BringWindowToTop(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool BringWindowToTop(System.Runtime.InteropServices.HandleRef hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, uint nCmdShow);

        public static void ActivateForm(Form form)
        {
            // The form's TopLevel value is saved here and restored at the end, whether or not
            // activation succeeded.
            bool topMost = form.TopLevel;

            try
            {
                form.TopLevel = true;

                // get the thread ID of the foreground window
                uint foreThread = GetWindowThreadProcessId(GetForegroundWindow(), IntPtr.Zero);

                // current application thread ID
                uint appThread = GetCurrentThreadId();

                // When the app thread already owns the foreground window, no input link is needed,
                // so only the window calls run.
                if (foreThread != appThread)
                {
                    // link thread input between the applications, show window, restore input link
                    AttachThreadInput(foreThread, appThread, true);
                    BringWindowToTop(form.Handle);
                    ShowWindow(form.Handle, 5);
                    AttachThreadInput(foreThread, appThread, false);
                }
                else
                {
                    BringWindowToTop(form.Handle);
                    ShowWindow(form.Handle, 5);
                }
                form.Activate();
            }
            catch { }

            // Any failure inside the try is ignored, so this restore always runs.
            form.TopLevel = topMost;
        }
    }
}
