// Stand-in for the maker's client framework (not available here): logging, the asynchronous executor,
// the site, its host connection, topology, licensing and local host settings. Plain types holding only
// the members that the client calls; there is no server, so a site never finishes initializing.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Threading;
using ZensaLix.Command.Async;
using ZensaLix.Command.Data.Host;
using ZensaLix.Command.Data.Licensing;
using ZensaLix.Command.Data.LocalHost;
using ZensaLix.Command.Data.Joystick;
using ZensaLix.Command.Data.Topology;
using ZensaLix.Command.Data.Users;
using ZensaLix.Command.Data.Users.Profile;

namespace ZensaLix.Command
{
    /// <summary>
    /// Writes to System.Diagnostics.Trace the messages at or above BaseLogLevel.
    /// </summary>
    public class Log
    {
        public enum LogLevel
        {
            Verbose,
            Debug,
            Info,
            Warning,
            Error,
            Fatal,
            Disabled
        }

        public static LogLevel BaseLogLevel { get; set; } = LogLevel.Info;

        public static string LogFolderPrefix { get; set; }

        public static Log GetThisLog() => new Log();

        public static void ClearLogHistory()
        {
        }

        public static void Close() => Trace.Flush();

        public static bool SaveToFile(string filename, Stream stream, bool saveAll) => false;

        public bool DebugEnabled => BaseLogLevel <= LogLevel.Debug;

        public void Verbose(string format, params object[] args) => Write(LogLevel.Verbose, null, format, args);
        public void Debug(string format, params object[] args) => Write(LogLevel.Debug, null, format, args);
        public void Info(string format, params object[] args) => Write(LogLevel.Info, null, format, args);
        public void Warning(string format, params object[] args) => Write(LogLevel.Warning, null, format, args);
        public void Error(string format, params object[] args) => Write(LogLevel.Error, null, format, args);
        public void Error(Exception exception) => Write(LogLevel.Error, exception, exception.Message);
        public void Error(Exception exception, string format, params object[] args) => Write(LogLevel.Error, exception, format, args);

        private static void Write(LogLevel level, Exception exception, string format, params object[] args)
        {
            if (level >= BaseLogLevel && BaseLogLevel != LogLevel.Disabled)
            {
                Trace.WriteLine($"{level}: {(args.Length > 0 ? string.Format(format, args) : format)}{(exception == null ? "" : " " + exception)}");
            }
        }
    }

    public class CommandAPIException : Exception
    {
    }
}

namespace ZensaLix.Command.Protocol
{
    public class MessageAnalyzer
    {
        public static MessageAnalyzer Instance { get; } = new MessageAnalyzer();

        public bool Enabled { get; set; }
    }
}

namespace ZensaLix.Command.Common.Util
{
    public static class UriHelper
    {
        public enum Protocol
        {
            Https
        }

        public static string GenerateUriString(Protocol protocol, string host, int port, string path, string query, string fragment) =>
            new UriBuilder(protocol.ToString().ToLowerInvariant(), host, port, path) { Query = query, Fragment = fragment }.Uri.ToString();
    }
}

namespace ZensaLix.Command.Async
{
    /// <summary>
    /// Runs actions on the dispatcher of the thread that owns the UI.
    /// </summary>
    public abstract class AsyncExecutor
    {
        public abstract void Execute(Action action);

        public abstract void ExecuteSynchronous(Action action);

        public virtual void SetRefThread()
        {
        }
    }

    public class DispatcherAsyncExecutor : AsyncExecutor
    {
        private readonly Dispatcher dispatcher;

        public DispatcherAsyncExecutor(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public override void Execute(Action action) => dispatcher.BeginInvoke(action);

        public override void ExecuteSynchronous(Action action) => dispatcher.Invoke(action);
    }
}

namespace ZensaLix.Command.Data
{
    public class Site
    {
        public enum SiteMode
        {
            Standard,
            Storage,
            Analytics
        }

