/*
 * Code-behind for the main window. It sets up a custom title bar, takes its view model from the
 * app's service container, and turns logical sizes into physical pixels using the scale from
 * GetDpiForWindow before passing them to a WindowResizeManager. When the view model asks for
 * navigation, the page in ContentFrame is replaced and the window is resized. When Call changes,
 * the page and patient from before the call are saved, the window switches to a call layout, and
 * both are restored when the call ends. Flyout and dialog handlers pass channel, status, contact
 * method, hardphone and exit choices to the view model, and a few shared flags keep flyout closing
 * and window closing from running twice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ZalsaTor.Enums;
using ZalsaTor.Models;
using ZalsaTor.Models.Data;
using ZalsaTor.Models.Responses;
using static ZalsaTor.Services.Strings;
using static ZalsaTor.Services.Strings.WebRtc;
using static ZalsaTor.Services.Strings.MainWindow;
using ZalsaTor.ViewModels;
using ZalsaTor.Views;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using WinRT.Interop;
using Application = Microsoft.UI.Xaml.Application;
using TextBlock = Microsoft.UI.Xaml.Controls.TextBlock;

namespace ZalsaTor;

/// <summary>
///     Main application window hosting the agent bar and the page frame.
/// </summary>
public sealed partial class MainWindow
{
    /// <summary>
    /// Set in InitializeAppWindow. UpdateLayout does nothing while this is null, and the closing
    /// handler assumes it is set.
    /// </summary>
    private AppWindow? _appWindow;
    /// <summary>
    /// Created only when the AppWindow is found. Every size request goes through it with ?., so a
    /// missing manager turns those requests into no-ops.
    /// </summary>
    private WindowResizeManager? _resizeManager;
    /// <summary>
    /// Cleared every time the login page is shown.
    /// </summary>
    private bool _webRtcPreferenceCaptured;
    /// <summary>
    /// Set once the second-classification height has been applied, so later Agent changes do not
    /// request it again. Cleared when the call ends.
    /// </summary>
    private bool _showingSecondClassification;
    /// <summary>
    /// True while the exit confirmation is pending. Any close attempt in that time is cancelled
    /// instead of opening a second dialog.
    /// </summary>
    private bool _hasCheckedExitDialog;
    /// <summary>
    /// Set after the user confirms exit, so the closing handler stops cancelling.
    /// </summary>
    private bool _isClosing;
    /// <summary>
    /// Set by Apply and Cancel so ChannelsFlyout_Closed skips its own restore. That handler always
    /// clears it again.
    /// </summary>
    private bool _restoringChannels;
    /// <summary>
    /// Scale from the most recent GetDpiScale call, passed to the resize manager next to the
    /// already scaled sizes.
    /// </summary>
    private double _dpiScale;
    /// <summary>
    /// Page that was current when the call started. It picks the call height and is the page
    /// restored after the call.
    /// </summary>
    private PageType _preCallPage;
    /// <summary>
    /// Window height in logical units when the call started. For example, 687 physical pixels at
    /// scale 1.5 is stored as 458 and multiplied by the scale again when the call ends.
    /// </summary>
    private int _logicalLastTargetHeight;
    /// <summary>
    /// Patient that was open on the Patient page when an inbound call arrived. It is put back after
    /// the call.
    /// </summary>
    private PatientModel? _preCallPatient;

    /// <summary>
    /// Order matters here: InitializeComponent creates AppTitleBar and Content, and ViewModel has
    /// to be assigned before the subscriptions and the first navigation use it.
    /// </summary>
    public MainWindow()
    {
        InitializeComponent();

        // Set custom titlebar and extend content
        ExtendsContentIntoTitleBar = true;
        SetTitleBar(AppTitleBar);

        // Remove system title text
        Title = string.Empty;

        // Get ViewModel from DI container
        ViewModel = ((App)Application.Current).GetRequiredService<MainWindowViewModel>();

        // Set DataContext for the window
        if (Content is FrameworkElement element) element.DataContext = ViewModel;

        // Must run before anything is resized, because UpdateLayout and the height requests depend
        // on _appWindow and _resizeManager.
        InitializeAppWindow();
        SetInitializeSize();
        AddSubscriptions();
        ViewModel.PropertyChanged += OnPropertyChanged!;
        ViewModel.WebRtcPreferenceRequested += OnWebRtcPreferenceRequested;
    }

    /// <summary>
    /// The navigation handler is attached before the first request for the login page, so the
    /// handler is in place for that first navigation.
    /// </summary>
    private void AddSubscriptions()
    {
        ViewModel.NavigationRequested += ViewModelOnNavigationRequested;
        ViewModel.PageUpdateSizeRequested += OnPageUpdateSizeRequested;
        ViewModel.NavigateToPage(PageType.Login);
    }

    public MainWindowViewModel ViewModel { get; set; }

    /// <summary>
    /// Handles two view model properties. A change to Call resizes the window, saves or restores
    /// the pre-call page and patient, then navigates after a delay. A change to Agent may shrink
    /// the window for second classification.
    /// </summary>
    private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(MainWindowViewModel.Call))
        {
            var scale = GetDpiScale();
            // Current physical height of this window.
            var windowHeight = AppWindow.GetFromWindowId(Win32Interop.GetWindowIdFromWindow(WindowNative.GetWindowHandle(this))).Size.Height;
            // All widths are 820 logical units, and heights are clamped between 110 and 458
            // logical units. At scale 1.25 that gives a width of 1025 and a height range of 137 to
            // 572.
            var pageWidth = (int)(820 * scale);
            var minHeight = (int)(110 * scale);
            var minPageWidth = (int)(820 * scale);
            var maxHeight = (int)(458 * scale);

            var maxPageWidth = (int)(820 * scale);

            if (ViewModel.Call != null)
            {
                _preCallPage = ViewModel.CurrentPage;
                // Only an inbound call that starts on the Patient page with a patient loaded saves
                // the SMS draft and the patient. Outbound calls leave both untouched.
                if (!ViewModel.Call.outBoundCall && _preCallPage == PageType.Patient && ViewModel.Patient != null)
                {
                    ViewModel.PatientViewModel?.BackupSmsDraftToPatient();
                    _preCallPatient = ViewModel.Patient;
                }

                // Physical height divided by scale. The call-end branch converts it back and
                // clamps it.
                _logicalLastTargetHeight = (int)(windowHeight / scale);

                this.SetTopMost(true);
            }
            else
            {
                this.SetTopMost(false);
                _showingSecondClassification = false;

                // Runs on call end. The draft restore is queued on the dispatcher, so it runs
                // after this handler returns rather than straight after the Patient assignment.
                if (_preCallPage == PageType.Patient && _preCallPatient != null)
                {
                    ViewModel.Patient = _preCallPatient; // Restore patient after call ends
                    DispatcherQueue.TryEnqueue(() => ViewModel.PatientViewModel?.RestoreSmsDraftFromPatient());
                    _preCallPatient = null;
                }
            }

            // On an inbound call, extra is 152 logical units unless the current page is Search,
            // where it is 0. When there is no call or the call is outbound, it is 152. At scale
            // 1.5, 152 becomes 228.
            var extra = 0;
            if (ViewModel.Call?.outBoundCall == false)
                extra = (int)((ViewModel.CurrentPage != PageType.Search
                    ? 152
                    : 0) * scale);
            else
                extra = (int)(152 * scale);

            // During a call the window grows by extra from its current height. For example, 300
            // physical plus 228 gives 528.
            if (ViewModel.Call != null)
            {
                // On active call, calculate target height
                var activeTargetHeight = windowHeight + extra;

                // outBoundCall false and _currentPage is patient or history - shorter time adding and note thus 262
                if (!ViewModel.Call.outBoundCall && _preCallPage == PageType.Patient || !ViewModel.Call.outBoundCall && _preCallPage == PageType.History)
                    activeTargetHeight = (int)(262 * scale);

                // pageWidth holds the 820 unit width of the page frame.
                UpdateLayout(pageWidth, activeTargetHeight);
            }
            else
            {
                // On call end or window reopen, restore appropriate height
                if (_preCallPage != PageType.Login)
                {
                    var restoreHeightPhysical = (int)(_logicalLastTargetHeight * scale);
                    // Clamped into the min and max range. A stored 600 at scale 1 becomes 458, and
                    // a stored 50 becomes 110.
                    restoreHeightPhysical = Math.Max(minHeight, Math.Min(restoreHeightPhysical, maxHeight));
                    UpdateLayout(pageWidth, restoreHeightPhysical);
                }
                else
                {
                    // The login case uses the same values as the bounds, so these clamps leave 110
                    // by 820 unchanged.
                    var baseHeight = (int)(110 * scale);
                    var resizeWidth = (int)(820 * scale);
                    baseHeight = Math.Max(minHeight, Math.Min(baseHeight, maxHeight));
                    resizeWidth = Math.Max(minPageWidth, Math.Min(resizeWidth, maxPageWidth));
                    // resizeWidth holds the 820 unit width, baseHeight the height.
                    UpdateLayout(resizeWidth, baseHeight);
                }
            }

            // An inbound call away from Search navigates to Search, but only when gpConnected is
            // true. Every other case, including call end, returns to _preCallPage.
            if (ViewModel.Call != null && !ViewModel.Call.outBoundCall && ViewModel.CurrentPage != PageType.Search)
            {
                if (ViewModel.gpConnected == true) NavigateToPageDelayed(PageType.Search);
            }
            else
            {
                NavigateToPageDelayed(_preCallPage);
            }
        }
        
        if (e.PropertyName == nameof(MainWindowViewModel.Agent))
        {
            if (ViewModel.Call == null && ViewModel.Agent == null) return;
            // Applied once per call, when the agent is work-ready and the call's queue needs a
            // second classification. The window is shrunk to 112 logical units.
            if (ViewModel.Agent?.agentState == AgentState.AGENT_STATE_WORK_READY && ViewModel.Call?.queue.secondClassification == true)
            {
                if (_showingSecondClassification) return;
                var scale = GetDpiScale();
                _resizeManager?.RequestUpdateHeight((int)(112 * scale), _dpiScale);
                _showingSecondClassification = true;
            }
        }
    }

    /// <summary>
    /// Waits one second and then navigates. Login is never navigated by the first call. It is
    /// reached only when gpConnected is false, after _currentPage is set to None; otherwise a Login
    /// request does nothing.
    /// </summary>
    private async void NavigateToPageDelayed(PageType page)
    {
        await Task.Delay(1000);
        if (page != PageType.Login) ViewModel.NavigateToPage(page);

        // Navigate to the appropriate page
        if (page == PageType.Login && ViewModel.gpConnected is false)
        {
            // Navigate to login page with slight delay
            ViewModel._currentPage = PageType.None; // Reset to avoid navigation issues
            ViewModel.NavigateToPage(page);
        }
    }

    /// <summary>
    /// The requested height is in logical units and is scaled here. The _dpiScale passed along is
    /// the value GetDpiScale just refreshed.
    /// </summary>
    private void OnPageUpdateSizeRequested(object? sender, int height)
    {
        var scale = GetDpiScale();
        _resizeManager?.RequestUpdateHeight((int)(height * scale), _dpiScale);
    }

    /// <summary>
    /// Starts the window at 774 by 570 logical units, the same size the login page uses, and turns
    /// off maximize and user resizing.
    /// </summary>
    private void SetInitializeSize()
    {
        var scale = GetDpiScale();
        var appWindow = AppWindow.GetFromWindowId(Win32Interop.GetWindowIdFromWindow(WindowNative.GetWindowHandle(this)));
        if (appWindow != null)
        {
            if (appWindow.Presenter is OverlappedPresenter presenter)
            {
                presenter.IsMaximizable = false;
                presenter.IsResizable = false;
            }

            var width = (int)(774 * scale);
            var height = (int)(570 * scale);
            appWindow.Resize(new Windows.Graphics.SizeInt32
            {
                Width = width,
                Height = height
            });
        }
    }

    private void InitializeAppWindow()
    {
        var windowHandle = WindowNative.GetWindowHandle(this);
        var windowId = Win32Interop.GetWindowIdFromWindow(windowHandle);
        _appWindow = AppWindow.GetFromWindowId(windowId);

        if (_appWindow != null)
        {
            _appWindow.Closing += OnWindowClosing;
            // Built on the constructor's thread, so the resize manager gets the window's UI
            // dispatcher queue.
            _resizeManager = new WindowResizeManager(_appWindow, DispatcherQueue.GetForCurrentThread(), windowHandle);
        }
    }

    /// <summary>
    ///     Shows the hardphone preference dialog with the preferred client and a "Short Hold" option.
    ///     Returns true if the user selected the preferred client, false if they selected Short Hold.
    /// </summary>
    private async Task<bool> OnWebRtcPreferenceRequested(IReadOnlyList<WebRtcClientDetails>? clients)
    {
        // The contact method flyout is hidden before the preference window appears.
        await CloseContactMethodFlyoutAsync();

        var scale = GetDpiScale();
        // Completed by OK or by closing the window. The caller waits on it until one of those
        // happens.
        var tcs = new TaskCompletionSource<bool>();

        // The preferred option starts unchecked and Short Hold starts checked, so the default
        // answer is false.
        var preferredRadio = new RadioButton
        {
            Content = GetPreferredDisplayName(clients),
            GroupName = SelectionGroupName,
            IsChecked = false,
            FontSize = 19,
            FontFamily = (FontFamily)Application.Current.Resources[Font.OpenSansSemibold],
            Margin = new Microsoft.UI.Xaml.Thickness(0, 18, 0, 0)
        };


        var continueRadio = new RadioButton
        {
            Content = ShortHold,
            GroupName = SelectionGroupName,
            IsChecked = true,
            FontSize = 19,
            FontFamily = (FontFamily)Application.Current.Resources[Font.OpenSansSemibold],
            Margin = new Microsoft.UI.Xaml.Thickness(0, 18, 0, 0)
        };

        var stackPanel = new StackPanel
        {
            Spacing = 8,
            MaxWidth = 760
        };
        stackPanel.Children.Add(new TextBlock
        {
            Text = AgentHardphonePreference,
            TextWrapping = TextWrapping.Wrap,
            FontSize = 22,
            FontFamily = (FontFamily)Application.Current.Resources[Font.OpenSansSemibold],
            Margin = new Microsoft.UI.Xaml.Thickness(0, 0, 0, 24)
        });

        stackPanel.Children.Add(new TextBlock
        {
            Text = AgentHardphonePreferenceText,
            TextWrapping = TextWrapping.Wrap,
            FontSize = 16,
            FontFamily = (FontFamily)Application.Current.Resources[Font.OpenSansRegular]
        });

        stackPanel.Children.Add(preferredRadio);
        stackPanel.Children.Add(continueRadio);

        var okButton = new Button
        {
            Content = OK,
            HorizontalAlignment = HorizontalAlignment.Right,
            FontSize = 16,
            FontFamily = (FontFamily)Application.Current.Resources[Font.OpenSansSemibold],
            Padding = new Microsoft.UI.Xaml.Thickness(32, 12, 32, 12),
            Margin = new Microsoft.UI.Xaml.Thickness(0, 28, 0, 0)
        };

        stackPanel.Children.Add(okButton);


        var mainGrid = new Grid { Padding = new Microsoft.UI.Xaml.Thickness(24) };
        mainGrid.Children.Add(stackPanel);

        var modalWindow = new Window
        {
            Title = string.Empty, Content = mainGrid
        };

        void OnOk(object s, RoutedEventArgs e)
        {
            // True when Short Hold is not checked, meaning the preferred client was chosen.
            tcs.TrySetResult(continueRadio.IsChecked != true);
            modalWindow.Close();
        }

        void OnClosed(object s, WindowEventArgs e)
        {
            // Closing without OK returns the choice shown, as OK does.
            // TrySetResult keeps whichever result came first, so after OK this adds nothing.
            tcs.TrySetResult(continueRadio.IsChecked != true);
        }

        okButton.Click += OnOk;
        modalWindow.Closed += OnClosed;
        // The size uses the main window's DPI scale, 860 by 420 logical units, not a scale read
        // from the new window.
        var appWindow = AppWindow.GetFromWindowId(Win32Interop.GetWindowIdFromWindow(WindowNative.GetWindowHandle(modalWindow)));
        appWindow.Resize(new Windows.Graphics.SizeInt32((int)(860 * scale), (int)(420 * scale)));
        modalWindow.Activate();

        return await tcs.Task;
    }

    /// <summary>
    /// A DisplayId, when present, takes priority over ClientId. The preferred state suffix is added
    /// only to the preferred client.
    /// </summary>
    private static string BuildOption(WebRtcClientDetails info)
    {
        // Prefer an explicit display ID when available; otherwise use the client ID.
        var name = info.DisplayId != null ? WebRtc.SessionWithDisplayId(info.DisplayId.Value) : info.ClientId;
        return info.Preferred
            ? WebRtc.SessionWithState(name, PreferredSuffix)
            : name;
    }

    private static string GetPreferredDisplayName(IReadOnlyList<WebRtcClientDetails>? clients)
    {
        // Picks the first client ordered by CallFlow, then ClientType, then AgentType. A null or
        // empty list gives null, which shows as Unknown and not preferred.
        var preferred = clients?
            .OrderBy(c => c.CallFlow)
            .ThenBy(c => c.ClientType)
            .ThenBy(c => c.AgentType)
            .FirstOrDefault();

        // The two known agent types map to fixed labels, and any other value is split at its case
        // changes for display.
        var agentDisplay = preferred?.AgentType switch
        {
            CallFlow => WebBrowser,
            CallFlowClient => CallFlowClient,
            null or "" => Unknown,
            _ => SplitCamelCase(preferred!.AgentType!)
        };

        var selectedText = preferred?.Preferred == true ? Preferred : NotPreferred;
        return WebRtc.SessionWithState(agentDisplay, selectedText);
    }

    // Sort weight per agent type; unknown types sort last
    private static int ClientSortWeight(string? agentType)
    {
        return agentType switch
        {
            CallFlow => 0,
            CallFlowClient => 1,
            TelephonyInterfaceClient => 2,
            PresenceClient => 3,
            TelephonyClient => 4,
            _ => int.MaxValue
        };
    }

    /// <summary>
    /// Adds a space before an uppercase letter that follows a lowercase one. For example,
    /// "AgentHTTPClient" becomes "Agent HTTPClient", because the C follows an uppercase P.
    /// </summary>
    private static string SplitCamelCase(string agentType)
    {
        var agentDisplay = string.Empty;
        for (var i = 0; i < agentType.Length; i++)
        {
            if (i > 0 && char.IsUpper(agentType[i]) && char.IsLower(agentType[i - 1])) agentDisplay += " ";
            agentDisplay += agentType[i];
        }

        return agentDisplay;
    }

    /// <summary>
    /// Acts as a toggle. Pressing the button of the page already shown navigates to None, which
    /// collapses the frame.
    /// </summary>
    private void OnPatientButtonClick(object sender, RoutedEventArgs e)
    {
        if (ViewModel != null)
        {
            if (ViewModel.CurrentPage == PageType.Patient)
            {
                ViewModel.NavigateToPage(PageType.None);
                return;
            }

            ViewModel.NavigateToPage(PageType.Patient);
        }
    }

    /// <summary>
    /// Same toggle behaviour, for the Search page.
    /// </summary>
    private void OnSearchButtonClick(object sender, RoutedEventArgs e)
    {
        if (ViewModel != null)
        {
            if (ViewModel.CurrentPage == PageType.Search)
            {
                ViewModel.NavigateToPage(PageType.None);
                return;
            }

            ViewModel.NavigateToPage(PageType.Search);
        }
    }

    /// <summary>
    /// Same toggle behaviour, for the History page.
    /// </summary>
    private void OnHistoryButtonClick(object sender, RoutedEventArgs e)
    {
        if (ViewModel != null)
        {
            if (ViewModel.CurrentPage == PageType.History)
            {
                ViewModel.NavigateToPage(PageType.None);
                return;
            }

            ViewModel.NavigateToPage(PageType.History);
        }
    }

    /// <summary>
    /// The flag is set before the await, so if the flyout closes while changes are still being
    /// applied, the Closed handler will not undo them. The flyout is hidden only after the apply
    /// finishes.
    /// </summary>
    private async void ApplyChannels_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel != null)
        {
            // Mark as handled so closing the flyout doesn't restore the saved state
            _restoringChannels = true;
            await ViewModel.ApplyQueueChangesAsync();
        }

        if (ChannelsFlyoutContainer?.Flyout is Flyout flyoutBase)
            flyoutBase.Hide();
    }

    /// <summary>
    /// Restores the saved state directly and sets the flag, so the Closed handler does not restore
    /// it a second time.
    /// </summary>
    private void CancelChannels_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel != null)
        {
            _restoringChannels = true;
            ViewModel.RestoreChannelsState();
        }

        if (ChannelsFlyoutContainer?.Flyout is Flyout flyoutBase)
            flyoutBase.Hide();
    }

    /// <summary>
    /// Takes a snapshot each time the flyout opens. Close, Apply and Cancel all work from this
    /// snapshot.
    /// </summary>
    private void ChannelsFlyout_Opening(object sender, object e)
    {
        if (ViewModel != null)
        {
            ViewModel.SaveChannelsState(); // Save on open
        }
    }

    /// <summary>
    /// A close without Apply or Cancel, such as a light dismiss, throws away the edits. Clearing
    /// the flag afterwards makes the next session default to restoring.
    /// </summary>
    private void ChannelsFlyout_Closed(object sender, object e)
    {
        if (ViewModel != null && !_restoringChannels) // Skip restore if the changes were already applied or restored
        {
            ViewModel.RestoreChannelsState(); // Restore on close
        }

        _restoringChannels = false;
    }
    
    /// <summary>
    /// Rebuilt from Agent.StatusItems every time it opens. When StatusItems is null, the previous
    /// items are left in place.
    /// </summary>
    private void OnStatusFlyoutOpening(object sender, object e)
    {
        if (sender is MenuFlyout flyout)
        {
            // Populate StatusFlyout dynamically from database
            if (ViewModel?.Agent?.StatusItems != null)
            {
                flyout.Items.Clear(); // Clear any existing items
                foreach (var statusItem in ViewModel.Agent.StatusItems)
                {
                    var menuItem = new MenuFlyoutItem
                    {
                        Text = statusItem.Name,
                        CommandParameter = statusItem.StatusId,
                        Style = (Style)Application.Current.Resources[StatusFlyoutItem]
                    };

                    // Disconnect uses its own handler
                    if (statusItem.Name != null &&
                        (statusItem.Name.Equals("Disconnect", StringComparison.OrdinalIgnoreCase) ||
                         statusItem.Name.Equals("Diskonnect", StringComparison.OrdinalIgnoreCase) ||
                         statusItem.StatusId == AgentState.OFFLINE))
                    {
                        menuItem.Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 219, 0, 128));
                        menuItem.Click += OnDisconnectItemClick;
                    }
                    else
                    {
                        // Bind the command to allow users to select a status
                        menuItem.Command = ViewModel.SetStatusCommand;
                    }

                    flyout.Items.Add(menuItem);
                }
            }
        }
    }

    /// <summary>
    /// Runs only for items whose CommandParameter is an int. Logout runs after the disconnect has
    /// finished.
    /// </summary>
    private async void OnDisconnectItemClick(object sender, RoutedEventArgs e)
    {
        if (sender is MenuFlyoutItem { CommandParameter: int })
        {
            await ViewModel.DisconnectAsync(true);
            ViewModel.Logout();
        }
    }

    /// <summary>
    /// Keeps the view model's flag in step with whether the flyout is actually open.
    /// </summary>
    private void ContactMethodFlyout_Opening(object sender, object e)
    {
        if (ViewModel != null)
        {
            ViewModel.IsContactMethodFlyoutOpen = true;
        }
    }

    private void ContactMethodFlyout_Closed(object sender, object e)
    {
        if (ViewModel != null)
        {
            ViewModel.IsContactMethodFlyoutOpen = false;
        }
    }

    /// <summary>
    /// When there is no flyout it returns at once, without yielding.
    /// </summary>
    private async Task CloseContactMethodFlyoutAsync()
    {
        // Close the contact method flyout before continuing
        var flyout = ContactMethodButton?.Flyout;
        if (flyout == null) return;
        flyout.Hide();

        // Wait one dispatcher tick so the pointer event finishes processing
        await Task.Yield();
    }

     private async void OnContactMethodSelected(object sender, RoutedEventArgs e)
     {
         // The button's Tag must be a ContactMethod, or nothing happens.
         if (ViewModel?.SelectContactMethodCommand != null && sender is Button control && control.Tag is ContactMethod type)
         {
             await CloseContactMethodFlyoutAsync();

             // A full number has to be typed in a dialog first. Every other method runs the
             // command directly.
             if (type == ContactMethod.FULL_NUMBER)
             {
                 var numberInput = new TextBox
                 {
                     PlaceholderText = EnterFullPhoneNumber
                 };
     
                 // XamlRoot is set so the ContentDialog opens inside this window.
                 var dialog = new ContentDialog
                 {
                     Content = numberInput,
                     PrimaryButtonText = SaveChanges,
                     CloseButtonText = Cancel,
                     DefaultButton = ContentDialogButton.Primary,
                     XamlRoot = Content.XamlRoot
                 };
     
                 var dialogResult = await dialog.ShowAsync();
                 // Cancelling the dialog leaves the contact method unchanged.
                 if (dialogResult == ContentDialogResult.Primary)
                 {
                     var parsed = new ParsedPhoneNumber(numberInput.Text, USA);
                     await ViewModel.SetContactMethodNumberAsync(type, parsed.E164WithoutPlus);
                 }
             }
             else
             {
                 ViewModel.SelectContactMethodCommand.Execute(type);
             }

         }
     }

/// <summary>
/// The first close attempt is cancelled and a confirmation is shown, growing the window by 100
/// logical units first if it is on the login page. Confirming disconnects, disposes the view model
/// and exits the process. Cancelling or a failed dialog restores the earlier size and allows
/// another attempt later.
/// </summary>
private async void OnWindowClosing(AppWindow sender, AppWindowClosingEventArgs args)
{
    // After exit is confirmed, closing goes ahead uncancelled.
    if (_isClosing) return;

    if (_hasCheckedExitDialog)
    {
        args.Cancel = true;
        return;
    }

    _hasCheckedExitDialog = true;
    var scale = GetDpiScale();
    var appWindow = AppWindow.GetFromWindowId(Win32Interop.GetWindowIdFromWindow(WindowNative.GetWindowHandle(this)));
    var previousHeight = appWindow.Size.Height;
    var previousWidth = appWindow.Size.Width;
    if (ViewModel.CurrentPage == PageType.Login)
    {
        var targetHeight = (int)(100 * scale) + previousHeight;
        _appWindow!.Resize(new Windows.Graphics.SizeInt32
        {
            Width = previousWidth, 
            Height = targetHeight,
        });    
    }

    // Cancel has to be set before the first await, because the event handler returns to its caller
    // at that await.
    args.Cancel = true;

    var dialog = new ContentDialog
    {
        Title = CloseConfirmationTitle,
        Content = CloseConfirmationMessage,
        PrimaryButtonText = Yes,
        CloseButtonText = Cancel,
        XamlRoot = this.Content.XamlRoot
    };

    ContentDialogResult result;
    try
    {
        // ShowAsync can throw, for example when another ContentDialog is already open in this
        // window. The catch then clears the flag and restores the size.
        result = await dialog.ShowAsync();
    }
    catch
    {
        _hasCheckedExitDialog = false;
        if (ViewModel.CurrentPage == PageType.Login)
            _appWindow!.Resize(new Windows.Graphics.SizeInt32
            {
                Width = previousWidth,
                Height = previousHeight,
            });
        return;
    }

    if (result == ContentDialogResult.Primary)
    {
        // Setting _isClosing and removing this handler keep any later Closing event from being
        // cancelled.
        _isClosing = true;
        _appWindow!.Closing -= OnWindowClosing;

        try
        {
            await ViewModel.DisconnectAsync(true);
            ViewModel.Dispose();
        }
        catch
        {
            // ignore disconnect errors
        }

        // Exit is queued on the dispatcher, after the disconnect and dispose attempt.
        DispatcherQueue.TryEnqueue(() =>
        {
            try
            {
                Environment.Exit(0);
            }
            catch
            {
                // ignored
            }
        });
    }
    else 
    {
        _hasCheckedExitDialog = false; 
        if (ViewModel.CurrentPage == PageType.Login)
            _appWindow!.Resize(new Windows.Graphics.SizeInt32
            {
                Width = previousWidth,
                Height = previousHeight,
            });
    }
}
    
    /// <summary>
    /// Replaces the frame content for the requested page and resizes from logical sizes. For
    /// example, Patient during a call is 610 logical units, which is 915 physical at scale 1.5.
    /// </summary>
    private void ViewModelOnNavigationRequested(object? sender, PageType page)
    {
        // Define base and additional heights (unscaled)
        const int baseHeight = 110;
        const int additionalHeight = 152;
        const int fullWidth = 820; // Full width for most pages

        // Calculate target height and width based on page
        int targetHeight = baseHeight;
        int targetWidth = fullWidth; // Default to 820 unless overridden

        switch (page)
        {
            case PageType.None:
                ContentFrame.Content = null;
                ContentFrame.Visibility = Visibility.Collapsed;
                targetHeight = baseHeight;
                targetWidth = fullWidth; // 820
                // With no page open, the window shrinks to the bar, plus 152 while a call is
                // active.
                if (ViewModel.Call != null) targetHeight += additionalHeight; // Add extra space if on a call
                break;
            case PageType.Login:
                ContentFrame.Visibility = Visibility.Visible;
                ContentFrame.Content = new LoginPage(ViewModel); // Init here, not in attempt—user can see/use before auth
                targetHeight = 570;
                targetWidth = 774;
                _webRtcPreferenceCaptured = false;
                break;
            case PageType.Patient:
                ContentFrame.Visibility = Visibility.Visible;
                ContentFrame.Content = new PatientPage(ViewModel);
                targetHeight = ViewModel.Call != null ? 610 : 458;
                targetWidth = fullWidth; // 820
                break;
            case PageType.Search:
                ContentFrame.Visibility = Visibility.Visible;
                ContentFrame.Content = new SearchPage(ViewModel);
                // During a call the Search page keeps the size that the call logic already set, so
                // the method returns before resizing.
                if (ViewModel.Call != null) return;
                targetHeight = 280;
                targetWidth = fullWidth; // 820
                break;
            case PageType.History:
                ContentFrame.Visibility = Visibility.Visible;
                ContentFrame.Content = new HistoryPage(ViewModel);
                targetHeight = ViewModel.Call != null ? 602 : 450;
                targetWidth = fullWidth; // 820
                break;
        }

        // Apply DPI scaling
        var scale = GetDpiScale();
        var scaledWidth = (int)(targetWidth * scale);
        var scaledHeight = (int)(targetHeight * scale); 

        // Apply constraints
        UpdateLayout(scaledWidth, scaledHeight);
    }
    
        /// <summary>
        /// Does nothing until _appWindow exists. The scale passed is the one the caller's latest
        /// GetDpiScale stored.
        /// </summary>
        private void UpdateLayout(int scaledWidth, int scaledHeight)
    {
        if (_appWindow == null) return;

        _resizeManager?.RequestResize(scaledWidth, scaledHeight, _dpiScale);
    }

    /// <summary>
    /// Win32 call that returns the DPI the window is currently shown at.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint GetDpiForWindow(IntPtr hwnd);

    /// <summary>
    /// 96 DPI means scale 1.0, so 144 DPI gives 1.5. Every call also updates _dpiScale, which later
    /// resize requests read.
    /// </summary>
    private double GetDpiScale()
    {
        var hwnd = WindowNative.GetWindowHandle(this);
        var dpi = GetDpiForWindow(hwnd);
        var scale = dpi / 96.0;
        _dpiScale = scale;
        return scale;
    }
}
