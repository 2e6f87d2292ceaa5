// Stand-in for the maker's client UI framework (Command.UI, not available here): the UI context, panel
// contracts, panels, toolbars, dialogs, controls, localization and client data that the client uses.
// Plain WPF types holding only the members that the client calls. The workspace and dashboard answer
// their prompts as if the user had confirmed, later on the dispatcher, as a prompt would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using ZensaLix.Command.Async;
using ZensaLix.Command.Data;
using ZensaLix.Command.Data.Apps.Management;
using ZensaLix.Command.Data.Host;
using ZensaLix.Command.Data.Topology;
using ZensaLix.Command.UI.Apps;
using ZensaLix.Command.UI.ClientData;
using ZensaLix.Command.UI.Dialogs;
using ZensaLix.Command.UI.Panels;
using ZensaLix.Command.UI.Theme.Controls;
using ZensaLix.Command.UI.Theme.Icons;
using ZensaLix.Command.UI.Theme.Logos;
using ZensaLix.Command.UI.ViewModel.Apps;

namespace ZensaLix.Command.UI
{
    public enum MasterPanelType
    {
        None,
        Login,
        Navigation,
        Evidence,
        Workspace,
        Dashboard,
        Toolbar
    }

    public class PanelRequestHandlerArgs : EventArgs
    {
    }

    public delegate void PanelRequestHandler(IMasterPanel panel, PanelRequestHandlerArgs args);

    public delegate void PanelManagerUpdateHandler(IPanelManager panelManager, IMasterPanel panel);

    public delegate void PanelsManagerUpdateHandler(IPanelManager panelManager, IEnumerable<IMasterPanel> panels);

    public delegate void PanelManagerRestoredHandler(PanelRestoredEventArgs args);

    public class PanelRestoredEventArgs : EventArgs
    {
        public PanelRestoredEventArgs(string serializationTag)
        {
        }

        public bool Managed { get; set; }
    }

    public interface IMasterPanel
    {
        MasterPanelType PanelType { get; }

        event PanelRequestHandler RequestShow;

        event PanelRequestHandler RequestHide;

        void OnUserClose(bool force);
    }

    public interface IPanelManager
    {
        IEnumerable<IMasterPanel> Panels { get; }

        event PanelManagerUpdateHandler PanelAdded;

        event PanelManagerUpdateHandler PanelRemoved;

        event PanelsManagerUpdateHandler PanelsRemoved;

        void Add(IMasterPanel panel);

        void Remove(IMasterPanel panel);

        void Remove(IEnumerable<IMasterPanel> panels);

        void CloseDuplicateTabs(IMasterPanel panel);

        void ShowDialog(BaseDialog dialog);

        void RestoreLayout(object layout);

        void ResetLayout();
    }

    public interface ITopologyEntityUI
    {
        TopologyEntity BaseObject { get; }
    }

    public static class IMasterPanelUtils
    {
        public static bool IMasterPanelAreSame(IMasterPanel first, IMasterPanel second) => ReferenceEquals(first, second);
    }

    public abstract class MasterPanelBase : UserControl, IMasterPanel, IDisposable
    {
        public abstract MasterPanelType PanelType { get; }

        public TextBlock Title { get; } = new TextBlock();

        public bool IsMaximizing { get; set; }

        public event PanelRequestHandler RequestShow;

        public event PanelRequestHandler RequestHide;

        public virtual void Initialize(UIContext context)
        {
        }

        public void OnUserClose(bool force)
        {
        }

        public void Dispose()
        {
        }
    }

    public class AlarmPopupManager
    {
        public AlarmPopupManager(UIContext context)
        {
        }

        public void CloseMonitor()
        {
        }
    }

    public class UIContext
    {
        public const string BRAND_INFO_LOGO_URI = "BrandInfoLogoUri";

