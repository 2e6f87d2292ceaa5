// Stand-in for the maker's localization (Command.UI, not available here): the language helper and the
// client's strings, in plain English.
using System.ComponentModel;

namespace ZensaLix.Command.UI.Localization
{
    public static class LanguageHelper
    {
        private static event PropertyChangedEventHandler LanguageChanged;

        public static void Initialize()
        {
        }

        public static void ReloadLanguage(string language)
        {
            LanguageChanged?.Invoke(null, new PropertyChangedEventArgs("Language"));
        }

        public static string GetString(string text) => text;

        public static void AddLanguageChangedHandler(PropertyChangedEventHandler handler) => LanguageChanged += handler;

        public static void RemoveLanguageChangedHandler(PropertyChangedEventHandler handler) => LanguageChanged -= handler;
    }

    public static class Strings
    {
        public const string Application_ServerRestart_Warning = "The server is restarting. The client will restart.";
        public const string Application_ServerRestart_Warning_Title = "Server restart";
        public const string Application_UserLogoff_Warning = "You have been logged out. The client will restart.";
        public const string Application_UserLogoff_Warning_Title = "Logged out";
        public const string CESDatabaseSizeNagDialog_Title = "Database size";
        public const string CESTimeSyncNagDialog_Description = "The server time is not synchronized.\\nCheck the time settings of the server.";
        public const string CESTimeSyncNagDialog_Title = "Time synchronization";
        public const string Common_LabelStatus_Warning = "Warning";
        public const string Health_CESDatabaseSize_Description = "The database uses {0} of its space.";
        public const string LicenseNagDialog_Detail_Fraud = "The licence is not valid. It stops working in {0} days.";
        public const string LicenseNagDialog_Detail_FraudExpired = "The licence is not valid and has stopped working.";
        public const string LicenseNagDialog_Detail_Legacy = "This licence is out of date. {0} days remain.";
        public const string LicenseNagDialog_Title_Fraud = "Invalid licence";
        public const string LicenseNagDialog_Title_Legacy = "Out-of-date licence";
        public const string NavigateToRequestedApp_CannotFindApp = "{0} is not installed. Install {1} to open it.";
        public const string NavigateToRequestedApp_ModuleName_BusinessRulesPage = "Business rules";
        public const string NavigateToRequestedApp_StopCurrentActivityAndNavigate = "Stop the current activity in {0} and open {1}?";
        public const string NavigateToRequestedApp_UserDoesNotHaveRights = "You do not have the rights to open {0}.";
        public const string Warning_CouldNotLoadApps = "Some apps could not be loaded.";
        public const string Warning_SomeAppsNotCompatible = "Some apps are not compatible with this client.";
        public const string Warning_SomeAppsRequireUpgrade = "Some apps need an upgrade.";
        public const string WorkspacePanel_ToolTip = "the workspace";
        public const string WorkspacePanel_ToolTip_DropTo = "Drop to";
        public const string WorkspaceTabControl_ToolTip_ViewOpenTabs = "View open tabs";
    }
}
