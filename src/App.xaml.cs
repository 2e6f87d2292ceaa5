using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Markup;
using ZensaLix.Command;
using ZensaLix.Command.UI;
using ZensaLix.Command.Protocol;
using ZensaLix.Command.Data.Joystick;
using ZensaLix.Command.Data.LocalHost;
using ZensaLix.Command.UI.Apps;
using ZensaLix.Command.UI.Localization;
using Telerik.Windows.Controls;

namespace Spotlight.Wpf
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static Log Log = Log.GetThisLog();
        public App()
        {
            // Add the event handler for handling UI thread exceptions to the event.
            this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(OnUnhandledException);
            // Logs every first-chance exception at verbose level, including ones that are later
            // caught.
            AppDomain.CurrentDomain.FirstChanceException += FirstChanceException;
            string logLevel = String.Empty, appFolder = String.Empty, debug = String.Empty;


            // Application parameters exist as a string space separated in a file called the current execution place appended with params. This is setup during the build
            string paramsFile = Path.GetFileNameWithoutExtension(Current.GetType().Assembly.Location) + ".params";

            List<string> userParameters = new List<string>();
            
            if (File.Exists(paramsFile))
            {
                using (StreamReader reader = new StreamReader(paramsFile))
                {
                    // Splits the first line on spaces that lie outside double quotes. For example,
                    // `/a "b c"` gives `/a` and `"b c"`. An empty file is read as an empty line.
                    string[] results = System.Text.RegularExpressions.Regex.Split(reader.ReadLine() ?? string.Empty, "(?<=^[^\"]*(?:\"[^\"]*\"[^\"]*)*) (?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
                    userParameters.AddRange(results);
                    reader.Close();
                }
            }


            /* Process command line parameters
			 * These parameters are for overriding the standard application
			 * settings.
			 */
			String[] cmds = Environment.GetCommandLineArgs();
            // Command-line arguments come after the file's, so for a repeated switch the
            // command-line value wins.
            userParameters.AddRange(cmds);
			foreach (String param in userParameters)
			{
				// Values are lowercased along with the switch names, so an /appdir path loses its
				// case.
				String paramLower = param.ToLowerInvariant();
                if (paramLower.StartsWith("/loglevel="))
                {
                    logLevel = paramLower.Remove(0, "/loglevel=".Length);
                }
                else if (paramLower.StartsWith("/appdir="))
                {
                    appFolder = paramLower.Remove(0, "/appdir=".Length);
                }
                else if (paramLower.StartsWith("/debug="))
                {
                    debug = paramLower.Remove(0, "/debug=".Length);
                }
                else if (paramLower.StartsWith("/soapdiag="))
                {
                    String diag = paramLower.Remove(0, "/soapdiag=".Length);
                    MessageAnalyzer.Instance.Enabled = diag == "true";
                }
			}

            // Any value other than "true" turns debug off.
            switch(debug)
            {
                case "true":
                    ApplicationLogic.Debug = true;
                    break;
                case "false":
                    ApplicationLogic.Debug = false;
                    break;
                default:
                    ApplicationLogic.Debug = false;
                    break;
            }
            //Set loglevel
            switch (logLevel)
            {
                case "debug":
                    Log.BaseLogLevel = Log.LogLevel.Debug;
                    break;
                case "disabled":
                    Log.BaseLogLevel = Log.LogLevel.Disabled;
                    break;
                case "error":
                    Log.BaseLogLevel = Log.LogLevel.Error;
                    break;
                case "fatal":
                    Log.BaseLogLevel = Log.LogLevel.Fatal;
                    break;
                case "info":
                    Log.BaseLogLevel = Log.LogLevel.Info;
                    break;
                case "verbose":
                    Log.BaseLogLevel = Log.LogLevel.Verbose;
                    break;
                case "warning":
                    Log.BaseLogLevel = Log.LogLevel.Warning;
                    break;
                default:
                    break;
            }

			AppUIManagement.AppDir = String.Empty; // The default is now the applications folder using the %BIN% parameter
        }
            
        /// <summary>
        /// Force the UI thread culture to match our application culture
        /// @note: There may be a delay in actually having this take effect in the
        /// UI or on 3rd party controls if they handle caching differently.
        /// @also: http://stackoverflow.com/questions/4425153/how-to-set-the-culture-info-for-the-current-thread-in-wpf
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The culture must be set before the language metadata override, because that override
            // reads CurrentUICulture.
            InitLocalization();
            // OverrideMetadata on FrameworkElement can only be done once per domain. A second App
            // in the same domain would throw here.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                         new FrameworkPropertyMetadata(
                             XmlLanguage.GetLanguage(CultureInfo.CurrentUICulture.Name)));
            
            // The log folder prefix is set before the logger starts, so the first log files use
            // it.
            ZensaLix.Command.Log.LogFolderPrefix = "CommandClient_Log";
            LocalHostManager.InitLogger();

            // Kick off prism bootstrapper to configure singletons and MEF components
            var bootstrapper = new ApplicationBootstrapper();
            bootstrapper.Run();
        }

        private void InitLocalization()
        {
            LanguageHelper.Initialize();
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
        }



        /// <summary>
        /// Handler for Unhandled Exceptions
        /// </summary>
		private void OnUnhandledException(object sender,
                System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Log exception
			
			Log.Error(e.Exception, "Unhandled Exception: {0}", e.Exception.Message);
            StackTrace st = new StackTrace(e.Exception, true);
            if (st != null && st.FrameCount > 0)
            {
                var frame = st.GetFrame(0);
                Log.Error(e.Exception, "Unhandled Exception Details: file: '{0}:{1}', method: '{2}'", frame.GetFileName(), frame.GetFileLineNumber(), frame.GetMethod());
            }

            if (Debugger.IsAttached)
            {
                // Set handled exception to false to allow exception to pass to debugger
                e.Handled = false;
            }
            else
            {
                // Both branches leave the exception unhandled, so the application closes after
                // logging.
                e.Handled = false; //Allows the application to close on unhandled exception.
            }
        }

        void FirstChanceException(object sender, System.Runtime.ExceptionServices.FirstChanceExceptionEventArgs e)
        {
			Log.Verbose("First time exception: {0}", e.Exception);
        }

        /// <summary>
        /// Joystick commands are forwarded only while this application is in the foreground.
        /// </summary>
        void OnAppActivated(object sender, EventArgs e)
        {
            JoystickManager.IsCommandsForwardingEnabled = true;
        }

        void OnAppDeactivated(object sender, EventArgs e)
        {
            JoystickManager.IsCommandsForwardingEnabled = false;
        }
    }
}
