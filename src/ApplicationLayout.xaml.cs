/*
 * Hosts the main screen layout and acts as the top-level panel manager: a login holder, navigation
 * and dashboard pane groups in the main docking, a workspace docking, a toolbar area, a dialog
 * target and a busy spinner. An added panel either goes to the delegated manager registered for
 * its panel type, starting with the workspace in Initialize, or is placed here by type, and add
 * and remove events from delegates are raised again as this manager's own. Saving, restoring and
 * resetting the layout each wait for a workspace prompt that answers through its Changed event.
 * Only then are the docking layouts written to strings or read back, with handlers rebuilding,
 * moving or discarding panes. Host and licensing events raise warning dialogs at most once per
 * session, until logout clears the flags. Initialize must run before the other members, and
 * DetachEventsAndRemovePanels removes the panels and most of the subscriptions.
 */
using ZensaLix.Command;
using ZensaLix.Command.App.Services;
using ZensaLix.Command.Common.Util;
using ZensaLix.Command.Data.Host;
using ZensaLix.Command.Data.Licensing;
using ZensaLix.Command.Data.Topology;
using ZensaLix.Command.Data.Users.Profile;
using ZensaLix.Command.UI;
using ZensaLix.Command.UI.Apps.Common.ControlExtensions;
using ZensaLix.Command.UI.Art.Components;
using ZensaLix.Command.UI.Assets.Icons;
using ZensaLix.Command.UI.ClientData;
using ZensaLix.Command.UI.Controls;
using ZensaLix.Command.UI.Dialogs;
using ZensaLix.Command.UI.Dialogs.Controls;
using ZensaLix.Command.UI.Keyboards;
using ZensaLix.Command.UI.Localization;
using ZensaLix.Command.UI.Panels;
using ZensaLix.Command.UI.Theme.Controls;
using ZensaLix.Command.UI.Theme.Icons;
using ZensaLix.Command.UI.Theme.Logos;
using ZensaLix.Command.UI.Toolbars;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Docking;
using Telerik.Windows.DragDrop;

namespace Spotlight.Wpf
{
    /// <summary>
    /// ApplicationLayout.xaml 的互動邏輯
    /// </summary>
    public partial class ApplicationLayout :  UserControl, IPanelManager
    {
        /// <summary>
        /// Set only by Initialize; most members use it without a null check, so they need
        /// Initialize to have run first.
        /// </summary>
        private UIContext uiContext;

        /// <summary>
        /// Panes made for navigation panels, kept so that the layout reset can put any detached one
        /// back into the navigation group and so that detaching can drop them.
        /// </summary>
        private readonly List<ApplicationRadPane> navigationPanes = new List<ApplicationRadPane>();

        /// <summary>
        /// Maps a panel type to the manager that owns panels of that type, with one manager per
        /// type. Add, both Remove overloads, CloseDuplicateTabs and ResetLayoutAck route through
        /// it, and the Panels getter reads its values.
        /// </summary>
        private Dictionary<MasterPanelType, IPanelManager> delegatedPanelManagers = new Dictionary<MasterPanelType, IPanelManager>();

        /// <summary>
        /// Panel to the pane CreateRadPane built for it; detaching looks up navigation panes here.
        /// </summary>
        private Dictionary<IMasterPanel, RadPane> radPanes = new Dictionary<IMasterPanel, RadPane>();

        /// <summary>
        /// Panels placed directly by Add (not delegated), walked on detach to unhook their request
        /// handlers.
        /// </summary>
        private HashSet<IMasterPanel> panels = new HashSet<IMasterPanel>();

        /// <summary>
        /// Unknown suppresses the host brand-logo request in HostOnStateChanged; refreshed by
        /// ManageProductInfoChanged.
        /// </summary>
        private HostManager.HostModelType hostModelType;

        /// <summary>
        /// Blocks further license warnings. Set at once for a Legacy status, and for other warnings
        /// only when the queued dialog actually runs.
        /// </summary>
        private bool nagScreenShown = false;

        /// <summary>
        /// Set when a license dialog is queued on the dispatcher, so a second status change before
        /// it shows cannot queue another.
        /// </summary>
        private bool nagScreenPending = false;

        /// <summary>
        /// Database-size warning is shown once per session; ResetInitialization clears it on
        /// logout.
        /// </summary>
        private bool cesDatabaseNagScreenShown = false;

        /// <summary>
        /// Time-sync warning is shown once per session; ResetInitialization clears it on logout.
        /// </summary>
        private bool cesTimeSyncNagScreenShown = false;

        /// <summary>
        /// Makes Initialize run once; ResetInitialization clears it so the next session initializes
        /// again.
        /// </summary>
        private bool isInitialized = false;

        /// <summary>
        /// Path appended to the host's https endpoint to form the brand logo URI.
        /// </summary>
        private const string BrandLogoImage = "/logo.png";

        private const string LanguagePreferenceFielName = "LanguagePreference";

        private const string LocalPreferenceDirectory = "CommandPreference";

        /// <summary>
        /// Semicolon-separated class names that FixLayoutFile rewrites to the base group class
        /// name.
        /// </summary>
        private const string ExtendedRadPaneGroupClassNames = "RadPaneGroupExtended;DashboardPaneGroup;WorkspacePanel";

        private const string RadPaneGroupClassName = "RadPaneGroup";

        private static Log LogFile = Log.GetThisLog();

        /// <summary>
        /// Passed to the workspace restore prompt and cleared after the first prompt answers, so
        /// only the first restore of a session sees true.
        /// </summary>
        private bool firstOpen = true;

        /// <summary>
        /// Watchdog for the busy spinner, created on first use by RefreshLayoutBusySpinner.
        /// </summary>
        private System.Timers.Timer timer;
        /// <summary>
        /// Multiplied by 1000 for the timer interval: 60 × 1000 = 60000 ms.
        /// </summary>
        private const int TIMER_SEC = 60; //60 sec
        /// <summary>
        /// Count of busy requests still awaiting their matching false call; never left below zero.
        /// </summary>
        private int spinnerBusyCounter = 0;

        /// <summary>
        /// Serialization tag to pane, for workspace panes that an app claimed through PanelRestored
        /// during a load. The restore acknowledgement detaches every pane listed here once loading
        /// is done.
        /// </summary>
        private readonly Dictionary<string, RadPane> appRestoredPanels = new Dictionary<string, RadPane>();

        public ApplicationLayout()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds a new list on each read. For every delegate it adds the delegate itself when it
        /// is also a panel, then that delegate's panels, then the navigation panel, then the
        /// toolbar-area children that are panels. Panels held only in the local set, such as the
        /// login panel, are not read here.
        /// </summary>
        IEnumerable<IMasterPanel> IPanelManager.Panels
        {
            get
            {
                var panels = new List<IMasterPanel>();
                foreach (var panelManager in delegatedPanelManagers.Values)
                {
                    if (panelManager is IMasterPanel)
                    {
                        panels.Add((IMasterPanel)panelManager);
                    }

                    panels.AddRange(panelManager.Panels);
                }

                // Dereferences uiContext, so reading Panels before Initialize throws.
                panels.Add(uiContext.NavigationPanel);
                foreach (var item in ctlToolbarArea.Children)
                {
                    if (item is IMasterPanel)
                    {
                        panels.Add((IMasterPanel)item);
                    }
                }

                return panels;
            }
        }

        /// <summary>
        /// Raised for panels placed here and raised again for panels added through a delegate,
        /// always with this object as the manager.
        /// </summary>
        public event PanelManagerUpdateHandler PanelAdded;

        public event PanelManagerUpdateHandler PanelRemoved;

        /// <summary>
        /// Raised while the workspace layout loads, for each serialization tag the workspace itself
        /// cannot parse; handlers set Managed to keep the pane.
        /// </summary>
        public event PanelManagerRestoredHandler PanelRestored;

        public event PanelsManagerUpdateHandler PanelsRemoved;

