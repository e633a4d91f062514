/*
 * A WPF window that installs, uninstalls, starts and stops a service and its "_Agent" companion,
 * one tab each. A one-second dispatcher timer re-reads both services' states and turns them into
 * button enablement and a localized status string in the bound view model. Each button handler
 * first calls SetWaitState to disable every button, issues its request and leaves re-enabling to
 * the next tick. Install and uninstall run on the thread pool and are awaited, so the window stays
 * responsive, while start and stop only issue the request to the service controller.
 */
using System;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.ComponentModel;

namespace Solmevel.ServiceProcess
{
    /// <summary>
    /// Interaction logic for ServiceControllerWindow.xaml
    /// </summary>
    public partial class ServiceManagerWindow : Window
    {
        readonly ServiceController prvServiceController;
        readonly ServiceController prvAgentServiceController;
        readonly string prvServiceName, prvDescription, prvUserName, prvPassword;
        readonly ServiceStartMode prvStartMode;
        readonly ServiceAccount prvServiceAccount;
        readonly string[] prvServicesDependedOn;
        readonly DispatcherTimer prvTimer;
        readonly ServiceManagerViewModel prvViewModel;
        readonly Logger prvLogger;
        readonly bool prvDelayedAutoStart, prvWithoutSwitch;
        public ServiceManagerWindow(ServiceController serviceController, string serviceName, string displayName, ServiceStartMode startMode, ServiceAccount serviceAccont, string description, string userName, string password, bool delayedAutoStart, bool withoutSwitch
            , string[] servicesDependedOn, Logger logger)
        {
            InitializeComponent();
            // Follows the "_Agent" suffix that SelfStartService uses for its own service name.
            prvAgentServiceController = new ServiceController(serviceName + "_Agent");
            prvViewModel = new ServiceManagerViewModel();
            prvViewModel.ServiceStatusText = ServiceProcess.Properties.Resources.ServiceStatus;
            prvViewModel.PropertyChanged += PrvViewModel_PropertyChanged;
            // The FlowDirection resource must hold a member name such as "RightToLeft", or
            // Enum.Parse throws and the window is not built.
            prvViewModel.FlowDirection = (System.Windows.FlowDirection)Enum.Parse(typeof(System.Windows.FlowDirection), ServiceProcess.Properties.Resources.FlowDirection);
            this.DataContext = prvViewModel;
            // A caller-supplied controller is used as given; only when it is null is one created
            // for serviceName.
            prvServiceController = serviceController ?? new ServiceController(serviceName);
            // Throws ArgumentException for a null, empty or whitespace serviceName.
            if (string.IsNullOrWhiteSpace(serviceName)) throw new ArgumentException("Parameter can not be null or empty.", "serviceName");

            this.Title = string.Format(ServiceProcess.Properties.Resources.ServiceManager, serviceName);
            prvLogger = logger;
            // The display name is what the view model shows and what the install call later
            // receives, falling back to the service name.
            if (string.IsNullOrEmpty(displayName))
                prvViewModel.ServiceName = serviceName;
            else
                prvViewModel.ServiceName = displayName;
            prvServiceName = serviceName;
            prvStartMode = startMode;
            prvServiceAccount = serviceAccont;
            prvUserName = userName;
            prvPassword = password;
            prvDescription = description;
            prvDelayedAutoStart = delayedAutoStart;
            prvServicesDependedOn = servicesDependedOn;
            prvWithoutSwitch = withoutSwitch;
            prvTimer = new DispatcherTimer();
            // Runs one refresh at once so the buttons reflect the real state before the first
            // one-second tick.
            Timer_Tick(null, null);
            prvTimer.Interval = new TimeSpan(0, 0, 1);
            // DispatcherTimer raises Tick on the window's thread, so the handler can set bound
            // properties directly.
            prvTimer.Tick += Timer_Tick;
            prvTimer.Start();

        }

