/*
 * Runs one client login session at a time around a WPF layout. The constructor installs a
 * process-wide certificate callback and a dispatcher-bound executor. Init builds the UI context
 * and shows the login panel, which later calls back into InitSite, InitUI and ResetConnection.
 * InitSite resets any earlier site, copies registry and preference overrides into the new site's
 * InitParams and starts initialization; Site_InitializationCompleted then applies timeouts and
 * native settings and subscribes to topology, host and app-loading events, which enable GPS
 * streaming, restore the saved layout and publish login completion. Close counts pending close
 * prompts from the workspace and dashboard, and that shared counter decides when to save, log out
 * and either run the caller's completion or return to the login panel.
 */
using Command.App.Common.Eventing;
using ZensaLix.Command.App.Utilities;
using ZensaLix.Command.UI.Dialogs;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ZensaLix.Command.UI.Apps;
using ZensaLix.Command.UI.Assets.Icons;
using ZensaLix.Command.UI.Localization;
using ZensaLix.Command;
using ZensaLix.Command.Async;
using ZensaLix.Command.Data;
using ZensaLix.Command.Data.Host;
using ZensaLix.Command.Data.LocalHost.Plugin;
using ZensaLix.Command.Data.Topology;
using ZensaLix.Command.Data.Users.Profile;
using static ZensaLix.Command.Data.Site;
using ZensaLix.Command.UI;
using ZensaLix.Command.UI.Controls;
using ZensaLix.Command.UI.Panels;
using ZensaLix.Command.UI.Toolbars;
using ZensaLix.Command.UI.Util;
using CommonServiceLocator;
using Microsoft.Win32;

namespace Spotlight.Wpf
{
    /// <summary>
    /// Holds the panels, toolbars and event subscriptions of the current session. Handlers attached
    /// to the site, host, topology and storage manager are removed again in InitSite or
    /// ClearLayoutAndContext, so a later session does not keep receiving the earlier site's events
    /// through them.
    /// </summary>
    public class ApplicationLogic
    {
        /// <summary>
        /// Machine-wide registry path that InitSite reads for the UseEncryption,
        /// ForcedAddressResolution and MinimumAutoEncoder overrides.
        /// </summary>
        private const string registryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\ZensaLix\Command Client";
        /// <summary>
        /// Seconds passed to HostManager.Reconnect when the host reports Connected while the login
        /// panel is hidden.
        /// </summary>
        protected static readonly int PING_INTERVAL_SEC = 5;
        private static ZensaLix.Command.Log Log = ZensaLix.Command.Log.GetThisLog();

        /// <summary>
        /// Window layout that also serves as the context's panel manager; it supplies the
        /// dispatcher, video holder, workspace and dashboard group.
        /// </summary>
        private ApplicationLayout applicationLayout;
        /// <summary>
        /// Created per session in InitUI and attached to the main toolbar; ClearLayoutAndContext
        /// drops the reference.
        /// </summary>
        public DebugResourceHelper devResourceHelper;
        private WorkspacePanel workspacePanel;
        private NavigationPanel navigationPanel;
        private HealthPanel healthPanel;
        private AlarmsPanel alarmsPanel;
        private EvidencePanel evidencePanel;
        private Command.UI.Panels.LoginPanel loginPanel;
        private ExportPanel exportPanel;
        private MainMenuToolbar mainMenuToolbar;
        private MainToolbar mainToolbar;
        /// <summary>
        /// Executor bound to the layout's dispatcher, handed to UIContext.Init each time a login
        /// panel is built.
        /// </summary>
        private AsyncExecutor executor;
        /// <summary>
        /// Completion passed to Close. LogoutCompleted invokes it once and clears it; when it is
        /// null, LogoutCompleted builds a new login panel instead.
        /// </summary>
        private Action closeCompleted;
        /// <summary>
        /// Published with true from StorageObjectsLoadedEventHandler once storage objects have
        /// loaded.
        /// </summary>
        private NotifyLoginCompletedEvent notifyLoginCompletedEvent;
        /// <summary>
        /// Set once AppUIManagement_AppLoadingCompleted has applied the layout, so
        /// StorageObjectsLoadedEventHandler does not apply it a second time; ClearLayoutAndContext
        /// resets it.
        /// </summary>
        private bool layoutRestoredFromAppLoaded;
        /// <summary>
        /// Close prompts still waiting for an answer. Close adds one for each panel group that
        /// cannot close at once; ApplicationClose_AllPanelsClosed decrements it on a confirmation
        /// and zeroes it on a refusal. Example: workspace and dashboard both prompt, giving 2; the
        /// first confirmation leaves 1 and only logs, the second reaches 0 and logs out.
        /// </summary>
        private int numberClosePromptDialogs;

        /// <summary>
        /// Both services are fetched from the service locator during field initialization, so the
        /// locator must be configured before an ApplicationLogic is constructed.
        /// </summary>
        readonly CompositionContainer container = ServiceLocator.Current.GetInstance<CompositionContainer>();
        private readonly IEventAggregator eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();

        /// <summary>
        /// Changes process-wide state: the validation callback and the TLS flag apply to every
        /// ServicePointManager connection in the process, not only to this class's connections.
        /// </summary>
        public ApplicationLogic(ApplicationLayout applicationLayout)
        {
            // To override certificate validation callback.
            ServicePointManager.ServerCertificateValidationCallback = this.ValidateServerCertficate;
            // The |= keeps any protocols already enabled and adds TLS 1.2 to them.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            this.applicationLayout = applicationLayout;
            executor = new DispatcherAsyncExecutor(applicationLayout.Dispatcher);
            executor.SetRefThread();
            notifyLoginCompletedEvent = eventAggregator.GetEvent<NotifyLoginCompletedEvent>();
            // Imports are satisfied after the fields above are set; SatisfyImportsOnce composes
            // this object without registering it for later recomposition.
            container.SatisfyImportsOnce(this);
        }

        /// <summary>
        /// Replaced by InitializeUIContext; the panels, site and executor of a session are all
        /// reached through it.
        /// </summary>
        public UIContext UIContext { get; private set; }

        /// <summary>
        /// Passed to the login panel's EnableDebug each time ShowLoginAndInitContext builds a login
        /// panel.
        /// </summary>
        public static bool Debug { get; internal set; }

        /// <summary>
        /// Order matters: the context must exist before ShowLoginAndInitContext calls
        /// UIContext.Init and adds the login panel, and the main window is shown only after the
        /// login panel is in place.
        /// </summary>
        public void Init()
        {
            if (Log.DebugEnabled)
            {
                Log.Debug("initializing Spotlight...");
            }
            InitializeUIContext();
            ShowLoginAndInitContext();
            Application.Current.MainWindow.Show();
        }

