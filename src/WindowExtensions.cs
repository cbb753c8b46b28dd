/*
 * Pins or unpins a WinUI window above other windows by passing its native handle to the Win32
 * SetWindowPos call.
 */
using System.Runtime.InteropServices;
using Microsoft.UI.Xaml;
using WinRT.Interop;

namespace ZalsaTor;

public static class WindowExtensions
{
    [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
    static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int cx, int cy, uint flags);
    
        static readonly IntPtr HWND_TOPMOST = new(-1);
    static readonly IntPtr HWND_NOTOPMOST = new(-2);
    public static void SetTopMost(this Window window, bool topmost)
    {
        var hWnd = WindowNative.GetWindowHandle(window);
        // The flags keep the current position and size, so the zero coordinates are ignored, and
        // also show the window.
        SetWindowPos(hWnd, topmost ? HWND_TOPMOST : HWND_NOTOPMOST, 0, 0, 0, 0, 0x0001 | 0x0002 | 0x0040);
    }
}
