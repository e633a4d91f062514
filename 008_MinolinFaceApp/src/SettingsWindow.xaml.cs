/*
 * Edits the shared GlobalData.Settings through data binding. The password box is the exception:
 * its value is copied from Settings at construction and copied back before queries and validation.
 * Server discovery, database listing and the connection test run on ThreadPool threads and post
 * their results to the UI thread with Dispatcher.BeginInvoke. SetToWaiting and SetToNormal disable
 * and re-enable the form around each of these operations. The first two carry an AsyncParam in
 * prvCurrentAsyncParam so Cancel can drop their results. OK validates, sorts the times and saves,
 * while Cancel reloads Settings to discard edits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Minolin.Face.Socket;
using System.Collections.ObjectModel;
using Solmevel;
using Solmevel.Presentation.Converters;

namespace Minolin.Face.App
{
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Bound to uxErrorContainer in the constructor. Validate clears and refills it, and
        /// ShowError displays the list only when it has items.
        /// </summary>
        private ObservableCollection<ErrorItem> prvErrors;
        /// <summary>
        /// Token of the running cancellable operation, or null when none is running. Each UI
        /// callback sets it back to null when its operation ends.
        /// </summary>
        private AsyncParam prvCurrentAsyncParam;

        public SettingsWindow()
        {
            InitializeComponent();
            prvErrors = new ObservableCollection<ErrorItem>();
            uxErrorContainer.ItemsSource = prvErrors;

            DataContext = GlobalData.Settings;
            // PasswordBox.Password is not a bindable property, so the stored password is copied in
            // here by hand and copied back into Settings before it is used.
            uxPasswordBox.Password = GlobalData.Settings.DatabasePassword;
        }

        private void uxQuerySqlServers_Click(object sender, RoutedEventArgs e)
        {
            SetToWaiting("در حال جستجوی سرورهای موجود...");

            prvCurrentAsyncParam = new AsyncParam();
            // GetDataSources blocks while it searches the network for servers, so it runs on a
            // pool thread. The token is passed as the state argument, so this worker checks its
            // own instance even if a later click replaces prvCurrentAsyncParam.
            ThreadPool.QueueUserWorkItem((object n) =>
            {
                var tmpParam = (AsyncParam)n;
                var dt = SqlDataSourceEnumerator.Instance.GetDataSources();
                // A canceled search still runs to the end; only its result is dropped, so the form
                // state that Cancel restored stays as it is.
                if (!tmpParam.Canceled)
                {
                    Dispatcher.BeginInvoke(new Action<DataTable>((DataTable t) =>
                    {
                        prvCurrentAsyncParam = null;
                        // GetDataSources returns ServerName, InstanceName and Version columns.
                        // InstanceName is DBNull for a default instance, and that becomes null
                        // here.
                        GlobalData.Settings.Servers = t.Rows
                            .Cast<DataRow>()
                            .Select(m => new DatabaseServer() { MachineName = m["ServerName"].ToString(), InstanceName = Convert.IsDBNull(m["InstanceName"]) ? null : m["InstanceName"].ToString(), Version = m["Version"].ToString() })
                            .ToList();
                        SetToNormal();
                    }), dt);
                }
            }, prvCurrentAsyncParam);

        }

        private void SetToWaiting(string labelText)
        {
            uxButtonStackPanel.IsEnabled = false;
            uxTabControl.IsEnabled = false;
            uxStatusBarLabel.Text = labelText;
            uxCancelOperationButton.Visibility = Visibility.Visible;
        }

        private void SetToNormal(string message = "")
        {
            uxButtonStackPanel.IsEnabled = true;
            uxTabControl.IsEnabled = true;
            uxStatusBarLabel.Text = message;
            uxCancelOperationButton.Visibility = Visibility.Hidden;
        }

        private void uxQueryDatabasesButton_Click(object sender, RoutedEventArgs e)
        {
            // Copied first so that GetConnectionString on the worker uses the password just typed.
            GlobalData.Settings.DatabasePassword = uxPasswordBox.Password;
            SetToWaiting("در حال جستجوی پایگاههای داده موجود...");

            prvCurrentAsyncParam = new AsyncParam();
            ThreadPool.QueueUserWorkItem((object n) =>
            {
                var tmpParam = (AsyncParam)n;
                var cns = GlobalData.Settings.GetConnectionString(true);
                DbConnection cn;
                if (GlobalData.Settings.IsOleDb)
                    cn = new OleDbConnection(cns);
                else
                    cn = new SqlConnection(cns);
                try
                {
                    cn.Open();
                }
                catch (Exception ex)
                {
                    // The exception is passed into the UI callback, which clears the token,
                    // restores the form with a message and logs at Error level.
                    Dispatcher.BeginInvoke(new Action<Exception>((Exception eee) =>
                        {
                            prvCurrentAsyncParam = null;
                            SetToNormal("امکان اتصال به سرور وجود ندارد.");
                            Program.Logger.AddLog("Server connection error 1 (" + cn.DataSource + ")", eee, LoggingLevel.Error);
                        }), ex);
                    return;
                }

                var dbList = new List<string>();
                // If the connection is not Open, the listing is skipped and Databases becomes an
                // empty array.
                if (cn.State == System.Data.ConnectionState.Open)
                {
                    DbCommand cmd;
                    if (GlobalData.Settings.IsOleDb)
                        cmd = new OleDbCommand("sp_databases", (OleDbConnection)cn);
                    else
                        cmd = new SqlCommand("sp_databases", (SqlConnection)cn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    try
                    {
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                                dbList.Add(reader["DATABASE_NAME"].ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                            {
                                prvCurrentAsyncParam = null;
                                SetToNormal("امکان دریافت اطلاعات از سرور وجود ندارد.");
                            }));
                        // Logged from the worker thread at AllData level, unlike the Open failure,
                        // which is logged on the UI thread at Error level.
                        Program.Logger.AddLog("Getting Database list error", ex, LoggingLevel.AllData);
                        return;
                    }
                    finally
                    {
                        // The finally block closes the connection both after a successful read and
                        // on the error return above.
                        cn.Close();
                    }
                }
                if (!tmpParam.Canceled)
                {
                    Dispatcher.BeginInvoke(new Action<List<string>>((List<string> t) =>
                    {
                        prvCurrentAsyncParam = null;
                        GlobalData.Settings.Databases = t.ToArray();
                        SetToNormal();
                    }), dbList);
                }
            }, prvCurrentAsyncParam);
        }

        /// <summary>
        /// Sets the flag and frees the form at once, while the background work keeps running and
        /// its result is discarded when it ends. Nothing happens when no cancellable operation is
        /// in progress.
        /// </summary>
        private void uxCancelOperationButton_Click(object sender, RoutedEventArgs e)
        {
            if (prvCurrentAsyncParam != null)
            {
                prvCurrentAsyncParam.Canceled = true;
                SetToNormal();
            }
        }

        /// <summary>
        /// Collects every failing rule rather than stopping at the first one. Database fields are
        /// checked only when HasDatabase is set, and a user name is required only without Windows
        /// authentication. Schedule rules apply only when HasSchedule is set: PeriodType 0, 1 or 2
        /// selects the daily, weekly or monthly rule, and any schedule needs at least one time of
        /// day.
        /// </summary>
        private void Validate()
        {
            prvErrors.Clear();
            // Copied before the checks so that the password the user typed is part of what OK
            // saves.
            GlobalData.Settings.DatabasePassword = uxPasswordBox.Password;
            if (GlobalData.Settings.HasDatabase)
            {
                if (string.IsNullOrEmpty(GlobalData.Settings.ServerName))
                    prvErrors.Add(new ErrorItem() { Title = "نام سرور", Description = "نام سرور پایگاه داده معتبر نمی باشد." });
                if (string.IsNullOrEmpty(GlobalData.Settings.DatabaseName))
                    prvErrors.Add(new ErrorItem() { Title = "نام پایگاه داده", Description = "نام پایگاه داده معتبر نمی باشد." });
                if (!GlobalData.Settings.IsWindowsAuthentication && string.IsNullOrEmpty(GlobalData.Settings.UserName))
                    prvErrors.Add(new ErrorItem() { Title = "کلمه کاربری", Description = "کلمه کاربری معتبر نمی باشد." });
            }
            if (GlobalData.Settings.HasSchedule)
            {
                // A missing or zero DayPeriod fails the daily rule; for example, 0 adds an error
                // and 2 passes.
                if (GlobalData.Settings.PeriodType == 0 && (!GlobalData.Settings.DayPeriod.HasValue || GlobalData.Settings.DayPeriod == 0))
                    prvErrors.Add(new ErrorItem() { Title = "زمانبندی انتقال داده-دوره روزانه", Description = "دوره روزانه باید بیشتر از صفر باشد." });
                else if (GlobalData.Settings.PeriodType == 1 && !GlobalData.Settings.WeekPeriod.Any(n => n.Value))
                    prvErrors.Add(new ErrorItem() { Title = "زمانبندی انتقال داده-دوره هفتگی", Description = "لطفا حداقل یک روز هفته را انتخاب کنید." });
                else if (GlobalData.Settings.PeriodType == 2 && !GlobalData.Settings.MonthPeriod.Any(n => n.Value))
                    prvErrors.Add(new ErrorItem() { Title = "زمانبندی انتقال داده-دوره ماهانه", Description = "لطفا حداقل یک روز ماه را انتخاب کنید." });
                if (GlobalData.Settings.TimesOfTheDay.Count == 0)
                    prvErrors.Add(new ErrorItem() { Title = "زمانبندی انتقال داده-ساعات روز", Description = "لطفا حداقل یک ساعت در روز را مشخص کنید." });
            }
        }

        /// <summary>
        /// Nothing is saved if any rule fails; the error list is shown instead.
        /// </summary>
        private void uxOkButton_Click(object sender, RoutedEventArgs e)
        {
            Validate();
            if (!ShowError())
            {
                // Sorting before the save makes the stored list ascending whatever order the times
                // were added in, and a new collection replaces the old one.
                GlobalData.Settings.TimesOfTheDay =
                    new ObservableCollection<TimeSpan>(GlobalData.Settings.TimesOfTheDay.OrderBy(n => n));
                GlobalData.Settings.SaveData();
                Close();
            }
        }

        private void uxCancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Reloading from storage undoes edits that the bindings made to the shared Settings
            // object, which is the same instance the rest of the app reads.
            GlobalData.Settings.LoadData();
            Close();
        }

        private void uxAddTimeButton_Click(object sender, RoutedEventArgs e)
        {
            // HH and MM are the hour and minute inputs, and both must have a value.
            if (GlobalData.Settings.HH.HasValue && GlobalData.Settings.MM.HasValue)
            {
                int mm = GlobalData.Settings.MM.Value, hh = GlobalData.Settings.HH.Value;
                // Only upper bounds are checked here: minutes above 59 or hours above 23 are
                // refused.
                if (mm > 59 || hh > 23)
                    uxStatusBarLabel.Text = "ساعت وارد شده معتبر نمی باشد.";
                else
                {
                    uxStatusBarLabel.Text = "";

                    var canAdd = true;
                    var currentTime = new TimeSpan(hh, mm, 0);
                    // A new time is refused if an existing time lies strictly within 5 minutes of
                    // it. Times exactly 5 minutes apart, such as 10:00 and 10:05, are allowed, and
                    // an identical time is refused.
                    var delta = new TimeSpan(0, 5, 0);
                    var day = new TimeSpan(1, 0, 0, 0);
                    var ts1 = currentTime - delta;
                    var ts2 = currentTime + delta;
                    // The window crosses midnight going backwards. For example, 00:02 gives ts1
                    // 23:57 and ts2 1.00:07 after a day is added. Existing times up to 23:55 are
                    // shifted by a day too, so 00:05 becomes 1.00:05 and blocks the add, while
                    // 23:58 stays as it is and also blocks it.
                    if (ts1 < TimeSpan.Zero)
                    {
                        ts1 += day;
                        ts2 += day;
                        canAdd = !GlobalData.Settings.TimesOfTheDay.Select(n => n <= (day - delta) ? n + day : n).Any(n => n > ts1 && n < ts2);
                    }
                    else if (ts2 > day)
                    {
                        // The window crosses midnight going forwards. For example, 23:58 gives ts1
                        // 23:53 and ts2 1.00:03, and existing times before 00:05 are shifted by a
                        // day, so 00:01 becomes 1.00:01 and blocks the add.
                        canAdd = !GlobalData.Settings.TimesOfTheDay.Select(n => n < delta ? n + day : n).Any(n => n > ts1 && n < ts2);
                    }
                    else
                    {
                        // The window lies inside one day; for example, 10:00 checks the open range
                        // 09:55 to 10:05 directly.
                        canAdd = !GlobalData.Settings.TimesOfTheDay.Any(n => n > ts1 && n < ts2);
                    }
                    if (!canAdd)
                        MessageBox.Show("ساعتی را که اکنون وارد کرده اید در محدوده مثبت و منفی پنج دقیقه ای یکی از ساعتهای موجود قرار دارد..", "پیام", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK, MessageBoxOptions.RtlReading);
                    else
                        GlobalData.Settings.TimesOfTheDay.Add(currentTime);
                }
            }
            else
            {
                uxStatusBarLabel.Text = "ساعت وارد شده معتبر نمی باشد.";
            }
        }

        private void uxRemoveTimeButton_Click(object sender, RoutedEventArgs e)
        {
            if (GlobalData.Settings.SelectedTime.HasValue)
            {
                uxStatusBarLabel.Text = "";
                // Removes the first stored time equal to the selected one.
                GlobalData.Settings.TimesOfTheDay.Remove(GlobalData.Settings.SelectedTime.Value);
            }
            else
            {
                MessageBox.Show("لطفا یک ساعت را انتخاب نمایید.", "پیام", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK, MessageBoxOptions.RtlReading);
            }
        }

        /// <summary>
        /// Returns true when there are errors, which is when callers must stop. It also shows or
        /// collapses the error list and the border that goes with it.
        /// </summary>
        private bool ShowError()
        {
            if (prvErrors.Count > 0)
            {
                uxDummyBorder.Visibility = Visibility.Visible;
                uxErrorContainer.Visibility = Visibility.Visible;
            }
            else
            {
                uxDummyBorder.Visibility = Visibility.Collapsed;
                uxErrorContainer.Visibility = Visibility.Collapsed;
            }
            return prvErrors.Count > 0;
        }

        private void uxDatabaseConnectionTestButton_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same validation as OK, so a form that fails the rules is not tested.
            Validate();
            if (!ShowError())
            {
                SetToWaiting("تلاش برای ارتباط با پایگاه داده...");
                // Runs without an AsyncParam, so the result is always posted back when the attempt
                // ends.
                ThreadPool.QueueUserWorkItem((object n) =>
                {
                    var retVal = false;
                    var cns = GlobalData.Settings.GetConnectionString();
                    DbConnection cn;
                    if (GlobalData.Settings.IsOleDb)
                        cn = new OleDbConnection(cns);
                    else
                        cn = new SqlConnection(cns);
                    try
                    {
                        cn.Open();
                        retVal = true;
                    }
                    catch (Exception ex)
                    {
                        Program.Logger.AddLog("uxDatabaseConnectionTestButton (" + cn.DataSource + ")", ex, LoggingLevel.Warning);
                    }
                    finally
                    {
                        // Close runs whether or not Open succeeded, and closing a connection that
                        // never opened is allowed.
                        cn.Close();
                    }
                    // Only the success flag crosses to the UI thread, because a failure was
                    // already logged as a warning on the worker.
                    Dispatcher.BeginInvoke(new Action<bool>((bool m) =>
                        {
                            if (m)
                                SetToNormal("ارتباط با پایگاه داده انجام شد.");
                            else
                                SetToNormal("امکان ارتباط با پایگاه داده وجود ندارد.");
                        }), retVal);
                });
            }
        }
    }
}