        /// <summary>
        /// Unknown and Updating models leave title and product name unchanged and only call
        /// SetUnavailableHostState(false) on the login panel. Any other model recomputes both names
        /// before the layout is re-initialized and told of the change.
        /// </summary>
        private void HostProductInfoChangedEventHandler(HostManager host, HostManager.HostProductInfo productInfo)
        {
            if (host.ProductInfo.ModelType == HostManager.HostModelType.Unknown || host.ProductInfo.ModelType == HostManager.HostModelType.Updating)
            {
                loginPanel.SetUnavailableHostState(false);
            }
            else
            {
                UIContext.ApplicationTitle = GetApplicationTitle();
                UIContext.ProductName = GetProductName();
                // Initialize receives the context after the title and product name are set on it,
                // so the layout sees the new values.
                applicationLayout.Initialize(UIContext);
                applicationLayout.ManageProductInfoChanged(host, productInfo);
            }
        }

        /// <summary>
        /// Acts on the first InSync state only: it unsubscribes itself, starts the storage load
        /// when a storage manager exists, decides GPS support and pushes the host's time zone list.
        /// Other states are ignored.
        /// </summary>
        private void TopologySynchStateChangeEventHandler(TopologyModel model, TopologyModel.SynchState state)
        {
            if (state == TopologyModel.SynchState.InSync)
            {
                if (UIContext?.Site?.Storage?.Manager != null)
                {
                    // Subscribing before Load lets an ObjectsLoaded raised by this load reach
                    // StorageObjectsLoadedEventHandler.
                    UIContext.Site.Storage.Manager.ObjectsLoaded += StorageObjectsLoadedEventHandler;
                    UIContext.Site.Storage.Manager.Load();
                }
                UIContext.Site.Topology.SynchStateChange -= TopologySynchStateChangeEventHandler;
                UIContext.CanDisplayGPS = CanDisplayGPS();
                if (UIContext.CanDisplayGPS)
                {
                    SetSupportForGpsStreaming(true);
                    AllowPanelWithGPSMediaInfo();
                }
                // Setting the timezone names from the DVR.
                TimeZoneHelper.TimeZoneData.UpdateTimezoneList(UIContext.Site.Host.DvrTimesoneList);
            }
        }

        /// <summary>
        /// Adds a GPS media info control to each VideoGrid in the workspace that has none yet.
        /// Grids that already have one keep it, so repeated calls from the topology and app-loaded
        /// handlers do not replace existing controls.
        /// </summary>
        private void AllowPanelWithGPSMediaInfo()
        {
            foreach (IMasterPanel item in workspacePanel.Panels)
            {
                if (item is VideoGrid)
                {
                    VideoGrid grid = item as VideoGrid;
                    if (grid.MediaInfoControl == null)
                    {
                        grid.SetMediaInfoContent(new GPSMediaInfoContentControl(UIContext, grid), false, false, null);
                    }
                }
            }
        }

        /// <summary>
        /// GPS display is allowed when it is forced, when the site has apps and the transport app
        /// runs, or, in Analytics mode only, when any channel key of any root device starts with
        /// "gps.g". Example: an Analytics site with keys ["cam.v1", "gps.g0"] returns true; the
        /// same keys in another mode return false when ForceGPS is off and no transport app runs.
        /// </summary>
        private bool CanDisplayGPS()
        {
            //when user starts the client, the app initializes first:
            //we need to check if the site is in Analytics mode in order to avoid checking if the site has a GPS
            if (UIContext.ForceGPS || (UIContext.Site.Apps != null && UIContext.AppUIManagement.IsTransportAppRunning))
            {
            return true;
            }
            if (UIContext.Site.Mode == SiteMode.Analytics)
            {
                // The null-conditional chain yields null when the site, topology or root devices
                // are missing, which falls through to false.
                IEnumerable<string> allDevicesKeys = UIContext?.Site?.Topology?.RootDevices?.SelectMany(c => c.Channels.Keys);
                if (allDevicesKeys != null && allDevicesKeys.Any())
                {
                    return allDevicesKeys.Any(g => g.StartsWith("gps.g"));
                }
            }
            return false;
        }

        /// <summary>
        /// Visits only root devices in the user's system territory; SetDeviceForGpsStreaming then
        /// changes only the agent devices among them.
        /// </summary>
        private void SetSupportForGpsStreaming(bool supportGPSStreaming)
        {
            foreach (RootDevice rootDevice in UIContext.Site.Topology.GetRootDevicesInUserSystemTerritory())
            {
                SetDeviceForGpsStreaming(rootDevice, supportGPSStreaming);
            }
        }

        /// <summary>
        /// Root devices of any other type are left untouched; only an AgentRootDevice gets its GPS
        /// stream flag set.
        /// </summary>
        private void SetDeviceForGpsStreaming(RootDevice rootDevice, bool supportGPSStreaming)
        {
            if (rootDevice is AgentRootDevice)
            {
                (rootDevice as AgentRootDevice).SetIncludeGPSStream(supportGPSStreaming);
            }
        }

        /// <summary>
        /// Hooked only after an app loads with GPS allowed. A new root device is updated on its
        /// own, while a new system tree folder triggers a pass over every root device in the user's
        /// territory.
        /// </summary>
        private void TopologyNodeAddedEventHandler(TopologyModel model, TopologyEntity node)
        {
            if (node is RootDevice)
            {
                SetDeviceForGpsStreaming(node as RootDevice, true);
            }
            else if (node is SystemTreeFolder)
            {
                SetSupportForGpsStreaming(true);
            }
        }

        /// <summary>
        /// Runs when storage objects finish loading, whatever the success value. It applies the
        /// language and talk timeout from client preferences, applies the saved layout unless apps
        /// still have to load or app loading already applied it, then clears the spinner and
        /// publishes login completion.
        /// </summary>
        private void StorageObjectsLoadedEventHandler(bool success)
        {
            LanguageHelper.ReloadLanguage(UIContext.ClientData.ClientPreferences.Language);
            UIContext.Site.TalkMgr.SetAutoReleaseTimeout(UIContext.ClientData.ClientPreferences.TalkTimeout);

            if (!AppUIManagement.Current.ExistsSomeAppToBeWaitedOnLoad && !layoutRestoredFromAppLoaded)
            {
                Log.Info("No app needs to be loaded. Proceed with layout setup");
                SetupLayout();
            }
            // The spinner reset and the login-completed event are queued through the context's
            // executor rather than run inline in this handler.
            this.UIContext.AsyncExecutor.Execute(() =>
            {
                applicationLayout.RefreshLayoutBusySpinner(false);
                notifyLoginCompletedEvent.Publish(true);
            });
        }

        /// <summary>
        /// Forwards the login panel's busy state to the layout spinner.
        /// </summary>
        private void LoginPanelManageBusySpinnerEventHandler(bool isBusy)
        {
            applicationLayout.RefreshLayoutBusySpinner(isBusy);
        }