        public SiteMode Mode { get; set; }
        public HostManager Host { get; } = new HostManager();
        public StorageSite Storage { get; set; }
        public TopologyModel Topology { get; } = new TopologyModel();
        public object Apps { get; set; }
        public TalkManager TalkMgr { get; } = new TalkManager();
        public JoystickManager JoystickMgr { get; set; }
        public LocalHostManager LocalHost { get; } = new LocalHostManager();
        public SiteLicensing Licensing { get; } = new SiteLicensing();
        public SiteLicensing AppLicensing { get; set; }
        public Dictionary<string, string> InitParams { get; } = new Dictionary<string, string>();
        public NetworkCredential Credentials { get; set; }
        public string MinimumAutoEncoder { get; set; }
        public string ClientHostName { get; set; }
        public bool IsInitialized { get; private set; }
        public bool DisableSmartCardManager { get; set; }
        public bool ForceHighOnFullscreen { get; set; }
        public bool DisableVersionCheck { get; set; }
        public bool ForceMp4AudioTrack { get; set; }
        public int MaxSmoothPlaybackSpeed { get; set; }

        public event Action<Site> Initialized;
        public event Action<Site> InitializationFailed;

        /// <summary>
        /// There is no server to connect to: the failure is reported through the executor.
        /// </summary>
        public void Initialize(AsyncExecutor executor, HostManager.HostConnectionScheme scheme, DnsEndPoint endpoint, string clientAppId, byte[] signature)
        {
            Host.EndPoint = endpoint;
            executor.Execute(() => InitializationFailed?.Invoke(this));
        }
    }

    public class StorageSite
    {
        public StorageManager Manager { get; set; }
    }

    public class StorageManager
    {
        public event Action<bool> ObjectsLoaded;

        public void Load()
        {
        }
    }

    public class TalkManager
    {
        public void SetAutoReleaseTimeout(int seconds)
        {
        }
    }
}

namespace ZensaLix.Command.Data.Host
{
    public class HostManager
    {
        public enum HostState
        {
            Disconnected,
            Connected,
            LoggedIn,
            LoggingOut,
            LoggedOut,
            SiteInactive
        }

        public enum HostModelType
        {
            Unknown,
            Updating,
            Hybrid_7532,
            Hybrid_8000,
            Edge,
            Simulator,
            Flex
        }

        public enum HostConnectionScheme
        {
            Https
        }

        public class HostProductInfo
        {
            public HostModelType ModelType { get; set; }
            public Dictionary<string, string> CustomProperties { get; } = new Dictionary<string, string>();
        }

        public HostState State { get; set; }
        public DnsEndPoint EndPoint { get; set; }
        public User LoginUser { get; set; }
        public HostProductInfo ProductInfo { get; } = new HostProductInfo();
        public AccessVerifier AccessVerifier { get; } = new AccessVerifier();
        public object DvrTimesoneList { get; set; }
        public string CurrentSessionId { get; set; }
        public TimeSpan LoginTimeout { get; set; }
        public TimeSpan ConnectTimeout { get; set; }
        public TimeSpan DisconnectTimeout { get; set; }

        public event Action<HostManager, HostState, CommandAPIException> StateChanged;
        public event Action<HostManager, HostProductInfo> ProductInfoChanged;
        public event Action<long> DatabaseSizeWarning;
        public event Action TimeSynchWarning;

        public void Reconnect(TimeSpan interval)
        {
        }
    }

    public class AccessVerifier
    {
        public bool CheckCurrentAccess(params AccessRight[] rights) => false;
    }
}

namespace ZensaLix.Command.Data.Users
{
    public class User
    {
        public UserProfile Profile { get; } = new UserProfile();
        public string Language { get; set; }
    }

    public class UserProfile
    {
        public List<string> AppRights { get; } = new List<string>();
    }
}

namespace ZensaLix.Command.Data.Users.Profile
{
    public enum AccessRight
    {
        LiveVideo,
        RecordedVideo,
        BackupVideo,
        VerifyBackupVideo,
        VideoInfo,
        AdminSystemMonitor,
        AdminAlarmMgr
    }
}

namespace ZensaLix.Command.Data.Licensing
{
    public enum NagScreenStatus
    {
        None,
        Fraud,
        Legacy
    }

