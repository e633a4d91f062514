/*
 * Edits the shared Common.Setting.Instance in place: the window binds directly to it, so every
 * edit changes the live settings object. OK runs Validate to fill the error list and ShowError to
 * reveal it. Only when the list is empty does OK sort the daily times and call SaveData. Closing
 * without DialogResult true calls LoadData, which reloads the stored values and drops unsaved
 * edits. Adding a time is refused if it lies within five minutes of an existing time, including
 * across midnight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Minolin.Timax.DeviceManager.Server.Common;
using System.ComponentModel;
using Minolin.Timax.DeviceManager.Server.UI;

namespace Minolin.Timax.DeviceManager.Server.UI
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Bound as the error container's ItemsSource, so the Clear and Add calls in Validate
        /// update the list on screen.
        /// </summary>
        ObservableCollection<ErrorItem> prvErrors;

        public SettingsWindow()
        {
            InitializeComponent();
            prvErrors = new ObservableCollection<ErrorItem>();
            uxErrorContainer.ItemsSource = prvErrors;
            this.DataContext = Common.Setting.Instance;
        }

        private void Validate()
        {
            // Cleared first, so each OK click shows only the current problems.
            prvErrors.Clear();
            // A connection string is required only when TimeHasDatabase is on.
            if (Common.Setting.Instance.TimeHasDatabase)
            {
                if (String.IsNullOrEmpty(Common.Setting.Instance.TimeConnectionString))
                {
                    prvErrors.Add(new ErrorItem()
                    {
                        Title = Properties.Resources.TimeWeb,
                        Description = Properties.Resources.DatabaseTimeWebIinvalid
                    });
                }
            }
            if (Common.Setting.Instance.HasSchedule)
            {
                // PeriodType selects the rule. 0 needs a nonzero day period, 1 needs at least one
                // checked weekday, and 2 needs at least one checked month day. Any other value
                // adds no period error.
                if (Common.Setting.Instance.PeriodType == 0 && (Common.Setting.Instance.DayPeriod == null || Common.Setting.Instance.DayPeriod == 0))
                {
                    prvErrors.Add(new ErrorItem()
                    {
                        Title = Properties.Resources.DailySchedule,
                        Description = Properties.Resources.DailyPeriodShouldGreaterThanZero
                    });
                }
                else if (Common.Setting.Instance.PeriodType == 1 && (Common.Setting.Instance.WeekPeriod.Any(n => n.Value) == false))
                {
                    prvErrors.Add(new ErrorItem()
                    {
                        Title = Properties.Resources.WeeklySchedule,
                        Description = Properties.Resources.PleaseSelectLeastOneDayOfWeek
                    });
                }
                else if (Common.Setting.Instance.PeriodType == 2 && (Common.Setting.Instance.MonthPeriod.Any(n => n.Value) == false))
                {
                    prvErrors.Add(new ErrorItem()
                    {
                        Title = Properties.Resources.MonthlySchedule,
                        Description = Properties.Resources.PleaseSelectLeastOneDayOfMonth
                    });
                }
                // This check applies whatever the period type: any schedule needs at least one
                // time of day.
                if (Common.Setting.Instance.TimesOfTheDay.Count == 0)
                {                    
                    prvErrors.Add(new ErrorItem()
                    {
                        Title = Properties.Resources.HoursSchedule,
                        Description = Properties.Resources.PleaseSpecifyLeastOneHourOfDay
                    });
                }
            }
        }

        private void uxOkButton_Click(object sender, RoutedEventArgs e)
        {
            Validate();
            if (ShowError() == false)
            {
                // The collection is replaced with a sorted copy before saving, so 18:00, 06:30
                // becomes 06:30, 18:00.
                Common.Setting.Instance.TimesOfTheDay = new ObservableCollection<TimeSpan>(Common.Setting.Instance.TimesOfTheDay.OrderBy(n => n));
                Common.Setting.Instance.SaveData();
                DialogResult = true;
            }
        }

        private void uxCancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void uxAddTimeButton_Click(object sender, RoutedEventArgs e)
        {
            // Both hour and minute must be filled in; otherwise the same invalid-clock message is
            // shown.
            if (Common.Setting.Instance.HH != null && Common.Setting.Instance.MM != null)
            {
                // The values are cast to Byte, which cannot be negative, so the check below needs
                // only upper bounds.
                Byte mm = (Byte)Common.Setting.Instance.MM;
                Byte hh = (Byte)Common.Setting.Instance.HH;
                if (mm > 59 || hh > 23)
                {
                    uxStatusBarLabel.Text = Properties.Resources.TheClockEnterIsNotValid;
                    return;
                }

                uxStatusBarLabel.Text = "";

                // ps stays true only when no existing time lies strictly within five minutes of
                // the new one.
                bool ps = true;
                TimeSpan ts = new TimeSpan(hh, mm, 0);
                TimeSpan delta = new TimeSpan(0, 5, 0);
                TimeSpan day = new TimeSpan(1, 0, 0, 0);
                TimeSpan ts1 = ts - delta;
                TimeSpan ts2 = ts + delta;

                // The window can wrap past midnight. For a new time of 00:03, ts1 and ts2 become
                // 23:58 and 24:08 once a day is added. Existing times not above 23:55 also get a
                // day added, so 00:05 becomes 24:05 and clashes, while 23:59 stays as it is and
                // also clashes.
                if (ts1 < TimeSpan.Zero)
                {
                    ts1 += day; ts2 += day;
                    ps = !Common.Setting.Instance.TimesOfTheDay.Select(n =>
                    { if (n > day - delta) return n; else return n + day; })
                    .Any(n => n > ts1 && n < ts2);
                }
                else if (ts2 > day)
                {
                    ps = !Common.Setting.Instance.TimesOfTheDay.Select(n =>
                    { if (n < delta) return n + day; else return n; })
                    .Any(n => n > ts1 && n < ts2);
                }
                else
                    ps = !Common.Setting.Instance.TimesOfTheDay.Any(n => n > ts1 && n < ts2);

                // On a clash, a fixed right-to-left message box is shown and nothing is added.
                if (ps == false)
                    System.Windows.MessageBox.Show("ساعتی را که اکنون وارد کرده اید در محدوده مثبت و منفی پنج دقیقه ای یکی از ساعتهای موجود قرار دارد..", Properties.Resources.Message, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK, MessageBoxOptions.RtlReading);

                else
                {
                    Common.Setting.Instance.TimesOfTheDay.Add(ts);
                }
            }
            else
            {
                uxStatusBarLabel.Text = Properties.Resources.TheClockEnterIsNotValid;
            }
        }

        private void uxRemoveTimeButton_Click(object sender, RoutedEventArgs e)
        {
            // SelectedTime must be set. Remove deletes the first entry equal to its value.
            if (Common.Setting.Instance.SelectedTime != null)
            {
                uxStatusBarLabel.Text = "";
                Common.Setting.Instance.TimesOfTheDay.Remove(Common.Setting.Instance.SelectedTime.Value);
            }
            else
            {
                System.Windows.MessageBox.Show(Properties.Resources.PleaseSelectHours, Properties.Resources.Message, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK, MessageBoxOptions.RtlReading);
            }
        }

        private bool ShowError()
        {
            // The dummy border is shown and hidden together with the error container. A true
            // result stops the OK handler from saving.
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

        
        private void Window_Closed(object sender, EventArgs e)
        {
            // DialogResult is not true after Cancel, after closing the window directly, or after a
            // failed OK followed by a close. In each of these cases the stored settings are
            // reloaded.
            if (DialogResult != true)
            {
                Common.Setting.Instance.LoadData();
            }
        }

        private void SqlDatabaseConnector_ErrorMessage(object sender, Solmevel.Presentation.Controls.MessageAvailableEventArgs e)
        {
            // Messages raised by the database connector control appear in the status bar.
            uxStatusBarLabel.Text = e.Message;
        }
    }
}
