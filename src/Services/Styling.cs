/*
 * Places windows. With no previous window, the new one goes to the bottom-right corner of the work
 * area; otherwise it takes the previous window's top-left corner.
 */
using System.Windows;

namespace ZalsaTor.Services
{
    public static class Styling
    {
        public static void SetStartPosition(Window newWindow, Window previousWindow)
        {
            if (previousWindow == null)
                SetInitialPosition(newWindow);
            else
                SetCurrentWindowPosition(newWindow, previousWindow);
        }

        static void SetCurrentWindowPosition(Window newWindow, Window previousWindow)
        {
            newWindow.Left = previousWindow.Left;
            newWindow.Top = previousWindow.Top;
        }

        static void SetInitialPosition(Window window)
        {
            Rect workingArea = SystemParameters.WorkArea;

            // Position the new window at bottom-right by default
            window.Left = workingArea.Right - window.Width;
            // For example, a 1920 by 1040 work area and a 300 by 260 window give Left 1620 and Top
            // 780.
            window.Top = workingArea.Bottom - window.Height;
        }
    }

}
