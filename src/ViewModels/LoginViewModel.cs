/*
 * Collects a username, password and company id for sign-in, opens the web socket connection, and
 * reacts to connection flags on the parent view model. ExecuteLogin sets IsLoading and calls
 * Connect. A later change of horizonConnected to true triggers LoginToGARRADEX and, once per
 * instance, stores the credentials in the Windows Credential Manager under a target built from the
 * Windows user name. LoadSavedCredentials reads that same target back during construction, and any
 * gpConnected change clears IsLoading. Dispose detaches the handler from the parent's
 * PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using NLog;
using AdysTech.CredentialManager;

using ZalsaTor.Commands;
using ZalsaTor.Services;
using ZalsaTor.Interfaces;
using ZalsaTor.Models;

namespace ZalsaTor.ViewModels
{
    public class LoginViewModel : INotifyPropertyChanged
    {
        private static readonly NLog.ILogger _logger = Services.Logger.GenLogger;
        private readonly IWebSocketService _webSocketService;
        private readonly IAuthenticationService _authenticationService;
        private readonly ISettingsProvider _settingsProvider;
        private readonly MainWindowViewModel _parentViewModel;
        private readonly ICommand _loginCommand;
        private readonly ICommand _retryCommand;

        private bool _isLoading;
        private string _username = string.Empty;
        private string _password = string.Empty;
        private string _companyId = string.Empty;

        /// <summary>
        /// Becomes true only after a successful save, so credentials are written at most once per
        /// instance however often horizonConnected turns true.
        /// </summary>
        private bool _credentialsSaved = false;


        public MainWindowViewModel ParentViewModel => _parentViewModel;
        public string Username
        {
            get => _username;
            set
            {
                // RaiseCanExecuteChanged runs only when SetProperty reports a real change, not
                // when the same text is assigned again.
                if (SetProperty(ref _username, value, nameof(Username)))
                {
                    (LoginCommand as RelayCommand)?.RaiseCanExecuteChanged();
                }
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                if (SetProperty(ref _password, value, nameof(Password)))
                {
                    (LoginCommand as RelayCommand)?.RaiseCanExecuteChanged();
                }
            }
        }

        public string CompanyId
        {
            get => _companyId;
            // Unlike Username and Password, a CompanyId change does not ask the login command to
            // re-query.
            set => SetProperty(ref _companyId, value, nameof(CompanyId));
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (SetProperty(ref _isLoading, value, nameof(IsLoading)))
                {
                    // The IsLoadingChanged event fires before the login command re-queries, and
                    // both happen only on an actual change.
                    OnIsLoadingChanged();
                    (LoginCommand as RelayCommand)?.RaiseCanExecuteChanged();
                }
            }
        }


        public ICommand LoginCommand => _loginCommand;
        public ICommand RetryCommand => _retryCommand;
        public string RetryButtonText => $"Retry {ParentViewModel.gpSystem}";

        public LoginViewModel(
            IWebSocketService webSocketService,
            IAuthenticationService authenticationService,
            MainWindowViewModel parentViewModel,
            ISettingsProvider settingsProvider)
        {
            _webSocketService = webSocketService ?? throw new ArgumentNullException(nameof(webSocketService));
            _authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            _settingsProvider = settingsProvider ?? throw new ArgumentNullException(nameof(settingsProvider));
            // Unlike the three services, the parent is not checked here, yet the handler
            // attachment below needs it to be non-null.
            _parentViewModel = parentViewModel;

            _loginCommand = new RelayCommand(ExecuteLogin, null);
            _retryCommand = new RelayCommand(ExecuteRetry, null);

            // The company id starts from the settings' discovery postfix, and is empty when that
            // is null.
            _companyId = _settingsProvider.DiscoveryEndpointPostfix ?? string.Empty;

            ParentViewModel.PropertyChanged += Vm_PropertyChanged;

            // Loaded values go through the Username and Password setters, so change events and
            // command re-queries run for them too.
            LoadSavedCredentials();
        }

        private void Vm_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Check if the event is triggered by a property change
            if (e.PropertyName == nameof(MainWindowViewModel.horizonConnected))
            {
                // Every horizonConnected change that comes with horizonConnected set to true
                // starts another clinical system login, not just the first one.
                if(ParentViewModel.horizonConnected == true)
                {
                    LoginToGARRADEX();
                }
                if(ParentViewModel.horizonConnected == true && _credentialsSaved == false)
                {
                    SaveCredentials();
                }
            }
            if (e.PropertyName == nameof(MainWindowViewModel.gpConnected))
            {
                // Both branches clear loading, so any gpConnected change, true or false, ends the
                // loading state.
                if(ParentViewModel.gpConnected == false)
                {
                    IsLoading = false;
                }
                if (ParentViewModel.gpConnected == true)
                {
                    IsLoading = false;
                }
            }
        }

        private void SaveCredentials()
        {
            try
            {
                // When either field is empty nothing is saved and _credentialsSaved stays false,
                // so the next horizonConnected change to true tries again.
                if (!string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password))
                {
                    var credential = new NetworkCredential(Username, Password);
                    // The target is a fixed base plus Environment.UserName, giving each Windows
                    // account its own entry. LoadSavedCredentials reads the same key.
                    CredentialManager.SaveCredentials(Services.Constants.CredentialTargetBase + Environment.UserName, credential, AdysTech.CredentialManager.CredentialType.Generic, false, AdysTech.CredentialManager.Persistence.LocalMachine);
                    _credentialsSaved = true;
                    _logger.Info($"Credentials saved for user: {Username}");
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, and _credentialsSaved stays false.
                _logger.Error($"Error saving credentials: {ex.Message}", ex);
            }
        }

        private void LoadSavedCredentials()
        {
            var credential = CredentialManager.GetCredentials(Services.Constants.CredentialTargetBase + Environment.UserName, AdysTech.CredentialManager.CredentialType.Generic);
            // When no entry exists, the fields keep their empty defaults.
            if (credential != null)
            {
                Username = credential.UserName;
                Password = credential.Password;
            }
        }

        private void ExecuteLogin(object? parameter)
        {
            // On success IsLoading stays true here; a later gpConnected change clears it, as does
            // the catch below on failure.
            IsLoading = true;
            try
            {
                _logger.Info("Login attempt started for user: " + Username);

                Connect(Username, Password, CompanyId);

                _logger.Info("Login successful, now logging into GARRADEX");
            }
            catch (Exception ex)
            {
                _logger.Error($"Login process failed: {ex.Message}", ex);
                IsLoading = false;
            }
        }

        public void Connect(string username, string password, string companyId)
        {
            ParentViewModel.ConnectionStatus = "Connecting...";
            ParentViewModel.ConnectionStatus = "Please wait...";

            _webSocketService.ConnectWebSocket(username, password, companyId);

            // Reached only when ConnectWebSocket returns without throwing; a throw skips these
            // assignments and lands in ExecuteLogin's catch.
            ParentViewModel.IsConnected = true;
            ParentViewModel.ConnectionStatus = "Connected";
        }


        public void LoginToGARRADEX()
        {
            _logger.Info("Initiating GARRADEX login process");
            ParentViewModel.InitiateGARRADEXLogin();
        }

        private void ExecuteRetry(object? parameter)
        {
            // Loading is cleared again by the next gpConnected change.
            IsLoading = true;
            LoginToGARRADEX();
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Uses the default equality comparer, so assigning an equal value, such as the same string
        /// text, raises nothing and returns false. Callers use that result to skip their follow-up
        /// work.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Detaching the handler stops parent property changes from driving logins or loading
        /// changes on this instance.
        /// </summary>
        public void Dispose()
        {
            ParentViewModel.PropertyChanged -= Vm_PropertyChanged;
        }

        /// <summary>
        /// Carries the new IsLoading value as its argument.
        /// </summary>
        public event EventHandler<bool> IsLoadingChanged;
        private void OnIsLoadingChanged()
        {
            IsLoadingChanged?.Invoke(this, _isLoading);
        }
    }

}