    public class SiteLicensing : INotifyPropertyChanged
    {
        public string NagScreenLicenseName { get; set; }
        public NagScreenStatus NagScreenStatus { get; set; }
        public int NagScreenDaysRemaining { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

namespace ZensaLix.Command.Data.Apps.Management
{
    public enum AppStatus
    {
        Installed,
        NeedsUpgrade
    }

    public class AppInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public AppStatus Status { get; set; }
    }
}

namespace ZensaLix.Command.Data.Joystick
{
    public class JoystickManager
    {
        public static bool IsCommandsForwardingEnabled { get; set; }

        public object Configuration { get; set; }
    }
}

namespace ZensaLix.Command.Data.LocalHost
{
    using ZensaLix.Command.Data.LocalHost.Plugin;

    public class LocalHostManager
    {
        public static void InitLogger()
        {
        }

        public static void StopLogger()
        {
        }

        public bool DisableDecode { get; set; }
        public bool StreamingOptimization { get; set; }
        public PluginRenderingFormat RenderingFormat { get; set; }
        public PluginInterpolationMethod InterpolationMethod { get; set; }
        public PluginDeinterlacingMethod DeinterlacingMethod { get; set; }
        public bool HardwareAcceleration { get; set; }
        public bool HardwareAccelerationLimited { get; set; }
        public bool UseHighAccuracyTimers { get; set; }
        public bool UseSystemTemp { get; set; }
        public int H264DecSpeed { get; set; }
        public int DecodingThreads { get; set; }
        public int GapDetectionInterval { get; set; }
        public bool GapDetectionWarning { get; set; }
        public bool DisableSmoothReversePlayback { get; set; }
        public int ReverseBufferSize { get; set; }
        public bool UseLocalCache { get; set; }
        public bool RenderingOptimization { get; set; }
        public int RenderingDecimation { get; set; }
        public int RenderingThreshold { get; set; }
        public int MaxGPULoad { get; set; }
        public bool UseMarchDewarping { get; set; }

        public void Stop()
        {
        }
    }
}

namespace ZensaLix.Command.Data.LocalHost.Plugin
{
    public enum PluginRenderingFormat
    {
        Default
    }

    public enum PluginInterpolationMethod
    {
        Default
    }

    public enum PluginDeinterlacingMethod
    {
        Default
    }
}

namespace ZensaLix.Command.Data.Topology
{
    public class TopologyModel
    {
        public enum SynchState
        {
            OutOfSync,
            InSync
        }

        public List<RootDevice> RootDevices { get; } = new List<RootDevice>();

        public event Action<TopologyModel, SynchState> SynchStateChange;
        public event Action<TopologyModel, TopologyEntity> NodeAdded;

        public IEnumerable<RootDevice> GetRootDevicesInUserSystemTerritory() => RootDevices;
    }

    public class TopologyEntity
    {
    }

    public class RootDevice : TopologyEntity
    {
        public Dictionary<string, DeviceChannel> Channels { get; } = new Dictionary<string, DeviceChannel>();
    }

    public class AgentRootDevice : RootDevice
    {
        public void SetIncludeGPSStream(bool include)
        {
        }
    }

    public class SystemTreeFolder : TopologyEntity
    {
    }

    public class DeviceChannel : TopologyEntity
    {
    }

    public class AlarmSource : TopologyEntity
    {
    }

    public class LogicalEntity : TopologyEntity
    {
        public LogicalItem Item { get; set; }
    }

    public class LogicalItem
    {
    }

    public class LogicalSwitchSourceItem : LogicalItem
    {
    }

    public class LogicalTalkChannelItem : LogicalItem
    {
    }

    public class LogicalMapItem : LogicalItem
    {
    }

    public class LogicalViewItem : LogicalItem
    {
    }

    public class LogicalAlarmSourceItem : LogicalItem
    {
    }

    public class LogicalChannelItem : LogicalItem
    {
    }
}