        public IPanelManager PanelMgr { get; set; }
        public WorkspacePanel ActionMgr { get; set; }
        public AlarmPopupManager AlarmPopupManager { get; set; }
        public AppUIManagement AppUIManagement { get; } = new AppUIManagement();
        public ClientDataManager ClientData { get; } = new ClientDataManager();
        public AsyncExecutor AsyncExecutor { get; private set; }
        public Site Site { get; private set; }
        public ResourceDictionary ResourceBrandInfo { get; private set; }
        public DashboardPaneGroup DashboardGroup { get; set; }
        public NavigationPanel NavigationPanel { get; set; }
        public EvidencePanel EvidencePanel { get; set; }
        public string ApplicationTitle { get; set; }
        public string ProductName { get; set; }
        public string Version { get; set; }
        public bool CanDisplayGPS { get; set; }
        public bool ForceGPS { get; set; }
        public bool DebugMode { get; set; }

        public event Action<ResourceDictionary> AppBrandInfo;

        public void Init(AsyncExecutor executor, Panel videoHolder, object options) => AsyncExecutor = executor;

        public void InitSite() => Site = new Site();

        public bool IsValidSession() => Site?.Host.State == HostManager.HostState.LoggedIn;

        public void SetResourceBrand(ResourceDictionary brandInfo)
        {
            ResourceBrandInfo = brandInfo;
            AppBrandInfo?.Invoke(brandInfo);
        }

        public void Reset()
        {
        }

        public void SaveLayoutAtLogout()
        {
        }

        public void SaveAndLogout(Action completed) => completed();
    }
}

namespace ZensaLix.Command.UI.Panels
{
    public class WorkspacePanel : RadPaneGroup, IPanelManager
    {
        public IEnumerable<IMasterPanel> Panels => Items.OfType<RadPane>().Select(pane => pane.Content).OfType<IMasterPanel>().ToList();

        public event PanelManagerUpdateHandler PanelAdded;
        public event PanelManagerUpdateHandler PanelRemoved;
        public event PanelsManagerUpdateHandler PanelsRemoved;
        public event EventHandler<bool> Changed;

        public static bool TryParseSerializationTag(string tag, out string contentType, out string contentId)
        {
            contentType = contentId = null;
            return false;
        }

        public void Initialize(UIContext context)
        {
        }

        public void Add(IMasterPanel panel)
        {
            RadPaneExtended pane = CreateRadPaneForWorkspace();
            pane.Content = panel;
            Items.Add(pane);
            PanelAdded?.Invoke(this, panel);
        }

        public void Remove(IMasterPanel panel)
        {
            Items.Remove(Items.OfType<RadPane>().FirstOrDefault(pane => pane.Content == panel));
            PanelRemoved?.Invoke(this, panel);
        }

        public void Remove(IEnumerable<IMasterPanel> panels)
        {
            foreach (IMasterPanel panel in panels.ToList())
            {
                Items.Remove(Items.OfType<RadPane>().FirstOrDefault(pane => pane.Content == panel));
            }

            PanelsRemoved?.Invoke(this, panels);
        }

        public void CloseAllPanels() => Remove(Panels);

        public void CloseDuplicateTabs(IMasterPanel panel)
        {
        }

        public void ShowDialog(BaseDialog dialog)
        {
        }

        public void RestoreLayout(object layout)
        {
        }

        public void ResetLayout()
        {
        }

        public void LaunchEntity(TopologyEntity entity, object options, bool activate)
        {
        }

        public RadPaneExtended CreateRadPaneForWorkspace() => new RadPaneExtended();

        public void RestorePaneContent(RadPane pane, string contentType, string contentId, bool activate)
        {
        }

        public bool IsPanelAlreadyOpen(IMasterPanel panel, bool activate, ref IMasterPanel openPanel) => false;

        public void SetSerializationTags()
        {
        }

        public List<string> GetFullscreenPanelsTags() => new List<string>();

        public void SetFullscreenPanels(List<string> tags)
        {
        }

        public void NotifyLayoutLoaded()
        {
        }

        public bool CloseAllPanelsPrompt(bool interactive, bool closeDashboard) => Confirm();

