/*
 * Fetches attendance logs for one device through the TimaxClient channel, lists them for the user
 * to tick, and exports the ticked ones to a text file. The get-logs handler calls GetDeviceLogs
 * for all logs, today only, or a date range. GetDeviceLogsResult then parses Utility.TempFile on a
 * background task into the view model's AttendanceLogs, with every record ticked. The SelectAll
 * value applies to the rows selected in the grid, and the grid's selection handler keeps SelectAll
 * in step with those rows, using prvSuppressChange to stop that update from writing back. Export
 * joins the ticked logs with the configured devices to add the device name, then writes them in an
 * old or new quoted format with Shamsi dates.
 */
namespace Minolin.Timax.DeviceManager.Server.UI
{
	#region Usings

	using Solmevel;
	using Solmevel.Localization;
	using Minolin.Timax.DeviceManager.Server.Common;
	using System;
	using System.ComponentModel;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Threading;
	using FileMode = System.IO.FileMode;

	#endregion Usings

	/// <summary>
	/// Interaction logic for ExportLogs.xaml
	/// </summary>
	public partial class ExportLogs : Window
	{
		private ExportLogsViewModel prvViewModel;

		#region Fields

		private TimaxClient prvClient;
		/// <summary>
		/// Set only while the selection handler updates SelectAll, so the PropertyChanged handler
		/// does not then overwrite the rows' IsChecked.
		/// </summary>
		private bool prvSuppressChange;

		#endregion Fields

		#region Constructors

		public ExportLogs(TimaxClient client)
		{
			this.InitializeComponent();
			this.prvClient = client;
			this.prvViewModel = new ExportLogsViewModel();
			this.DataContext = this.prvViewModel;
			this.prvViewModel.PropertyChanged += prvViewModel_PropertyChanged;
			this.uxDevicesComboBox.ItemsSource = Setting.Instance.Devices;
		}

		#endregion Constructors

		#region Methods

