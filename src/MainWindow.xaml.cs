using ZensaLix.Command;
using ZensaLix.Command.App;
using ZensaLix.Command.App.Common;
using ZensaLix.Command.App.Services;
using ZensaLix.Command.Common;
using ZensaLix.Command.Data;
using ZensaLix.Command.Data.Apps.Management;
using ZensaLix.Command.Data.Host;
using ZensaLix.Command.Data.LocalHost;
using ZensaLix.Command.Data.Users;
using ZensaLix.Command.UI;
using ZensaLix.Command.UI.Apps;
using ZensaLix.Command.UI.Apps.Services;
using ZensaLix.Command.UI.Assets.Icons;
using ZensaLix.Command.UI.Dialogs;
using ZensaLix.Command.UI.Localization;
using ZensaLix.Command.UI.Theme.Controls;
using ZensaLix.Command.UI.ViewModel.Apps;
using CommonServiceLocator;
using Prism.Events;
using Spotlight.Wpf.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Docking;
using Command.App.Common.Constants;
using Command.App.Common.Eventing;
using ClientAttributes = Command.App.Common.Eventing.Payloads.ClientLaunchAttributes;
using AppAttributes = Command.App.Common.Eventing.Payloads.AppAttributes;
using static ZensaLix.Command.UI.Apps.Services.AppServiceRegistry;