        public void CheckAllPanelsSaved() => Confirm();

        public void SaveAllPanelsPrompt() => Confirm();

        public void RestoreLayoutPrompt(bool firstOpen) => Confirm();

        private bool Confirm()
        {
            Dispatcher.BeginInvoke(new Action(() => Changed?.Invoke(this, true)));
            return false;
        }
    }

    public class DashboardPaneGroup : RadPaneGroup
    {
        public bool IsPinned { get; set; } = true;

        public IEnumerable<RadPaneExtended> RadPanels => Items.OfType<RadPaneExtended>().ToList();

        public event EventHandler<bool> Changed;

        public void AttachContext(UIContext context)
        {
        }

        public void DetachContext()
        {
        }

        public void RemoveAllPanels() => Items.Clear();

        public void ListenSelectionChangedEvent(bool listen)
        {
        }

        public bool TryCloseAllPanelsPrompt(bool interactive, bool first)
        {
            Dispatcher.BeginInvoke(new Action(() => Changed?.Invoke(this, true)));
            return false;
        }
    }

    public class NavigationPanel : MasterPanelBase
    {
        public override MasterPanelType PanelType => MasterPanelType.Navigation;

        public void SaveLayout(WpfAppLayout layout)
        {
        }

        public void RestoreLayout(WpfAppLayout layout)
        {
        }
    }

    /// <summary>
    /// Placed beside navigation, in the navigation group.
    /// </summary>
    public class EvidencePanel : MasterPanelBase
    {
        public override MasterPanelType PanelType => MasterPanelType.Navigation;
    }

    public class HealthPanel : MasterPanelBase
    {
        public override MasterPanelType PanelType => MasterPanelType.Dashboard;
    }

    public class AlarmsPanel : MasterPanelBase
    {
        public override MasterPanelType PanelType => MasterPanelType.Dashboard;
    }

    public class ExportPanel : MasterPanelBase
    {
        public override MasterPanelType PanelType => MasterPanelType.Dashboard;
    }

    public class VideoGrid : MasterPanelBase
    {
        public override MasterPanelType PanelType => MasterPanelType.Workspace;

        public object MediaInfoControl { get; private set; }

        public void SetMediaInfoContent(object content, bool show, bool pinned, object options) => MediaInfoControl = content;

        public void ActivateJoystick()
        {
        }

        public void DeactivateJoystick()
        {
        }

        public void MuteSelectedCell(bool mute)
        {
        }
    }
}

namespace Command.UI.Panels
{
    using ZensaLix.Command;
    using ZensaLix.Command.UI;

    public delegate void SiteInitializationHandler(HostManager.HostConnectionScheme scheme, string address, int port, NetworkCredential credential);

    public class LoginPanel : MasterPanelBase
    {
        public override MasterPanelType PanelType => MasterPanelType.Login;

        public event Action<bool> ManageBusySpinner;

        public void EnableDebug(bool enable)
        {
        }

        public void SetSiteInitialization(SiteInitializationHandler initSite, Action initUI, Action resetConnection)
        {
        }

        public void SetUnavailableHostState(bool unavailable)
        {
        }

        public void OnHostConnectionStateChanged(HostManager host, HostManager.HostState state, CommandAPIException error)
        {
        }
    }
}

namespace ZensaLix.Command.UI.Toolbars
{
    public delegate void SaveLogsHandler(Stream stream, string filename, bool saveAll);

    public class MainMenuToolbar : MasterPanelBase
    {
        public override MasterPanelType PanelType => MasterPanelType.Toolbar;

        public event SaveLogsHandler SaveLogs;

        public event EventHandler LogOut;
    }

    public class MainToolbar : MasterPanelBase
    {
        public override MasterPanelType PanelType => MasterPanelType.Toolbar;
    }

    public class DebugStatusToolbar : UserControl
    {
        public void Initialize(UIContext context)
        {
        }

        public void Reset()
        {
        }
    }
}

