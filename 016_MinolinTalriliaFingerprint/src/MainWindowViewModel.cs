/*
 * Backs the main window by keeping a row model and a Talrilia connection for each stored device,
 * and runs device operations on the selected rows. SetTime, GetTime, ClearDeviceTraffics and
 * DownloadAttendanceLogDevice each build a list of the idle selected rows, register it through
 * StartQueue and start the first device. The list travels as UserState, and each completion
 * handler records the outcome on its head row, removes that row and starts the next one, calling
 * EndQueue once the list is empty. CancelOperation trims those same list objects. ImportFromFile
 * converts a tab-separated log file into the export line format on a worker thread.
 */
#region Using Directives

using Solmevel;
using Solmevel.Localization;
using Solmevel.Threading;
using Solmevel.Presentation;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using System.Globalization;
using Minolin.Talrilia.Fingerprint.IPC;
using System.Windows.Input;

#endregion

namespace Minolin.Talrilia.Fingerprint
{
	/// <summary>
	/// StartEnabled and StopEnabled are computed from the two properties each attribute names.
	/// </summary>
	[Dependency("StopEnabled", new string[] { "ServiceOperationEnabled", "StopEnabledInternal" })]
	[Dependency("StartEnabled", new string[] { "ServiceOperationEnabled", "StartEnabledInternal" })]
	public class MainWindowViewModel : PresentationEntity
	{
		#region Fields
		MainWindow prvMainWindow;
		static CultureInfo EnCulture = new CultureInfo("en");

		// The dialogs are created once and reused, so their chosen file names carry over from one
		// import to the next.
		OpenFileDialog prvOpenFileDialog;
		SaveFileDialog prvSaveFileDialog;
		#endregion
		
		#region Constructors
		public MainWindowViewModel(MainWindow mainWindow)
		{
			ImportFromFileEnabled = true;
			prvSaveFileDialog = new SaveFileDialog();
			prvOpenFileDialog = new OpenFileDialog();
			prvOpenFileDialog.CheckFileExists = true;
			prvOpenFileDialog.CheckPathExists = true;
			prvOpenFileDialog.Multiselect = false;
			prvOpenFileDialog.RestoreDirectory = true;
			prvSaveFileDialog.CheckPathExists = true;
			prvSaveFileDialog.Filter = "Text File|*.txt";

			prvOpenFileDialog.Title = Minolin.Talrilia.Fingerprint.Properties.Resources.OpenFileDialogTitle;

			// Both labels start as the Unknown text, and nothing in this class sets them again.
			PlugInVersion = Minolin.Talrilia.Fingerprint.Properties.Resources.Unknown;
			DevicePlugIn = Minolin.Talrilia.Fingerprint.Properties.Resources.Unknown;
			

			// A failure here is only logged, so Devices keeps the rows added before the failing
			// device and the constructor goes on.
			try
			{
				Devices = new ObservableCollection<DeviceItemModel>();
				foreach (var dev in Program.InternalData.Devices)
				{
					// Each Talrilia raises its events on the window's dispatcher, so the handlers
					// below may touch bound properties directly.
					Minolin.Talrilia.Fingerprint.IPC.Talrilia talrilia = new Minolin.Talrilia.Fingerprint.IPC.Talrilia(mainWindow.Dispatcher, dev);
					talrilia.OnClearLogsCompleted += Talrilia_OnClearLogsCompleted;
					talrilia.OnConnectionStateChanged += Talrilia_OnConnectionStateChanged;
					talrilia.OnGetDateTimeCompleted += Talrilia_OnGetDateTimeCompleted;
					talrilia.OnGetNewTrafficsCompleted += Talrilia_OnGetNewTrafficsCompleted;
					talrilia.OnGetTrafficsCompleted += Talrilia_OnGetTrafficsCompleted;
					talrilia.OnSetDateTimeToCurrentCompleted += Talrilia_OnSetDateTimeToCurrentCompleted;
					Devices.Add(new DeviceItemModel(dev, talrilia));
				}
			}
			catch (Exception exp)
			{
				Program.Logger.AddLog("Get device plugin info error", exp);
			}

			// SelectedDevices is a single list instance that the command refills in place, so
			// every method that reads it sees the current selection.
			SelectedDevices = new List<DeviceItemModel>();
			SelectedItemsCommand = new SelectedItemsChangedCommand(SelectedDevices);
			
			prvMainWindow = mainWindow;
		}


		