        /// <summary>
        /// Builds a fresh set of panels and toolbars for a session and adds only the login panel;
        /// InitUI initializes and adds the others later. Init calls this, and so does
        /// LogoutCompleted after a logout that has no completion callback.
        /// </summary>
        private void ShowLoginAndInitContext()
        {
            
            UIContext.Init(executor, applicationLayout.ctlVideoHolder, null);
            loginPanel = new Command.UI.Panels.LoginPanel();
            navigationPanel = new NavigationPanel();
            evidencePanel = new EvidencePanel();
            healthPanel = new HealthPanel();
            alarmsPanel = new AlarmsPanel();
            exportPanel = new ExportPanel();
            mainMenuToolbar = new MainMenuToolbar();
            mainToolbar = new MainToolbar();
#pragma warning disable UI018 // Call 'Initialize' on a Panel

            // Initialize is called through the MasterPanelBase type, with the UI018 analyzer
            // warning suppressed around the call.
            ZensaLix.Command.UI.MasterPanelBase masterpanelbase = (ZensaLix.Command.UI.MasterPanelBase)loginPanel;
            masterpanelbase.Initialize(UIContext);
#pragma warning restore UI018 // Call 'Initialize' on a Panel

            loginPanel.EnableDebug(ApplicationLogic.Debug);
            // The login panel receives InitSite, InitUI and ResetConnection as callbacks and
            // decides when to invoke each one.
            loginPanel.SetSiteInitialization(InitSite, InitUI, ResetConnection);
            loginPanel.ManageBusySpinner += LoginPanelManageBusySpinnerEventHandler;
            // The panel manager is the layout itself, as set in InitializeUIContext.
            UIContext.PanelMgr.Add(loginPanel);
        }

        private void ResetConnection()
        {
            applicationLayout?.ResetInitialization();
        }

        /// <summary>
        /// Creates the context with the layout as its panel manager, initializes its site, and then
        /// lets MEF compose the context's imports from the shared container.
        /// </summary>
        private void InitializeUIContext()
        {
            Log.Info("Initializing application layout...");
            Log.Info("Initializing ui context...");
            UIContext = new UIContext()
            {
                PanelMgr = this.applicationLayout
            };

            UIContext.InitSite();
            container.ComposeParts(UIContext);
        }

        /// <summary>
        /// Runs on the context's executor. It detaches handlers from any previous site and resets
        /// the context, checks the address, writes registry and preference overrides into the
        /// site's InitParams, and then starts site initialization with one handler for both success
        /// and failure.
        /// </summary>
        private void InitSite(HostManager.HostConnectionScheme scheme, 
                              string address, 
                              int port, 
                              NetworkCredential networkCredential)
        {
            UIContext.AsyncExecutor.Execute
            (
                () =>
                {
                    if (UIContext.Site != null)
                    {
                        // The same handler serves success and failure; removing both first stops a
                        // repeated login attempt from stacking subscriptions.
                        UIContext.Site.Initialized -= Site_InitializationCompleted;
                        UIContext.Site.InitializationFailed -= Site_InitializationCompleted;
                        // The other handlers are attached only after a successful initialization,
                        // so they are removed only in that case.
                        if (UIContext.Site.IsInitialized)
                        {
                            if (UIContext?.Site?.Storage?.Manager != null)
                            {
                                UIContext.Site.Storage.Manager.ObjectsLoaded -= StorageObjectsLoadedEventHandler;
                            }
                            UIContext.Site.Topology.SynchStateChange -= TopologySynchStateChangeEventHandler;
                            UIContext.Site.Host.ProductInfoChanged -= HostProductInfoChangedEventHandler;
                            UIContext.Site.Host.StateChanged -= HandleHostConnectedStatusChange;
                        }
                        UIContext.Reset();
                    }
                    // A null, empty or whitespace-only address is logged and ends the attempt
                    // after the old site has already been reset; nothing else is signalled from
                    // this method.
                    if (string.IsNullOrEmpty(address?.Trim()))
                    {
                        Log.Error("DnsEndPoint address cannot be null or empty");
                        return;
                    }
                    var endpoint = new DnsEndPoint(address.Trim(), port);
                    var settings = ZensaLix.Command.UI.ClientData.ClientObjects.SystemPreferences.Instance;
                    string disableSmartCardManager = settings.CustomSettings["DisableSmartCardManager"];
                    // Only a case-insensitive match with "True" disables the smart card manager;
                    // any other text, or none, sets the flag to false.
                    bool disableSmartCardManagerFlag = !string.IsNullOrEmpty(disableSmartCardManager) && string.Equals(disableSmartCardManager, bool.TrueString, StringComparison.InvariantCultureIgnoreCase);

                    // The context's site is set up again before the registry and preference values
                    // below are written into UIContext.Site.
                    UIContext.InitSite();

                    try
                    {
                        // Registry.GetValue returns the default 0 when the value is absent but
                        // null when the key itself is missing; a null or non-integer value makes
                        // the cast throw, and the empty catch then leaves both encryption
                        // parameters unset.
                        int useEncryptiontValue = (int)Registry.GetValue(registryKey, "UseEncryption", 0);
                        // 1 sets ForceEncryption. 0 sets UseSecureMedia to "False" and any other
                        // number sets it to "True"; for example, 2 gives "True".
                        if (useEncryptiontValue == 1)
                        {
                            UIContext.Site.InitParams["ForceEncryption"] = bool.TrueString;
                        }
                        else
                        {
                            UIContext.Site.InitParams["UseSecureMedia"] = (useEncryptiontValue != 0).ToString();
                        }
                    }
                    catch { }
                    
                    //Spotlight specific - force link return address
                    try
                    {
                        // An absent value yields null and is skipped; the empty catch also covers
                        // a value that is not a string.
                        string addressResolution = (string)Registry.GetValue(registryKey, "ForcedAddressResolution", null);
                        if (!string.IsNullOrEmpty(addressResolution))
                        {
                            UIContext.Site.InitParams["ForcedAddressResolution"] = addressResolution.ToString();
                        }
                    }
                    catch { }
                    //Spotlight specific - minimum auto encoder - overrides webserver setting
                    try
                    {
                        // A registry value set here takes precedence: Site_InitializationCompleted
                        // fills MinimumAutoEncoder from system preferences only while it is still
                        // empty.
                        string minimumAutoEncoder = (string)Registry.GetValue(registryKey, "MinimumAutoEncoder", null);
                        if (!string.IsNullOrEmpty(minimumAutoEncoder))
                        {
                            UIContext.Site.MinimumAutoEncoder = minimumAutoEncoder;
                        }
                    }
                    catch { }

                    UIContext.Site.InitParams["EnableLiveStreamSharing"] = bool.TrueString;
                    UIContext.Site.InitParams["KeepAliveLongPoll"] = bool.TrueString;
                    // An unset setting becomes null through ?. and is still written to the indexer
                    // as null, not left out.
                    UIContext.Site.InitParams["NatTraversal_QuickResolveTimer"] = settings.NatTraversalSettings.QuickResolveTimer?.ToString();
                    UIContext.Site.InitParams["NatTraversal_EnableLog"] = settings.NatTraversalSettings.WebRtclog?.ToString();
                    UIContext.Site.InitParams["NatTraversal_Timeout"] = settings.NatTraversalSettings.WebRtcTimeout?.ToString();
                    UIContext.Site.InitParams["NatTraversal_WindowSize"] = settings.NatTraversalSettings.WebRtcWindowSize?.ToString();
                    UIContext.Site.InitParams["NatTraversal_DataToWaitBeforeAck"] = settings.NatTraversalSettings.WebRtcDataToWaitBeforeAck?.ToString();

                    UIContext.Site.InitParams["LoginInfoTimeout"] = settings.CustomSettings["LoginInfoTimeout"];

                    UIContext.Site.Credentials = networkCredential;

                    // Initialization starts here and its outcome arrives through Initialized or
                    // InitializationFailed, both routed to Site_InitializationCompleted, which
                    // tells them apart by IsInitialized.
                    UIContext.Site.Initialize(UIContext.AsyncExecutor,
                                              scheme,
                                              endpoint,
                                              CommandClientApplicationConstants.ClientAppID,
                                              CommandClientApplicationConstants.SIGNATURE);
                    UIContext.Site.DisableSmartCardManager = disableSmartCardManagerFlag;
                    UIContext.DebugMode = false;
                    UIContext.Site.Initialized += Site_InitializationCompleted;
                    UIContext.Site.InitializationFailed += Site_InitializationCompleted;
                });
        }