        /// <summary>
        /// Wires this layout to a session context. It sets up the workspace, drop handling,
        /// branding, the workspace delegate and the host and licensing subscriptions, and ends by
        /// setting AddNewItem's visibility.
        /// </summary>
        public void Initialize(UIContext context)
        {
            if (isInitialized)
            {
                return;
            }

            uiContext = context;
            // Any missing link in the chain leaves the model type Unknown, which later suppresses
            // the brand logo request.
            hostModelType = uiContext?.Site?.Host?.ProductInfo?.ModelType ?? HostManager.HostModelType.Unknown;
            if (uiContext?.Site?.Host != null)
            {
                // Removing before adding keeps a single subscription when Initialize runs again
                // after ResetInitialization.
                uiContext.Site.Host.StateChanged -= HostOnStateChanged;
                uiContext.Site.Host.StateChanged += HostOnStateChanged;
            }

            Workspace.Initialize(context);
            // One-shot: Workspace_Loaded unsubscribes itself.
            Workspace.Loaded += Workspace_Loaded;
            DragDropManager.AddDragOverHandler(dropGrid, OnDropGridDragOver);
            // The trailing true makes the drop handler run even when an inner element already
            // marked the event handled; OnDropGridDrop then checks its own handled flag.
            DragDropManager.AddDropHandler(dropGrid, OnDropGridDrop, true);

            // With no brand yet, waits for the first AppBrandInfo notification; otherwise applies
            // the current brand at once.
            if (uiContext.ResourceBrandInfo == null)
            {
                context.AppBrandInfo += UiContextAppBrandInfoUpdatedEventHandler;
            }
            else
            {
                UpdateAppBrand(uiContext.ResourceBrandInfo);
            }

            // The workspace is registered as the Workspace delegate only once. The entry survives
            // re-initialization until DetachEventsAndRemovePanels clears the dictionary.
            if (!delegatedPanelManagers.ContainsKey(MasterPanelType.Workspace))
            {
                IPanelManager workspaceManager = Workspace;
                delegatedPanelManagers.Add(MasterPanelType.Workspace, workspaceManager);
                if (workspaceManager != null)
                {
                    workspaceManager.PanelAdded += DelegatedPanel_PanelAdded;
                    workspaceManager.PanelRemoved += DelegatedPanel_PanelRemoved;
                    workspaceManager.PanelsRemoved += DelegatedPanel_PanelsRemoved;
                }
            }

            LanguageHelper.AddLanguageChangedHandler(LanguageChangedEventHandler);

            if (uiContext.DebugMode)
            {
                ctlDebugStatusToolbar.Initialize(uiContext);
                ctlDebugStatusToolbar.Visibility = Visibility.Visible;
                // The bottom margin of 15 leaves room below the normal layout for the debug
                // toolbar made visible just above.
                ctlNormal.Margin = new Thickness(0, 0, 0, 15);
            }

            uiContext.Site.Licensing.PropertyChanged += Licensing_PropertyChanged;
            if (uiContext.Site.AppLicensing != null)
            {
                uiContext.Site.AppLicensing.PropertyChanged += AppLicensing_PropertyChanged;
            }

            uiContext.Site.Host.DatabaseSizeWarning += Host_DatabaseSizeWarning;
            uiContext.Site.Host.TimeSynchWarning += Host_TimeSynchWarning;
            uiContext.Site.Host.StateChanged += Host_StateChanged;

            AddNewItem.Initialize(uiContext);
            // AddNewItem shows only while no workspace pane has content; for example, a workspace
            // holding one empty placeholder pane still shows it. The same test runs after every
            // delegated add or remove and after docking state changes.
            AddNewItem.Visibility = Workspace.Items.Cast<RadPane>().Any((RadPane y) => y != null && y.Content != null) ? Visibility.Collapsed : Visibility.Visible;
            isInitialized = true;
        }

        private void HostOnStateChanged(HostManager hostManager, HostManager.HostState state, CommandAPIException error)
        {
            if (state == HostManager.HostState.LoggedIn)
            {
                if (hostManager.State != HostManager.HostState.Disconnected && hostModelType != HostManager.HostModelType.Unknown)
                {
                    var brandInfo = new ResourceDictionary();
                    string logoUri = UriHelper.GenerateUriString(UriHelper.Protocol.Https, hostManager.EndPoint.Host, hostManager.EndPoint.Port, BrandLogoImage, null, null);
                    brandInfo.Add(UIContext.BRAND_INFO_LOGO_URI, new Uri(logoUri, UriKind.Absolute));
                    uiContext.SetResourceBrand(brandInfo);
                }
            }
            else if (state == HostManager.HostState.Disconnected)
            {
                spinnerBusyCounter = 0;
            }
        }

        /// <summary>
        /// One-shot: it unsubscribes first, then sets a localized tooltip on the first drop-down
        /// button found inside the workspace, if any.
        /// </summary>
        private void Workspace_Loaded(object sender, RoutedEventArgs e)
        {
            Workspace.Loaded -= Workspace_Loaded;
            object child = Workspace.FindChildByType<RadDropDownButton>();
            if (child != null)
            {
                (child as RadDropDownButton).ToolTip = LanguageHelper.GetString(Strings.WorkspaceTabControl_ToolTip_ViewOpenTabs);
            }
        }

        /// <summary>
        /// Both LoggingOut and LoggedOut clear the session flags, so the next login re-initializes
        /// and can show the warnings again.
        /// </summary>
        private void Host_StateChanged(HostManager host, HostManager.HostState state, CommandAPIException error)
        {
            if (state == HostManager.HostState.LoggedOut || state == HostManager.HostState.LoggingOut)
            {
                ResetInitialization();
            }
        }

        /// <summary>
        /// Clears flags only; it removes no subscriptions and no panels.
        /// </summary>
        internal void ResetInitialization()
        {
            nagScreenShown = false;
            cesDatabaseNagScreenShown = false;
            cesTimeSyncNagScreenShown = false;
            nagScreenPending = false;
            isInitialized = false;
            firstOpen = true;
        }

        private void Host_DatabaseSizeWarning(long inUse)
        {
            DisplayCESDatabaseNagScreenWarning(inUse);
        }

        private void Host_TimeSynchWarning()
        {
            DisplayCESTimeSyncNagScreenWarning();
        }

        /// <summary>
        /// Re-applies the workspace drop-down tooltip when the language changes, since the one set
        /// at load time keeps the old text.
        /// </summary>
        private void LanguageChangedEventHandler(object sender, PropertyChangedEventArgs args)
        {
            object child = Workspace.FindChildByType<RadDropDownButton>();
            if (child != null)
            {
                ToolTipService.SetToolTip((child as RadDropDownButton), Strings.WorkspaceTabControl_ToolTip_ViewOpenTabs);
            }
        }

        public void ManageProductInfoChanged(HostManager host, HostManager.HostProductInfo productInfo)
        {
            hostModelType = productInfo.ModelType;
        }

        /// <summary>
        /// One-shot: it unsubscribes before applying, so only the first brand notification is
        /// handled through this path.
        /// </summary>
        private void UiContextAppBrandInfoUpdatedEventHandler(ResourceDictionary resourceBrandInfo)
        {
            uiContext.AppBrandInfo -= UiContextAppBrandInfoUpdatedEventHandler;
            UpdateAppBrand(resourceBrandInfo);
        }

