using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Windows.Graphics;
using System.Runtime.InteropServices;

namespace ZalsaTor;

public class WindowResizeManager
{
    private readonly AppWindow _appWindow;
    private readonly DispatcherQueueTimer _debounceTimer;
    private readonly IntPtr _hwnd;
    private bool _resizeInProgress = false;
    private DateTime _lastResizeTime;
    private SizeInt32? _pendingSize;
    private double _currentScaleFactor;

    [DllImport("user32.dll")]
    private static extern uint GetDpiForWindow(IntPtr hwnd);

    // Constructor
    public WindowResizeManager(AppWindow appWindow, DispatcherQueue dispatcherQueue, IntPtr hwnd)
    {
        _appWindow = appWindow;
        _hwnd = hwnd;
        // Every size or position change restarts the debounce, so a resize counts as in progress
        // until changes stop for 200 ms.
        _appWindow.Changed += OnAppWindowChanged;

        _debounceTimer = dispatcherQueue.CreateTimer();
        _debounceTimer.Interval = TimeSpan.FromMilliseconds(200);
        _debounceTimer.Tick += OnDebounceTimerTick;
    }

    // Public methods to request resizing
    public void RequestResize(int width, int height, double scale)
    {
        _currentScaleFactor = scale;
        RequestResize(new SizeInt32(width, height));
    }

    public void RequestUpdateHeight(int height, double scale)
    {
        _currentScaleFactor = scale;
        if (_pendingSize != null)
        {
            // Heights accumulate: a pending 800 plus a request of 50 gives 850, so repeated calls
            // during a resize add up instead of replacing each other.
            int newHeight = _pendingSize.Value.Height + height;
            int width = _pendingSize.Value.Width;

            _pendingSize = new SizeInt32(width, newHeight);
        }
        else
        {
            int newHeight = _appWindow.Size.Height + height;
            int width = _appWindow.Size.Width;

            _pendingSize = new SizeInt32(width, newHeight);
        }

        // Outside a resize the new size is applied at once; otherwise it waits for the debounce
        // tick.
        if (!_resizeInProgress)
            ResizeWindow(_pendingSize ?? new SizeInt32(_appWindow.Size.Width, _appWindow.Size.Height));
    }

    // Resize now, or keep the size until the current resize is done
    private void RequestResize(SizeInt32 size)
    {
        if (_resizeInProgress)
        {
            _pendingSize = size;
            return;
        }

        ResizeWindow(size);
    }

    // Handle app window changes
    private void OnAppWindowChanged(AppWindow sender, AppWindowChangedEventArgs args)
    {
        _resizeInProgress = true;
        _lastResizeTime = DateTime.Now;
        _debounceTimer.Stop();
        _debounceTimer.Start();
    }

    // Handle debounce timer tick
    private void OnDebounceTimerTick(object? sender, object? e)
    {
        // A tick can arrive before 200 ms have passed since the last change; waiting another tick
        // avoids applying a pending size mid-drag.
        if ((DateTime.Now - _lastResizeTime).TotalMilliseconds < 200)
            return;

        _debounceTimer.Stop();
        _resizeInProgress = false;

        ApplyPendingResizeIfNeeded();
    }

    // Apply pending size
    private void ApplyPendingResizeIfNeeded()
    {
        if (_pendingSize.HasValue)
        {
            ResizeWindow(_pendingSize.Value);
            // Cleared after applying so later height updates start from the real window size
            // again.
            _pendingSize = null;
        }
    }

    // Resize the window if necessary
    private void ResizeWindow(SizeInt32 desiredSize)
    {
        // Skips the call when the size already matches, which also avoids raising another Changed
        // event and restarting the debounce.
        if (_appWindow.Size.Width == desiredSize.Width && _appWindow.Size.Height == desiredSize.Height)
            return;

        // Check if the display scale is unchanged
        if (IsDisplayScaleUnchanged())
        {
            // Apply the requested size without any adjustment
            _appWindow.Resize(desiredSize);
        }
        else
        {
            // Adjust the size based on the current display scale
            double currentScale = GetCurrentScaleFactor();
            // The requested size was measured at the scale passed by the caller; rescaling to the
            // window's DPI keeps the same logical size. Example: 1000 px at 1.0 on a 1.5 display
            // becomes 1500 px.
            int adjustedWidth = (int)((desiredSize.Width / _currentScaleFactor) * currentScale);
            int adjustedHeight = (int)((desiredSize.Height / _currentScaleFactor) * currentScale);

            _appWindow.Resize(new SizeInt32(adjustedWidth, adjustedHeight));
        }
    }

    // Get the current display scale factor
    private double GetCurrentScaleFactor()
    {
        var dpi = GetDpiForWindow(_hwnd);
        return dpi / 96.0; // 96 DPI is the standard DPI scale factor for scale 100%
    }

    // Check if the display scale factor is unchanged
    private bool IsDisplayScaleUnchanged()
    {
        double currentScale = GetCurrentScaleFactor();
        // A small tolerance absorbs floating-point noise, since 144 / 96.0 and a caller's 1.5
        // should compare equal.
        return Math.Abs(currentScale - _currentScaleFactor) < 0.001;
    }
}