        /// <summary>
        /// On failure it marks the host unavailable on the login panel and stops. On success it
        /// copies custom preferences onto the site, applies timeouts, joystick and native settings
        /// and the client host name, initializes client data and app management, and only then
        /// subscribes to the topology and host events that InitSite and ClearLayoutAndContext
        /// remove.
        /// </summary>
        private void Site_InitializationCompleted(Site site)
        {
            if (!site.IsInitialized)
            {
                this.loginPanel.SetUnavailableHostState(true);
                return;
            }

            if (string.IsNullOrEmpty(UIContext.Site.MinimumAutoEncoder))
            {
                UIContext.Site.MinimumAutoEncoder = ZensaLix.Command.UI.ClientData.ClientObjects.SystemPreferences.Instance.CustomSettings["MinimumAutoEncoder"];
            }
            // Exact, case-sensitive matches: only "true" sets ForceHighOnFullscreen and
            // ForceMp4AudioTrack, and only "false" disables the version check; any other value
            // gives the opposite setting.
            UIContext.Site.ForceHighOnFullscreen = ZensaLix.Command.UI.ClientData.ClientObjects.SystemPreferences.Instance.CustomSettings["ForceHighOnFullscreen"] == "true";
            UIContext.Site.DisableVersionCheck = ZensaLix.Command.UI.ClientData.ClientObjects.SystemPreferences.Instance.CustomSettings["VersionCheck"] == "false";
            UIContext.Site.ForceMp4AudioTrack = ZensaLix.Command.UI.ClientData.ClientObjects.SystemPreferences.Instance.CustomSettings["ForceMp4AudioTrack"] == "true";

            int maxSmoothPlaybackSpeed;
            // Non-numeric text leaves the site's current MaxSmoothPlaybackSpeed unchanged.
            if (int.TryParse(ZensaLix.Command.UI.ClientData.ClientObjects.SystemPreferences.Instance.CustomSettings["MaxSmoothPlaybackSpeed"], out maxSmoothPlaybackSpeed))
            {
                UIContext.Site.MaxSmoothPlaybackSpeed = maxSmoothPlaybackSpeed;
            }

            // Each timeout is in seconds and is applied only when it parses and is at least 3;
            // otherwise the host keeps its current value. Example: "10" gives 10 seconds, while
            // "2" or "abc" changes nothing. The variable is reused for all three settings.
            int timeout = 0;
            if (int.TryParse(ZensaLix.Command.UI.ClientData.ClientObjects.SystemPreferences.Instance.CustomSettings["LoginTimeout"], out timeout) && timeout >= 3)
            {
                UIContext.Site.Host.LoginTimeout = TimeSpan.FromSeconds(timeout);
            }

            if (int.TryParse(ZensaLix.Command.UI.ClientData.ClientObjects.SystemPreferences.Instance.CustomSettings["ConnectionTestTimeout"], out timeout) && timeout >= 3)
            {
                UIContext.Site.Host.ConnectTimeout = TimeSpan.FromSeconds(timeout);
            }

            if (int.TryParse(ZensaLix.Command.UI.ClientData.ClientObjects.SystemPreferences.Instance.CustomSettings["LogoutTimeout"], out timeout) && timeout >= 3)
            {
                UIContext.Site.Host.DisconnectTimeout = TimeSpan.FromSeconds(timeout);
            }

            InitJoystickSettings(ZensaLix.Command.UI.ClientData.ClientObjects.SystemPreferences.Instance.JoystickSettings);
            InitNativeSettings(ZensaLix.Command.UI.ClientData.ClientObjects.SystemPreferences.Instance.NativeSettings);
            // Resolving "LocalHost" through DNS gives this machine's full host name, which is
            // logged and passed to the site.
            string hostName = Dns.GetHostEntry("LocalHost").HostName;
            Log.Info("Command Client full host name:" + hostName);
            UIContext.Site.ClientHostName = hostName;
            UIContext.ClientData.Initialize(UIContext.Site);
            // App handlers are attached only when the site has apps; ClearLayoutAndContext removes
            // them in every case, and removing a handler that was never added has no effect.
            if (UIContext.Site.Apps != null)
            {
                UIContext.AppUIManagement.Initialize(UIContext);
                UIContext.AppUIManagement.ClientAppLoaded += AppUIManagementClientAppLoadedEventHandler;
                UIContext.AppUIManagement.AppLoadingCompleted += new EventHandler<bool>(AppUIManagement_AppLoadingCompleted);
            }
            UIContext.Site.Topology.SynchStateChange += TopologySynchStateChangeEventHandler;
            UIContext.Site.Host.ProductInfoChanged += HostProductInfoChangedEventHandler;
            UIContext.Site.Host.StateChanged += HandleHostConnectedStatusChange;
        }