		private void prvViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(prvViewModel.SelectAll) && this.prvSuppressChange == false)
			{
				// A null SelectAll means the selected rows are mixed, and the rows are left
				// unchanged.
				if (this.prvViewModel.SelectAll.HasValue == true)
				{
					foreach (AttendanceLog item in this.uxAttendanceListDataGrid.SelectedItems)
					{
						item.IsChecked = this.prvViewModel.SelectAll.Value;
					}
				}
			}
		}

		#endregion Methods

		private void uxExportButton_Click(object sender, RoutedEventArgs e)
		{
			// Export needs at least one ticked log; otherwise the message in the else branch is
			// shown.
			if (this.prvViewModel.AttendanceLogs != null && this.prvViewModel.AttendanceLogs.Length != 0 && this.prvViewModel.AttendanceLogs.Any(n => n.IsChecked))
			{
				Microsoft.Win32.SaveFileDialog saveFileDlg = new Microsoft.Win32.SaveFileDialog();
				saveFileDlg.DefaultExt = ".txt";
				saveFileDlg.OverwritePrompt = true;
				saveFileDlg.RestoreDirectory = true;
				saveFileDlg.Title = Minolin.Timax.DeviceManager.Server.Properties.Resources.SendTraffics;
				saveFileDlg.ValidateNames = true;
				saveFileDlg.Filter = "Text Files|*.txt";
				// Show save file dialog box
				var result = saveFileDlg.ShowDialog();

				// Process save file dialog box results
				if (result.HasValue == true && result.Value == true)
				{
					StringBuilder builder = new StringBuilder();

					if (this.prvViewModel.IsOldFormat)
					{
						// An inner join: logs whose DeviceID matches no configured device are left
						// out of the file.
						foreach (var item in this.prvViewModel.AttendanceLogs.Where(n => n.IsChecked)
							.Join(Setting.Instance.Devices, n => n.DeviceID,
								n => n.DeviceID, (m, n) => new { Item = m, n.Name }))
						{
							var date = ShamsiDate.FromGregorian(item.Item.DateTime);
							builder.Append("\"");

							// "D4" only pads, so longer IDs keep their last four digits: 123456
							// becomes "3456".
							string userIDString = item.Item.UserID.ToString("D4");
							if (userIDString.Length > 4)
							{
								userIDString = userIDString.Substring(userIDString.Length - 4);
							}

							// Old format, e.g. user 42 at 08:30 on Shamsi 1402/03/15 with traffic
							// type 1 gives "0042","0830","020315","01","name".
							builder.Append(userIDString)
								.Append("\",\"")
								.Append(item.Item.DateTime.ToString("HHmm"))
								.Append("\",\"")
								.Append(date.Year.ToString("D4").Substring(2))
								.Append(date.Month.ToString("D2"))
								.Append(date.Day.ToString("D2"))
								.Append("\",\"")
								.Append(((Int32)item.Item.TrafficType).ToString("X2"))
								.Append("\",\"")
								.Append(item.Name)
								.AppendLine("\"");
						}
					}
					else
					{
						foreach (var item in this.prvViewModel.AttendanceLogs.Where(n => n.IsChecked)
							.Join(Setting.Instance.Devices, n => n.DeviceID,
								n => n.DeviceID, (m, n) => new { Item = m, n.Name }))
						{
							var date = ShamsiDate.FromGregorian(item.Item.DateTime);
							builder.Append("\"");

							// Same truncation rule with ten digits: IDs are zero-padded to ten,
							// and longer ones keep their last ten digits.
							string userIDString = item.Item.UserID.ToString("D10");
							if (userIDString.Length > 10)
							{
								userIDString = userIDString.Substring(userIDString.Length - 10);
							}

							// New format, e.g.
							// "0000000042","08:30:00","1402/03/15","01","08","name". The fifth
							// field is always the literal 08.
							builder.Append(userIDString)
								.Append("\",\"")
								.Append(item.Item.DateTime.ToString("HH:mm:ss"))
								.Append("\",\"")
								.Append(date.Year.ToString("D4"))
								.Append('/')
								.Append(date.Month.ToString("D2"))
								.Append('/')
								.Append(date.Day.ToString("D2"))
								.Append("\",\"")
								.Append(((Int32)item.Item.TrafficType).ToString("X2"))
								.Append("\",\"")
								.Append("08")
								.Append("\",\"")
								.Append(item.Name)
								.AppendLine("\"");
						}
					}
					try
					{
						File.WriteAllText(saveFileDlg.FileName, builder.ToString(), Encoding.UTF8);
					}
					catch (Exception ex)
					{
						// On a write failure the handler returns early, so the success message is
						// not shown.
						this.Log(LoggingLevel.Error, "Export File Error:", ex);
						this.prvViewModel.StatusMessage = Properties.Resources.ErrorWritingFile;
						return;
					}
					this.prvViewModel.StatusMessage = Properties.Resources.WritingFileSuccessful;
				}
			}
			else
			{
				MessageBox.Show(Properties.Resources.PleaseSelectAtLeastOnItem, Properties.Resources.Message,
					MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK, MessageBoxOptions.RtlReading);
			}
		}

		private void uxExitButton_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private async void uxGetLogsButton_Click(object sender, RoutedEventArgs e)
		{
			if (this.prvViewModel.SelectedDeviceID != null)
			{
				// NoProgress stays false until GetDeviceLogsResult finishes or the catch below
				// resets it.
				this.prvViewModel.NoProgress = false;
				this.prvViewModel.StatusMessage = "در حال دریافت اطلاعات...";
				try
				{
					if (this.prvViewModel.IsAll)
					{
						var result = await this.prvClient.ClientChannel.GetDeviceLogs(this.prvViewModel.SelectedDeviceID.Value, false, null, null);
						this.GetDeviceLogsResult(result);
					}
					else if (this.prvViewModel.IsToday)
					{
						// Today as both bounds asks for the current day's logs.
						var result = await this.prvClient.ClientChannel.GetDeviceLogs(this.prvViewModel.SelectedDeviceID.Value, false, DateTime.Today, DateTime.Today);
						this.GetDeviceLogsResult(result);
					}
					else
					{
						var result = await this.prvClient.ClientChannel.GetDeviceLogs(this.prvViewModel.SelectedDeviceID.Value, false, this.prvViewModel.FromDate, this.prvViewModel.ToDate);
						this.GetDeviceLogsResult(result);
					}
				}
				catch (Exception ex)
				{
					// A missing endpoint gets its own message and is not logged; any other
					// exception is logged.
					if (ex is System.ServiceModel.EndpointNotFoundException)
					{
						this.prvViewModel.StatusMessage = "سرویس دستگاهها یافت نشد.";
					}
					else
					{
						this.prvViewModel.StatusMessage = "خطای ناشناخته.";
						this.Log(LoggingLevel.Error, "Error:", ex);
					}
					this.prvViewModel.NoProgress = true;
				}
			}
			else
			{
				MessageBox.Show("لطفا یک دستگاه را انتخاب نمایید.", "پیام", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK, MessageBoxOptions.RtlReading);
			}
		}

		/// <summary>
		/// Maps the OperationResult to a status message; only Success loads records, read from
		/// Utility.TempFile.
		/// </summary>
		private async void GetDeviceLogsResult(DeviceLogsResult result)
		{
			switch (result.Result)
			{
				case OperationResult.NotConnected:
					this.prvViewModel.StatusMessage = Properties.Resources.DeviceConnectionFail;
					break;

				case OperationResult.TimeOut:
					this.prvViewModel.StatusMessage = Properties.Resources.ProblemToDeviceConnection;
					break;

				case OperationResult.Success:
					this.prvViewModel.StatusMessage = "";

					// Parsing runs on a thread-pool task, and the await resumes on the UI thread
					// before AttendanceLogs is assigned.
					this.prvViewModel.AttendanceLogs = (await Task.Run(() =>
					{
						var items = new System.Collections.Generic.List<AttendanceLog>();
						AttendanceLog item;
						try
						{
							using (FileStream stream = new FileStream(Utility.TempFile, FileMode.Open,
								FileAccess.Read, FileShare.None))
							{
								var reader = new StreamReader(stream);
								string others = string.Empty;
								// Utility.Read returns false when no further record is read; each
								// record starts ticked so a plain export includes everything.
								while (Utility.Read(reader, out item, out others))
								{
									item.IsChecked = true;
									items.Add(item);
								}
							}
						}
						catch (Exception ex)
						{
							this.Log(LoggingLevel.Error, "Faild to read logs 1", ex);
							// This code runs off the UI thread, so the message box goes through
							// the Dispatcher; records read before the failure are still returned.
							this.Dispatcher.Invoke(() => MessageBox.Show("دریافت ترددها با خطا مواجه شد."));
						}
						return items;
					})).ToArray();
					break;

				case OperationResult.Error:
					this.prvViewModel.StatusMessage = Properties.Resources.InternalError;
					break;

				default:
					break;
			}
			// Reached for every result, so the progress state is cleared even when nothing was
			// loaded.
			this.prvViewModel.NoProgress = true;
		}

		private void uxAttendanceListDataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// Groups the selected rows by IsChecked. Three ticked rows give one group, so
			// SelectAll becomes true. Mixed rows give two groups and no selection gives none, and
			// both set SelectAll to null.
			var items = uxAttendanceListDataGrid.SelectedItems
				.Cast<AttendanceLog>()
				.GroupBy(n => n.IsChecked).Select(n => new { n.Key })
				.ToList();
			// The suppress flag brackets the assignment so prvViewModel_PropertyChanged ignores
			// the change it raises.
			this.prvSuppressChange = true;
			if (items.Count == 1)
			{
				this.prvViewModel.SelectAll = items[0].Key;
			}
			else
			{
				this.prvViewModel.SelectAll = null;
			}
			this.prvSuppressChange = false;
		}
	}
}
