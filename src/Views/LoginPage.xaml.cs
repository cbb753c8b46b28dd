/*
 * Binds the login page to the login view model owned by the main view model and keeps the two in
 * step. When the main view model reports that the horizonConnected property changed, the page
 * clears the login loading state if that value is not true. Radio buttons pass their Tag options
 * up to the main view model. On unload the page removes its handlers, disposes the login view
 * model and has the main view model clear it.
 */
using ZalsaTor.Models.Data;
using ZalsaTor.ViewModels;
using NLog;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.ComponentModel;

namespace ZalsaTor.Views
{
    public sealed partial class LoginPage : Page
    {
        public MainWindowViewModel MainViewModel { get; }
        public LoginViewModel ViewModel { get; }

        public LoginPage(MainWindowViewModel mainViewModel)
        {
            // Content is only populated after InitializeComponent runs, so the DataContext
            // assignment below depends on this order.
            this.InitializeComponent();
            MainViewModel = mainViewModel ?? throw new ArgumentNullException(nameof(mainViewModel));
            ViewModel = MainViewModel.LoginViewModel;
            if (Content is FrameworkElement root) { root.DataContext = ViewModel; }
            MainViewModel.PropertyChanged += OnMainViewModelPropertyChanged;
            ViewModel.IsLoadingChanged += OnViewModelIsLoadingChanged;
            Unloaded += Page_Unloaded;
            Loaded += OnPageLoaded;
        }
        private void OnMainViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MainViewModel.horizonConnected))
            {
                // Any value other than true, for example false, turns off IsLoading on the login
                // view model.
                if (MainViewModel.horizonConnected != true) { ViewModel.IsLoading = false; }
            }
        }
        private void OnViewModelIsLoadingChanged(object? sender, bool isLoading)
        {
            DispatcherQueue.TryEnqueue(() => { });
        }
        private void OnPageLoaded(object? sender, RoutedEventArgs e)
        {
            _ = MainViewModel.gpConnected;
        }

        // Event handler for page unloading
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Handlers are detached first so the main view model no longer holds this page through
            // them. Then the login view model is disposed and released.
            ViewModel.IsLoadingChanged -= OnViewModelIsLoadingChanged;
            MainViewModel.PropertyChanged -= OnMainViewModelPropertyChanged;
            ViewModel.Dispose();
            MainViewModel.ClearLoginViewModel();
        }

        private void OnContactMethodRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            // A button whose Tag is not a LoginContactMethodOption changes nothing.
            if (sender is RadioButton radioButton && radioButton.Tag is LoginContactMethodOption contactMethodOption)
            {
                MainViewModel.SelectedLoginContactMethodOption = contactMethodOption;
            }
        }

        private void OnWebRtcSessionRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton radioButton && radioButton.Tag is LoginWebRtcSessionOption webRtcSessionOption)
            {
                MainViewModel.SelectedLoginWebRtcSessionOption = webRtcSessionOption;
            }
        }
    }
}