		// This is a queue step for setting device clocks. UserState is the queue list itself, and
		// item[0] is the device whose request just completed, because each step starts the new
		// head only after removing the old one.
		private void Talrilia_OnSetDateTimeToCurrentCompleted(object sender, OnDefualtEventArgs e)
		{
			var item = e.UserState as List<DeviceItemModel>;
			if (e.Result == ActionResult.Success)
			{
				item[0].Operation = Minolin.Talrilia.Fingerprint.Properties.Resources.Done;
			}
			else
			{
				// The failing result's name is used as the resource key. ResourceManager.GetString
				// returns null when no such key exists, which leaves Operation null.
				item[0].Operation = Minolin.Talrilia.Fingerprint.Properties.Resources.ResourceManager.GetString(e.Result.ToString());
			}
			item[0].InProgress = false;
			// Passing e.UserState on keeps the same list object that prvRunningQueues holds, so
			// EndQueue can find it and CancelOperation can trim it.
			item.RemoveAt(0);
			if (item.Count > 0)
				item[0].Talrilia.SetDateTimeToCurrentAsync(e.UserState);
			else
				EndQueue(item);
		}

		// This is an export step. UserState is {queue, fromDate, toDate}, and the whole array is
		// passed on so that every device in the queue is asked for the same period.
		private void Talrilia_OnGetTrafficsCompleted(object sender, OnGetNewTrafficEventArgs e)
		{
			var state = e.UserState as object[];
			var item = state[0] as List<DeviceItemModel>;
			var fromDate = (DateTime?)state[1];
			var toDate = (DateTime?)state[2];
			if (e.Result == ActionResult.Success)
			{
				var traffics = ToTimax(e.Traffics);
				// Each device appends its records to prvFileName, which was emptied when the
				// export started.
				using(var writer=new StreamWriter(prvFileName, true))
				{
					foreach (var traffic in traffics)
					{
						writer.WriteLine(traffic);
					}
					writer.Flush();
				}
				
				item[0].Operation = Minolin.Talrilia.Fingerprint.Properties.Resources.Done;
			}
			else
			{
				item[0].Operation = Minolin.Talrilia.Fingerprint.Properties.Resources.ResourceManager.GetString(e.Result.ToString());
			}
			item[0].InProgress = false;
			item.RemoveAt(0);
			if (item.Count > 0)
				item[0].Talrilia.GetTrafficsAsync(fromDate, toDate, e.UserState);
			else
				EndQueue(item);
		}

		// This handler is not queue-based: the row is found in Devices by its DeviceID, and only
		// that row is updated.
		private void Talrilia_OnGetNewTrafficsCompleted(object sender, OnGetNewTrafficEventArgs e)
		{
			if (e.Result == ActionResult.Success)
			{
				Devices.First(n => n.ID == e.DeviceID).Operation = Minolin.Talrilia.Fingerprint.Properties.Resources.Done;
			}
			else
			{
				Devices.First(n => n.ID == e.DeviceID).Operation = Minolin.Talrilia.Fingerprint.Properties.Resources.ResourceManager.GetString(e.Result.ToString());
			}
			Devices.First(n => n.ID == e.DeviceID).InProgress = false;
		}

		// Shows the device clock as a Shamsi date followed by a 24-hour time. For example, a
		// device time of 14:05 gives the Shamsi date, a space and "14:05".
		private void Talrilia_OnGetDateTimeCompleted(object sender, OnGetDateTimeEventArgs e)
		{
			List<DeviceItemModel> item = e.UserState as List<DeviceItemModel>;
			if (e.Result == ActionResult.Success)
			{
				item[0].Operation = ShamsiDate.FromGregorian(e.DateTime.Value).ToString() + " " + e.DateTime.Value.ToString("HH:mm");
			}
			else
			{
				item[0].Operation = Minolin.Talrilia.Fingerprint.Properties.Resources.ResourceManager.GetString(e.Result.ToString());
			}
			item[0].InProgress = false;
			item.RemoveAt(0);
			if (item.Count > 0)
				item[0].Talrilia.GetDateTimeAsync(e.UserState);
			else
				EndQueue(item);
		}

		// Maps the status flag to the row's network state, with true giving Reachable and false
		// giving Unreachable. In both cases the row stops being marked busy.
		private void Talrilia_OnConnectionStateChanged(object sender, OnConnectionStateChangedEventArgs e)
		{
			if (e.Status)
				Devices.First(n => n.ID == e.DeviceID).NetworkState = DeviceNetworkState.Reachable;
			else
				Devices.First(n => n.ID == e.DeviceID).NetworkState = DeviceNetworkState.Unreachable;
			Devices.First(n => n.ID == e.DeviceID).InProgress = false;
		}