namespace ZensaLix.Command.UI.Controls
{
    using ZensaLix.Command.UI.Dialogs.Controls;

    public class BrandLogo : ContentControl
    {
        public void SetContent(Uri logoUri, LogoMNCommand fallback) => Content = logoUri;

        public void SetContent(LogoMNCommand logo, string tooltip) => Content = logo;
    }

    public class AddNewItemDropDown : Control
    {
        public void Initialize(UIContext context)
        {
        }
    }

    public class AppIcon : ContentControl
    {
    }

    public class GPSMediaInfoContentControl : ContentControl
    {
        public GPSMediaInfoContentControl(UIContext context, VideoGrid grid)
        {
        }
    }

    public static class DragDropHelper
    {
        public static VideoSphereDragCue CurrentDragCue { get; set; }

        public static bool GetIsHandled(Telerik.Windows.DragDrop.DragEventArgs e) => e.Handled;

        public static void SetIsHandled(bool handled, Telerik.Windows.DragDrop.DragEventArgs e) => e.Handled = handled;

        public static object GetPayload(Telerik.Windows.DragDrop.DragEventArgs e) => e.Data?.GetData("DragData");
    }
}

namespace ZensaLix.Command.UI.Apps.Common.ControlExtensions
{
    public static class ControlExtensions
    {
        public static T FindChildByType<T>(this DependencyObject element) where T : DependencyObject => element.ChildrenOfType<T>().FirstOrDefault();
    }
}

namespace ZensaLix.Command.UI.Dialogs
{
    public class BaseDialog : ContentControl
    {
        public string DialogTitle { get; set; }
        public bool? DialogResult { get; set; }
        public bool CanClose { get; set; }
        public bool AcceptEscape { get; set; }
        public Icon Icon { get; set; }

        public event EventHandler<WindowClosedEventArgs> Closed;
    }

    public class OKCancelDialog : BaseDialog
    {
        public enum DialogType
        {
            OK,
            OKOnly,
            OKCancel,
            Cancel
        }

        public enum DialogStatusType
        {
            None,
            Warning,
            Stop
        }

        public OKCancelDialog(string title, string message, DialogType type, DialogStatusType status = DialogStatusType.None)
        {
            DialogTitle = title;
            Content = message;
        }
    }

    public class DialogTarget : Grid
    {
        public void Show(BaseDialog dialog) => Children.Add(dialog);

        public void RemoveAllDialogs() => Children.Clear();
    }
}

namespace ZensaLix.Command.UI.Dialogs.Controls
{
    public class VideoSphereDragCue : ContentControl
    {
        public bool IsDropPossible { get; set; }

        public void SetDragTooltipText(string text, bool isError, bool isWarning) => ToolTip = text;
    }
}

namespace ZensaLix.Command.UI.Assets.Icons
{
    public class IconWarning : Icon
    {
    }

    public class IconError : Icon
    {
    }
}

namespace ZensaLix.Command.UI.Keyboards
{
    public class KeyboardManager
    {
        public static KeyboardManager Instance { get; } = new KeyboardManager();

        public void Close()
        {
        }
    }
}

namespace ZensaLix.Command.UI.Util
{
    public static class TimeZoneHelper
    {
        public static class TimeZoneData
        {
            public static void UpdateTimezoneList(object timeZones)
            {
            }
        }
    }
}

namespace ZensaLix.Command.UI.Apps
{
    public class AppUIManagement
    {
        public class AppLoadedEventArgs : EventArgs
        {
            public AppUIInfo AppUIInfo { get; set; }
        }

        public AppUIManagement()
        {
            Current = this;
        }

        public static string AppDir { get; set; }
        public static AppUIManagement Current { get; private set; }
        public bool ExistsSomeAppToBeWaitedOnLoad => false;
        public bool IsTransportAppRunning => false;
        public bool IsInError { get; set; }
        public List<AppUIInfo> Apps { get; } = new List<AppUIInfo>();

