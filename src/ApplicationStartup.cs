using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ZensaLix.Command;
using ZensaLix.Command.UI;
using ZensaLix.Command.UI.Localization;
using Microsoft.Win32;
using Spotlight.Wpf;

namespace Spotlight.Wpf
{
    public class ApplicationStartup
    {
        
        private static readonly Log log = Log.GetThisLog();
        private static readonly string productName = Assembly.GetExecutingAssembly()?.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? "Command Client";
        internal static bool NavigatePostLogin { get; set; }
        /// <summary>
        /// Keys compare case-insensitively, so "ThirdParty" and "thirdparty" are the same entry.
        /// </summary>
        private static readonly Dictionary<string, string> commandLineArguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        [STAThread]
        [LoaderOptimization(LoaderOptimization.MultiDomainHost)]
        public static void Main(string[] args)
        {
            bool createdMutex = false;
            
            // The mutex is named after the product and is requested with initial ownership;
            // createdMutex is true only in the first process to create it.
            using (var mutex = new Mutex(true, productName, out createdMutex))
            {
                if (args.Length > 0)
                {
                    commandLineArguments.Clear();
                    // A quoted URL loses its opening quote, so the prefix below is found.
                    string data = args[0].TrimStart('"');
                    string protocolFormat = data.StartsWith("commandclient://") ? data.Remove(0, "commandclient://".Length) : data;
                    string parameters = data.EndsWith("/") ? protocolFormat.Remove(protocolFormat.Length - 1, 1) : data.EndsWith("/\"") ? protocolFormat.Remove(protocolFormat.Length - 2, 2) : protocolFormat;

                    foreach (string parameter in parameters.ToString().Split('&'))
                    {
                        // Pairs without '=' are skipped, the first of duplicate keys wins, and for
                        // "a=b=c" only "b" is kept as the value.
                        string[] split = parameter.Split('=');
                        if (split.Length > 1 && !commandLineArguments.ContainsKey(split[0]))
                            commandLineArguments.Add(split[0], split[1]);
                    }

                    if (commandLineArguments.Count>0)
                    {
                        bool isThirdParty = false;
                        if (commandLineArguments.ContainsKey("thirdparty"))
                        {
                            
                            // A missing or unparsable value leaves isThirdParty false; "True" and
                            // "true" both parse.
                            Boolean.TryParse(commandLineArguments["thirdparty"], out isThirdParty);
                        }
                        if (isThirdParty)
                        {
                            string thisProcessName = productName + ":" + CommandClientApplicationConstants.ClientAppID;
                            // In the first instance, the mutex is released only after Run returns,
                            // so the name stays held for the whole session.
                            if (createdMutex)
                            {
                                try
                                {
                                    NavigatePostLogin = true;
                                    ApplicationStartup.RunClient();
                                }
                                finally
                                {
                                    mutex.ReleaseMutex();
                                }
                            }
                            else
                            {
                                IEnumerable<Process> processes = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Where(ccp => ccp.Id != Process.GetCurrentProcess().Id);

                                if (processes.Count() == 1)//there is another one running. Pass the data to existing process and shutdown this new one
                                {
                                    IntPtr currentInstanceAddress = processes.First().MainWindowHandle;
                                    // cbData counts the bytes of parameters in the system default
                                    // encoding.
                                    WinApi.COPYDATASTRUCT parms = new WinApi.COPYDATASTRUCT() { dwData = System.IntPtr.Zero, lpData = parameters, cbData = System.Text.Encoding.Default.GetByteCount(parameters) };
                                    // SendMessage blocks until the running instance has handled
                                    // WM_COPYDATA, so the data is delivered before the broadcast
                                    // below is posted.
                                    WinApi.SendMessage(currentInstanceAddress, WinApi.WM_COPYDATA, System.IntPtr.Zero, ref parms);
                                    //Tell the application to navigate to the feature
                                    WinApi.PostMessage((IntPtr)WinApi.HWND_BROADCAST, WinApi.WM_SHOWFIRSTINSTANCE, (IntPtr)WinApi.WM_NAVIGATETOAPPMODULE, IntPtr.Zero);
                                }
                                else if (processes.Count() > 1)
                                {
                                    //Should never happen that we have a second instace and a third as well. Just load the new one
                                    NavigatePostLogin = true;
                                    ApplicationStartup.RunClient();
                                }
                            }
                        }
                        else
                        {
                            ApplicationStartup.RunClient();
                        }
                    }
                }
                else
                {
                    ApplicationStartup.RunClient();
                }
            }
        }

        /// <summary>
        /// With startInNewAppDomain it runs a new client in a separate AppDomain, otherwise in the
        /// current one. Being async void, it returns to its caller only at the await, after the
        /// blocking DoCallBack.
        /// </summary>
        internal static async void RunClient(bool startInNewAppDomain = false, Dictionary<string, string> args = null)
        {
            if (startInNewAppDomain)
            {
                string friendlyName = Thread.GetDomain().FriendlyName;
                AppDomainSetup appDomainSetup = new AppDomainSetup()
                {
                    ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                    ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
                };

                // The name is the GUID with dots in place of dashes, followed by the current
                // domain's friendly name.
                AppDomain newAppDomain = AppDomain.CreateDomain($"{Guid.NewGuid().ToString().Replace("-", ".")}.{friendlyName}", null, appDomainSetup);
                string newAppDomainFriendlyName = newAppDomain.FriendlyName;

                if (args?.Count() > 0)
                {
                    // The pairs are stored in the new domain under
                    // "CommandLineArgsFromLastDomain"; a null or empty dictionary stores nothing.
                    newAppDomain.SetData("CommandLineArgsFromLastDomain", args);
                }

                // DoCallBack runs the lambda inside the new domain and blocks until the client
                // started there leaves its Run loop.
                newAppDomain.DoCallBack(() =>
                {
                    NavigatePostLogin = true;
                    ApplicationStartup.RunClient();
                });

                // Unloading runs on a thread-pool thread; a CannotUnloadAppDomainException is
                // logged, not thrown.
                await Task.Run(() =>
                {
                    try
                    {
                        log.Debug($"unloading app domain {newAppDomainFriendlyName}...");
                        AppDomain.Unload(newAppDomain);
                        log.Debug($"app domain {newAppDomainFriendlyName} unloaded");
                    }
                    catch (CannotUnloadAppDomainException e)
                    {
                        log.Error(e, $"Unable to unload app domain  {newAppDomainFriendlyName}: {e.Message}");
                    }
                });
            }
            else
            {
                ApplicationStartup.RunClient();
            }
        }

        /// <summary>
        /// Calls to RunClient() with no arguments bind to this parameterless overload, not to the
        /// optional-parameter one. It builds App, whose constructor reads the .params file and
        /// command line. It then loads App.xaml and blocks in Run until shutdown.
        /// </summary>
        private static void RunClient()
        {
            var application = new App();
            application.InitializeComponent();
            application.Run();
        }

    }


}
