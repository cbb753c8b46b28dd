using ZalsaTor.Models.Data;
using ZalsaTor.ViewModels;
using ZalsaTor.Views;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Streams;
#if WINDOWS
using Windows.Storage.Pickers;
using Windows.Graphics.Imaging;
using Windows.Graphics.Display;
#endif

namespace ZalsaTor.Views
{
    public sealed partial class HistoryPage : Page
    {
        private Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase? _storedFlyout;
        public MainWindowViewModel MainViewModel { get; }
        public HistoryViewModel ViewModel { get; }

        public HistoryPage(MainWindowViewModel mainViewModel)
        {
            MainViewModel = mainViewModel ?? throw new ArgumentNullException(nameof(mainViewModel));
            ViewModel = mainViewModel.HistoryViewModel;
            InitializeComponent();
            DataContext = ViewModel;
            Loaded += Page_Loaded;
            Unloaded += Page_Unloaded;
        }

        #region Event Handlers

        private void OnHistoryItemClick(object sender, ItemClickEventArgs e)
        {
            if (e.ClickedItem is CallHistoryItem clickedItem)
            {
                ViewModel.SelectedCallHistoryItem = clickedItem;
            }
        }

        private void OnFiltersFlyoutOpened(object? sender, object e)
        {
            _storedFlyout = sender as Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase;
            ViewModel.FiltersOpen = true;
        }

        private void OnFiltersFlyoutClosed(object? sender, object e)
        {
            ViewModel.FiltersOpen = false;
            ViewModel.ApplyFilters();
        }

        private void OnFilterApply(object sender, RoutedEventArgs e)
        {
            ViewModel.ApplyFilters();
            ViewModel.FiltersOpen = false;
            _storedFlyout?.Hide();
        }

        private void OnCopyPhoneNumber(object sender, RoutedEventArgs e)
        {
            CallHistoryItem? item = ViewModel.SelectedCallHistoryItem;
            if (item == null) { return; }

            CopyToClipboard(item.PhoneNumber.E164);
        }

        public void CopyToClipboard(string text)
        {
            var dataPackage = new DataPackage();
            dataPackage.SetText(text);
            Clipboard.SetContent(dataPackage);
            Clipboard.Flush();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.LoadData();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            MainViewModel.ClearHistoryViewModel();
        }
        #endregion
    }
}