        public event EventHandler<AppLoadedEventArgs> ClientAppLoaded;
        public event EventHandler<bool> AppLoadingCompleted;

        public void Initialize(UIContext context)
        {
        }
    }
}

namespace ZensaLix.Command.UI.ViewModel.Apps
{
    public class AppUIInfo
    {
        public enum ClientAppStatus
        {
            NotLoaded,
            Loaded
        }

        public AppInfo AppInfo { get; set; }
        public bool IsClientCompatible { get; set; }
        public ClientAppStatus ClientStatus { get; set; }
    }
}

namespace ZensaLix.Command.UI.ClientData
{
    public class ClientDataManager
    {
        public ClientPreferences ClientPreferences { get; } = new ClientPreferences();

        public WpfAppLayout WpfClientAppLayout { get; } = new WpfAppLayout();

        public void Initialize(Site site)
        {
        }
    }

    public class ClientPreferences
    {
        public string Language { get; set; }
        public int TalkTimeout { get; set; }
        public bool RestoreApplicationLayout { get; set; }
    }

    /// <summary>
    /// Holds the saved layout strings and the tags of the panels shown full screen.
    /// </summary>
    public class WpfAppLayout
    {
        private string mainDockingLayout;
        private string workspaceDockingLayout;

        public bool Loaded { get; set; }
        public bool LoadingError { get; set; }
        public List<string> FullscreenPanels { get; private set; } = new List<string>();

        public string GetMainDockingLayout() => mainDockingLayout;
        public void SetMainDockingLayout(string layout) => mainDockingLayout = layout;
        public string GetWorkspaceDockingLayout() => workspaceDockingLayout;
        public void SetWorkspaceDockingLayout(string layout) => workspaceDockingLayout = layout;
        public void SetFullscreenTags(List<string> tags) => FullscreenPanels = tags;
    }
}

namespace ZensaLix.Command.UI.ClientData.ClientObjects
{
    public class SystemPreferences
    {
        public static SystemPreferences Instance { get; } = new SystemPreferences();

        public CustomSettings CustomSettings { get; } = new CustomSettings();
        public NatTraversalSettings NatTraversalSettings { get; } = new NatTraversalSettings();
        public JoystickSettings JoystickSettings { get; } = new JoystickSettings();
        public NativeSettings NativeSettings { get; } = new NativeSettings();
    }

    /// <summary>
    /// No custom setting is set, so each reads as null.
    /// </summary>
    public class CustomSettings
    {
        public string this[string name] => null;
    }

    public class NatTraversalSettings
    {
        public int? QuickResolveTimer { get; set; }
        public bool? WebRtclog { get; set; }
        public int? WebRtcTimeout { get; set; }
        public int? WebRtcWindowSize { get; set; }
        public int? WebRtcDataToWaitBeforeAck { get; set; }
    }

    public class JoystickSettings
    {
        public object GetBindings() => null;
    }

    public class NativeSettings
    {
        public bool DisableDecode { get; set; }
        public bool StreamingOptimization { get; set; }
        public int? RenderingFormat { get; set; }
        public int? InterpolationAlg { get; set; }
        public int? DeInterlaceAlg { get; set; }
        public bool HardwareAcceleration { get; set; }
        public bool HardwareAccelerationLimited { get; set; }
        public bool PermitHighAccuracy { get; set; }
        public bool UseSystemTemp { get; set; }
        public int H264DecSpeed { get; set; }
        public int DecodingThreads { get; set; }
        public int GapDetectionInterval { get; set; }
        public bool GapDetectionWarning { get; set; }
        public bool DisableSmoothRP { get; set; }
        public int MaxReverseBuffer { get; set; }
        public bool UseLocalCache { get; set; }
        public bool RenderingOptimization { get; set; }
        public int RenderingDecimation { get; set; }
        public int RenderingThreshold { get; set; }
        public int MaxGPULoad { get; set; }
        public bool UseMarchDewarping { get; set; }
    }
}
