/*
 * Hosts a settings dialog whose view model copies the scheduling mode, daily times, period,
 * service port and connection string from Program.InternalData into bindable properties. A
 * one-second DispatcherTimer checks whether the service named MinolinDFaceDeviceService is
 * installed and sets ServiceStatus to the matching caption. ChangeServiceState later compares that
 * caption to choose between uninstalling and installing. OK runs Validation, which prunes blank
 * time rows and fills ErrorItems. Only when Validation passes are the values written back and
 * saved, and the dialog closed with a true result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Solmevel.Presentation;
using Solmevel.Presentation.Controls;
using Solmevel.ServiceProcess;
using System.ServiceProcess;
using System.ComponentModel;
using Minolin.Talrilia.DFace.IPC;
using System.Windows.Threading;
using Solmevel;
using Minolin.Talrilia.DFace.Properties;

namespace Minolin.Talrilia.DFace
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            InitializeComponent();

            this.DataContext = new SettingsWindowViewModel(this);
        }
    }

    /// <summary>
    /// ErrorVisibility and ThirdRadioButton have no storage of their own, and each attribute names
    /// one computed property followed by the properties it is derived from.
    /// </summary>
    [Dependency("ErrorVisibility", "ErrorItems")]
    [Dependency("ThirdRadioButton", "IsTimesOfDay", "IsSchedulingDisabled")]
    public class SettingsWindowViewModel : PresentationEntity
    {
        private SettingsWindow prvSettingsWindow;
        /// <summary>
        /// Takes a snapshot of the stored settings, and edits stay on this object until OK writes
        /// them back. ServiceStatus stays null until the first tick, one second later.
        /// </summary>
        public SettingsWindowViewModel(SettingsWindow settingsWindow)
        {
            ServiceStateButtonEnabled = true;
            prvSettingsWindow = settingsWindow;
            TimesOfDay = new ObservableCollection<TimeItemViewModel>();
            TimesOfDay.AddRange(Program.InternalData.TimesOfDay.Select(n => new TimeItemViewModel() { Time = n }));
            IsTimesOfDay = Program.InternalData.IsTimesOfDay;
            IsSchedulingDisabled = Program.InternalData.IsSchedulingDisabled;
            Periode = Program.InternalData.Periode;
            ConnectionString = Program.InternalData.ConnectionString;
            ServicePort = Program.InternalData.ServicePort;
            prvTimer = new DispatcherTimer();
            prvTimer.Tick += PrvTimer_Tick;
            prvTimer.Interval = new TimeSpan(0, 0, 1);
            prvTimer.Start();
            prvSettingsWindow.Closed += (s, e) => prvTimer.Stop();
        }
        private DispatcherTimer prvTimer;
        /// <summary>
        /// Stopping and restarting the timer makes the one-second interval count from the end of
        /// each service lookup. If GetServices throws, Start is not reached and polling ends.
        /// </summary>
        private void PrvTimer_Tick(object sender, EventArgs e)
        {
            prvTimer.Stop();
            var services = ServiceController.GetServices();
            // An installed service gets the deactivate caption and an absent one gets the activate
            // caption, so the text names the action the button will perform.
            if (services.Any(n => n.ServiceName == "MinolinDFaceDeviceService"))
                ServiceStatus = Resources.ServiceDeactivate;
            else
                ServiceStatus = Resources.ServiceActivate;
            prvTimer.Start();
        }

        public ObservableCollection<TimeItemViewModel> TimesOfDay { get { return GetValue<ObservableCollection<TimeItemViewModel>>(); } set { SetValue(value); } }

        public TimeSpan? Periode { get { return GetValue<TimeSpan?>(); } set { SetValue(value); } }
        public Boolean IsTimesOfDay { get { return GetValue<Boolean>(); } set { SetValue(value); } }

        public string ConnectionString { get { return GetValue<string>(); } set { SetValue(value); } }

        public string ServiceStatus { get { return GetValue<string>(); } set { SetValue(value); } }
        public UInt16? ServicePort { get { return GetValue<UInt16?>(); } set { SetValue(value); } }


        public System.Collections.ObjectModel.ObservableCollection<ErrorItemViewModel> ErrorItems { get { return GetValue<System.Collections.ObjectModel.ObservableCollection<ErrorItemViewModel>>(); } set { SetValue(value); } }


        public Boolean IsSchedulingDisabled { get { return GetValue<Boolean>(); } set { SetValue(value); } }
        /// <summary>
        /// True only in the third scheduling mode, when neither the times-of-day list nor disabling
        /// is selected.
        /// </summary>
        public Boolean ThirdRadioButton { get { return !IsTimesOfDay && !IsSchedulingDisabled; } }

        public String Message { get { return GetValue<String>(); } set { SetValue(value); } }


        public Boolean IsError { get { return GetValue<Boolean>(); } set { SetValue(value); } }

        public Boolean ServiceStateButtonEnabled { get { return GetValue<Boolean>(); } set { SetValue(value); } }

        public Visibility ErrorVisibility { get { return ErrorItems == null ? Visibility.Collapsed : Visibility.Visible; } }

        private void OnDatabaseValidation()
        {

        }
        private void CloseError()
        {
            ErrorItems = null;
        }
        /// <summary>
        /// The button stays disabled until InstallHelper reports back, so a second command cannot
        /// be started in the meantime.
        /// </summary>
        private void ChangeServiceState()
        {
            ServiceStateButtonEnabled = false;
            // Chooses the command by comparing against the caption set by the timer. Before the
            // first tick ServiceStatus is null, so the install branch runs.
            if (ServiceStatus == Resources.ServiceDeactivate)
                InstallHelper.RunServiceCommand(InstallHelper.Command.Uninstall,n => 
                {
                    // The result is applied through the window's Dispatcher so that bound
                    // properties change on the UI thread. Only the Error exit code sets Message,
                    // and the button is re-enabled for any outcome.
                    prvSettingsWindow.Dispatcher.BeginInvoke(new Action(() => 
                    {
                        if (n == InstallHelper.ExitCode.Error)
                        {
                            Message = Resources.ServiceUninstallError;
                        }
                        ServiceStateButtonEnabled = true;
                    }));
                }, logger: Program.Logger);
            else
                InstallHelper.RunServiceCommand(InstallHelper.Command.Install, n =>
                {
                    prvSettingsWindow.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (n == InstallHelper.ExitCode.Error)
                        {
                            Message = Resources.ServiceInstallError;
                        }
                        ServiceStateButtonEnabled = true;
                    }));
                }, logger: Program.Logger);
        }

        /// <summary>
        /// Collects every problem instead of stopping at the first, and returns true only when none
        /// were found.
        /// </summary>
        private bool Validation()
        {
            var itemerrors = new System.Collections.ObjectModel.ObservableCollection<ErrorItemViewModel>();
            // Blank rows are removed from the bound list itself, so they disappear on screen and
            // later Time.Value reads here and in OK cannot meet null.
            TimesOfDay.RemoveBy(n => n.Time == null);
            if(IsTimesOfDay)
            {
                if(TimesOfDay.Count == 0)
                {
                    itemerrors.Add(new ErrorItemViewModel()
                    {
                        Title = Resources.Scheduling,
                        Description = Resources.AtLeastEnterOneTime
                    });
                }
                else if(TimesOfDay.Select(n => n.Time.Value).GroupBy(n => n).Any(n => n.Count() > 1))
                {
                    itemerrors.Add(new ErrorItemViewModel()
                    {
                        Title = Resources.Scheduling,
                        Description = Resources.DuplicateTimeInDailyList
                    });
                }
            }
            else
            {
                // This branch also covers disabled scheduling, so a period is required whenever
                // times-of-day mode is off.
                if(Periode == null)
                {
                    itemerrors.Add(new ErrorItemViewModel()
                    {
                        Title = Resources.Scheduling,
                        Description = Resources.InvalidTime
                    });
                }
            }
            if (ServicePort == null)
            {
                itemerrors.Add(new ErrorItemViewModel()
                {
                    Title = Resources.ServicePort,
                    Description = Resources.InvalidServicePort
                });
            }
            // Only null is rejected, so an empty connection string passes.
            if(ConnectionString == null)
            {
                itemerrors.Add(new ErrorItemViewModel()
                {
                    Title = Resources.DatabaseSettings,
                    Description = Resources.InvalidDatabaseSettings
                });
            }
            // An empty list is stored as null so that ErrorVisibility collapses the error panel.
            if (itemerrors.Count > 0)
            {
                ErrorItems = itemerrors;
            }
            else
            {
                ErrorItems = null;
            }
            return itemerrors.Count == 0;

        }

        private void OK()
        {
            if (Validation())
            {
                // Time.Value and ServicePort.Value cannot meet null here, because Validation has
                // just removed blank rows and rejected a missing port.
                Program.InternalData.IsTimesOfDay = IsTimesOfDay;
                Program.InternalData.IsSchedulingDisabled = IsSchedulingDisabled;
                // The stored list is cleared and refilled, so it ends up with exactly the pruned
                // rows in on-screen order.
                Program.InternalData.TimesOfDay.Clear();
                Program.InternalData.TimesOfDay.AddRange(TimesOfDay.Select(n => n.Time.Value));
                Program.InternalData.Periode = Periode;
                Program.InternalData.ServicePort = ServicePort.Value;
                Program.InternalData.ConnectionString = ConnectionString;
                Program.InternalData.SaveData();
                // Setting DialogResult closes a window shown with ShowDialog and makes that call
                // return this value.
                prvSettingsWindow.DialogResult = true;
            }
        }

        private void Cancel()
        {
            prvSettingsWindow.DialogResult = false;
        }
    }

    /// <summary>
    /// Holds a nullable time so that a row can exist with no value while being edited.
    /// </summary>
    public class TimeItemViewModel : PresentationEntity
    {
        public TimeSpan? Time { get { return GetValue<TimeSpan?>(); } set { SetValue(value); } }
    }
}
