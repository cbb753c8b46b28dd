/*
 * Sends a string to another window with the Windows WM_COPYDATA message and reads it back on the
 * receiving side. Program uses SendMessage to pass command-line arguments to the main window of an
 * instance that is already running.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.ComponentModel;

namespace ZalsaTor.Services
{
    internal static class UnsafeNative
    {
        const int WM_COPYDATA = 0x004A;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpData;
        }

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("User32.dll")]
        static extern int SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        public static string GetMessage(int message, IntPtr lParam)
        {
            if (message != WM_COPYDATA)
                return null;

            try
            {
                // lParam must point to a COPYDATASTRUCT, whose lpData is marshalled back as a
                // UTF-16 string. Any marshalling failure returns null.
                var requestedOpenMessages =
                    Marshal.PtrToStructure<COPYDATASTRUCT>(lParam)
                           .lpData;
                return string.Copy(requestedOpenMessages);
            }
            catch
            {
                return null;
            }
        }

        public static void SendMessage(IntPtr hwnd, string message)
        {
            var messageArray = Encoding.Unicode.GetBytes(message);

            // cbData counts the UTF-16 bytes plus two for the terminating null character, so "ab"
            // gives 4 + 2 = 6.
            var copyDataStruct = new COPYDATASTRUCT
            {
                // identifier
                dwData = IntPtr.Zero,
                // our data
                lpData = message,
                cbData = messageArray.Length + 2
            };

            // This call blocks until the target window has handled the message.
            var result = SendMessage(hwnd, WM_COPYDATA, IntPtr.Zero, ref copyDataStruct);
            if (result != 0)
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }
    }
}