        /// <summary>
        /// A general app loading error shows one error dialog and nothing else. Otherwise each app
        /// is logged, and both an upgrade warning and an incompatibility warning can appear; the
        /// second counts only incompatible apps that are not already marked NeedsUpgrade. The
        /// layout is applied when someAppsLoaded is true.
        /// </summary>
        private void AppUIManagement_AppLoadingCompleted(object sender, bool someAppsLoaded)
        {
            Log.Info("Apps Loading completed.");
            if (UIContext.AppUIManagement?.IsInError ?? false)
            {
                OKCancelDialog warningDialog = new OKCancelDialog(Strings.Common_LabelStatus_Warning, Strings.Warning_CouldNotLoadApps,
                        OKCancelDialog.DialogType.OKOnly, OKCancelDialog.DialogStatusType.Warning)
                {
                    CanClose = true,
                    AcceptEscape = true,
                    Icon = new IconError()
                };
                UIContext.PanelMgr.ShowDialog(warningDialog);
            }
            else if (UIContext.AppUIManagement?.Apps != null && UIContext.AppUIManagement.Apps.Any())
            {
                foreach (var app in UIContext.AppUIManagement.Apps)
                {
                    Log.Info($"App {app.AppInfo.Name} - {app.AppInfo.Status} - Is Compatible:{app.IsClientCompatible}");
                }

                if (UIContext.AppUIManagement.Apps.Any(a => a.AppInfo.Status == ZensaLix.Command.Data.Apps.Management.AppStatus.NeedsUpgrade))
                {
                    OKCancelDialog warningDialog = new OKCancelDialog(Strings.Common_LabelStatus_Warning, Strings.Warning_SomeAppsRequireUpgrade,
                            OKCancelDialog.DialogType.OKOnly, OKCancelDialog.DialogStatusType.Warning)
                    {
                        CanClose = true,
                        AcceptEscape = true,
                        Icon = new IconWarning()
                    };
                    UIContext.PanelMgr.ShowDialog(warningDialog);
                }

                if (UIContext.AppUIManagement.Apps.Any(a => !a.IsClientCompatible && a.AppInfo.Status != ZensaLix.Command.Data.Apps.Management.AppStatus.NeedsUpgrade))
                {
                    OKCancelDialog warningDialog = new OKCancelDialog(Strings.Common_LabelStatus_Warning, Strings.Warning_SomeAppsNotCompatible,
                            OKCancelDialog.DialogType.OKOnly, OKCancelDialog.DialogStatusType.Warning)
                    {
                        CanClose = true,
                        AcceptEscape = true,
                        Icon = new IconWarning()
                    };
                    UIContext.PanelMgr.ShowDialog(warningDialog);
                }
            }
            Log.Info("All apps have been loaded.");

            if (someAppsLoaded)
            {
                SetupLayout();
                // Set after SetupLayout so StorageObjectsLoadedEventHandler skips its own layout
                // step in this session.
                layoutRestoredFromAppLoaded = true;
            }
        }

        /// <summary>
        /// Restores the saved layout only when the user's preference asks for it and loading of the
        /// layout data has ended, whether it loaded or hit an error; RestoreLayout receives the
        /// layout object in both cases.
        /// </summary>
        private void SetupLayout()
        {
            if (UIContext.ClientData.ClientPreferences.RestoreApplicationLayout &&
                (UIContext.ClientData.WpfClientAppLayout.Loaded || UIContext.ClientData.WpfClientAppLayout.LoadingError))
            {

                Log.Info("Proceed with restore layout.");
                UIContext.PanelMgr.RestoreLayout(UIContext.ClientData.WpfClientAppLayout);
            }
            else
            {
                Log.Info("Restore layout not required.");
            }
        }

        /// <summary>
        /// Joystick bindings are skipped when the site has no joystick manager.
        /// </summary>
        private void InitJoystickSettings(ZensaLix.Command.UI.ClientData.ClientObjects.JoystickSettings joystickSettings)
        {
            if (UIContext.Site.JoystickMgr != null)
            {
                UIContext.Site.JoystickMgr.Configuration = joystickSettings.GetBindings();
            }
        }

        /// <summary>
        /// Copies native playback preferences onto the local host. The three algorithm settings are
        /// optional and overwrite the local host only when they have a value; every other field is
        /// copied as it is.
        /// </summary>
        private void InitNativeSettings(ZensaLix.Command.UI.ClientData.ClientObjects.NativeSettings nativeSettings)
        {
            UIContext.Site.LocalHost.DisableDecode = nativeSettings.DisableDecode;
            UIContext.Site.LocalHost.StreamingOptimization = nativeSettings.StreamingOptimization;
            if (nativeSettings.RenderingFormat != null)
            {
                // The stored number is cast straight to the plugin enum, so preference values must
                // follow that enum's numbering.
                UIContext.Site.LocalHost.RenderingFormat = (PluginRenderingFormat)nativeSettings.RenderingFormat.Value;
            }
            if (nativeSettings.InterpolationAlg != null)
            {
                UIContext.Site.LocalHost.InterpolationMethod = (PluginInterpolationMethod)nativeSettings.InterpolationAlg.Value;
            }
            if (nativeSettings.DeInterlaceAlg != null)
            {
                UIContext.Site.LocalHost.DeinterlacingMethod = (PluginDeinterlacingMethod)nativeSettings.DeInterlaceAlg.Value;
            }
            UIContext.Site.LocalHost.HardwareAcceleration = nativeSettings.HardwareAcceleration;
            UIContext.Site.LocalHost.HardwareAccelerationLimited = nativeSettings.HardwareAccelerationLimited;
            UIContext.Site.LocalHost.UseHighAccuracyTimers = nativeSettings.PermitHighAccuracy;
            UIContext.Site.LocalHost.UseSystemTemp = nativeSettings.UseSystemTemp;
            UIContext.Site.LocalHost.H264DecSpeed = nativeSettings.H264DecSpeed;
            UIContext.Site.LocalHost.DecodingThreads = nativeSettings.DecodingThreads;
            UIContext.Site.LocalHost.GapDetectionInterval = nativeSettings.GapDetectionInterval;
            UIContext.Site.LocalHost.GapDetectionWarning = nativeSettings.GapDetectionWarning;
            UIContext.Site.LocalHost.DisableSmoothReversePlayback = nativeSettings.DisableSmoothRP;
            UIContext.Site.LocalHost.ReverseBufferSize = nativeSettings.MaxReverseBuffer;
            UIContext.Site.LocalHost.UseLocalCache = nativeSettings.UseLocalCache;
            UIContext.Site.LocalHost.RenderingOptimization = nativeSettings.RenderingOptimization;
            UIContext.Site.LocalHost.RenderingDecimation = nativeSettings.RenderingDecimation;
            UIContext.Site.LocalHost.RenderingThreshold = nativeSettings.RenderingThreshold;
            UIContext.Site.LocalHost.MaxGPULoad = nativeSettings.MaxGPULoad;
            UIContext.Site.LocalHost.UseMarchDewarping = nativeSettings.UseMarchDewarping;
        }

