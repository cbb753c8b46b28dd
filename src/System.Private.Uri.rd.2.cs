#pragma warning disable
namespace ZalsaTor {
    using System;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.UI.Xaml;
    using Microsoft.Windows.AppLifecycle;
    using ZalsaTor.Interfaces;
    using ZalsaTor.Services;
    using ZalsaTor.Services.ConnectionStatus;
    using ZalsaTor.ViewModels;
    [WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.IApplicationOverrides")]
    [WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.ZalsaTorVtableClasses.ZalsaTor_AppWinRTTypeDetails))]
    public partial class App : global::Microsoft.UI.Xaml.Application, global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider {
        /// <summary>
        /// Runs before InitializeComponent, so a second launch hands off its activation and exits
        /// before loading resources, logging or services.
        /// </summary>
        public App() {
            if (!CheckSingleInstance()) {
                Environment.Exit(0);
                return; // Exit early if not running as single instance
            }
            this.InitializeComponent();

            Logger.SetupLogging();

            ConfigureServices();

            // Hooked after logging is set up so the fatal entry is written. A non-Exception
            // ExceptionObject is logged as null.
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => _logger.Fatal(e.ExceptionObject as Exception);

        }
        private readonly static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        private System.IServiceProvider _serviceProvider;
        private Microsoft.UI.Xaml.Window? _window;

        private bool CheckSingleInstance() {
            // Each instance registers the same key; only the first becomes its owner, which
            // IsCurrent reports.
            AppInstance currentInstance = AppInstance.FindOrRegisterForKey("APP_INSTANCE_KEY");

            if (!currentInstance.IsCurrent) {
                // Redirect activation request to the current instance
                AppActivationArguments args = AppInstance.GetCurrent().GetActivatedEventArgs();
                // Waits for the hand-off to finish, since the caller then exits the process
                // straight away.
                currentInstance.RedirectActivationToAsync(args).AsTask().Wait();
                return false; // Exit early in the current instance
            }

            // Only the owning instance listens, so later launches reach it through this event.
            currentInstance.Activated += OnActivated;

            return true; // Continue execution in the first instance
        }

        private void OnActivated(object? sender, AppActivationArguments e) {
            // The event arrives off the UI thread, so activation goes through the window's
            // dispatcher; it is skipped while _window is still null.
            _window?.DispatcherQueue.TryEnqueue(() => _window?.Activate());
        }

        private void ConfigureServices() {

            // Create a collection of services
            var serviceCollection = new ServiceCollection();
            serviceCollection.AddSingleton<IHttpService, HttpService>();
            serviceCollection.AddSingleton<ISettingsProvider, DefaultSettingsProvider>();
            serviceCollection.AddSingleton<IApplicationVersionProvider, ApplicationVersionProvider>();
            serviceCollection.AddSingleton<IAuthenticationService, AuthenticationService>();
            serviceCollection.AddSingleton<IAuthenticatedApiClient, AuthenticatedApiClient>();
            serviceCollection.AddSingleton<IContactMethodService, ContactMethodService>();
            serviceCollection.AddSingleton<IEndpointManager, EndpointManager>();
            serviceCollection.AddSingleton<IWebSocketService, WebSocketService>();
            serviceCollection.AddSingleton<IWebRTCWebSocketService, WebRTCWebSocketService>();
            serviceCollection.AddSingleton<IWebSocketCommander, WebSocketCommander>();
            serviceCollection.AddSingleton<IWebRTCWebSocketCommnder, WebRTCWebSocketCommander>();
            serviceCollection.AddSingleton<ICallService, CallService>();
            serviceCollection.AddSingleton<IConnectionStatusManager, ConnectionStatusManager>();
            serviceCollection.AddSingleton<GARRADEXCommunicationsBase.CommsFactory, GARRADEXCommunicationsBase.ConcreteCommsFactory>();
            // Built lazily on first resolve with the Dispatch channel and default configuration,
            // then reused for every later request.
            serviceCollection.AddSingleton<INHSComms>(ctx =>
            {
                var f = ctx.GetRequiredService<GARRADEXCommunicationsBase.CommsFactory>();
                var config = CreateDefaultConfiguration();
                return f.Create(GARRADEXCommunicationsBase.GARRADEXCommChannel.Dispatch, config);
            });
            
            

            // A new view model is created per resolve, while the services it depends on stay
            // shared.
            serviceCollection.AddTransient<MainWindowViewModel>();

            // Build the service provider
            _serviceProvider = serviceCollection.BuildServiceProvider();
        }

        public T GetService<T>() where T : class {
            // Yields null both for unregistered types and before the provider exists.
            return _serviceProvider?.GetService<T>() ?? null;
        }

        public T GetRequiredService<T>() where T : class {
            // Guards calls made before ConfigureServices has built the provider.
            if (_serviceProvider == null) {
                throw new InvalidOperationException("SERVICE_PROVIDER_NOT_INITIALIZED");
            }
            return _serviceProvider.GetRequiredService<T>();
        }

        protected override void OnLaunched(LaunchActivatedEventArgs args) {
            _window = new MainWindow();
            _window.Activate();
        }

    }


}
#pragma warning restore