namespace Spotlight.Wpf
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public partial class MainWindow : WindowBorderless
    {
        /// <summary>
        /// Null until the constructor assigns it, which it does before anything else runs.
        /// </summary>
        private static Log log = null;
        private ApplicationLogic appLogic;
        /// <summary>
        /// Parsed launch parameters, matched case-insensitively on keys; every writer also stores
        /// keys and values lowercased, so lookups such as "serverip" or "thirdparty" work whatever
        /// casing the sender used. Each non-blank parameter string replaces the whole set.
        /// </summary>
        private static readonly Dictionary<string, string> commandLineArguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Set only by OnCloseCompleted; while false, WindowClosingEventHandler cancels any close
        /// and hands shutdown to the application logic.
        /// </summary>
        private bool closeIt = false;
        /// <summary>
        /// Both services are resolved from the service locator when the window is constructed, so
        /// the locator has to be configured before this window is created.
        /// </summary>
        private readonly IEventAggregator eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
        private readonly CompositionContainer container = ServiceLocator.Current.GetInstance<CompositionContainer>();
        /// <summary>
        /// Taken from appLogic after Init; WndProc, navigation and the login handler read the
        /// current site and host through it.
        /// </summary>
        private UIContext uiContext = null;
        private LaunchAppEvent launchAppEvent;
        private NotifyLoginCompletedEvent notifyLoginCompletedEvent;
        private NotifyLaunchByThirdPartyEvent notifyLaunchByThirdPartyEvent;
        private RequestAppModuleNameInViewEvent requestAppModuleNameInViewEvent;
        /// <summary>
        /// Set when WM_COPYDATA delivers parameters and cleared when WM_SHOWFIRSTINSTANCE acts on
        /// them, so a show request that brings no fresh data is not acted on here.
        /// </summary>
        private bool newParametersReceived = false;

        [ImportingConstructor]
        public MainWindow()
        {
            // The logger has to exist before LoadUserSettings, which logs when it fails.
            MainWindow.log = Log.GetThisLog();

            // False means a damaged settings file was deleted: the app relaunches itself with the
            // same arguments (GetCommandLineArgs()[0], the program path, is skipped) and shuts
            // down, returning before InitializeComponent so no UI is built.
            if (LoadUserSettings() == false)
            {
                log.Error("The configuration file was damaged and was regenerated.");
                Process.Start(Application.ResourceAssembly.Location, string.Join(" ", Environment.GetCommandLineArgs().Skip(1).ToArray()));
                Application.Current.Shutdown();
                return;
            }

            this.InitializeComponent();

            RegisterClassHandlers();
            RegisterEvents();

            // ApplicationLayout is the docking control created by InitializeComponent, so that
            // call has to run first.
            appLogic = new ApplicationLogic(ApplicationLayout);
            appLogic.Init();
            uiContext = appLogic.UIContext;
        }

        private void RegisterClassHandlers()
        {
            // The class handler is registered with handledEventsToo set to true, so it sees every
            // BringIntoView request raised by a RadComboBoxItem in the process;
            // OnRequestBringIntoView marks each one handled, so ordinary handlers further up the
            // route do not react to it.
            EventManager.RegisterClassHandler(typeof(RadComboBoxItem), FrameworkElement.RequestBringIntoViewEvent, new RequestBringIntoViewEventHandler(this.OnRequestBringIntoView), true);
        }

        private void RegisterEvents()
        {
            // Only the login event gets a subscription; the other three events are kept for
            // publishing.
            launchAppEvent = eventAggregator.GetEvent<LaunchAppEvent>();
            notifyLoginCompletedEvent = eventAggregator.GetEvent<NotifyLoginCompletedEvent>();
            notifyLoginCompletedEvent.Subscribe(HandleLoginCompleted);
            notifyLaunchByThirdPartyEvent = eventAggregator.GetEvent<NotifyLaunchByThirdPartyEvent>();
            requestAppModuleNameInViewEvent = eventAggregator.GetEvent<RequestAppModuleNameInViewEvent>();
        }

        private void OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        private void OnCloseCompleted()
        {
            // The flag is set first, so the Close queued below passes WindowClosingEventHandler
            // instead of being cancelled again.
            closeIt = true;
            // Close is queued on the window's dispatcher rather than called directly, which also
            // lets this callback arrive from another thread.
            Dispatcher.BeginInvoke((Action)(() => Close()));
            Log.Close();
        }

        private void ProcessCommandLineArguments(string args)
        {
            // Blank input leaves the previous parameters untouched.
            if (string.IsNullOrWhiteSpace(args) == false)
            {
                commandLineArguments.Clear();

                // A quoted URL loses its opening quote first. Only the lowercase prefix is removed.
                args = args.TrimStart('"');
                string argsWithoutProtocol = args.StartsWith("commandclient://") ? args.Remove(0, "commandclient://".Length) : args;
                string argsStartingAfterTrailingSlash = argsWithoutProtocol.EndsWith("/") ? argsWithoutProtocol.Remove(argsWithoutProtocol.Length - 1, 1) :
                    (argsWithoutProtocol.EndsWith("/\"") ? argsWithoutProtocol.Remove(argsWithoutProtocol.Length - 2, 2) : argsWithoutProtocol);

                log.Info($"argumentString={argsStartingAfterTrailingSlash}");

                // Example: "ServerIP=Host1&appid=X&flag" yields serverip→host1 and appid→x, while
                // "flag" has no '=' and is skipped.
                string[] argsArray = argsStartingAfterTrailingSlash.Split(new char[] { '&' });
                foreach (string param in argsArray)
                {
                    string[] paramArray = param.Split(new char[] { '=' });
                    // Only the first two parts are kept, so "a=b=c" stores b, and "a=" stores an
                    // empty string.
                    if (paramArray.Length < 2)
                        continue;
                    // The first occurrence of a key wins; later duplicates are ignored.
                    if (commandLineArguments.ContainsKey(paramArray[0].ToLowerInvariant()) == false)
                        commandLineArguments.Add(paramArray[0].ToLowerInvariant(), paramArray[1].ToLowerInvariant());
                }
            }
        }

        private bool LoadUserSettings()
        {
            try
            {
                if (Settings.Default.FirstRun)
                {
                    //Upgrade the settings left by a previous version, then clear the first run flag
                    Settings.Default.Upgrade();
                    // Reload after Upgrade re-reads the stored values before FirstRun is cleared
                    // and saved, so this branch runs only while the stored FirstRun is still true.
                    Settings.Default.Reload();
                    Settings.Default.FirstRun = false;
                    Settings.Default.Save();
                }
                else
                {
                    Settings.Default.Reload();
                }

                var top = Settings.Default.WindowTop;
                var left = Settings.Default.WindowLeft;
                var height = Settings.Default.WindowHeight;
                var width = Settings.Default.WindowWidth;
                var windowState = Settings.Default.WindowState;

                // The saved geometry is checked against the whole virtual desktop: a top or left
                // edge outside it, or a size larger than it, resets every setting to its default,
                // not just the window ones. For example, with a single 1920x1080 screen at 0,0, a
                // saved Left of 2500 triggers Reset.
                if ((top < SystemParameters.VirtualScreenTop) || (top > (SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight))
                    || (left < SystemParameters.VirtualScreenLeft) || (left > (SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth))
                    || (height > SystemParameters.VirtualScreenHeight) || (width > SystemParameters.VirtualScreenWidth))
                {
                    Settings.Default.Reset();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, $"LoadUserSettings threw an exception: {ex.Message}");

                string filename = null;
                Exception currentEx = ex;
                // Walks the chain of ConfigurationException inner exceptions until one names a
                // file; any other exception type ends the walk.
                while (filename == null &&
                       currentEx is ConfigurationException config)
                {
                    filename = (currentEx as ConfigurationException).Filename;
                    currentEx = currentEx.InnerException;
                }
                if (filename != null)
                {
                    // Deleting the named settings file lets the relaunched process start from
                    // defaults.
                    File.Delete(filename);
                    return false; //We want to restart the app if ~/user.config is bad
                }
            }
            // Also reached after exceptions that name no file, so startup goes on with whatever
            // settings were loaded.
            return true;
        }

        private void WindowClosingEventHandler(object sender, CancelEventArgs e)
        {
            // First close attempt: the close is cancelled and appLogic shuts down with
            // OnCloseCompleted as its callback, and that callback closes the window again. The
            // message hook is removed so WndProc no longer handles second-instance messages during
            // shutdown.
            if (!closeIt)
            {
                e.Cancel = true;
                appLogic.Close(false, false, false, true, OnCloseCompleted);
                IntPtr wHandle = new WindowInteropHelper(this).Handle;
                HwndSource.FromHwnd(wHandle)?.RemoveHook(WndProc);
            }
        }

        private void WindowClosedEventHandler(object sender, EventArgs e)
        {
            try
            {
                // Runs only after the real close; a failure here is logged and does not stop the
                // shutdown.
                LocalHostManager.StopLogger();
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        private void WindowActivatedEventHandler(object sender, EventArgs e)
        {
            // Activating the main window deactivates all tool windows in the docking layout.
            ApplicationLayout.DeactivateAllToolWindows();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The HWND exists only from OnSourceInitialized onward, so this is where WndProc
            // starts receiving messages.
            IntPtr wHandle = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(wHandle)?.AddHook(WndProc);

            //From second instance
            if (AppDomain.CurrentDomain.GetData("CommandLineArgsFromLastDomain") is Dictionary<string, string> data && data != null)
            {
                commandLineArguments.Clear();
                foreach (var pair in data)
                {
                    commandLineArguments.Add(pair.Key.ToLowerInvariant(), pair.Value.ToLowerInvariant());
                }
            }
            else
            {
                //From first instance
                string[] args = Environment.GetCommandLineArgs();
                if (args.Length > 1)
                    ProcessCommandLineArguments(args[1]);
            }

            // Runs after the parameters are loaded, so a third-party launch is published at
            // startup.
            InitializeClientUI();
            base.OnSourceInitialized(e);
        }

        private void InitializeClientUI()
        {
            // Only thirdparty=true (in any casing) publishes. The event carries serverip, which is
            // empty when absent, and also protocol and port when present; a non-numeric port is
            // dropped rather than failing. Example: "thirdparty=true&serverip=host1&port=8080"
            // publishes ServerIP host1 and Port 8080, with no Protocol.
            if (commandLineArguments.Count() > 0 &&
                commandLineArguments.ContainsKey("thirdparty"))
            {
                if (Boolean.TryParse(commandLineArguments["thirdparty"], out bool thirdPartyClient) && thirdPartyClient)
                {
                    var attributes = new Command.App.Common.Eventing.Payloads.ClientLaunchAttributes
                    {
                        ServerIP = GetCommandLineArgument("serverip")
                    };
                    if (commandLineArguments.ContainsKey("protocol"))
                    {
                        attributes.Protocol = commandLineArguments["protocol"];
                    }
                    if (commandLineArguments.ContainsKey("port") && Int32.TryParse(commandLineArguments["port"], out int port))
                    {
                        attributes.Port = port;
                    }
                    notifyLaunchByThirdPartyEvent.Publish(attributes);
                }
            } 
        }

        /// <summary>
        /// Returns IntPtr.Zero for every message and sets handled only for a show request it acts
        /// on; WM_COPYDATA and all other messages still get default handling.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            //Second instance message
            if (msg == WinApi.WM_SHOWFIRSTINSTANCE)
            {
                //Parse new protocol parameters
                if (commandLineArguments.Count() > 0 &&
                    commandLineArguments.ContainsKey("serverip") &&
                    this.newParametersReceived)
                {
                    //Check if not running third-party client (without any site loaded yet) since Count()>0
                    string serverIp = commandLineArguments["serverip"];
                    HostManager host = uiContext.Site?.Host;
                    // No host yet, for example a third-party start with no site loaded: navigation
                    // is marked for after login and the third-party launch is re-run with the new
                    // parameters.
                    if (host == null)
                    {
                        this.newParametersReceived = false;
                        ApplicationStartup.NavigatePostLogin = true;
                        InitializeClientUI();
                    }
                    else if (!string.IsNullOrWhiteSpace(serverIp) && serverIp != host.EndPoint.Host) //New ServerIp
                    {
                        this.newParametersReceived = false;
                        ApplicationStartup.RunClient(true, commandLineArguments);
                    }
                    else //Same ServerIp => Potentially same site or login site
                    {
                        this.newParametersReceived = false;
                        // Same server: the window is maximized and brought forward, and navigation
                        // happens only when wParam carries WM_NAVIGATETOAPPMODULE.
                        WinApi.ShowWindow(hwnd, WinApi.SW_SHOWMAXIMIZED);
                        WinApi.SetForegroundWindow(hwnd);

                        if (wParam == (IntPtr)WinApi.WM_NAVIGATETOAPPMODULE) 
                        {
                            this.NavigateToRequestedApp();
                        }
                    }
                    handled = true;
                }
            }
            else if (msg == WinApi.WM_COPYDATA)
            {
                //Receive and process parameters from second instance
                WinApi.COPYDATASTRUCT copyData = Marshal.PtrToStructure<WinApi.COPYDATASTRUCT>(lParam);
                this.newParametersReceived = true;
                // The string is limited by cbData: if lpData is longer, it is cut to cbData
                // characters. For example, lpData "appid=x&junk" with cbData 7 gives "appid=x".
                // The flag is set even for blank data, and in that case
                // ProcessCommandLineArguments keeps the old parameters.
                string data = copyData.lpData.Length > copyData.cbData ? copyData.lpData.Substring(0, copyData.cbData) : copyData.lpData;
                ProcessCommandLineArguments(data);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Runs only for a non-blank appid. When not logged in, it sets NavigatePostLogin so
        /// HandleLoginCompleted repeats the request after login. When logged in, an app found by id
        /// and listed in the user's AppRights goes ahead, but only the Searchlight id is navigated,
        /// and only when it is installed and a modulename is given.
        /// </summary>
        private void NavigateToRequestedApp()
        {
            string appId = GetCommandLineArgument("appid");
            if (string.IsNullOrWhiteSpace(appId) == false)
            {
                HostManager host = uiContext.Site?.Host;
                if (host != null && host.State == HostManager.HostState.LoggedIn)
                {
                    // An unknown id leaves appName null, and the method then ends without any
                    // message.
                    AppUIInfo searchlight = uiContext?.AppUIManagement?.Apps?.FirstOrDefault((AppUIInfo app) => app?.AppInfo?.Id == appId);
                    string appName = searchlight?.AppInfo?.Name;
                    if (!string.IsNullOrEmpty(appName))
                    {
                        if (host.LoginUser.Profile.AppRights.Contains(searchlight.AppInfo.Id)) //Ensure user has rights to the app
                        {
                            if (appId.CompareTo(CommandClientConstants.SearchlightID) == 0)
                            {
                                if (searchlight.AppInfo.Status == AppStatus.Installed)
                                {
                                    string moduleName = GetCommandLineArgument("modulename");
                                    if (!string.IsNullOrWhiteSpace(moduleName))
                                    {
                                        IApp app = container.GetExportedValues<IApp>().FirstOrDefault(val => val.Id.CompareTo(CommandClientConstants.SearchlightID) == 0);
                                        if (app != null)
                                        {
                                            var service = GetClientAppService<IPanelService>(app, ServiceCreation.Immediate);
                                            // A panel counts as loaded when its SerializationTag
                                            // contains the Searchlight id.
                                            bool isPanelLoaded = service.AddedPanels.Exists((IPanel panel) => panel.SerializationTag.Contains(CommandClientConstants.SearchlightID));
                                            if (isPanelLoaded)
                                            {
                                                // With the panel loaded, the subscriber reports the
                                                // module currently in view through this callback:
                                                // the same module launches directly, while any other
                                                // module, or none, makes the user confirm first.
                                                requestAppModuleNameInViewEvent.Publish((string moduleInView) =>
                                                {
                                                    if (!string.IsNullOrWhiteSpace(moduleInView) && moduleInView == moduleName)
                                                        LaunchRequestedAppAndModule(CommandClientConstants.SearchlightID, moduleName);
                                                    else //Display notification to the user
                                                        ShowNotificationAndNavigateUserToRequestedApp(CommandClientConstants.SearchlightID, moduleName);
                                                });
                                            }
                                            else //Display notification to the user
                                                ShowNotificationAndNavigateUserToRequestedApp(CommandClientConstants.SearchlightID, moduleName);
                                        }
                                    }
                                }
                                else   //APP NOT INSTALLED
                                {
                                    // The app name fills both placeholders of the message.
                                    OKCancelDialog dialog = CreateNotificationDialog(String.Format(Strings.NavigateToRequestedApp_CannotFindApp, appName, appName), OKCancelDialog.DialogType.Cancel);
                                    uiContext.PanelMgr.ShowDialog(dialog);
                                }
                            }
                        }
                        else
                        {
                            // The user lacks the right to this app, so only a warning is shown.
                            OKCancelDialog dialog = CreateNotificationDialog(string.Format(Strings.NavigateToRequestedApp_UserDoesNotHaveRights, appName), OKCancelDialog.DialogType.Cancel);
                            uiContext.PanelMgr.ShowDialog(dialog);
                        }
                    }
                }
                else
                {
                    // Not logged in yet, so HandleLoginCompleted retries the navigation once login
                    // succeeds.
                    ApplicationStartup.NavigatePostLogin = true;
                }
            }
        }

        /// <summary>
        /// Builds a closable warning dialog that Escape also dismisses; callers pass
        /// DialogType.Cancel for plain notices and OKCancel when the answer matters.
        /// </summary>
        private OKCancelDialog CreateNotificationDialog(string message, OKCancelDialog.DialogType dialogType= OKCancelDialog.DialogType.OKCancel)
        {
            OKCancelDialog dialog = new OKCancelDialog(Strings.Common_LabelStatus_Warning, message, dialogType);
            dialog.CanClose = true;
            dialog.AcceptEscape = true;
            dialog.Icon = new IconWarning();
            return dialog;
        }

        /// <summary>
        /// A missing key yields an empty string, never null, so callers can compare it or test it
        /// for blank without null checks.
        /// </summary>
        private string GetCommandLineArgument(string key)
        {
            Dictionary<string, string> commandLineArgs = commandLineArguments;
            if (!commandLineArgs.ContainsKey(key))
                return string.Empty;
            return commandLineArgs[key];
        }

        /// <summary>
        /// Login subscriber. The pending flag is cleared first, so the request is followed at most
        /// once, and only when the logged-in host matches serverip. Unlike NavigateToRequestedApp,
        /// it does not check which module is in view; it publishes the launch directly.
        /// </summary>
        private void HandleLoginCompleted(bool loggedIn)
        {
            if (loggedIn && ApplicationStartup.NavigatePostLogin)
            {
                ApplicationStartup.NavigatePostLogin = false;
                HostManager host = uiContext.Site?.Host;
                if (host != null && GetCommandLineArgument("serverip") == host.EndPoint.Host)
                {
                    string appId = GetCommandLineArgument("appid");
                    if (appId != null)
                    {
                        AppUIInfo searchlight = uiContext?.AppUIManagement?.Apps?.FirstOrDefault((AppUIInfo app) => app?.AppInfo?.Id == appId);
                        string appName = searchlight?.AppInfo?.Name;
                        if (!string.IsNullOrEmpty(appName))
                        {
                            if (host.LoginUser.Profile.AppRights.Contains(searchlight.AppInfo.Id)) //Ensure user has rights to the app
                            {
                                if (appId.CompareTo(CommandClientConstants.SearchlightID) == 0)
                                {
                                    if (searchlight.AppInfo.Status == AppStatus.Installed)
                                    {
                                        string moduleName = GetCommandLineArgument("modulename");
                                        if (!string.IsNullOrWhiteSpace(moduleName))
                                        {
                                            // Publishing is queued at ApplicationIdle, so it runs
                                            // after pending higher-priority dispatcher work.
                                            Dispatcher.BeginInvoke((Action)delegate
                                            {
                                                launchAppEvent.Publish(new AppAttributes
                                                {
                                                    AppID = CommandClientConstants.SearchlightID,
                                                    ModuleRequested = moduleName,
                                                    ArgumentsRequested = commandLineArguments
                                                });
                                            }, DispatcherPriority.ApplicationIdle, new object[0]);
                                        }
                                    }
                                    else
                                    {
                                        OKCancelDialog dialog = CreateNotificationDialog(string.Format(Strings.NavigateToRequestedApp_CannotFindApp, appName, appName), OKCancelDialog.DialogType.Cancel);
                                        uiContext.PanelMgr.ShowDialog(dialog);
                                    }
                                }
                            }
                            else
                            {
                                OKCancelDialog dialog = CreateNotificationDialog(string.Format(Strings.NavigateToRequestedApp_UserDoesNotHaveRights, appName), OKCancelDialog.DialogType.Cancel);
                                uiContext.PanelMgr.ShowDialog(dialog);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks the user to leave the current activity; only a DialogResult of true launches the
        /// module, and any other result does nothing.
        /// </summary>
        private void ShowNotificationAndNavigateUserToRequestedApp(string appID, string moduleName)
        {
            if (!string.IsNullOrEmpty(appID))
            {
                AppUIInfo searchlight = uiContext?.AppUIManagement?.Apps?.FirstOrDefault((AppUIInfo app) => app?.AppInfo?.Id == appID);
                string appName = searchlight?.AppInfo?.Name;
                if (!string.IsNullOrEmpty(appName) && appID.CompareTo(CommandClientConstants.SearchlightID) == 0)
                {
                    // FormatModuleName turns the lowercased module key into display text for the
                    // message.
                    OKCancelDialog navigateToSearchlightDialog = CreateNotificationDialog(string.Format(Strings.NavigateToRequestedApp_StopCurrentActivityAndNavigate, appName, FormatModuleName(moduleName)), OKCancelDialog.DialogType.OKCancel);
                    navigateToSearchlightDialog.Closed += (object sender, WindowClosedEventArgs e) =>
                    {
                        if (navigateToSearchlightDialog.DialogResult.HasValue && navigateToSearchlightDialog.DialogResult.Value)
                        {
                            LaunchRequestedAppAndModule(CommandClientConstants.SearchlightID, moduleName);
                        }
                    };
                    uiContext.PanelMgr.ShowDialog(navigateToSearchlightDialog);
                }
            }
        }

        /// <summary>
        /// Passes the shared parameter dictionary object itself as ArgumentsRequested, so
        /// subscribers also get keys beyond appid and modulename.
        /// </summary>
        private void LaunchRequestedAppAndModule(string appID, string moduleName)
        {
            this.launchAppEvent.Publish(new AppAttributes
            {
                AppID = appID,
                ModuleRequested = moduleName,
                ArgumentsRequested = commandLineArguments
            });
        }

        /// <summary>
        /// Only "businessrulespage" has a localized label, and any other name is shown as given;
        /// the exact comparison works because parsed values are already lowercased.
        /// </summary>
        private string FormatModuleName(string moduleName)
        {
            if (moduleName == "businessrulespage")
                return Strings.NavigateToRequestedApp_ModuleName_BusinessRulesPage;
            return moduleName;
        }
    }
}