        /// <summary>
        /// Connected goes to the login panel while it is visible; when it is hidden, the host is
        /// told to reconnect using the ping interval. SiteInactive detaches this handler, shows a
        /// logout warning (no error) or a server restart warning (with an error) and stops the
        /// local host. All other states are forwarded to the login panel.
        /// </summary>
        private void HandleHostConnectedStatusChange(HostManager host, HostManager.HostState state, Exception error)
        {
            Log.Info("Host state: {0}", host.State.ToString());
            if (state == HostManager.HostState.Connected)
            {
                if (loginPanel.IsVisible)
                {
                    this.loginPanel.OnHostConnectionStateChanged(host, state, error as CommandAPIException);
                }
                else
                {
                    host.Reconnect(TimeSpan.FromSeconds(PING_INTERVAL_SEC));
                }
                return;
            }

            if (state == HostManager.HostState.SiteInactive)
            {
                if (UIContext.Site.Host != null)
                {
                    // Detached before the warning so later state changes from this host do not
                    // open further logout dialogs.
                    UIContext.Site.Host.StateChanged -= HandleHostConnectedStatusChange;
                }
                if (error == null)
                {
                    // Logout
                    DisplayAutoLogOutMessage(Strings.Application_UserLogoff_Warning_Title, Strings.Application_UserLogoff_Warning);
                }
                else
                {
                    // Host reporting restart
                    DisplayAutoLogOutMessage(Strings.Application_ServerRestart_Warning_Title, Strings.Application_ServerRestart_Warning);
                }
                // The ?. skips the stop when the site has no local host.
                UIContext.Site.LocalHost?.Stop();
                return;
            }

            this.loginPanel.OnHostConnectionStateChanged(host, state, error as CommandAPIException);
        }

        /// <summary>
        /// Does nothing before InitUI has attached the workspace. Otherwise it closes layout
        /// dialogs and every window except the main one, then shows a stop dialog that cannot be
        /// closed or escaped; closing it through its button shuts the application down.
        /// </summary>
        private void DisplayAutoLogOutMessage(string title, string message)
        {
            if (workspacePanel == null)
            {
                return;
            }
            this.applicationLayout.CloseAllDialogs();
            WindowCollection ownedWindows = Application.Current.Windows;
            for (int i = 0; i < ownedWindows.Count; i++)
            {
                Window ownedWindow = ownedWindows[i];
                if (!ownedWindow.Equals(Application.Current.MainWindow))
                {
                    ownedWindow.Close();
                }
            }
            var dialog = new OKCancelDialog(title, message,
                OKCancelDialog.DialogType.OKOnly, OKCancelDialog.DialogStatusType.Stop)
            {
                CanClose = false,
                AcceptEscape = false,
                Icon = new IconWarning()
            };
            dialog.Closed += OnAutoLogOutWarningDialogClosed;
            UIContext.PanelMgr.ShowDialog(dialog);
        }

