/*
 * Backs the settings window by copying stored settings from Program.InternalData into bindable
 * properties, then validating them on OK and writing them back before saving. A one-second
 * dispatcher timer checks whether the service named MinolinTFaceDeviceService is registered and
 * sets the status text to either the deactivate or the activate label. ChangeServiceState reads
 * that label to choose between uninstall and install. Install and uninstall callbacks run their
 * updates on the window's dispatcher. TimeItemViewModel rows hold the editable times, and
 * ErrorItem rows hold validation messages.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Threading;
using Solmevel;
using Solmevel.Presentation;
using Solmevel.ServiceProcess;
using Minolin.Talrilia.Face.Properties;

namespace Minolin.Talrilia.Face
{
    [Dependency("ThirdRadioButton", "IsTimesOfDay", "IsSchedulingDisabled")]
    public class SettingViewModel : PresentationEntity
    {
        Window prvWin;
        DispatcherTimer prvTimer;

        /// <summary>
        /// Sets the window's DataContext itself, so the window only has to construct this object
        /// and keep a reference to it.
        /// </summary>
        public SettingViewModel(Window win)
        {
            ServiceStateButtonEnabled = true;
            ErrorVisiblity = Visibility.Collapsed;
            prvWin = win;
            prvWin.DataContext = this;

            ConnectionString = Program.InternalData.ConnectionString;
            TimesOfDay = new ObservableCollection<TimeItemViewModel>();
            Periode = Program.InternalData.Periode;


            TimesOfDay.AddRange(Program.InternalData.TimesOfDay.Select(n => new TimeItemViewModel { Time = n }));

            IsTimesOfDay = Program.InternalData.IsTimesOfDay;

            Errors = new ObservableCollection<ErrorItem>();
            ServicePort = Program.InternalData.ServerPort;
            OnlineTraffic = Program.InternalData.OnlineTraffic;

            // IsSchedulingDisabled is loaded only when times-of-day mode is off, so the two flags
            // never both start true.
            if (!IsTimesOfDay)
                IsSchedulingDisabled = Program.InternalData.IsSchedulingDisabled;

            prvTimer = new DispatcherTimer();
            prvTimer.Tick += PrvTimer_Tick;
            prvTimer.Interval = new TimeSpan(0, 0, 1);
            prvTimer.Start();
            // Stopping on Closed keeps the timer from querying services for a window that is gone.
            prvWin.Closed += (s, e) => prvTimer.Stop();
        }

        /// <summary>
        /// Stopping and restarting around the check makes the next check start one second after
        /// this one finishes, however long GetServices takes.
        /// </summary>
        private void PrvTimer_Tick(object sender, EventArgs e)
        {
            prvTimer.Stop();
            var s = ServiceController.GetServices();
            // A registered service means it is installed, so the label offers deactivation;
            // otherwise it offers activation.
            if (s.Any(n => n.ServiceName == "MinolinTFaceDeviceService"))
            {
                ServiceStatus = Resources.ServiceDeactivate;
            }
            else
            {
                ServiceStatus = Resources.ServiceActivate;
            }
            prvTimer.Start();
        }

        public string ConnectionString { get { return GetValue<string>(); } set { SetValue(value); } }
        public ObservableCollection<TimeItemViewModel> TimesOfDay { get { return GetValue<ObservableCollection<TimeItemViewModel>>(); } set { SetValue(value); } }
        public TimeSpan? Periode { get { return GetValue<TimeSpan?>(); } set { SetValue(value); } }
        public bool IsTimesOfDay { get { return GetValue<bool>(); } set { SetValue(value); } }
        public bool IsSchedulingDisabled { get { return GetValue<bool>(); } set { SetValue(value); } }
        /// <summary>
        /// Has no stored value and is true only when neither scheduling is disabled nor
        /// times-of-day is chosen, the third scheduling option.
        /// </summary>
        public bool ThirdRadioButton { get { return !IsSchedulingDisabled & !IsTimesOfDay; } }
        public ObservableCollection<ErrorItem> Errors { get { return GetValue<ObservableCollection<ErrorItem>>(); } set { SetValue(value); } }
        public string Message { get { return GetValue<string>(); } set { SetValue(value); } }
        public ushort ServicePort { get { return GetValue<ushort>(); } set { SetValue(value); } }
        public bool OnlineTraffic { get { return GetValue<bool>(); } set { SetValue(value); } }

        public Visibility ErrorVisiblity { get { return GetValue<Visibility>(); } set { SetValue(value); } }
        public bool ServiceStateButtonEnabled { get { return GetValue<bool>(); } set { SetValue(value); } }
        public string ServiceStatus { get { return GetValue<string>(); } set { SetValue(value); } }

        /// <summary>
        /// Disables the button until the command's callback re-enables it. Before the first timer
        /// tick ServiceStatus is null, so the install branch is taken.
        /// </summary>
        private void ChangeServiceState()
        {
            ServiceStateButtonEnabled = false;
            if (ServiceStatus == Resources.ServiceDeactivate)
            {
                InstallHelper.RunServiceCommand(InstallHelper.Command.Uninstall, new Action<InstallHelper.ExitCode>(n =>
                {
                    // The callback marshals onto the window's dispatcher before it touches bound
                    // properties.
                    prvWin.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Only Error shows a message; the status label itself is refreshed
                        // by the timer.
                        if (n == InstallHelper.ExitCode.Error)
                        {
                            Message = Resources.ServiceUninstallError;
                        }
                        ServiceStateButtonEnabled = true;
                    }));
                }), logger: Program.Logger);
            }
            else
            {
                InstallHelper.RunServiceCommand(InstallHelper.Command.Install, new Action<InstallHelper.ExitCode>(n =>
                {
                    prvWin.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (n == InstallHelper.ExitCode.Error)
                        {
                            Message = Resources.ServiceInstallError;
                        }
                        ServiceStateButtonEnabled = true;
                    }));
                }), logger: Program.Logger);
            }
        }

        public void OK()
        {
            // Clears earlier validation errors so that each OK press reports only current
            // problems.
            Errors.Clear();
            ErrorVisiblity = Visibility.Collapsed;
            // An empty connection string makes OK do nothing: the window stays open and no error
            // is added.
            if (!string.IsNullOrEmpty(ConnectionString))
            {
                Program.InternalData.ConnectionString = ConnectionString;
                Program.InternalData.IsTimesOfDay = IsTimesOfDay;
                Program.InternalData.ServerPort = ServicePort;
                Program.InternalData.IsSchedulingDisabled = IsSchedulingDisabled;
                Program.InternalData.OnlineTraffic = OnlineTraffic;
                // With scheduling disabled, the stored Periode and TimesOfDay are left as they
                // were.
                if (!IsSchedulingDisabled)
                {
                    if (IsTimesOfDay)
                    {
                        Program.InternalData.Periode = null;
                        // Rows whose Time is null are dropped, and sorting comes before the gap
                        // check that follows.
                        Program.InternalData.TimesOfDay = TimesOfDay.Where(n => n.Time.HasValue).Select(n => n.Time.Value).ToList();
                        Program.InternalData.TimesOfDay.Sort();
                        // Walks the sorted times; any gap of 5 minutes or less yields a negative
                        // sentinel that is carried to the end. E.g. 08:00, 08:04 fails; 08:00,
                        // 08:06 passes, and so does an empty list.
                        if (Program.InternalData.TimesOfDay.Count > 0 && Program.InternalData.TimesOfDay.Aggregate((s, n) =>
                        {
                            if (s.Ticks < 0)
                            {
                                return s;
                            }
                            else if (n - s > new TimeSpan(0, 5, 0))
                            {
                                return n;
                            }
                            return new TimeSpan(-1);
                        }).Ticks < 0)
                        {
                            // On this failure the connection string, flags and times are already
                            // in InternalData, but SaveData is skipped and the window stays open.
                            Errors.Add(new ErrorItem() { Title = Resources.Scheduling, Description = Resources.IntervalBetweenTwoSchedulesCannotLowerThanFiveMinutes });
                            ErrorVisiblity = Visibility.Visible;
                            return;
                        }
                    }
                    else
                    {
                        // In periodic mode the stored TimesOfDay list is left untouched.
                        Program.InternalData.Periode = Periode;
                    }
                }
                Program.InternalData.SaveData();

                prvWin.Close();
            }
        }

        public void Cancel()
        {
            prvWin.Close();
        }

    }

    /// <summary>
    /// Wraps a nullable time so that an empty row can exist in the list. OK ignores such rows.
    /// </summary>
    public class TimeItemViewModel : PresentationEntity
    {
        public TimeSpan? Time { get { return GetValue<TimeSpan?>(); } set { SetValue(value); } }
    }

    public class ErrorItem : PresentationEntity
    {
        public string Title { get { return GetValue<string>(); } set { SetValue(value); } }
        public string Description { get { return GetValue<string>(); } set { SetValue(value); } }
    }
}
