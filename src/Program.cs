using ZalsaTor.Services;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;


namespace ZalsaTor
{
    /// <summary>
    /// The main entry point for the ZalsaTor application with single-instance enforcement
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Application entry point that ensures only one instance of the application is running.
        /// If another instance is detected, passes command-line arguments to the existing instance and exits.
        /// </summary>
        /// <param name="args">Command-line arguments passed when launching the application</param>
        /// <remarks>
        /// The method performs these key operations:
        /// 1. Checks for existing instances of the application using process inspection
        /// 2. If no existing instance found:
        ///    - Creates and initializes a new App instance
        ///    - Registers command-line arguments
        ///    - Processes startup parameters
        /// 3. If existing instance found:
        ///    - Forwards arguments to the existing instance via WM_COPYDATA
        ///    - Exits silently to prevent multiple instances
        /// 
        /// The process handles both normal deployment (without .vshost) and Visual Studio
        /// debugging (with .vshost.exe) scenarios when detecting duplicate instances.
        /// </remarks>
        [STAThread]
        public static void Main(string[] args)
        {
            // Get current process name for identification
            var proc = Process.GetCurrentProcess();
            // Under the Visual Studio host the process name carries a .vshost suffix; stripping it
            // lets a debug and a normal run detect each other.
            var processName = proc.ProcessName.Replace(".vshost", "");

            // Check for existing instances
            var otherInstance =
                (from x in Process.GetProcesses()
                    where (
                              x.ProcessName == processName ||
                              x.ProcessName == proc.ProcessName ||
                              x.ProcessName == proc.ProcessName + ".vshost"
                          ) &&
                          x.Id != proc.Id
                    select x).FirstOrDefault();

            // Only the first instance sets up logging and runs the WPF app; Run blocks until the
            // app shuts down.
            if (otherInstance == null)
            {
                // No other instance found - start new application
                Logger.SetupLogging();
                Logger.WriteLogSeparatorLine();
                Logger.StoreLog("User started the application", LoggingEventFrom.USER);

                var application = new App
                {
                    LaunchArgs = args
                };
                application.InitializeComponent();
                application.Run();

                // Runs only after application.Run returns, that is after the app has exited.
                MainWindow.HandleParameter(args);
            }
            else if (args.Length > 0)
            {
                // Another instance found - forward arguments and exit
                UnsafeNative.SendMessage(otherInstance.MainWindowHandle, string.Join(" ", args));
            }
            // else: Another instance exists with no arguments - exit silently
        }
    }
    public class ClassForCheckingTests
    {
        public string Name { get; set; }
        public string SurName { get; set; }
        public string AnotherSurName { get; set; }
        public string AndAnotherSurName { get; set; }

        public override string ToString() => "Hello world";
        public string TestMethod() => "Just a test method";
    }

}
