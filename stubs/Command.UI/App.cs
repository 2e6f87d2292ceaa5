// Stand-in for the maker's app framework (Command.App.Common.* and ZensaLix.Command.App.*, not available
// here): the events and payloads that the client publishes, app constants, and the app service registry.
using System;
using System.Collections.Generic;
using Command.App.Common.Eventing.Payloads;
using Prism.Events;
using ZensaLix.Command.App;
using ZensaLix.Command.App.Common;
using ZensaLix.Command.App.Services;
using ZensaLix.Command.UI;
using ZensaLix.Command.UI.Toolbars;

namespace Command.App.Common.Constants
{
    public static class CommandClientConstants
    {
        public const string SearchlightID = "searchlight";
    }
}

namespace Command.App.Common.Eventing
{
    public class LaunchAppEvent : PubSubEvent<AppAttributes>
    {
    }

    public class NotifyLoginCompletedEvent : PubSubEvent<bool>
    {
    }

    public class NotifyLaunchByThirdPartyEvent : PubSubEvent<ClientLaunchAttributes>
    {
    }

    public class RequestAppModuleNameInViewEvent : PubSubEvent<Action<string>>
    {
    }
}

namespace Command.App.Common.Eventing.Payloads
{
    public class ClientLaunchAttributes
    {
        public string ServerIP { get; set; }
        public string Protocol { get; set; }
        public int Port { get; set; }
    }

    public class AppAttributes
    {
        public string AppID { get; set; }
        public string ModuleRequested { get; set; }
        public Dictionary<string, string> ArgumentsRequested { get; set; }
    }
}

namespace ZensaLix.Command.App
{
    public interface IApp
    {
        string Id { get; }
    }
}

namespace ZensaLix.Command.App.Common
{
    public interface IPanel
    {
        string SerializationTag { get; }
    }
}

namespace ZensaLix.Command.App.Services
{
    public enum ServiceCreation
    {
        Immediate
    }
}

namespace ZensaLix.Command.App.Utilities
{
    public class DebugResourceHelper
    {
        public DebugResourceHelper(UIContext context)
        {
        }

        public void Initialize(MainToolbar toolbar)
        {
        }
    }
}

namespace ZensaLix.Command.UI.Apps.Services
{
    public interface IPanelService
    {
        List<IPanel> AddedPanels { get; }
    }

    /// <summary>
    /// No app registers services here, so no service is found.
    /// </summary>
    public static class AppServiceRegistry
    {
        public static T GetClientAppService<T>(IApp app, ServiceCreation creation) where T : class => null;
    }
}