        /// <summary>
        /// Unsubscribes from the dialog, registers a restart on exit, sets ShutdownMode to
        /// OnMainWindowClose and shuts the application down.
        /// </summary>
        private void OnAutoLogOutWarningDialogClosed(object sender, EventArgs e)
        {
            // Remove subscribed closed handler
            if (sender is BaseDialog)
            {
                (sender as BaseDialog).Closed -= OnAutoLogOutWarningDialogClosed;
            }
            // Shutting down spotlight
            Application.Current.Exit += ApplicationExitEventHandler;
            Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Starts the executable at the resource assembly's location, so an auto-logout ends with a
        /// new instance of the client.
        /// </summary>
        private void ApplicationExitEventHandler(object sender, ExitEventArgs e)
        {
            Process.Start(Application.ResourceAssembly.Location);
        }

        /// <summary>
        /// Only a Loaded client app status re-evaluates GPS support. When GPS is allowed, streaming
        /// is enabled, NodeAdded is hooked so devices added later are covered, and existing video
        /// grids get GPS info.
        /// </summary>
        private void AppUIManagementClientAppLoadedEventHandler(object sender, AppUIManagement.AppLoadedEventArgs e)
        {
            if (e.AppUIInfo.ClientStatus == ZensaLix.Command.UI.ViewModel.Apps.AppUIInfo.ClientAppStatus.Loaded)
            {
                UIContext.CanDisplayGPS = CanDisplayGPS();
                if (UIContext.CanDisplayGPS)
                {
                    SetSupportForGpsStreaming(true);
                    UIContext.Site.Topology.NodeAdded += TopologyNodeAddedEventHandler;
                    AllowPanelWithGPSMediaInfo();
                }
            }
        }

        /// <summary>
        /// Builds the session UI after login. The workspace is taken from the layout only while the
        /// field is null, that is at first login or after a completed logout. Each optional panel
        /// is either initialized and added or has its field set to null, based on the current
        /// session's access rights.
        /// </summary>
        private void InitUI()
        {
            Log.Info("Initializing default Panels...");
            UIContext.Version = GetClientVersion();
            if (workspacePanel == null)
            {
                workspacePanel = applicationLayout.Workspace;
                UIContext.ActionMgr = workspacePanel;
            }
            navigationPanel.Initialize(UIContext);
            UIContext.PanelMgr.Add(navigationPanel);
            UIContext.NavigationPanel = navigationPanel;
            // In Storage mode the storage objects load through the executor and the evidence panel
            // is added; in other modes the evidence panel field is cleared.
            if (UIContext.Site.Mode == SiteMode.Storage)
            {
                UIContext.AsyncExecutor.Execute(() => UIContext.Site.Storage.Manager.Load());

                evidencePanel.Initialize(UIContext);
                UIContext.EvidencePanel = evidencePanel;
                UIContext.PanelMgr.Add(evidencePanel);
            }
            else
            {
                evidencePanel = null;
            }
            applicationLayout.ctlDashboardGroup.AttachContext(UIContext);
            UIContext.DashboardGroup = applicationLayout.ctlDashboardGroup;

            // HealthPanel display: AccessRight.AdminSystemMonitor
            bool showHealthPanel = UIContext.IsValidSession() &&
                                   UIContext.Site.Host.AccessVerifier.CheckCurrentAccess(AccessRight.AdminSystemMonitor);
            // Video export display: AccessRight.BackupVideo OR AccessRight.VerifyBackupVideo OR AccessRight.VideoInfo
            bool showVideoExport = UIContext.IsValidSession() &&
                                   (UIContext.Site.Host.AccessVerifier.CheckCurrentAccess(AccessRight.BackupVideo) ||
                                    UIContext.Site.Host.AccessVerifier.CheckCurrentAccess(AccessRight.VerifyBackupVideo) ||
                                    UIContext.Site.Host.AccessVerifier.CheckCurrentAccess(AccessRight.VideoInfo));
            // AlarmsPanel display: AccessRight.AdminAlarmMgr
            bool showAlarms = UIContext.IsValidSession() &&
                              UIContext.Site.Host.AccessVerifier.CheckCurrentAccess(AccessRight.AdminAlarmMgr);

            // A panel denied by access rights is set to null instead of kept, so this session
            // holds no reference to it; ShowLoginAndInitContext creates fresh instances for the
            // next session.
            if (showHealthPanel)
            {
                healthPanel.Initialize(UIContext);
                UIContext.PanelMgr.Add(healthPanel);
            }
            else
            {
                healthPanel = null;
            }
            if (showAlarms)
            {
                alarmsPanel.Initialize(UIContext);
                UIContext.PanelMgr.Add(alarmsPanel);
                // The alarm popup manager exists only when alarms are allowed; the close path
                // reaches it through ?. because it can be null.
                UIContext.AlarmPopupManager = new AlarmPopupManager(UIContext);
            }
            else
            {
                alarmsPanel = null;
                UIContext.AlarmPopupManager = null;
            }
            if (showVideoExport)
            {
                exportPanel.Initialize(UIContext);
                UIContext.PanelMgr.Add(exportPanel);
            }
            else
            {
                exportPanel = null;
            }

            mainMenuToolbar.Initialize(UIContext);
            // The cast requires the MainMenuButtonMargin application resource to hold a Thickness.
            mainMenuToolbar.Margin = (Thickness)Application.Current.Resources["MainMenuButtonMargin"];
            mainMenuToolbar.SaveLogs += mainMenuToolbar_SaveLogs;
            UIContext.PanelMgr.Add(mainMenuToolbar);

            mainToolbar.Initialize(UIContext);
            mainToolbar.SetValue(Grid.ColumnProperty, 1);
            // Logout is requested through the main menu toolbar's LogOut event and ends in Close
            // with default arguments.
            mainMenuToolbar.LogOut += mainToolbar_LogOut;
            UIContext.PanelMgr.Add(mainToolbar);

            UIContext.ForceGPS = false;

            // A new debug helper is created for each session and attached to the main toolbar.
            devResourceHelper = new DebugResourceHelper(UIContext);
            devResourceHelper.Initialize(mainToolbar);
        }

        /// <summary>
        /// Chooses the title in this order: Storage mode gives "Enterprise", then a server-supplied
        /// SpecificDisplayModelType, then a fixed name for each listed model, and finally the
        /// ProductName property. Example: a Flex host without a specific display type gets "Media
        /// Archiver"; an unlisted model gets ProductName, or null when that property is missing.
        /// </summary>
        private string GetApplicationTitle()
        {
            HostManager.HostModelType modelType = UIContext.Site.Host.ProductInfo.ModelType;
            var dictionary = UIContext.Site.Host.ProductInfo.CustomProperties;
            string productName;
            string specificModelType = null;
            dictionary.TryGetValue("ProductName", out productName);
            UIContext.Site.Host.ProductInfo.CustomProperties.TryGetValue("SpecificDisplayModelType", out specificModelType);
            // this switch is so Client does not need to know the modelType from the server.
            string title;
            if (UIContext.Site.Mode == SiteMode.Storage)
            {
                title = "Enterprise";
            }
            else if (specificModelType != null)
            {
                title = specificModelType;
            }
            else
            {
                switch (modelType)
                {
                    case HostManager.HostModelType.Hybrid_7532:
                        title = "7532 Hybrid NVR";
                        break;
                    case HostManager.HostModelType.Hybrid_8000:
                        title = "8000 Hybrid NVR";
                        break;
                    case HostManager.HostModelType.Edge:
                        title = "Edge";
                        break;
                    case HostManager.HostModelType.Simulator:
                        title = "Simulator";
                        break;
                    case HostManager.HostModelType.Flex:
                        title = "Media Archiver";
                        break;
                    default:
                        title = productName;
                        break;
                }
            }
            return title;
        }

        /// <summary>
        /// Follows GetApplicationTitle but has no SpecificDisplayModelType step and no Edge case,
        /// so an Edge host, like any unlisted model, keeps the ProductName property value.
        /// </summary>
        private string GetProductName()
        {
            HostManager.HostModelType modelType = UIContext.Site.Host.ProductInfo.ModelType;
            var dictionary = UIContext.Site.Host.ProductInfo.CustomProperties;
            string name;
            dictionary.TryGetValue("ProductName", out name);
            if (UIContext.Site.Mode == SiteMode.Storage)
            {
                name = "Command Enterprise Server";
            }
            else
            {
                switch (modelType)
                {
                    case HostManager.HostModelType.Hybrid_7532:
                        name = "7532 Hybrid NVR";
                        break;
                    case HostManager.HostModelType.Hybrid_8000:
                        name = "8000 Hybrid NVR";
                        break;
                    case HostManager.HostModelType.Simulator:
                        name = "Simulator";
                        break;
                    case HostManager.HostModelType.Flex:
                        name = "Media Archiver";
                        break;
                }
            }
            return name;
        }

        /// <summary>
        /// Parses the executing assembly's full name and returns its four-part version as text.
        /// </summary>
        private string GetClientVersion()
        {
            AssemblyName assemblyName = new AssemblyName(Assembly.GetExecutingAssembly().FullName);
            return assemblyName.Version.ToString();
        }

        private void mainToolbar_LogOut(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Starts a logout or close. Each of the workspace and the dashboard is subscribed through
        /// its Changed event and asked to close its panels, with prompting requested only when
        /// interactiveCloseAll is set and a session exists. A group that cannot close at once
        /// counts as one pending prompt, and its Changed callback finishes the work later.
        /// </summary>
        public void Close(bool forceCloseWorkspace = false, bool forceCloseDashboard = false, bool forceStopExport = false, bool interactiveCloseAll = false, Action closeCompleted = null)
        {
            this.closeCompleted = closeCompleted;
            if (workspacePanel != null)
            {
                workspacePanel.Changed += ApplicationClose_AllPanelsClosed;
                // On true the handler is removed and nothing is counted; on false the handler
                // stays subscribed and one pending prompt is counted.
                if (!workspacePanel.CloseAllPanelsPrompt((UIContext.Site.Host?.CurrentSessionId != null) & interactiveCloseAll, true))
                {
                    Log.Debug("tryCloseworkspacePanel added ...");
                    numberClosePromptDialogs++;
                }
                else
                {
                    workspacePanel.Changed -= ApplicationClose_AllPanelsClosed;
                }
            }
            if (UIContext.DashboardGroup != null)
            {
                UIContext.DashboardGroup.Changed += ApplicationClose_AllPanelsClosed;
                // The second argument is true only when no workspace prompt is already pending.
                if (!(UIContext.DashboardGroup.TryCloseAllPanelsPrompt((UIContext.Site.Host?.CurrentSessionId != null) & interactiveCloseAll, (numberClosePromptDialogs < 1) ? true : false)))
                {
                    Log.Debug("tryCloseDashboard added ...");
                    numberClosePromptDialogs++;
                }
            }

            // With nothing pending, closeCompleted runs right away and no logout is started here.
            if (numberClosePromptDialogs < 1) //We are not logged in yet
            {
                Log.Info("Closing application : not logged in ...");
                if (closeCompleted != null)
                {
                    closeCompleted.Invoke();
                }
            }
        }

        /// <summary>
        /// Receives each group's answer. The handler unsubscribes from its sender; a true flag
        /// consumes one pending prompt, and a false flag cancels the whole close by zeroing the
        /// count, unsubscribing both groups and closing dialogs. Example: two pending, answers true
        /// then true give 1, then 0 and a logout; true then false cancels.
        /// </summary>
        private void ApplicationClose_AllPanelsClosed(object sender, bool flag)
        {
            if (sender is DashboardPaneGroup)
            {
                if (UIContext.DashboardGroup != null)
                {
                    UIContext.DashboardGroup.Changed -= ApplicationClose_AllPanelsClosed;
                }
            }
            if (sender is WorkspacePanel)
            {
                if (workspacePanel != null)
                {
                    workspacePanel.Changed -= ApplicationClose_AllPanelsClosed;
                }
            }
            if (flag)
            {
                numberClosePromptDialogs--;
            }
            if (!flag)
            {
                Log.Debug("Exit: INTERRUPTED ... ");
                numberClosePromptDialogs = 0;
                if (workspacePanel != null)
                {
                    workspacePanel.Changed -= ApplicationClose_AllPanelsClosed;
                }
                if (UIContext.DashboardGroup != null)
                {
                    UIContext.DashboardGroup.Changed -= ApplicationClose_AllPanelsClosed;
                }
                this.applicationLayout.CloseAllDialogs();
            }
            else if (numberClosePromptDialogs > 0)
            {
                Log.Debug("Exit: still " + numberClosePromptDialogs + " dialogs to confirm ... ");
            }
            else
            {
                if (UIContext.DashboardGroup != null)
                {
                    UIContext.DashboardGroup.Changed -= ApplicationClose_AllPanelsClosed;                 
                }
                // Runs only once the last pending prompt is confirmed: the layout is saved before
                // panels are closed, so it still reflects the open panels.
                UIContext.SaveLayoutAtLogout();
                if (workspacePanel != null)
                {
                    workspacePanel.Changed -= ApplicationClose_AllPanelsClosed;
                    workspacePanel.CloseAllPanels();
                }
                UIContext?.AlarmPopupManager?.CloseMonitor();
                foreach (Window appWindow in Application.Current.Windows)
                {
                    // Windows are matched by the text of their Tag, and those tagged
                    // "KeyboardFullscreenWindow" are closed.
                    if (appWindow?.Tag?.ToString() == "KeyboardFullscreenWindow")
                    {
                        (appWindow as Window).Close();
                    }
                }
                // LogoutCompleted runs when the context finishes its save and logout.
                UIContext.SaveAndLogout(LogoutCompleted);
                numberClosePromptDialogs = 0;
                // Clearing the field lets the next InitUI take the workspace from the layout
                // again.
                workspacePanel = null;
            }
        }

        /// <summary>
        /// Tears down the session first. A caller's completion then runs once and is cleared;
        /// without one, the log history is cleared and a new login panel is built for the next
        /// session.
        /// </summary>
        private void LogoutCompleted()
        {
            ClearLayoutAndContext();
            if (closeCompleted != null)
            {
                closeCompleted.Invoke();
                // Cleared so a later logout without a completion returns to the login panel.
                closeCompleted = null;
            }
            else
            {
                ZensaLix.Command.Log.ClearLogHistory();
                this.ShowLoginAndInitContext();
            }
        }

        /// <summary>
        /// Undoes a session: removes the site, host, topology, storage and app-management handlers,
        /// disposes the navigation, evidence, toolbar and login panels still held, removes panels
        /// from the layout, resets the layout flag and resets the context.
        /// </summary>
        private void ClearLayoutAndContext()
        {
            if (UIContext.Site != null && UIContext.Site.Host != null)
            {
                UIContext.Site.Topology.SynchStateChange -= TopologySynchStateChangeEventHandler;
                UIContext.Site.Host.ProductInfoChanged -= HostProductInfoChangedEventHandler;
                UIContext.Site.Host.StateChanged -= HandleHostConnectedStatusChange;
            }
            if (UIContext?.Site?.Storage?.Manager != null)
            {
                UIContext.Site.Storage.Manager.ObjectsLoaded -= StorageObjectsLoadedEventHandler;
            }
            UIContext.AppUIManagement.ClientAppLoaded -= AppUIManagementClientAppLoadedEventHandler;
            UIContext.AppUIManagement.AppLoadingCompleted -= AppUIManagement_AppLoadingCompleted;
            if (navigationPanel != null)
            {
                (navigationPanel as ZensaLix.Command.UI.MasterPanelBase).Dispose();
                navigationPanel = null;
            }
            if (evidencePanel != null)
            {
                (evidencePanel as ZensaLix.Command.UI.MasterPanelBase).Dispose();
                evidencePanel = null;
            }
            if (mainMenuToolbar != null)
            {
                (mainMenuToolbar as ZensaLix.Command.UI.MasterPanelBase).Dispose();
                mainMenuToolbar = null;
            }
            if (mainToolbar != null)
            {
                (mainToolbar as ZensaLix.Command.UI.MasterPanelBase).Dispose();
                mainToolbar = null;
            }
            if (loginPanel != null)
            {
                (loginPanel as ZensaLix.Command.UI.MasterPanelBase).Dispose();
                loginPanel = null;
            }
            if (devResourceHelper != null)
            {
                devResourceHelper = null;
            }
            // The layout detaches its own events and removes its panels before the context is
            // reset.
            applicationLayout.DetachEventsAndRemovePanels();
            layoutRestoredFromAppLoaded = false;
            UIContext.Reset();
        }

        /// <summary>
        /// Shows the spinner through ExecuteSynchronous, writes the logs on a separate task, and
        /// then closes the stream and hides the spinner through the executor.
        /// </summary>
        private void mainMenuToolbar_SaveLogs(System.IO.Stream stream, string filename, bool saveAll)
        {
            UIContext.AsyncExecutor.ExecuteSynchronous(() =>
            {
                applicationLayout.RefreshLayoutBusySpinner(true);
            });
            Task.Factory.StartNew(() =>
            {
                try
                {
                    bool saveLogResult = Log.SaveToFile(filename, stream, saveAll);
                    Log.Info(saveLogResult ? "Success saving logs" : "Failed saving logs");
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error trying to save Log file: {0}", ex.Message);
                }
                finally
                {
                    UIContext.AsyncExecutor.Execute(() =>
                    {
                        // Runs from the finally block, so the stream is closed and the spinner
                        // hidden whether saving succeeded, failed or threw.
                        stream.Close();
                        applicationLayout.RefreshLayoutBusySpinner(false);
                    });
                }
            });
        }

        private bool ValidateServerCertficate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Only a certificate that this machine trusts and that names the server is accepted,
            // so a self-signed server certificate has to be installed as trusted.
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