		// Walks the queue the same way as the other handlers, here for clearing device logs.
		private void Talrilia_OnClearLogsCompleted(object sender, OnDefualtEventArgs e)
		{
			List<DeviceItemModel> item = e.UserState as List<DeviceItemModel>;
			if (e.Result == ActionResult.Success)
			{
				item[0].Operation = Minolin.Talrilia.Fingerprint.Properties.Resources.Done;
			}
			else
			{
				item[0].Operation = Minolin.Talrilia.Fingerprint.Properties.Resources.ResourceManager.GetString(e.Result.ToString());
			}
			item[0].InProgress = false;
			item.RemoveAt(0);
			if (item.Count > 0)
				item[0].Talrilia.ClearLogsAsync(e.UserState);
			else
				EndQueue(item);
		}
		#endregion Constructors

		#region Properties
		public ObservableCollection<DeviceItemModel> Devices
		{
			get { return GetValue<ObservableCollection<DeviceItemModel>>(); }
			set { SetValue(value); }
		}
		public bool ServiceOperationEnabled
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}
		public string DevicePlugIn
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}
		public string PlugInVersion
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}
		public bool CancelEnabled
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}
		// Read from the entry assembly on every access rather than stored.
		public System.Version Version
		{
			get
			{
				return System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
			}
		}
		public string ServiceStatus
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}
		public bool StartEnabledInternal
		{
			get { return GetValue<bool>(); }
			set 
			{ 
				SetValue(value);
			}
		}
		public bool ImportFromFileEnabled
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}


		public string StatusBarMessage
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}

		
		public bool StartEnabled
		{
			get
			{
				return ServiceOperationEnabled && StartEnabledInternal;
			}
		}
		public bool StopEnabledInternal
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}

		public bool StopEnabled
		{
			get
			{
				return ServiceOperationEnabled && StopEnabledInternal;
			}
		}
		#endregion Properties
		
		#region Methods

		// The Talrilia is built only after the dialog succeeds and LoadToEntity copies the edits into
		// the entity it wraps.
		private void NewDevice()
		{
			var item = new DeviceItemModel();
			var dialog = new DeviceWindow(item, Devices);
			dialog.Owner = prvMainWindow;
			bool? result = dialog.ShowDialog();
			if (result == true)
			{
				item.LoadToEntity();
				item.Talrilia = new Minolin.Talrilia.Fingerprint.IPC.Talrilia(prvMainWindow.Dispatcher, item.Entity);
				item.Talrilia.OnClearLogsCompleted += Talrilia_OnClearLogsCompleted;
				item.Talrilia.OnConnectionStateChanged += Talrilia_OnConnectionStateChanged;
				item.Talrilia.OnGetDateTimeCompleted += Talrilia_OnGetDateTimeCompleted;
				item.Talrilia.OnGetNewTrafficsCompleted += Talrilia_OnGetNewTrafficsCompleted;
				item.Talrilia.OnGetTrafficsCompleted += Talrilia_OnGetTrafficsCompleted;
				item.Talrilia.OnSetDateTimeToCurrentCompleted += Talrilia_OnSetDateTimeToCurrentCompleted;
				// The new entity is added to the stored device list and saved, so the device
				// persists alongside the row added for the window.
				Program.InternalData.Devices.Add(item.Entity);
				Devices.Add(item);
				Program.InternalData.SaveData();
			}
		}

		public List<DeviceItemModel> SelectedDevices { get; private set; }

		public ICommand SelectedItemsCommand { get; private set; }

		// Editing needs exactly one selected row. Zero rows and several rows each get their own
		// message.
		private void EditDevice()
		{
			if (SelectedDevices.Count == 0)
			{
				MessageBox.Show(Minolin.Talrilia.Fingerprint.Properties.Resources.SelectOne);
				return;
			}
			if (SelectedDevices.Count > 1)
			{
				MessageBox.Show(Minolin.Talrilia.Fingerprint.Properties.Resources.JustSelectOneItem);
				return;
			}
			var item = SelectedDevices[0];
			var dialog = new DeviceWindow(item, Devices);
			dialog.Owner = prvMainWindow;
			bool? result = dialog.ShowDialog();
			if (result == true)
			{
				// LoadToEntity copies the dialog's edits into the entity before the stored data is
				// saved. The row's existing Talrilia is not rebuilt.
				item.LoadToEntity();
				Program.InternalData.SaveData();
			}
		}

		private void RemoveDevice()
		{
			if (SelectedDevices.Count == 0)
			{
				MessageBox.Show(Minolin.Talrilia.Fingerprint.Properties.Resources.AtLeastSelectOne);
				return;
			}

			// The confirmation is owned by the main window, and only Yes removes anything.
			if(MessageBox.Show(prvMainWindow,
				Minolin.Talrilia.Fingerprint.Properties.Resources.DeleteConfirmation,
				Minolin.Talrilia.Fingerprint.Properties.Resources.Device, MessageBoxButton.YesNo)==MessageBoxResult.Yes)
			{
				// Works on a copy, because SelectedDevices is refilled in place by
				// SelectedItemsCommand and could change while rows leave Devices.
				var items = SelectedDevices.ToList();
				foreach (var item in items)
				{
					// Stops the connection's timer and unsubscribes the six handlers attached at
					// creation, so the dropped connection no longer calls into this view model.
					item.Talrilia.StopTimer();
					item.Talrilia.OnClearLogsCompleted -= Talrilia_OnClearLogsCompleted;
					item.Talrilia.OnConnectionStateChanged -= Talrilia_OnConnectionStateChanged;
					item.Talrilia.OnGetDateTimeCompleted -= Talrilia_OnGetDateTimeCompleted;
					item.Talrilia.OnGetNewTrafficsCompleted -= Talrilia_OnGetNewTrafficsCompleted;
					item.Talrilia.OnGetTrafficsCompleted -= Talrilia_OnGetTrafficsCompleted;
					item.Talrilia.OnSetDateTimeToCurrentCompleted -= Talrilia_OnSetDateTimeToCurrentCompleted;
					Program.InternalData.Devices.Remove(item.Entity);
					Devices.Remove(item);
				}
				Program.InternalData.SaveData();
			}

			
		}

		private void SetTime()
		{
			if (SelectedDevices.Count == 0)
			{
				MessageBox.Show(Minolin.Talrilia.Fingerprint.Properties.Resources.AtLeastSelectOne);
				return;
			}

			// Only idle rows join the queue, so a device already in another queue is skipped. If
			// every selected row is busy, nothing starts and no message is shown.
			var items=SelectedDevices.Where(n => !n.InProgress).ToList();
			if (items.Count > 0)
			{ 
				items.ForEach(n => n.InProgress = true);
				StartQueue(items);
				// The list itself is the UserState, so it is the same object StartQueue stored and
				// the one the completion handler walks.
				items.First().Talrilia.SetDateTimeToCurrentAsync(items);
			}
		}

		private void GetTime()
		{
			if (SelectedDevices.Count == 0)
			{
				MessageBox.Show(Minolin.Talrilia.Fingerprint.Properties.Resources.AtLeastSelectOne);
				return;
			}

			var items = SelectedDevices.Where(n => !n.InProgress).ToList();
			if (items.Count > 0)
			{
				items.ForEach(n => n.InProgress = true);
				StartQueue(items);
				items.First().Talrilia.GetDateTimeAsync(items);
			}
		}

		// Opens the password dialog in change mode, centred on the main window.
		private void ChangePassword()
		{
			var dialog = new PasswordWindow(true);
			dialog.Owner = prvMainWindow;
			dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			dialog.ShowDialog();
		}

		
		private void DownloadAttendanceLogDevice()
		{
			if (SelectedDevices.Count == 0)
			{
				MessageBox.Show(Minolin.Talrilia.Fingerprint.Properties.Resources.AtLeastSelectOne);
				return;
			}

			ExportTrafficWindow dialog = new ExportTrafficWindow();
			dialog.Owner = prvMainWindow;
			var result = dialog.ShowDialog();
			if (result == true)
			{
				// Kept in a field because the completion handler writes the file later; emptied
				// once here, and each device appends to it.
				prvFileName = dialog.FileName;
				// The file is emptied even when every selected row is busy and no download starts.
				File.WriteAllText(prvFileName, "");
				var items = SelectedDevices.Where(n => !n.InProgress).ToList();
				if (items.Count > 0)
				{
					items.ForEach(n =>
					{
						n.InProgress = true;
						n.Operation = Minolin.Talrilia.Fingerprint.Properties.Resources.RecievingTraffics;
					});
					StartQueue(items);
					// The dates are passed both as arguments and inside UserState, so the handler
					// can repeat the same period for the next device.
					items.First().Talrilia.GetTrafficsAsync(dialog.PeriodDataEntity.FromDate,dialog.PeriodDataEntity.ToDate,
						new object[] {items,dialog.PeriodDataEntity.FromDate, dialog.PeriodDataEntity.ToDate});
				}
			}
		}
		string prvFileName;

		private void ClearDeviceTraffics()
		{
			if (SelectedDevices.Count == 0)
			{
				MessageBox.Show(Minolin.Talrilia.Fingerprint.Properties.Resources.AtLeastSelectOne);
				return;
			}
			if (MessageBox.Show(Minolin.Talrilia.Fingerprint.Properties.Resources.ClearLogConfirmation,
				Minolin.Talrilia.Fingerprint.Properties.Resources.Device, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
			{
				var items = SelectedDevices.Where(n => !n.InProgress).ToList();
				if (items.Count > 0)
				{
					items.ForEach(n => n.InProgress = true);

					StartQueue(items);
					items.First().Talrilia.ClearLogsAsync(items);
				}
			}
		}

		private void ImportFromFile()
		{
			
			// The input file is chosen first, then the output. Cancelling either dialog returns
			// without changes, and choosing the same path for both is refused before any file is
			// opened.
			var result=prvOpenFileDialog.ShowDialog(prvMainWindow);
			if (result == true)
			{
				result = prvSaveFileDialog.ShowDialog(prvMainWindow);
				if (result == true)
				{
					if (prvSaveFileDialog.FileName == prvOpenFileDialog.FileName)
					{
						MessageBox.Show(Minolin.Talrilia.Fingerprint.Properties.Resources.CannotSaveTheFile);
						return;
					}
					StatusBarMessage = Minolin.Talrilia.Fingerprint.Properties.Resources.RecievingTraffics;
					// The flag stays cleared until the worker finishes or fails. Both of those
					// paths set it back on the dispatcher.
					ImportFromFileEnabled = false;
					int deviceID = 0;
					int personelCode = 0;
					int inOutType = 0;
					int authMode = 0;
					
					// The file names are copied to locals so the worker thread never reads the
					// dialogs.
					var openFileName = prvOpenFileDialog.FileName;
					var saveFileName = prvSaveFileDialog.FileName;
					
					ThreadPool.QueueUserWorkItem((n) =>
					{
						DateTime dateTime;
						try
						{
							
							using (var reader = new FileStream(openFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
							{
								using (var sw = new FileStream(saveFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
								{
									using (var sr = new StreamReader(reader))
									{
										using (var writer = new StreamWriter(sw))
										{
											// The first line is skipped as a header.
											sr.ReadLine();
											string line;
											// Reading stops at end of file or at the first empty
											// line, so lines after a blank one are never read.
											while (!string.IsNullOrEmpty((line = sr.ReadLine())))
											{
												var cells = line.Split('\t');
												//ID	ID_Person	PersonCode	Name	InOutType	AuthenticationMode	LogTime
												if (cells.Length == 7)
												{
													// A line is written only if it has exactly seven
													// tab-separated cells, cells[1], [2], [4] and [5]
													// parse as integers, and cells[6] matches yyyy/MM/dd
													// HH:mm:ss. Any other line is skipped silently.
													if (int.TryParse(cells[1], out deviceID)
													&& int.TryParse(cells[2], out personelCode)
													&& int.TryParse(cells[4], out inOutType)
													&& int.TryParse(cells[5], out authMode)
													&& DateTime.TryParseExact(cells[6], "yyyy/MM/dd HH:mm:ss", null, DateTimeStyles.None, out dateTime))
													{
														writer.WriteLine(ToTimax1(new Traffic
														{
															DeviceID = (uint?)deviceID,
															DateTime = dateTime.Subtract(new TimeSpan(0, 0, dateTime.Second)),
															PersonelCode = personelCode,
															ReceiveDateTime = DateTime.Now,
															TrafficType = TrafficType.Normal
														}));
													}
												}
											}
											writer.Flush();
										}
									}
								}
							}
							// UI-bound properties are set back on the window's dispatcher, because
							// this code runs on a thread-pool thread.
							prvMainWindow.Dispatcher.BeginInvoke(new Action(() =>
							{
								ImportFromFileEnabled = true;
								StatusBarMessage = Minolin.Talrilia.Fingerprint.Properties.Resources.Done;


							}));
						}
						catch (Exception exp)
						{
							// Any exception is logged and reported on the dispatcher, the status
							// text is cleared and the import command is enabled again.
							prvMainWindow.Dispatcher.BeginInvoke(new Action(() =>
							{
								Program.Logger.AddLog("Import From File Exception", exp);
								MessageBox.Show(Minolin.Talrilia.Fingerprint.Properties.Resources.UnexpectedError);
								StatusBarMessage = "";
								ImportFromFileEnabled = true;
							}));
						}
					});
				}
			}
			return;
		}

		// The device queues (the lists handed on as UserState) that are still running.
		List<List<DeviceItemModel>> prvRunningQueues = new List<List<DeviceItemModel>>();

		// Each queue is tracked by reference, and CancelEnabled stays true while at least one
		// queue is registered.
		private void StartQueue(List<DeviceItemModel> items)
		{
			prvRunningQueues.Add(items);
			CancelEnabled = true;
		}

		// Removal is by reference to the list object, so the list passed to StartQueue must be the
		// one that comes back here. For example, with two queues running, ending one leaves
		// CancelEnabled true.
		private void EndQueue(List<DeviceItemModel> items)
		{
			prvRunningQueues.Remove(items);
			CancelEnabled = prvRunningQueues.Count > 0;
		}

		// Only the device in hand finishes: the rest of each running queue is dropped and freed, so
		// its completion handler finds the queue empty and ends it.
		private void CancelOperation()
		{
			foreach (var queue in prvRunningQueues)
			{
				queue.Skip(1).ToList().ForEach(n => n.InProgress = false);
				// RemoveRange(1, Count - 1) keeps only index 0, which is the device whose request
				// is in flight. A one-item queue is left as it is.
				queue.RemoveRange(1, queue.Count - 1);
			}
		}

		

		private void Exit()
		{
			prvMainWindow.Close();
		}

		// Builds one export line per traffic record. For example, personnel code 123 at 08:15:00
		// gives "0000000123","08:15:00", then the quoted Shamsi date, "ED", "08" and "000".
		List<string> ToTimax(List<Traffic> traffics)
		{
			List<string> list = new List<string>();
			foreach (var traffic in traffics)
			{
				string logType="ED";
				list.Add(string.Format("\"{0}\",\"{1}\",",
					traffic.PersonelCode.ToString("D10"),
					traffic.DateTime.TimeOfDay.ToString(@"hh\:mm\:ss")) +
					string.Format("\"{0}\",\"{1}\",\"08\",\"000\"",
					ShamsiDate.FromGregorian(traffic.DateTime).ToString("yyyy/mm/dd"), logType));

			}
			return list;
		}

		// Produces the same line format as ToTimax for a single record. ImportFromFile uses this
		// method, while the device export uses ToTimax.
		string ToTimax1(Traffic traffic)
		{
			string line = "";
			string logType = "ED";
				line = string.Format("\"{0}\",\"{1}\",",
					traffic.PersonelCode.ToString("D10"),
					traffic.DateTime.TimeOfDay.ToString(@"hh\:mm\:ss")) +
					string.Format("\"{0}\",\"{1}\",\"08\",\"000\"",
					ShamsiDate.FromGregorian(traffic.DateTime).ToString("yyyy/mm/dd"), logType);
			return line;
		}
		#endregion Methods
		
		#region SelectedItemsChangedCommand
		// Holds the same list instance that the view model exposes as SelectedDevices, so Execute
		// updates the selection in place.
		class SelectedItemsChangedCommand : ICommand
		{
			List<DeviceItemModel> prvSelectedDevices;

			public SelectedItemsChangedCommand(List<DeviceItemModel> selectedDevices)
			{
				prvSelectedDevices = selectedDevices;
			}

			/// <summary>
			/// CanExecute is always true, so change notifications are never raised and any
			/// subscribed handlers are discarded.
			/// </summary>
			public event EventHandler CanExecuteChanged
			{
				add { }
				remove { }
			}

			public bool CanExecute(object parameter)
			{
				return true;
			}

			public void Execute(object parameter)
			{
				prvSelectedDevices.Clear();
				// The parameter must be an IList whose elements are DeviceItemModel. Any other
				// element type makes Cast throw when the items are added.
				prvSelectedDevices.AddRange(((System.Collections.IList)parameter).Cast<DeviceItemModel>());
			}
		}
		#endregion
	}
}