        /// <summary>
        /// StatusText is left alone here; SetWaitState clears it when the next operation starts,
        /// so a result message shows until then.
        /// </summary>
        private void PrvViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Tab 0 is the main service and tab 1 the agent; switching relabels the status line
            // and refreshes it at once rather than waiting up to a second.
            if (e.PropertyName == "SelectedTabIndex")
            {
                if (prvViewModel.SelectedTabIndex == 0)
                    prvViewModel.ServiceStatusText = ServiceProcess.Properties.Resources.ServiceStatus;
                else
                    prvViewModel.ServiceStatusText = ServiceProcess.Properties.Resources.ServiceAgentStatus;
                Timer_Tick(null, null);
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {

            try
            {
                // Refresh and the Status read throw when no service of that name exists; the catch
                // below treats any exception as not installed.
                prvServiceController.Refresh();
                prvViewModel.ServiceInstalled = true;

                prvViewModel.IsInstallEnable = false;
                prvViewModel.IsUninstallEnable = true;
                // Start is offered only from Stopped and Stop only from Running; pending and
                // paused states disable both.
                if (prvServiceController.Status == ServiceControllerStatus.Stopped)
                {
                    prvViewModel.IsStartEnable = true;
                    prvViewModel.IsStopEnable = false;
                }
                else if (prvServiceController.Status == ServiceControllerStatus.Running)
                {
                    prvViewModel.IsStartEnable = false;
                    prvViewModel.IsStopEnable = true;
                }
                else
                {
                    prvViewModel.IsStartEnable = false;
                    prvViewModel.IsStopEnable = false;
                }
                // The shared ServiceStatus shows the main service only while its tab is selected.
                // The enum name is the resource key, so Running looks up "Running", and a missing
                // key yields null.
                if (prvViewModel.SelectedTabIndex == 0)
                    prvViewModel.ServiceStatus = ServiceProcess.Properties.Resources.ResourceManager.GetString(prvServiceController.Status.ToString());

                // Reached only when the main service query succeeds; when it throws, the agent
                // buttons keep the values from the previous tick.
                SetAgentStatus();
            }
            catch
            {
                prvViewModel.ServiceInstalled = false;
                prvViewModel.IsInstallEnable = true;
                prvViewModel.IsStartEnable = false;
                prvViewModel.IsStopEnable = false;
                prvViewModel.IsUninstallEnable = false;
                prvViewModel.ServiceStatus = ServiceProcess.Properties.Resources.NotInstalled;
            }
        }
        /// <summary>
        /// Mirrors Timer_Tick for the agent controller and writes ServiceStatus only while the
        /// agent tab (index 1) is selected.
        /// </summary>
        void SetAgentStatus()
        {
            try
            {
                prvAgentServiceController.Refresh();

                prvViewModel.IsAgentInstallEnable = false;
                prvViewModel.IsAgentUninstallEnable = true;
                if (prvAgentServiceController.Status == ServiceControllerStatus.Stopped)
                {
                    prvViewModel.IsAgentStartEnable = true;
                    prvViewModel.IsAgentStopEnable = false;
                }
                else if (prvAgentServiceController.Status == ServiceControllerStatus.Running)
                {
                    prvViewModel.IsAgentStartEnable = false;
                    prvViewModel.IsAgentStopEnable = true;
                }
                else
                {
                    prvViewModel.IsAgentStartEnable = false;
                    prvViewModel.IsAgentStopEnable = false;
                }
                if (prvViewModel.SelectedTabIndex == 1)
                    prvViewModel.ServiceStatus = ServiceProcess.Properties.Resources.ResourceManager.GetString(prvAgentServiceController.Status.ToString());
            }
            catch
            {
                prvViewModel.IsAgentInstallEnable = true;
                prvViewModel.IsAgentStartEnable = false;
                prvViewModel.IsAgentStopEnable = false;
                prvViewModel.IsAgentUninstallEnable = false;
                // Guarded so a missing agent does not overwrite the main service's status on tab
                // 0.
                if (prvViewModel.SelectedTabIndex == 1)
                    prvViewModel.ServiceStatus = ServiceProcess.Properties.Resources.NotInstalled;
            }

        }
        /// <summary>
        /// Start returns once the request is sent; the running state and the re-enabled buttons
        /// appear on a later tick.
        /// </summary>
        void StartService(object sender, RoutedEventArgs e)
        {
            SetWaitState();
            try
            {
                prvServiceController.Start();
            }
            catch (Exception ex)
            {
                if (prvLogger != null)
                    prvLogger.AddLog("OnStartService Event", ex, LoggingLevel.Low);
                prvViewModel.StatusText = ServiceProcess.Properties.Resources.StartUnsuccessful;
            }
        }
        /// <summary>
        /// async void as an event handler, so every exception is caught here; one left uncaught
        /// would reach the dispatcher.
        /// </summary>
        async void InstallService(object sender, RoutedEventArgs e)
        {
            SetWaitState();
            try
            {
                // The call runs on a worker thread and reads the captured fields there. The ninth
                // argument is an empty string when prvWithoutSwitch is true and "s" otherwise.
                await Task.Run(() => InstallHelper.InstallService(prvServiceName, prvViewModel.ServiceName, prvStartMode, prvServiceAccount, prvDescription, prvUserName, prvPassword, prvDelayedAutoStart, prvWithoutSwitch ? "" : "s", prvServicesDependedOn));
                prvViewModel.StatusText = ServiceProcess.Properties.Resources.InstalledSuccessfully;
            }
            catch (Exception ex)
            {
                if (prvLogger != null)
                    prvLogger.AddLog("Install Service", ex, LoggingLevel.Low);
                prvViewModel.StatusText = ServiceProcess.Properties.Resources.InstalledUnsuccessful;
            }

        }
        void StopService(object sender, RoutedEventArgs e)
        {
            SetWaitState();

            try
            {
                prvServiceController.Stop();
            }
            catch (Exception ex)
            {
                if (prvLogger != null)
                    prvLogger.AddLog("StopService Exception", ex, LoggingLevel.Low);
                prvViewModel.StatusText = ServiceProcess.Properties.Resources.StopUnsuccessful;
            }

        }
        async void UnistallService(object sender, RoutedEventArgs e)
        {
            SetWaitState();
            try
            {
                await Task.Run(() => InstallHelper.UninstallService(prvServiceName, prvViewModel.ServiceName));
                prvViewModel.StatusText = ServiceProcess.Properties.Resources.UninstalledSuccessfully;
            }
            catch (Exception ex)
            {
                if (prvLogger != null)
                    prvLogger.AddLog("Uninstall Service", ex, LoggingLevel.Low);
                prvViewModel.StatusText = ServiceProcess.Properties.Resources.UninstalledUnsuccessful;
            }

        }


        #region SelfStart
        void StartAgentService(object sender, RoutedEventArgs e)
        {
            SetWaitState();
            try
            {
                prvAgentServiceController.Start();
            }
            catch (Exception ex)
            {
                if (prvLogger != null)
                    prvLogger.AddLog("Start Agent Service Error", ex, LoggingLevel.Low);
                prvViewModel.StatusText = ServiceProcess.Properties.Resources.StartUnsuccessful;
            }
        }
        async void InstallAgentService(object sender, RoutedEventArgs e)
        {

            SetWaitState();
            try
            {
                await Task.Run(() => InstallHelper.InstallAgent(prvServiceName));
                prvViewModel.StatusText = ServiceProcess.Properties.Resources.InstalledSuccessfully;
            }
            catch (Exception ex)
            {
                if (prvLogger != null)
                    prvLogger.AddLog("Install Agent Service Error", ex, LoggingLevel.Low);
                prvViewModel.StatusText = ServiceProcess.Properties.Resources.InstalledUnsuccessful;
            }

        }
        void StopAgentService(object sender, RoutedEventArgs e)
        {
            SetWaitState();

            try
            {
                prvAgentServiceController.Stop();
            }
            catch (Exception ex)
            {
                if (prvLogger != null)
                    prvLogger.AddLog("Stop Agent Service Error", ex, LoggingLevel.Low);
                prvViewModel.StatusText = ServiceProcess.Properties.Resources.StopUnsuccessful;
            }

        }
        async void UnistallAgentService(object sender, RoutedEventArgs e)
        {
            SetWaitState();
            try
            {
                // The agent is removed by its derived name with a null display name.
                await Task.Run(() => InstallHelper.UninstallService(prvServiceName + "_Agent", null));
                prvViewModel.StatusText = ServiceProcess.Properties.Resources.UninstalledSuccessfully;
            }
            catch (Exception ex)
            {
                if (prvLogger != null)
                    prvLogger.AddLog("Uninstall Agent Service", ex, LoggingLevel.Low);
                prvViewModel.StatusText = ServiceProcess.Properties.Resources.UninstalledUnsuccessful;
            }
        }

        #endregion
        /// <summary>
        /// Clears any earlier result message and disables all eight buttons. Nothing here
        /// re-enables them; the next Timer_Tick sets each one from the service's real state.
        /// </summary>
        void SetWaitState()
        {
            prvViewModel.StatusText = "";
            prvViewModel.IsInstallEnable = false;
            prvViewModel.IsStartEnable = false;
            prvViewModel.IsStopEnable = false;
            prvViewModel.IsUninstallEnable = false;
            prvViewModel.IsAgentInstallEnable = false;
            prvViewModel.IsAgentStartEnable = false;
            prvViewModel.IsAgentStopEnable = false;
            prvViewModel.IsAgentUninstallEnable = false;
        }
    }
    /// <summary>
    /// Bound as the window's DataContext. The window watches its PropertyChanged event for the name
    /// "SelectedTabIndex", so SetValue is expected to raise it under the property's name.
    /// </summary>
    public class ServiceManagerViewModel : DataEntity
    {
        public bool IsInstallEnable { get { return GetValue<bool>(); } set { SetValue(value); } }
        public bool IsUninstallEnable { get { return GetValue<bool>(); } set { SetValue(value); } }
        public bool IsStartEnable { get { return GetValue<bool>(); } set { SetValue(value); } }
        public bool IsStopEnable { get { return GetValue<bool>(); } set { SetValue(value); } }
        public string ServiceName { get { return GetValue<string>(); } set { SetValue(value); } }

        public bool IsAgentInstallEnable { get { return GetValue<bool>(); } set { SetValue(value); } }
        public bool IsAgentUninstallEnable { get { return GetValue<bool>(); } set { SetValue(value); } }
        public bool IsAgentStartEnable { get { return GetValue<bool>(); } set { SetValue(value); } }
        public bool IsAgentStopEnable { get { return GetValue<bool>(); } set { SetValue(value); } }

        public bool ServiceInstalled { get { return GetValue<bool>(); } set { SetValue(value); } }
        public string StatusText { get { return GetValue<string>(); } set { SetValue(value); } }
        public System.Windows.FlowDirection FlowDirection { get { return GetValue<System.Windows.FlowDirection>(); } set { SetValue(value); } }
        /// <summary>
        /// 0 selects the main service tab and 1 the agent tab; Timer_Tick and SetAgentStatus use it
        /// to choose whose state fills ServiceStatus.
        /// </summary>
        public int SelectedTabIndex { get { return GetValue<int>(); } set { SetValue(value); } }

        public string ServiceStatus { get { return GetValue<string>(); } set { SetValue(value); } }
        public string ServiceStatusText { get { return GetValue<string>(); } set { SetValue(value); } }
    }
}
