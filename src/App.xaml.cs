/*
 * Starts the app as a single instance, sets up logging and a dependency-injection container, and
 * opens the main window. The first process registers an instance key and takes later activations;
 * a second process hands its activation to the first and exits. The constructor must run the
 * instance check, logging setup and service registration before OnLaunched creates the window, so
 * that service lookups through GetService or GetRequiredService find a built provider.
 */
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
    using GARRADEXCommunicationsBase = ZalsaTor.Services.GARRADEXCommunicationsBase;
    public partial class App : global::Microsoft.UI.Xaml.Application {
        /// <summary>
        /// The instance check runs before InitializeComponent, so a duplicate process exits without
        /// loading any XAML.
        /// </summary>
        public App() {
            if (!CheckSingleInstance()) {
                Environment.Exit(0);
                return; // Exit early if not running as single instance
            }
            this.InitializeComponent();

            Logger.SetupLogging();

            ConfigureServices();

            // A thrown object that is not an Exception becomes null through the as cast, so Fatal
            // is called with null.
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => _logger.Fatal(e.ExceptionObject as Exception);

        }
        private readonly static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// This stays null until ConfigureServices runs; until then GetService returns null and
        /// GetRequiredService throws.
        /// </summary>
        private System.IServiceProvider _serviceProvider;
        private Microsoft.UI.Xaml.Window? _window;

        private bool CheckSingleInstance() {
            // The first process to call this registers the key and gets itself back; later
            // processes get the registered instance, whose IsCurrent is false.
            AppInstance currentInstance = AppInstance.FindOrRegisterForKey("APP_INSTANCE_KEY");

            if (!currentInstance.IsCurrent) {
                // Redirect activation request to the current instance
                AppActivationArguments args = AppInstance.GetCurrent().GetActivatedEventArgs();
                // The blocking Wait keeps this process alive until the redirect completes, so the
                // activation is not lost when it exits.
                currentInstance.RedirectActivationToAsync(args).AsTask().Wait();
                return false; // Exit early in the current instance
            }

            // Only the first instance subscribes, so redirected activations from later processes
            // arrive here.
            currentInstance.Activated += OnActivated;

            return true; // Continue execution in the first instance
        }

        private void OnActivated(object? sender, AppActivationArguments e) {
            // Activation is marshalled onto the window's UI thread; before OnLaunched sets
            // _window, the call does nothing.
            _window?.DispatcherQueue.TryEnqueue(() => _window?.Activate());
        }

        private void ConfigureServices() {

            // Create a collection of services
            var serviceCollection = new ServiceCollection();
            // Each singleton is created once per provider, on first resolution.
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
            // The factory runs on first resolution and builds the Dispatch channel from the
            // registered CommsFactory and the default system list.
            serviceCollection.AddSingleton<INHSComms>(ctx =>
            {
                var factory = ctx.GetRequiredService<GARRADEXCommunicationsBase.CommsFactory>();
                var config = CreateDefaultConfiguration();
                return factory.Create(GARRADEXCommunicationsBase.GARRADEXCommChannel.Dispatch, config);
            });
            
            

            // Transient, so every resolution returns a new view model.
            serviceCollection.AddTransient<MainWindowViewModel>();

            // Build the service provider
            _serviceProvider = serviceCollection.BuildServiceProvider();
        }

        /// <summary>
        /// The GP systems the app can reach; the connection details that arrive after login pick
        /// the surgery's one.
        /// </summary>
        private static IEnumerable<string> CreateDefaultConfiguration() {
            return new[] { "EMIS", "TPP" };
        }

        public T GetService<T>() where T : class {
            return _serviceProvider?.GetService<T>();
        }

        public T GetRequiredService<T>() where T : class {
            if (_serviceProvider == null) {
                throw new InvalidOperationException("SERVICE_PROVIDER_NOT_INITIALIZED");
            }
            return _serviceProvider.GetRequiredService<T>();
        }

        protected override void OnLaunched(LaunchActivatedEventArgs args) {
            // By now the constructor has built the provider, so the window can resolve services.
            _window = new MainWindow();
            _window.Activate();
        }

    }


}
#pragma warning restore