        /// <summary>
        /// Raises the event again with this layout as the manager, then recomputes AddNewItem
        /// because the workspace contents may have changed.
        /// </summary>
        private void DelegatedPanel_PanelRemoved(IPanelManager panelManager, IMasterPanel panel)
        {
            if (PanelRemoved != null)
            {
                PanelRemoved(this, panel);
            }

            AddNewItem.Visibility = Workspace.Items.Cast<RadPane>().Any((RadPane y) => y != null && y.Content != null) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void DelegatedPanel_PanelsRemoved(IPanelManager panelManager, IEnumerable<IMasterPanel> panels)
        {
            if (PanelsRemoved != null)
            {
                PanelsRemoved(this, panels);
            }

            AddNewItem.Visibility = Workspace.Items.Cast<RadPane>().Any((RadPane y) => y != null && y.Content != null) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void DelegatedPanel_PanelAdded(IPanelManager panelManager, IMasterPanel panel)
        {
            if (PanelAdded != null)
            {
                PanelAdded(this, panel);
            }

            AddNewItem.Visibility = Workspace.Items.Cast<RadPane>().Any((RadPane y) => y != null && y.Content != null) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Marks the icon shown in a drop-down entry as being in a menu, either when the content is
        /// an Icon or when it is an AppIcon wrapping an Icon; any other content is left as is. The
        /// sender is assumed to be a UserControl.
        /// </summary>
        private void DropDownIcon_Loaded(object sender, RoutedEventArgs e)
        {
            UserControl uc = sender as UserControl;
            
            if (uc.Content != null)
            {
                if (uc.Content is Icon)
                {
                    (uc.Content as Icon).IsInMenu = true;
                }
                else if (uc.Content is AppIcon)
                {
                    AppIcon appicon = uc.Content as AppIcon;
                    if (appicon.Content is Icon)
                    {
                        (appicon.Content as Icon).IsInMenu = true;
                    }
                }
            }
        }

        /// <summary>
        /// Brings the navigation group forward by selecting and focusing its first unpinned pane.
        /// </summary>
        private void Navigation_RequestShow(IMasterPanel panel, PanelRequestHandlerArgs args)
        {
            BringUnPinnedPaneGroup(ctlNavigationGroup);
        }

        private void Dashboard_RequestShow(IMasterPanel panel, PanelRequestHandlerArgs args)
        {
            BringUnPinnedPaneGroup(ctlDashboardGroup);
        }

        /// <summary>
        /// Clearing the logo lets UpdateAppBrand set it again, since it only fills an empty logo.
        /// </summary>
        private void Login_RequestShow(IMasterPanel panel, PanelRequestHandlerArgs args)
        {
            ctlLoginPageHolder.Visibility = Visibility.Visible;
            AppLogo.Content = null;
            ctlNormal.Visibility = Visibility.Collapsed;
        }

        private void Login_RequestHide(IMasterPanel panel, PanelRequestHandlerArgs args)
        {
            ctlNormal.Visibility = Visibility.Visible;
            ctlLoginPageHolder.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Closed panes whose content is a panel are passed to Remove, which acts only on types
        /// that have a delegate.
        /// </summary>
        private void ctlMainDocking_Close(object sender, StateChangeEventArgs e)
        {
            foreach (RadPane pane in e.Panes)
            {
                if (pane.Content is IMasterPanel)
                {
                    Remove(pane.Content as IMasterPanel);
                }
            }
        }

        /// <summary>
        /// Only NagScreenStatus changes trigger a warning; other licensing property changes are
        /// ignored.
        /// </summary>
        private void Licensing_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NagScreenStatus")
            {
                var licensing = uiContext.Site.Licensing;
                DisplayLicenseNagScreenWarning(licensing.NagScreenLicenseName, licensing.NagScreenStatus, licensing.NagScreenDaysRemaining);
            }
        }

        private void AppLicensing_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NagScreenStatus")
            {
                var appLicensing = uiContext.Site.AppLicensing;
                DisplayLicenseNagScreenWarning(appLicensing.NagScreenLicenseName, appLicensing.NagScreenStatus, appLicensing.NagScreenDaysRemaining);
            }
        }

        /// <summary>
        /// Scans the dragged topology items, and the first qualifying item decides. For example,
        /// with [switch-source item, device channel], the first is skipped by continue and the
        /// second sets canOpen. A map item sets isMap, which allows the drop without any access
        /// check. Items of other entity kinds are passed over.
        /// </summary>
        private void OnDropGridDragOver(object sender, Telerik.Windows.DragDrop.DragEventArgs e)
        {
            var payload = DragDropPayloadManager.GetDataFromObject(e.Data, "DragData") as ObservableCollection<ITopologyEntityUI>;
            VideoSphereDragCue dragCue = DragDropHelper.CurrentDragCue;
            if (dragCue != null)
            {
                bool canOpen = false;
                bool isMap = false;
                if (payload != null)
                {
                    foreach (ITopologyEntityUI item in payload)
                    {
                        TopologyEntity entity = item.BaseObject;
                        if (entity is LogicalEntity || entity is DeviceChannel || entity is AlarmSource)
                        {
                            var logicalEntity = entity as LogicalEntity;
                            if (logicalEntity != null)
                            {
                                if (logicalEntity.Item is LogicalSwitchSourceItem || logicalEntity.Item is LogicalTalkChannelItem)
                                {
                                    continue;
                                }

                                if (logicalEntity.Item is LogicalMapItem)
                                {
                                    isMap = true;
                                    break;
                                }
                            }

                            canOpen = true;
                            break;
                        }
                    }
                }

                // Besides a qualifying item, a drop needs a valid session and either the
                // live-video or the recorded-video right.
                bool hasAccess = canOpen
                    && uiContext.IsValidSession()
                    && (uiContext.Site.Host.AccessVerifier.CheckCurrentAccess(new AccessRight[] { AccessRight.LiveVideo })
                        || uiContext.Site.Host.AccessVerifier.CheckCurrentAccess(new AccessRight[] { AccessRight.RecordedVideo }));

                if (hasAccess || isMap)
                {
                    dragCue.SetDragTooltipText(Strings.WorkspacePanel_ToolTip_DropTo + " " + Strings.WorkspacePanel_ToolTip, false, false);
                    dragCue.IsDropPossible = true;
                    e.Effects = System.Windows.DragDropEffects.All;
                }
                else
                {
                    dragCue.IsDropPossible = false;
                    dragCue.SetDragTooltipText("", true, false);
                    e.Effects = System.Windows.DragDropEffects.None;
                }
            }
            else
            {
                // Without a custom drag cue, every effect is allowed and no item checks are made.
                e.Effects = System.Windows.DragDropEffects.All;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Runs after the drag-over decision. Nothing is launched if another handler took the drop
        /// or if the cue refused it; otherwise each dragged item is launched, subject to the access
        /// check.
        /// </summary>
        private void OnDropGridDrop(object sender, Telerik.Windows.DragDrop.DragEventArgs e)
        {
            if (DragDropHelper.GetIsHandled(e))
            {
                return;
            }

            // Treats a missing cue like a refused drop; both handled markers are set so that outer
            // handlers also skip it.
            if (DragDropHelper.CurrentDragCue?.IsDropPossible != true)
            {
                e.Handled = true;
                DragDropHelper.SetIsHandled(true, e);
                return;
            }

            var payload = DragDropHelper.GetPayload(e) as ObservableCollection<ITopologyEntityUI>;
            if (payload == null)
            {
                return;
            }

            foreach (ITopologyEntityUI item in payload)
            {
                bool canLaunch = true;
                TopologyEntity entity = item.BaseObject;
                // With no valid session this check block is skipped and canLaunch keeps its
                // initial true.
                if (uiContext.IsValidSession())
                {
                    var logicalEntity = entity as LogicalEntity;
                    // The video-source kinds checked here differ from the drag-over set: view,
                    // alarm-source and channel logical items, device channels and alarm sources.
                    bool isVideoSource = (logicalEntity != null
                            && (logicalEntity.Item is LogicalViewItem || logicalEntity.Item is LogicalAlarmSourceItem || logicalEntity.Item is LogicalChannelItem))
                        || entity is DeviceChannel
                        || entity is AlarmSource;
                    if (isVideoSource)
                    {
                        canLaunch = uiContext.Site.Host.AccessVerifier.CheckCurrentAccess(new AccessRight[] { AccessRight.LiveVideo })
                            || uiContext.Site.Host.AccessVerifier.CheckCurrentAccess(new AccessRight[] { AccessRight.RecordedVideo });
                    }
                }

                if (canLaunch)
                {
                    uiContext.ActionMgr.LaunchEntity(item.BaseObject, null, true);
                }
            }

            e.Handled = true;
            DragDropHelper.SetIsHandled(true, e);
        }

        /// <summary>
        /// Shown once per session. The flag is set before the dialog is queued, so repeated
        /// warnings during the dispatcher delay are dropped.
        /// </summary>
        private void DisplayCESTimeSyncNagScreenWarning()
        {
            if (cesTimeSyncNagScreenShown)
            {
                return;
            }

            string title = Strings.CESTimeSyncNagDialog_Title;
            // Turns literal backslash-n sequences in the resource text into real line breaks.
            string description = Strings.CESTimeSyncNagDialog_Description.Trim().Replace("\\n", Environment.NewLine);
            var timeSyncNagScreenDialog = new OKCancelDialog(title, description, OKCancelDialog.DialogType.OK, OKCancelDialog.DialogStatusType.None);
            // The dialog cannot be closed or escaped, so it stays until its OK button is used.
            timeSyncNagScreenDialog.CanClose = false;
            timeSyncNagScreenDialog.AcceptEscape = false;
            timeSyncNagScreenDialog.Icon = new IconWarning();
            cesTimeSyncNagScreenShown = true;
            Dispatcher.BeginInvoke(new Action(() => uiContext.PanelMgr.ShowDialog(timeSyncNagScreenDialog)));
        }

        private void DisplayCESDatabaseNagScreenWarning(long sizeInUse)
        {
            if (cesDatabaseNagScreenShown)
            {
                return;
            }

            string title = Strings.CESDatabaseSizeNagDialog_Title;
            // The size goes into the description and also into DataContext, where the dialog's
            // bindings can read it.
            string description = string.Format(Strings.Health_CESDatabaseSize_Description, sizeInUse);
            var databaseNagScreenDialog = new OKCancelDialog(title, description, OKCancelDialog.DialogType.OK, OKCancelDialog.DialogStatusType.None);
            databaseNagScreenDialog.CanClose = false;
            databaseNagScreenDialog.AcceptEscape = false;
            databaseNagScreenDialog.Icon = new IconWarning();
            databaseNagScreenDialog.DataContext = sizeInUse;
            cesDatabaseNagScreenShown = true;
            Dispatcher.BeginInvoke(new Action(() => uiContext.PanelMgr.ShowDialog(databaseNagScreenDialog)));
        }

        /// <summary>
        /// Fraud builds a title, with a days-left detail when remainingDays &gt; 0 and the expired
        /// text at 0 or below. Legacy builds a title with a days-left detail and marks the warning
        /// shown at once. Any other status leaves the title empty, and nothing is shown.
        /// </summary>
        private void DisplayLicenseNagScreenWarning(string licenseName, NagScreenStatus nagScreenStatus, int remainingDays)
        {
            if (nagScreenShown)
            {
                return;
            }

            string title = string.Empty;
            string detail = string.Empty;
            // Example: licenseName "X", status Fraud, 5 days gives the title "X - " followed by
            // the fraud title, and a detail formatted with 5; with 0 days the detail is the
            // expired text.
            if (nagScreenStatus == NagScreenStatus.Fraud)
            {
                title = string.IsNullOrEmpty(licenseName)
                    ? Strings.LicenseNagDialog_Title_Fraud
                    : licenseName + " - " + Strings.LicenseNagDialog_Title_Fraud;
                if (remainingDays > 0)
                {
                    detail = string.Format(Strings.LicenseNagDialog_Detail_Fraud, remainingDays);
                }
                else
                {
                    detail = Strings.LicenseNagDialog_Detail_FraudExpired;
                }
            }
            else if (nagScreenStatus == NagScreenStatus.Legacy)
            {
                title = string.IsNullOrEmpty(licenseName)
                    ? Strings.LicenseNagDialog_Title_Legacy
                    : licenseName + " - " + Strings.LicenseNagDialog_Title_Legacy;
                detail = string.Format(Strings.LicenseNagDialog_Detail_Legacy, remainingDays);
                // Set before the display check below, which already passed the early return, so
                // this Legacy dialog still shows but any later status change is ignored.
                nagScreenShown = true;
            }

            // The pending flag lets only the first of several quick status changes queue a dialog;
            // later ones drop out here.
            if (title.Length > 0 && !nagScreenPending)
            {
                LogFile.Warning(title + " - " + detail);
                var nagScreenDialog = new OKCancelDialog(title, detail, OKCancelDialog.DialogType.OK, OKCancelDialog.DialogStatusType.None);
                nagScreenDialog.CanClose = false;
                nagScreenDialog.AcceptEscape = false;
                nagScreenDialog.Icon = new IconWarning();
                // The status and days are attached through Tag and DataContext, where the dialog
                // and its bindings can read them.
                nagScreenDialog.Tag = nagScreenStatus;
                nagScreenDialog.DataContext = remainingDays;
                nagScreenPending = true;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    uiContext.PanelMgr.ShowDialog(nagScreenDialog);
                    nagScreenShown = true;
                }));
            }
        }

        /// <summary>
        /// A panel of a delegated type goes to its manager. Other panels are placed by type: the
        /// login panel in its page holder, shown at once; navigation and dashboard panels in panes of
        /// their groups, without selecting them; toolbars in the toolbar area, which logout empties. A
        /// panel that manages panels itself takes the later panels of its type.
        /// </summary>
        public void Add(IMasterPanel panel)
        {
            if (delegatedPanelManagers.ContainsKey(panel.PanelType))
            {
                IPanelManager panelManager = delegatedPanelManagers[panel.PanelType];
                LogFile.Debug("Delegating add panel={0} to={1}", panel, panelManager);
                panelManager.Add(panel);
                return;
            }

            // Only panels placed directly are recorded; delegated ones belong to their manager.
            panels.Add(panel);
            switch (panel.PanelType)
            {
                case MasterPanelType.Login:
                    panel.RequestShow += Login_RequestShow;
                    panel.RequestHide += Login_RequestHide;
                    ctlLoginPageHolder.Children.Add((UIElement)panel);
                    Login_RequestShow(panel, null);
                    break;
                case MasterPanelType.Navigation:
                    ApplicationRadPane navigationPane = CreateRadPane(panel, true);
                    navigationPanes.Add(navigationPane);
                    panel.RequestShow += Navigation_RequestShow;
                    // Adding a pane to a group can select it; the temporary PreventAutoselect
                    // handler cancels that selection, and it is removed right after.
                    ctlNavigationGroup.PreviewSelectionChanged += PreventAutoselect;
                    ctlNavigationGroup.Items.Add(navigationPane);
                    ctlNavigationGroup.PreviewSelectionChanged -= PreventAutoselect;
                    // Stores the logged-in user's language locally each time a navigation panel is
                    // added.
                    SaveLocalUserLanguagePreference();
                    break;
                case MasterPanelType.Dashboard:
                    panel.RequestShow += Dashboard_RequestShow;
                    ctlDashboardGroup.PreviewSelectionChanged += PreventAutoselect;
                    ctlDashboardGroup.Items.Add(CreateRadPane(panel, true, true));
                    ctlDashboardGroup.PreviewSelectionChanged -= PreventAutoselect;
                    break;
                case MasterPanelType.Toolbar:
                    ctlToolbarArea.Children.Add((UIElement)panel);
                    break;
            }

            var delegatedManager = panel as IPanelManager;
            if (delegatedManager != null)
            {
                // Indexer assignment replaces any earlier delegate for the type instead of
                // throwing, as Dictionary.Add would.
                delegatedPanelManagers[panel.PanelType] = delegatedManager;
                delegatedManager.PanelAdded += DelegatedPanel_PanelAdded;
                delegatedManager.PanelRemoved += DelegatedPanel_PanelRemoved;
                delegatedManager.PanelsRemoved += DelegatedPanel_PanelsRemoved;
            }

            if (PanelAdded != null)
            {
                PanelAdded(this, panel);
            }
        }

        /// <summary>
        /// The container argument is ignored; placement follows the panel type alone.
        /// </summary>
        public void Add(IMasterPanel panel, ContentControl container)
        {
            Add(panel);
        }

        internal void CloseAllDialogs()
        {
            LogFile.Debug("Closing all open dialogs");
            ctlDialogTarget.RemoveAllDialogs();
        }

        /// <summary>
        /// Marking the preview handled cancels the selection change.
        /// </summary>
        private void PreventAutoselect(object sender, RadSelectionChangedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Only types that have a delegate are acted on; removing a directly placed panel does
        /// nothing here.
        /// </summary>
        public void Remove(IMasterPanel panel)
        {
            if (delegatedPanelManagers.ContainsKey(panel.PanelType))
            {
                IPanelManager panelManager = delegatedPanelManagers[panel.PanelType];
                LogFile.Debug("Delegating remove panel={0} to={1}", panel, panelManager);
                panelManager.Remove(panel);
            }
        }

        /// <summary>
        /// Groups the panels by type and passes each group to its delegate in one call. Example:
        /// two Workspace panels and one Login panel, with only Workspace delegated, gives a single
        /// call with the two workspace panels; the login panel is ignored. Null delegates are
        /// skipped.
        /// </summary>
        public void Remove(IEnumerable<IMasterPanel> panels)
        {
            foreach (KeyValuePair<MasterPanelType, IPanelManager> panelManagerPair in delegatedPanelManagers)
            {
                if (panelManagerPair.Value != null)
                {
                    List<IMasterPanel> managedPanels = panels.Where(p => p.PanelType == panelManagerPair.Key).ToList();
                    if (managedPanels.Any())
                    {
                        panelManagerPair.Value.Remove(managedPanels);
                    }
                }
            }
        }

        public void CloseDuplicateTabs(IMasterPanel panel)
        {
            if (delegatedPanelManagers.ContainsKey(panel.PanelType))
            {
                IPanelManager panelManager = delegatedPanelManagers[panel.PanelType];
                LogFile.Debug("Delegating CloseDuplicateTabs={0} to={1}", panel, panelManager);
                panelManager.CloseDuplicateTabs(panel);
            }
        }

        public void ShowDialog(BaseDialog dialog)
        {
            LogFile.Info("ShowDialog: title={0}", dialog.DialogTitle);
            ctlDialogTarget.Show(dialog);
        }

        /// <summary>
        /// Starts a save. A non-WpfAppLayout argument throws on the cast and ends in the warning
        /// dialog, and null skips the save. The argument itself is never written: the save runs in
        /// SaveApplicationLayout_Changed, into the client data layout, once the workspace raises
        /// Changed.
        /// </summary>
        public void SaveLayout(object layout)
        {
            try
            {
                var appLayout = (WpfAppLayout)layout;
                if (appLayout != null && Workspace != null)
                {
                    Workspace.Changed += SaveApplicationLayout_Changed;
                    Workspace.SetSerializationTags();
                    Workspace.CheckAllPanelsSaved();
                }
            }
            catch (Exception)
            {
                var warningDialog = new OKCancelDialog("WARNING", "Still to be completed!!!", OKCancelDialog.DialogType.OK, OKCancelDialog.DialogStatusType.None);
                warningDialog.CanClose = false;
                warningDialog.AcceptEscape = false;
                warningDialog.Icon = new IconWarning();
                Dispatcher.BeginInvoke(new Action(() => uiContext.PanelMgr.ShowDialog(warningDialog)));
            }
        }

        /// <summary>
        /// One-shot: it unsubscribes first, and saves only when the workspace reports true.
        /// </summary>
        private void SaveApplicationLayout_Changed(object sender, bool flag)
        {
            Workspace.Changed -= SaveApplicationLayout_Changed;
            if (flag)
            {
                SaveLayoutAck(uiContext.ClientData.WpfClientAppLayout);
            }
        }

        /// <summary>
        /// Each docking writes its layout into a memory stream. The rewind is needed because
        /// writing leaves the position at the end, where ReadToEnd would return an empty string.
        /// Navigation state and fullscreen tags are stored with the two docking strings.
        /// </summary>
        private void SaveLayoutAck(WpfAppLayout al)
        {
            using (var mainDockingStream = new MemoryStream())
            {
                ctlMainDocking.SaveLayout(mainDockingStream);
                mainDockingStream.Seek(0, SeekOrigin.Begin);
                using (var reader = new StreamReader(mainDockingStream))
                {
                    al.SetMainDockingLayout(reader.ReadToEnd());
                }
            }

            using (var workspaceDockingStream = new MemoryStream())
            {
                workspaceDocking.SaveLayout(workspaceDockingStream);
                workspaceDockingStream.Seek(0, SeekOrigin.Begin);
                using (var reader = new StreamReader(workspaceDockingStream))
                {
                    al.SetWorkspaceDockingLayout(reader.ReadToEnd());
                }
            }

            uiContext.NavigationPanel.SaveLayout(al);
            al.SetFullscreenTags(Workspace.GetFullscreenPanelsTags());
        }

        /// <summary>
        /// Only subscribes and prompts; the restore runs in RestoreApplicationLayout_Changed when
        /// the workspace answers.
        /// </summary>
        public void RestoreLayout(object layout)
        {
            try
            {
                LogFile.Debug("Restore layout");
                Workspace.Changed += RestoreApplicationLayout_Changed;
                Workspace.RestoreLayoutPrompt(firstOpen);
            }
            catch (Exception ex)
            {
                var warningDialog = new OKCancelDialog("WARNING", "Still to be completed!!!", OKCancelDialog.DialogType.OK, OKCancelDialog.DialogStatusType.None);
                warningDialog.CanClose = false;
                warningDialog.AcceptEscape = false;
                warningDialog.Icon = new IconWarning();
                Dispatcher.BeginInvoke(new Action(() => uiContext.PanelMgr.ShowDialog(warningDialog)));
                LogFile.Error(ex, "Exception occured: " + ex.Message);
            }
        }

        /// <summary>
        /// One-shot handler: it unsubscribes first, so a later Changed event from the workspace
        /// cannot start a second restore. Only when the prompt is confirmed are panels closed and
        /// the spinner raised before the restore is queued on the dispatcher. The acknowledgement
        /// then lowers the spinner again.
        /// </summary>
        private void RestoreApplicationLayout_Changed(object sender, bool flag)
        {
            Workspace.Changed -= RestoreApplicationLayout_Changed;
            if (flag)
            {
                Workspace.CloseAllPanels();
                RefreshLayoutBusySpinner(true);
                Dispatcher.BeginInvoke(new Action(() => RestoreLayoutAck(uiContext.ClientData.WpfClientAppLayout)));
            }
            if (firstOpen)
            {
                firstOpen = false;
            }
        }

        /// <summary>
        /// Keeps a count of pending busy requests. Example: true, true gives 2; a false then gives
        /// 1, still busy, with the timer restarted; a second false gives 0, which hides the spinner
        /// and stops the timer. An extra false would give -1, which is logged and clamped to 0.
        /// </summary>
        public void RefreshLayoutBusySpinner(bool isBusy)
        {
            if (timer == null)
            {
                timer = new System.Timers.Timer();
                timer.Elapsed += Timer_Elapsed;
                timer.Interval = TIMER_SEC * 1000;
            }

            spinnerBusyCounter += isBusy ? 1 : -1;
            if (spinnerBusyCounter < 0)
            {
                LogFile.Debug(string.Format("Trying to remove the spinner that is already hidden {0}", spinnerBusyCounter));
                spinnerBusyCounter = 0;
            }

            ctlLayoutBusySpinner.IsBusy = spinnerBusyCounter > 0;
            if (spinnerBusyCounter > 0)
            {
                // Stop then Start restarts the interval, so the 60 s timeout counts from the
                // latest busy request.
                timer.Stop();
                timer.Start();
            }
            else
            {
                timer.Stop();
            }
        }

        /// <summary>
        /// System.Timers raises Elapsed on a pool thread, so the counter and the control are reset
        /// only through the UI context's executor, on the thread that counts. A confirmation that
        /// never arrives therefore hides the spinner after 60 s at most.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (spinnerBusyCounter > 0)
            {
                timer.Stop();
                LogFile.Error(string.Format("Timeout full screen spinner. Number of pending items that did not receive confirm are {0} ", spinnerBusyCounter));
                uiContext?.AsyncExecutor?.Execute(() =>
                {
                    spinnerBusyCounter = 0;
                    if (ctlLayoutBusySpinner != null)
                    {
                        ctlLayoutBusySpinner.IsBusy = false;
                    }
                });
            }
        }

        /// <summary>
        /// Applies a stored layout. Dashboard selection handling is turned off during the load and
        /// back on in finally. Both docking strings are needed: the main docking loads now, while
        /// the workspace docking loads later on the dispatcher. With either string missing, it only
        /// reports the load as done. Navigation state is restored in both cases unless an exception
        /// occurs first.
        /// </summary>
        public void RestoreLayoutAck(object layout)
        {
            try
            {
                if (ctlDashboardGroup != null)
                {
                    ctlDashboardGroup.ListenSelectionChangedEvent(false);
                }

                // Restore failures, including a bad cast, are logged by the catch below, and
                // finally still re-enables selection handling and queues the spinner release.
                var al = (WpfAppLayout)layout;
                string workspaceDockingLayout = al.GetWorkspaceDockingLayout();
                string mainDockingLayout = al.GetMainDockingLayout();
                if (!string.IsNullOrEmpty(workspaceDockingLayout) && !string.IsNullOrEmpty(mainDockingLayout))
                {
                    string fixedWorkspaceDockingLayout = FixLayoutFile(workspaceDockingLayout);
                    string fixedMainDockingLayout = FixLayoutFile(mainDockingLayout);
                    // Queued at Background priority, so the workspace docking loads after the main
                    // docking, which loads synchronously further down.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        using (var workspaceStream = new MemoryStream())
                        {
                            using (var writer = new StreamWriter(workspaceStream))
                            {
                                writer.Write(fixedWorkspaceDockingLayout);
                                // StreamWriter buffers its text, so Flush is needed before
                                // rewinding; without it the loader would read an empty stream. The
                                // load runs inside the using blocks because disposing the writer
                                // closes the stream too.
                                writer.Flush();
                                workspaceStream.Position = 0;
                                workspaceDocking.LoadLayout(workspaceStream);
                            }
                        }

                        Workspace.SetFullscreenPanels(al.FullscreenPanels);
                        Workspace.NotifyLayoutLoaded();
                    }), System.Windows.Threading.DispatcherPriority.Background);

                    using (var mainStream = new MemoryStream())
                    {
                        using (var writer = new StreamWriter(mainStream))
                        {
                            writer.Write(fixedMainDockingLayout);
                            writer.Flush();
                            mainStream.Position = 0;
                            ctlMainDocking.LoadLayout(mainStream);
                        }
                    }
                }
                else
                {
                    Workspace.NotifyLayoutLoaded();
                }

                uiContext.NavigationPanel.RestoreLayout(al);
            }
            catch (Exception ex)
            {
                LogFile.Error(ex, "Error restoring application layout: " + ex.Message);
            }
            finally
            {
                ctlDashboardGroup?.ListenSelectionChangedEvent(true);
                // Queued behind the deferred workspace load at the same priority, so it runs once
                // that load has registered its placeholders.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    RefreshLayoutBusySpinner(false);
                    foreach (RadPane restoredPane in appRestoredPanels.Values)
                    {
                        restoredPane.RemoveFromParent();
                    }

                    appRestoredPanels.Clear();
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Plain text replacement across the whole XML. For example, "&lt;RadPaneGroupExtended"
        /// becomes "&lt;RadPaneGroup", and DashboardPaneGroup and WorkspacePanel are rewritten the
        /// same way, so the loader creates base pane groups for them. Any other occurrence of these
        /// names in the text is replaced as well.
        /// </summary>
        private static string FixLayoutFile(string xmlAsString)
        {
            foreach (string className in ExtendedRadPaneGroupClassNames.Split(';'))
            {
                xmlAsString = xmlAsString.Replace(className, RadPaneGroupClassName);
            }

            return xmlAsString;
        }

        /// <summary>
        /// Prompts the workspace to save its panels; the reset continues in ResetLayout_Changed
        /// only if the prompt allows it.
        /// </summary>
        public void ResetLayout()
        {
            Workspace.Changed += ResetLayout_Changed;
            Workspace.SaveAllPanelsPrompt();
        }

        /// <summary>
        /// One-shot: the reset is queued on the dispatcher only when canContinue is true.
        /// </summary>
        private void ResetLayout_Changed(object sender, bool canContinue)
        {
            Workspace.Changed -= ResetLayout_Changed;
            if (canContinue)
            {
                Dispatcher.BeginInvoke(new Action(() => ResetLayoutAck()));
            }
        }

        /// <summary>
        /// Every delegate resets its own layout first; then the dashboard and navigation containers
        /// are put back into the main docking if the reset detached them.
        /// </summary>
        private void ResetLayoutAck()
        {
            foreach (IPanelManager panelManager in delegatedPanelManagers.Values)
            {
                panelManager.ResetLayout();
            }

            FixDashboard();
            FixNavigation();
        }

        /// <summary>
        /// Reattaches the navigation container to the main docking when it has no parent, forcing
        /// it visible, then the group into it, then any remembered navigation pane that has no
        /// parent and is not already in the group. Each repair is logged as a warning.
        /// </summary>
        private void FixNavigation()
        {
            if (ctlNavigation == null)
            {
                return;
            }

            if (ctlNavigation.Parent == null)
            {
                ctlMainDocking.Items.Add(ctlNavigation);
                LogFile.Warning("ctlNavigation parent restored.");
                if (ctlNavigation.Visibility != Visibility.Visible)
                {
                    ctlNavigation.Visibility = Visibility.Visible;
                    LogFile.Warning("ctlNavigation visibility restored to Visible.");
                }
            }

            if (ctlNavigationGroup != null)
            {
                if (ctlNavigationGroup.Parent == null)
                {
                    ctlNavigation.Items.Add(ctlNavigationGroup);
                    LogFile.Warning("ctlNavigationGroup parent restored.");
                }

                foreach (ApplicationRadPane pane in navigationPanes)
                {
                    if (pane.Parent == null && !ctlNavigationGroup.Items.Contains(pane))
                    {
                        ctlNavigationGroup.Items.Add(pane);
                        LogFile.Warning("{0} added to ctlNavigationGroup.", RadDocking.GetSerializationTag(pane));
                    }
                }
            }
        }

        /// <summary>
        /// The same repair as for navigation, for the dashboard container, its group and the
        /// group's own list of panels.
        /// </summary>
        private void FixDashboard()
        {
            if (ctlDashboard == null)
            {
                return;
            }

            if (ctlDashboard.Parent == null)
            {
                ctlMainDocking.Items.Add(ctlDashboard);
                LogFile.Warning("ctlDashboard parent restored.");
                if (ctlDashboard.Visibility != Visibility.Visible)
                {
                    ctlDashboard.Visibility = Visibility.Visible;
                    LogFile.Warning("ctlDashboard visibility restored to Visible.");
                }
            }

            if (ctlDashboardGroup != null)
            {
                if (ctlDashboardGroup.Parent == null)
                {
                    ctlDashboard.Items.Add(ctlDashboardGroup);
                    LogFile.Warning("ctlDashboardGroup parent restored.");
                }

                foreach (RadPaneExtended pane in ctlDashboardGroup.RadPanels)
                {
                    if (pane.Parent == null && !ctlDashboardGroup.Items.Contains(pane))
                    {
                        ctlDashboardGroup.Items.Add(pane);
                        LogFile.Warning("{0} added to ctlDashboardGroup.", RadDocking.GetSerializationTag(pane));
                    }
                }
            }
        }

        /// <summary>
        /// Writes the login user's language to a per-user, per-application isolated storage file
        /// inside its own directory. FileMode.Create empties an existing file, so with no user or
        /// language the file ends up empty. Any exception is caught and logged as storage being
        /// unavailable.
        /// </summary>
        private void SaveLocalUserLanguagePreference()
        {
            try
            {
                IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
                if (!store.DirectoryExists(LocalPreferenceDirectory))
                {
                    store.CreateDirectory(LocalPreferenceDirectory);
                }

                var writer = new StreamWriter(new IsolatedStorageFileStream(System.IO.Path.Combine(LocalPreferenceDirectory, LanguagePreferenceFielName), FileMode.Create, FileAccess.Write, store));
                writer.Flush();
                if (uiContext.Site.Host.LoginUser != null && uiContext.Site.Host.LoginUser.Language != null)
                {
                    writer.Write(uiContext.Site.Host.LoginUser.Language);
                }

                writer.Close();
            }
            catch
            {
                LogFile.Warning("SaveLocalUserLanguagePreference: Local storage not available");
            }
        }

        /// <summary>
        /// Fills the logo only while it is empty. A Uri under the brand key is used with the
        /// built-in logo as the second argument; otherwise the built-in logo alone is set.
        /// Login_RequestShow clears the logo, so the next call after it sets it again.
        /// </summary>
        private void UpdateAppBrand(ResourceDictionary resourceBrandInfo)
        {
            if (resourceBrandInfo != null
                && resourceBrandInfo.Contains(UIContext.BRAND_INFO_LOGO_URI)
                && resourceBrandInfo[UIContext.BRAND_INFO_LOGO_URI] is Uri
                && AppLogo.Content == null)
            {
                AppLogo.SetContent(resourceBrandInfo[UIContext.BRAND_INFO_LOGO_URI] as Uri, new LogoMNCommand());
                return;
            }

            if (AppLogo.Content == null)
            {
                AppLogo.SetContent(new LogoMNCommand(), (string)null);
            }
        }

        /// <summary>
        /// Ends a session's layout. It closes the keyboard manager and workspace panels, unhooks
        /// per-panel handlers, empties the groups, holders and collections, and drops the language,
        /// licensing and host warning subscriptions. Clearing the delegate map means the next
        /// Initialize, once ResetInitialization has cleared its flag, registers the workspace
        /// again.
        /// </summary>
        internal void DetachEventsAndRemovePanels()
        {
            KeyboardManager.Instance.Close();
            Workspace.CloseAllPanels();
            ctlReviewerPageHolder.Children.Clear();
            foreach (IMasterPanel panel in panels)
            {
                if (panel.PanelType == MasterPanelType.Navigation)
                {
                    panel.RequestShow -= Navigation_RequestShow;
                    if (radPanes.ContainsKey(panel))
                    {
                        navigationPanes.Remove(radPanes[panel] as ApplicationRadPane);
                        ctlNavigationGroup.RemovePane(radPanes[panel]);
                    }
                }
                else if (panel.PanelType == MasterPanelType.Dashboard)
                {
                    panel.RequestShow -= Dashboard_RequestShow;
                }

                var panelManager = panel as IPanelManager;
                if (panelManager != null)
                {
                    panelManager.PanelAdded -= DelegatedPanel_PanelAdded;
                    panelManager.PanelRemoved -= DelegatedPanel_PanelRemoved;
                    panelManager.PanelsRemoved -= DelegatedPanel_PanelsRemoved;
                }
            }

            ctlDashboardGroup.RemoveAllPanels();
            ctlDashboardGroup.DetachContext();
            ctlNavigationGroup.UnselectAll();
            ctlToolbarArea.Children.Clear();
            // The login panel's handlers are removed only when the holder's first child is a
            // panel.
            if (ctlLoginPageHolder.Children.Count > 0 && ctlLoginPageHolder.Children[0] is IMasterPanel)
            {
                var loginPanel = ctlLoginPageHolder.Children[0] as IMasterPanel;
                loginPanel.RequestShow -= Login_RequestShow;
                loginPanel.RequestHide -= Login_RequestHide;
                ctlLoginPageHolder.Children.Clear();
            }

            delegatedPanelManagers.Clear();
            radPanes.Clear();
            panels.Clear();
            navigationPanes.Clear();
            LanguageHelper.RemoveLanguageChangedHandler(LanguageChangedEventHandler);
            if (uiContext != null)
            {
                if (uiContext.Site.Licensing != null)
                {
                    uiContext.Site.Licensing.PropertyChanged -= Licensing_PropertyChanged;
                }

                if (uiContext.Site.AppLicensing != null)
                {
                    uiContext.Site.AppLicensing.PropertyChanged -= AppLicensing_PropertyChanged;
                }
            }

            if (ctlDebugStatusToolbar != null)
            {
                ctlDebugStatusToolbar.Reset();
            }

            uiContext.Site.Host.DatabaseSizeWarning -= Host_DatabaseSizeWarning;
            uiContext.Site.Host.TimeSynchWarning -= Host_TimeSynchWarning;
            uiContext.Site.Host.StateChanged -= Host_StateChanged;
        }

        /// <summary>
        /// Navigation and dashboard panes cannot be closed by the user and cannot dock in the
        /// document host. The title is bound one-way to the panel's Title.Text, so renaming the
        /// panel updates the tab.
        /// </summary>
        private ApplicationRadPane CreateRadPane(IMasterPanel panel, bool allowPin, bool dash = false)
        {
            var pane = new ApplicationRadPane
            {
                CanUserPin = allowPin,
                CanUserClose = false,
                CanFloat = true,
                CanDockInDocumentHost = false
            };
            var titleBinding = new Binding("Title.Text") { Source = panel, Mode = BindingMode.OneWay };
            pane.SetBinding(RadPane.TitleProperty, titleBinding);
            pane.Content = panel;
            radPanes[panel] = pane;
            SetSerializationTag(panel, pane);
            return pane;
        }

        /// <summary>
        /// Gives evidence and navigation panes fixed tags so that saved layouts can identify them;
        /// other panel types get no tag here.
        /// </summary>
        private static void SetSerializationTag(IMasterPanel masterPanel, RadPane pane)
        {
            if (masterPanel is EvidencePanel)
            {
                RadDocking.SetSerializationTag(pane, "Evidence");
            }
            else if (masterPanel is NavigationPanel)
            {
                RadDocking.SetSerializationTag(pane, "Navigation");
            }
        }

        /// <summary>
        /// Expects UnpinnedPanes to be a List of panes. It selects and focuses the first one, and
        /// sets IsTabStop so that the pane can take focus.
        /// </summary>
        private void BringUnPinnedPaneGroup(RadPaneGroup paneGroup)
        {
            var unpinnedPanes = paneGroup.UnpinnedPanes as List<RadPane>;
            if (unpinnedPanes.Count > 0)
            {
                unpinnedPanes[0].IsTabStop = true;
                unpinnedPanes[0].IsSelected = true;
                unpinnedPanes[0].Focus();
            }
        }

        /// <summary>
        /// Decides which compass indicators show for a drag. Over a target group, only the center
        /// shows, and only for the same pane type; otherwise the dragged type picks the allowed
        /// sides. The center is then hidden if a dragged panel is already open in the workspace or
        /// already present in the target group. With no indicator left, the dock is canceled.
        /// </summary>
        private void RadDockingPreviewShowCompassEventHandler(object sender, PreviewShowCompassEventArgs e)
        {
            var draggedContainer = e.DraggedElement as RadSplitContainer;
            if (e.TargetGroup != null)
            {
                e.Compass.IsCenterIndicatorVisible = CanDock(draggedContainer, e.TargetGroup, DockPosition.Center);
                e.Compass.IsLeftIndicatorVisible = CanDock(draggedContainer, e.TargetGroup, DockPosition.Left);
                e.Compass.IsTopIndicatorVisible = CanDock(draggedContainer, e.TargetGroup, DockPosition.Top);
                e.Compass.IsRightIndicatorVisible = CanDock(draggedContainer, e.TargetGroup, DockPosition.Right);
                e.Compass.IsBottomIndicatorVisible = CanDock(draggedContainer, e.TargetGroup, DockPosition.Bottom);
            }
            else
            {
                e.Compass.IsCenterIndicatorVisible = CanDock(draggedContainer, DockPosition.Center);
                e.Compass.IsLeftIndicatorVisible = CanDock(draggedContainer, DockPosition.Left);
                e.Compass.IsTopIndicatorVisible = CanDock(draggedContainer, DockPosition.Top);
                e.Compass.IsRightIndicatorVisible = CanDock(draggedContainer, DockPosition.Right);
                e.Compass.IsBottomIndicatorVisible = CanDock(draggedContainer, DockPosition.Bottom);
            }

            List<RadPane> draggedPanes = GetRadPanesFromDraggedElements(e.DraggedElement);
            IMasterPanel openPanel = null;
            if (e.Compass.IsCenterIndicatorVisible && e.TargetGroup is WorkspacePanel)
            {
                foreach (RadPane pane in draggedPanes)
                {
                    if (Workspace.IsPanelAlreadyOpen(pane.Content as IMasterPanel, false, ref openPanel))
                    {
                        e.Compass.IsCenterIndicatorVisible = false;
                        break;
                    }
                }
            }

            if (e.Compass.IsCenterIndicatorVisible && e.TargetGroup != null)
            {
                foreach (RadPane pane in draggedPanes)
                {
                    if (pane.Content is IMasterPanel && RadPaneGroupContainsRadPane(e.TargetGroup, pane.Content as IMasterPanel))
                    {
                        e.Compass.IsCenterIndicatorVisible = false;
                        break;
                    }
                }
            }

            if (!e.Compass.IsCenterIndicatorVisible
                && !e.Compass.IsLeftIndicatorVisible
                && !e.Compass.IsTopIndicatorVisible
                && !e.Compass.IsRightIndicatorVisible
                && !e.Compass.IsBottomIndicatorVisible)
            {
                e.Canceled = true;
            }

            if (e.DraggedElement != null)
            {
                try
                {
                    // Marks a dragged VideoGrid as maximizing. Any exception here, such as an
                    // empty container, is caught and ignored so that the compass still shows.
                    var draggedGroup = draggedContainer.Items[0] as RadPaneGroup;
                    var draggedPanel = (draggedGroup.Items[0] as RadPane).Content as MasterPanelBase;
                    if (draggedPanel is VideoGrid)
                    {
                        draggedPanel.IsMaximizing = true;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private bool RadPaneGroupContainsRadPane(RadPaneGroup paneGroup, IMasterPanel masterPanel)
        {
            foreach (RadPane pane in paneGroup.Items)
            {
                if (pane.Content is IMasterPanel && IMasterPanelUtils.IMasterPanelAreSame(masterPanel, pane.Content as IMasterPanel))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Flattens every group of a dragged split container into one pane list; any other dragged
        /// element gives an empty list.
        /// </summary>
        private static List<RadPane> GetRadPanesFromDraggedElements(object draggedElements)
        {
            var draggedPanes = new List<RadPane>();
            if (draggedElements is RadSplitContainer)
            {
                foreach (object group in (draggedElements as RadSplitContainer).Items)
                {
                    foreach (RadPane pane in ((RadPaneGroup)group).Items)
                    {
                        draggedPanes.Add(pane);
                    }
                }
            }

            return draggedPanes;
        }

        /// <summary>
        /// The first pane of the first dragged group decides. Untyped panes, evidence and workspace
        /// dock only at the center, and navigation never docks. A dashboard docks only at the
        /// bottom, and not at all if a dashboard panel already sits in the main docking.
        /// </summary>
        private bool CanDock(RadSplitContainer draggedSplitContainer, DockPosition center)
        {
            var draggedGroup = draggedSplitContainer.Items[0] as RadPaneGroup;
            switch (GetPaneType(draggedGroup.Items[0] as RadPane))
            {
                case MasterPanelType.None:
                    return center == DockPosition.Center;
                case MasterPanelType.Navigation:
                    return false;
                case MasterPanelType.Evidence:
                case MasterPanelType.Workspace:
                    return center == DockPosition.Center;
                case MasterPanelType.Dashboard:
                    if (ctlMainDocking.ChildrenOfType<MasterPanelBase>().Any(x => x.PanelType == MasterPanelType.Dashboard))
                    {
                        return false;
                    }

                    return center == DockPosition.Bottom;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Example: navigation dragged onto a navigation group gives true only for Center. Two
        /// untyped panes both map to None and so also allow the center.
        /// </summary>
        private bool CanDock(RadSplitContainer draggedSplitContainer, RadPaneGroup targetGroup, DockPosition center)
        {
            var draggedGroup = draggedSplitContainer.Items[0] as RadPaneGroup;
            MasterPanelType draggedType = GetPaneType(draggedGroup.Items[0] as RadPane);
            MasterPanelType targetType = GetPaneType(targetGroup.Items[0] as RadPane);
            return draggedType == targetType && center == DockPosition.Center;
        }

        /// <summary>
        /// Any pane that is not RadPaneExtended, including null, counts as None. An extended pane's
        /// content is assumed to be a MasterPanelBase.
        /// </summary>
        private MasterPanelType GetPaneType(RadPane pane)
        {
            var extendedPane = pane as RadPaneExtended;
            if (extendedPane != null)
            {
                return (extendedPane.Content as MasterPanelBase).PanelType;
            }

            return MasterPanelType.None;
        }

        /// <summary>
        /// When a pane docks into the main docking outside the dashboard and extended groups, every
        /// pane of its group moves into the dashboard group with the dashboard's pin state, and the
        /// emptied split container is dropped. The loop runs backward because each RemoveFromParent
        /// shrinks Items.
        /// </summary>
        private void MainDockingPaneStateChangeEventHandler(object sender, RadRoutedEventArgs e)
        {
            var sourcePane = e.Source as RadPaneExtended;
            if (sourcePane != null && !sourcePane.IsFloating)
            {
                if (sourcePane.Content is VideoGrid)
                {
                    LogFile.Debug("Docking a VideoGrid - Setting IsMaximizing to TRUE");
                    (sourcePane.Content as VideoGrid).IsMaximizing = true;
                }

                if (sourcePane.ParentOfType<RadDocking>() == ctlMainDocking
                    && sourcePane.ParentOfType<DashboardPaneGroup>() == null
                    && sourcePane.ParentOfType<RadPaneGroupExtended>() == null)
                {
                    RadSplitContainer splitContainer = sourcePane.ParentOfType<RadSplitContainer>();
                    RadPaneGroup paneGroup = sourcePane.ParentOfType<RadPaneGroup>();
                    bool isPinned = ctlDashboardGroup.IsPinned;
                    for (int i = paneGroup.Items.Count - 1; i >= 0; i--)
                    {
                        var pane = paneGroup.Items[i] as RadPaneExtended;
                        pane.RemoveFromParent();
                        pane.IsPinned = isPinned;
                        ctlDashboardGroup.Items.Add(pane);
                    }

                    ctlMainDocking.Items.Remove(splitContainer);
                }
            }

            AddNewItem.Visibility = Workspace.Items.Cast<RadPane>().Any((RadPane y) => y != null && y.Content != null) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The serializer asks for an instance for each custom type name; workspace panes come from
        /// the workspace so that they are set up as its own.
        /// </summary>
        private void WorkspaceDockingCustomElementLoadingEventHandler(object sender, LayoutSerializationCustomLoadingEventArgs e)
        {
            if (e.CustomElementTypeName == "RadPaneExtended" && Workspace != null)
            {
                e.SetAffectedElement(Workspace.CreateRadPaneForWorkspace());
            }
        }

        /// <summary>
        /// Main-docking panes are created bare; their content is attached later or, if it never is,
        /// the empty pane is removed.
        /// </summary>
        private void MainDockingCustomElementLoadingEventHandler(object sender, LayoutSerializationCustomLoadingEventArgs e)
        {
            if (e.CustomElementTypeName == "RadPaneExtended")
            {
                e.SetAffectedElement(new RadPaneExtended());
            }
            else if (e.CustomElementTypeName == "ApplicationRadPane")
            {
                e.SetAffectedElement(new ApplicationRadPane());
            }
        }

        /// <summary>
        /// A pane restored without content is removed on Loaded, once it is in the tree, rather
        /// than during deserialization.
        /// </summary>
        private void MainDockingElementLoadedEventHandler(object sender, LayoutSerializationEventArgs e)
        {
            LogFile.Debug("MainDocking - Loading element. SerializationTag = {0}", e.AffectedElementSerializationTag ?? "NULL");
            var pane = e.AffectedElement as RadPane;
            if (pane != null && pane.Content == null)
            {
                pane.Loaded += EmptyRadPaneLoadedEventHandler;
            }
        }

        private void EmptyRadPaneLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            var pane = sender as RadPane;
            if (pane != null)
            {
                pane.Loaded -= EmptyRadPaneLoadedEventHandler;
                pane.RemoveFromParent();
            }
        }

        /// <summary>
        /// Three outcomes for each restored pane. A parsable workspace tag gets its content
        /// restored and is checked again on Loaded. With no PanelRestored subscriber the pane is
        /// removed on Loaded. Otherwise the apps are asked, and an unclaimed pane is dropped from
        /// the map and removed on Loaded.
        /// </summary>
        private void WorkspaceDockingElementLoadedEventHandler(object sender, LayoutSerializationEventArgs e)
        {
            LogFile.Debug("WorkspaceDocking - Loading element. SerializationTag = {0}", e.AffectedElementSerializationTag ?? "NULL");
            var pane = e.AffectedElement as RadPane;
            if (Workspace == null || pane == null)
            {
                return;
            }

            string contentType;
            string contentId;
            if (WorkspacePanel.TryParseSerializationTag(e.AffectedElementSerializationTag, out contentType, out contentId))
            {
                Workspace.RestorePaneContent(pane, contentType, contentId, false);
                pane.Loaded += RadPaneLoadedEventHandler;
                return;
            }

            if (PanelRestored == null)
            {
                pane.Loaded += UnknownRadPaneLoadedEventHandler;
                return;
            }

            // A duplicate tag keeps the first pane in the map; the later pane is still offered to
            // the apps.
            if (!appRestoredPanels.ContainsKey(e.AffectedElementSerializationTag))
            {
                appRestoredPanels.Add(e.AffectedElementSerializationTag, pane);
            }

            var restoredArgs = new PanelRestoredEventArgs(e.AffectedElementSerializationTag);
            PanelRestored(restoredArgs);
            if (!restoredArgs.Managed)
            {
                LogFile.Warning("WorkspaceDocking - Loading element. SerializationTag = {0} not recognized by apps. The panel will be removed", e.AffectedElementSerializationTag ?? "NULL");
                appRestoredPanels.Remove(e.AffectedElementSerializationTag);
                pane.Loaded += UnknownRadPaneLoadedEventHandler;
            }
        }

        private void UnknownRadPaneLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            var pane = sender as RadPane;
            pane.Loaded -= UnknownRadPaneLoadedEventHandler;
            pane.RemoveFromParent();
        }

        /// <summary>
        /// A pane still empty at load is removed. A floating pane whose tool window has no corner
        /// on any screen is moved back into the workspace.
        /// </summary>
        private void RadPaneLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            var pane = sender as RadPane;
            pane.Loaded -= RadPaneLoadedEventHandler;
            if (pane.Content == null)
            {
                pane.RemoveFromParent();
                return;
            }

            if (Workspace != null && IsLoadedPaneFloating(pane) && !IsLoadedPaneInsideAvailableScreens(pane))
            {
                pane.RemoveFromParent();
                Workspace.Items.Add(pane);
            }
        }

        private bool IsLoadedPaneFloating(RadPane loadedPane)
        {
            return loadedPane.IsFloating;
        }

        /// <summary>
        /// Tests the four corners of the tool window and returns true if any lies strictly inside a
        /// screen. Example: a window at Left -2000, 800 wide, on a single screen spanning 0 to 1920
        /// has corners at x -2000 and -1200, so it returns false. A pane with no tool window counts
        /// as visible.
        /// </summary>
        private bool IsLoadedPaneInsideAvailableScreens(RadPane loadedPane)
        {
            ToolWindow toolWindow = DockingLogicalTreeHelper.GetParentToolWindow(loadedPane);
            if (toolWindow != null)
            {
                var topLeft = new Point(toolWindow.Left, toolWindow.Top);
                var topRight = new Point(toolWindow.Left + toolWindow.ActualWidth, toolWindow.Top);
                var bottomLeft = new Point(toolWindow.Left, toolWindow.Top + toolWindow.ActualHeight);
                var bottomRight = new Point(toolWindow.Left + toolWindow.ActualWidth, toolWindow.Top + toolWindow.ActualHeight);
                return IsPointVisibleOnAScreen(bottomLeft)
                    || IsPointVisibleOnAScreen(topRight)
                    || IsPointVisibleOnAScreen(topLeft)
                    || IsPointVisibleOnAScreen(bottomRight);
            }

            return true;
        }

        private bool IsPointVisibleOnAScreen(Point p)
        {
            foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
            {
                // Strict comparisons, so a point exactly on a screen edge such as x = 0 does not
                // count as inside.
                if (p.X < screen.Bounds.Right
                    && p.X > screen.Bounds.Left
                    && p.Y > screen.Bounds.Top
                    && p.Y < screen.Bounds.Bottom)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Hands the close to the first pane's panel with OnUserClose(false) and marks the event
        /// handled, so the docking does not close the pane itself. Failures such as non-panel
        /// content are logged.
        /// </summary>
        private void WorkspaceDockingPreviewCloseEventHandler(object sender, StateChangeEventArgs e)
        {
            try
            {
                (e.Panes.ToList()[0].Content as IMasterPanel).OnUserClose(false);
                e.Handled = true;
            }
            catch (Exception ex)
            {
                LogFile.Error(ex, "Closing Pane exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Moves joystick control from the old video grid to the new one, and sets the activated or
        /// deactivated visual state on floating tool windows, keeping only the new one's window
        /// active.
        /// </summary>
        private void ctlMainDocking_ActivePaneChanged(object sender, ActivePangeChangedEventArgs e)
        {
            if (e.OldPane != null)
            {
                var oldVideoGrid = e.OldPane.Content as VideoGrid;
                if (oldVideoGrid != null)
                {
                    oldVideoGrid.DeactivateJoystick();
                }

                if (e.OldPane.PaneGroup != null && e.OldPane.PaneGroup.IsInToolWindow)
                {
                    VisualStateManager.GoToState(DockingLogicalTreeHelper.GetParentToolWindow((ISplitItem)e.OldPane.PaneGroup), "Deactivated", true);
                }
            }

            if (e.NewPane != null)
            {
                var newVideoGrid = e.NewPane.Content as VideoGrid;
                if (newVideoGrid != null)
                {
                    newVideoGrid.ActivateJoystick();
                }

                if (e.NewPane.PaneGroup != null && e.NewPane.PaneGroup.IsInToolWindow)
                {
                    VisualStateManager.GoToState(DockingLogicalTreeHelper.GetParentToolWindow((ISplitItem)e.NewPane.PaneGroup), "Activated", true);
                    DeactivateAllToolWindowsButThis(e.NewPane);
                }
            }
        }

        private void workspaceDocking_ActivePaneChanged(object sender, ActivePangeChangedEventArgs e)
        {
            // No new pane means focus left the workspace, as during a drag, so the old video grid
            // is flagged as maximizing.
            if (e.NewPane == null && e.OldPane.Content is VideoGrid)
            {
                LogFile.Debug("Dragging Panel - Setting IsMaximizing TRUE");
                (e.OldPane.Content as VideoGrid).IsMaximizing = true;
            }

            if (e.OldPane != null)
            {
                if (e.OldPane.Content is VideoGrid)
                {
                    (e.OldPane.Content as VideoGrid).MuteSelectedCell(true);
                }

                if (e.OldPane.PaneGroup != null && e.OldPane.PaneGroup.IsInToolWindow)
                {
                    VisualStateManager.GoToState(DockingLogicalTreeHelper.GetParentToolWindow((ISplitItem)e.OldPane.PaneGroup), "Deactivated", true);
                }
            }

            if (e.NewPane != null)
            {
                if (e.NewPane.Content is VideoGrid)
                {
                    (e.NewPane.Content as VideoGrid).MuteSelectedCell(false);
                    LogFile.Debug("Dragging Panel - Setting IsMaximizing TRUE");
                }

                if (e.NewPane.PaneGroup != null && e.NewPane.PaneGroup.IsInToolWindow)
                {
                    VisualStateManager.GoToState(DockingLogicalTreeHelper.GetParentToolWindow((ISplitItem)e.NewPane.PaneGroup), "Activated", true);
                    DeactivateAllToolWindowsButThis(e.NewPane);
                }
            }
        }

        /// <summary>
        /// Deactivates every floating dashboard and workspace window except the one holding the
        /// given pane's group.
        /// </summary>
        private void DeactivateAllToolWindowsButThis(RadPane panel)
        {
            foreach (RadPaneExtended dashboardPane in ctlDashboardGroup.RadPanels)
            {
                if (dashboardPane.PaneGroup != null && dashboardPane.PaneGroup.IsInToolWindow && dashboardPane.PaneGroup != panel.PaneGroup)
                {
                    VisualStateManager.GoToState(DockingLogicalTreeHelper.GetParentToolWindow((ISplitItem)dashboardPane.PaneGroup), "Deactivated", true);
                }
            }

            foreach (RadPane workspacePane in workspaceDocking.Panes)
            {
                if (workspacePane.PaneGroup != null && workspacePane.PaneGroup.IsInToolWindow && workspacePane.PaneGroup != panel.PaneGroup)
                {
                    VisualStateManager.GoToState(DockingLogicalTreeHelper.GetParentToolWindow((ISplitItem)workspacePane.PaneGroup), "Deactivated", true);
                }
            }
        }

        /// <summary>
        /// Deactivates every floating workspace and dashboard window, with no exception.
        /// </summary>
        public void DeactivateAllToolWindows()
        {
            foreach (RadPane workspacePane in workspaceDocking.Panes)
            {
                if (workspacePane.PaneGroup != null && workspacePane.PaneGroup.IsInToolWindow)
                {
                    VisualStateManager.GoToState(DockingLogicalTreeHelper.GetParentToolWindow((ISplitItem)workspacePane.PaneGroup), "Deactivated", true);
                }
            }

            foreach (RadPaneExtended dashboardPane in ctlDashboardGroup.RadPanels)
            {
                if (dashboardPane.PaneGroup != null && dashboardPane.PaneGroup.IsInToolWindow)
                {
                    VisualStateManager.GoToState(DockingLogicalTreeHelper.GetParentToolWindow((ISplitItem)dashboardPane.PaneGroup), "Deactivated", true);
                }
            }
        }

        /// <summary>
        /// A floating pane whose group is not a workspace group gets the workspace group style from
        /// resources. The style is assigned only when it differs, so an unchanged group is not
        /// restyled.
        /// </summary>
        private void workspaceDocking_PaneStateChange(object sender, RadRoutedEventArgs e)
        {
            var pane = e.OriginalSource as RadPane;
            if (pane != null && pane.IsFloating)
            {
                RadPaneGroup paneGroup = pane.ParentOfType<RadPaneGroup>();
                if (paneGroup == null || paneGroup is WorkspacePanel)
                {
                    return;
                }

                var groupStyle = (Style)Resources["wksGroupStyle"];
                if (paneGroup.Style == null || !paneGroup.Style.Equals(groupStyle))
                {
                    paneGroup.Style = groupStyle;
                }
            }
        }
    }
}
