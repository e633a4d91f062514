/*
 * Backs the main window: it keeps an observable list of device items, each wrapping a
 * TalriliaDevice whose completion events it handles, polls the "MinolinDFaceDeviceService" Windows
 * service once a second to drive the start and stop buttons, and moves attendance traffic between
 * devices, text files and a SQL Server database. Batch device operations run as queues: the
 * selected idle devices go into one list that is passed as the user state of each asynchronous
 * call. The completion handler for that operation updates the head of the list, removes it and
 * calls the same operation on the next device until the list is empty. prvQueues holds the lists
 * still running, so CancelOperation can trim them and CancelEnabled can follow them. File imports
 * run on the thread pool and go back through the window's dispatcher for every UI change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Win32;
using Minolin.Talrilia.DFace.IPC;
using System.Windows;
using Minolin.Talrilia.DFace.Properties;
using System.Reflection;
using System.Globalization;
using Solmevel;
using Solmevel.Localization;
using Solmevel.Presentation;
using Solmevel.ServiceProcess;
using System.ServiceProcess;
using System.Windows.Input;
using System.Windows.Threading;
using Solmevel.Presentation.Controls;
using System.Threading;
using System.Data.SqlClient;
using System.IO;

namespace Minolin.Talrilia.DFace
{
	/// <summary>
	/// Names StopEnabled and StartEnabled together with the properties their getters read, so the
	/// base class can tie the computed flags to changes in ServiceOperationEnabled and the matching
	/// internal flag.
	/// </summary>
	[Dependency("StopEnabled", "ServiceOperationEnabled", "StopEnabledInternal")]
	[Dependency("StartEnabled", "ServiceOperationEnabled", "StartEnabledInternal")]
	public class MainWindowViewModel : PresentationEntity
	{
		/// <summary>
		/// Owner for child dialogs, and the dispatcher used to bring worker-thread and callback
		/// results back to the UI thread.
		/// </summary>
		private MainWindow prvMainWindow;
		private OpenFileDialog prvOpenFileDialog;
		private SaveFileDialog prvSaveFileDialog;
		/// <summary>
		/// Target of the current export to file; the traffic handler appends to it for each device
		/// in the queue.
		/// </summary>
		private string prvFileName;
		private DispatcherTimer prvTimer;
		private ServiceController prvServiceController;

		public MainWindowViewModel(MainWindow mainWindow)
		{
			// Import buttons start enabled and are disabled only while a background import runs.
			ImportFromFileEnabled = true;
			prvSaveFileDialog = new SaveFileDialog();
			prvOpenFileDialog = new OpenFileDialog();
			prvOpenFileDialog.CheckFileExists = true;
			prvOpenFileDialog.CheckPathExists = true;
			prvOpenFileDialog.Multiselect = false;
			prvOpenFileDialog.RestoreDirectory = true;
			prvSaveFileDialog.CheckPathExists = true;
			// Only the save dialog gets a filter; the open dialog accepts any file type.
			prvSaveFileDialog.Filter = "Text File|*.txt";
			prvOpenFileDialog.Title = Properties.Resources.OpenFileDialogTitle;


			// A failure while building the device list is logged and swallowed, so the window
			// still opens with whichever devices were added before the exception.
			try
			{
				Devices = new ObservableCollection<DeviceItemModel>();
				foreach (DeviceEntity entity in Program.InternalData.Devices)
				{
					var talrilia = new TalriliaDevice(mainWindow.Dispatcher, entity);
					Devices.Add(new DeviceItemModel(entity, talrilia));
					// Every device is subscribed to the same six handlers, which tell devices
					// apart by the queue in the user state or by device ID; NewDevice repeats
					// these subscriptions and RemoveDevice undoes them.
					talrilia.OnClearLogsCompleted += Talrilia_OnClearLogsCompleted;
					talrilia.OnConnectionStateChanged += Talrilia_OnConnectionStateChanged;
					talrilia.OnGetDateTimeCompleted += Talrilia_OnGetDateTimeCompleted;
					talrilia.OnGetNewTrafficsCompleted += Talrilia_OnGetNewTrafficsCompleted;
					talrilia.OnGetTrafficsCompleted += Talrilia_OnGetTrafficsCompleted;
					talrilia.OnSetDateTimeToCurrentCompleted += Talrilia_OnSetDateTimeToCurrentCompleted;
				}
			}
			catch (Exception ex)
			{
				Program.Logger.AddLog("Get device plugin info error", ex);
			}

			// The same list instance is handed to the selection command, which clears and refills
			// it, so SelectedDevices always reflects the last selection the view reported.
			SelectedDevices = new List<DeviceItemModel>();
			SelectedItemsCommand = new SelectedItemsChangedCommand(SelectedDevices);
			prvMainWindow = mainWindow;

			prvServiceController = new ServiceController("MinolinDFaceDeviceService");
			prvTimer = new DispatcherTimer();
			prvTimer.Tick += PrvTimer_Tick;
			// One-second polling interval for the service state.
			prvTimer.Interval = new TimeSpan(0, 0, 1);
			prvTimer.Start();
		}

		/// <summary>
		/// The timer is stopped on each tick and restarted in every state, so a change made outside
		/// the window is seen on a later tick.
		/// </summary>
		private void PrvTimer_Tick(object sender, EventArgs e)
		{
			prvTimer.Stop();
			try
			{
				prvServiceController.Refresh();
				// The status text is looked up in the resources by the enum name, for example
				// "Running" or "StopPending".
				ServiceStatus = Resources.ResourceManager.GetString(prvServiceController.Status.ToString());

				if (prvServiceController.Status == ServiceControllerStatus.Stopped)
				{
					ServiceOperationEnabled = true;
					StopEnabledInternal = false;
					StartEnabledInternal = true;
					prvTimer.Start();
				}

				else if (prvServiceController.Status == ServiceControllerStatus.Running)
				{
					ServiceOperationEnabled = true;
					StopEnabledInternal = true;
					StartEnabledInternal = false;
					prvTimer.Start();
				}
				else
				{
					// Pending states such as StartPending disable both buttons through
					// ServiceOperationEnabled and leave the internal flags as they were.
					ServiceOperationEnabled = false;
					prvTimer.Start();
				}
			}
			catch
			{
				// Reached when Refresh or Status throws, which ServiceController does when the
				// named service does not exist, so the window reports it as not installed.
				ServiceOperationEnabled = false;
				ServiceStatus = Resources.NotInstalled;
				StopEnabledInternal = false;
				StartEnabledInternal = false;
				prvTimer.Start();
			}
		}

		private void StopService()
		{
			// Polling pauses so the tick cannot re-enable the buttons while the stop command is
			// still running.
			prvTimer.Stop();
			ServiceOperationEnabled = false;
			InstallHelper.RunServiceCommand(InstallHelper.Command.Stop, (result) =>
			{
				// The result callback is marshalled to the UI thread before it shows a message or
				// restarts the timer, which belongs to that dispatcher.
				prvMainWindow.Dispatcher.BeginInvoke(new Action(() =>
				{
					// IsNotRunning counts as a failure here, while IsNotStopped counts as one in
					// StartService.
					if (result == InstallHelper.ExitCode.Error || result == InstallHelper.ExitCode.IsNotRunning)
						ExMessageBoxWpf.ShowMessageBox(prvMainWindow, Properties.Resources.ServiceCanNotBeStopped, Properties.Resources.Error);

					prvTimer.Start();
				}));
			}, logger: Program.Logger);
		}

		private void StartService()
		{
			prvTimer.Stop();
			ServiceOperationEnabled = false;
			InstallHelper.RunServiceCommand(InstallHelper.Command.Start, (result) =>
			{
				prvMainWindow.Dispatcher.BeginInvoke(new Action(() =>
				{
					if (result == InstallHelper.ExitCode.Error || result == InstallHelper.ExitCode.IsNotStopped)
						ExMessageBoxWpf.ShowMessageBox(prvMainWindow, Properties.Resources.ServiceCanNotBeStarted, Properties.Resources.Error);

					prvTimer.Start();
				}));
			}, logger: Program.Logger);
		}

		/// <summary>
		/// UserState is the queue list built in SetTime, with the device just served at index 0.
		/// </summary>
		private void Talrilia_OnSetDateTimeToCurrentCompleted(object sender, OnDefualtEventArgs e)
		{
			List<DeviceItemModel> items = e.UserState as List<DeviceItemModel>;
			if (e.Result == ActionResult.Success)
			{
				items[0].Operation = Properties.Resources.Done;
			}
			else
			{
				items[0].Operation = Properties.Resources.ResourceManager.GetString(e.Result.ToString());
			}
			items[0].InProgress = false;
			// Removing the head before testing Count lets the same list drive the next call; for
			// example [A, B] becomes [B] and B is called, and [B] becomes [] and the queue ends.
			items.RemoveAt(0);
			if (items.Count > 0)
			{
				items[0].Talrilia.SetDateTimeToCurrentAsync(e.UserState);
			}
			else
			{
				QueueEnded(items);
			}
		}

		/// <summary>
		/// UserState is the array built in DownloadAttendanceLogDevice: the queue list, the from
		/// and to dates, and whether the target is a file or the database.
		/// </summary>
		private void Talrilia_OnGetTrafficsCompleted(object sender, OnGetNewTrafficEventArgs e)
		{
			object[] objs = e.UserState as object[];
			List<DeviceItemModel> items = objs[0] as List<DeviceItemModel>;
			DateTime? fromDateTime = (DateTime?)objs[1];
			DateTime? toDateTime = (DateTime?)objs[2];
			bool toFile = (bool)objs[3];
			int transfer = 0;
			if (e.Result == ActionResult.Success)
			{
				if (toFile)
				{
					var ss = ToTimax(e.Traffics);
					// Each device in the queue appends its logs to the file, which was emptied
					// when the export started.
					using (StreamWriter streamWriter = new StreamWriter(prvFileName, true))
					{
						foreach (var s in ss)
							streamWriter.WriteLine(s);

						streamWriter.Flush();
					}

					// The file path reports how many traffics were written for this device.
					items[0].Operation = string.Format(Properties.Resources.ExportToFileDone, e.Traffics.Count);
				}
				else
				{
					// A failed Open is logged and shown on the device, then the State check below
					// skips the insert loop.
					var sqlConnection = new SqlConnection(Program.InternalData.ConnectionString);
					try
					{
						sqlConnection.Open();
					}
					catch (Exception ex)
					{
						Program.Logger.AddLog("Sql Connection Error", ex);
						items[0].Operation = Properties.Resources.ConnectionFailMessage;
					}

					if (sqlConnection.State == ConnectionState.Open)
					{
						try
						{
							foreach (var traffic in e.Traffics)
							{
								// Rows already in the database are skipped, so transfer counts
								// only new inserts; for example 10 traffics with 3 already stored
								// gives transfer = 7.
								if (!Utility.Exists(traffic, sqlConnection))
								{
									transfer++;
									Utility.Insert(traffic, traffic.DeviceID.ToString(), sqlConnection);
								}
							}

							items[0].Operation = Properties.Resources.Done;
						}
						catch (Exception ex)
						{
							Program.Logger.AddLog("Insert error", ex);
							// After an insert error the row shows the total received and how many
							// were inserted before the failure.
							items[0].Operation = string.Format(Properties.Resources.ExportToDatabaseDone, e.Traffics.Count, transfer);
						}
						finally
						{
							sqlConnection.Close();
						}
					}
				}
			}
			else
			{
				items[0].Operation = Properties.Resources.ResourceManager.GetString(e.Result.ToString());
			}
			items[0].InProgress = false;
			items.RemoveAt(0);
			if (items.Count > 0)
			{
				// The next device is asked for the same period, which is why the dates also travel
				// in the user state.
				items[0].Talrilia.GetTrafficsAsync(fromDateTime, toDateTime, e.UserState);
			}
			else
			{
				QueueEnded(items);
			}
		}

		/// <summary>
		/// Not part of a queue; the device item is found by ID, and First throws if no item has
		/// that ID.
		/// </summary>
		private void Talrilia_OnGetNewTrafficsCompleted(object sender, OnGetNewTrafficEventArgs e)
		{
			if (e.Result == ActionResult.Success)
			{
				Devices.First(n => n.ID == e.DeviceID).Operation = Properties.Resources.Done;
			}
			else
			{
				Devices.First(n => n.ID == e.DeviceID).Operation = Properties.Resources.ResourceManager.GetString(e.Result.ToString());
			}
			Devices.First(n => n.ID == e.DeviceID).InProgress = false;
		}

		private void Talrilia_OnGetDateTimeCompleted(object sender, OnGetDateTimeEventArgs e)
		{
			List<DeviceItemModel> items = e.UserState as List<DeviceItemModel>;

			if (e.Result == ActionResult.Success)
			{
				// The device clock is shown as a ShamsiDate date followed by 24-hour time, for
				// example "<date> 14:05".
				items[0].Operation = ShamsiDate.FromGregorian(e.DateTime.Value).ToString() + " " + e.DateTime.Value.ToString("HH:mm");
			}
			else
			{
				items[0].Operation = Properties.Resources.ResourceManager.GetString(e.Result.ToString());
			}
			items[0].InProgress = false;
			items.RemoveAt(0);
			if (items.Count > 0)
			{
				items[0].Talrilia.GetDateTimeAsync(e.UserState);
			}
			else
			{
				QueueEnded(items);
			}
		}

		/// <summary>
		/// A null Status means the check could not be made and is shown as Error; devices with
		/// PingDevice off always show Unknown.
		/// </summary>
		private void Talrilia_OnConnectionStateChanged(object sender, OnConnectionStateChangedEventArgs e)
		{
			var item = Devices.First(n => n.ID == e.DeviceID);
			if (item.PingDevice)
			{
				if (e.Status.HasValue)
				{
					if (e.Status.Value)
					{
						item.NetworkState = DeviceNetworkState.Reachable;
					}
					else
					{
						item.NetworkState = DeviceNetworkState.Unreachable;
					}

				}
				else
				{
					item.NetworkState = DeviceNetworkState.Error;
				}
			}
			else
			{
				item.NetworkState = DeviceNetworkState.Unknown;
			}
			item.InProgress = false;
		}

		/// <summary>
		/// Same queue walk as the other completion handlers, continuing with ClearLogsAsync on the
		/// next device.
		/// </summary>
		private void Talrilia_OnClearLogsCompleted(object sender, OnDefualtEventArgs e)
		{
			List<DeviceItemModel> items = e.UserState as List<DeviceItemModel>;
			if (e.Result == ActionResult.Success)
			{
				items[0].Operation = Properties.Resources.Done;
			}
			else
			{
				items[0].Operation = Properties.Resources.ResourceManager.GetString(e.Result.ToString());
			}
			items[0].InProgress = false;
			items.RemoveAt(0);
			if (items.Count > 0)
			{
				items[0].Talrilia.ClearLogsAsync(e.UserState);
			}
			else
			{
				QueueEnded(items);
			}
		}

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

		public bool CancelEnabled
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}

		/// <summary>
		/// Taken from the entry assembly, so it is the version of the running executable.
		/// </summary>
		public System.Version Version
		{
			get
			{
				return Assembly.GetEntryAssembly().GetName().Version;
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
			set { SetValue(value); }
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
		/// <summary>
		/// True only when no service operation is pending and the last poll found the service
		/// stopped.
		/// </summary>
		public bool StartEnabled
		{
			get { return ServiceOperationEnabled && StartEnabledInternal; }
		}
		public bool StopEnabledInternal
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}
		/// <summary>
		/// True only when no service operation is pending and the last poll found the service
		/// running.
		/// </summary>
		public bool StopEnabled
		{
			get { return ServiceOperationEnabled && StopEnabledInternal; }
		}

		/// <summary>
		/// Read from application settings each time the getter is called, collapsing the file
		/// import controls when the setting is off.
		/// </summary>
		public Visibility FromFileEnabled
		{
			get { return Settings.Default.FromFileEnabled ? Visibility.Visible : Visibility.Collapsed; }
		}

		private void NewDevice()
		{
			// A fresh item is edited in the dialog and is added to the collections only when the
			// dialog returns true.
			var deviceItemModel = new DeviceItemModel();
			var deviceWindow = new DeviceWindow(deviceItemModel, Devices);
			deviceWindow.Owner = prvMainWindow;
			if (deviceWindow.ShowDialog() == true)
			{
				// Copies the edited fields into the entity before the TalriliaDevice is built from
				// it.
				deviceItemModel.LoadToEntity();
				deviceItemModel.Talrilia = new TalriliaDevice(prvMainWindow.Dispatcher, deviceItemModel.Entity);
				// The entity goes into the persisted list and the item into the bound collection,
				// then SaveData writes the change.
				Program.InternalData.Devices.Add(deviceItemModel.Entity);
				Devices.Add(deviceItemModel);

				deviceItemModel.Talrilia.OnClearLogsCompleted += Talrilia_OnClearLogsCompleted;
				deviceItemModel.Talrilia.OnConnectionStateChanged += Talrilia_OnConnectionStateChanged;
				deviceItemModel.Talrilia.OnGetDateTimeCompleted += Talrilia_OnGetDateTimeCompleted;
				deviceItemModel.Talrilia.OnGetNewTrafficsCompleted += Talrilia_OnGetNewTrafficsCompleted;
				deviceItemModel.Talrilia.OnGetTrafficsCompleted += Talrilia_OnGetTrafficsCompleted;
				deviceItemModel.Talrilia.OnSetDateTimeToCurrentCompleted += Talrilia_OnSetDateTimeToCurrentCompleted;

				Program.InternalData.SaveData();
			}
		}

		public List<DeviceItemModel> SelectedDevices
		{
			get;
		}
		public ICommand SelectedItemsCommand
		{
			get;
		}
		/// <summary>
		/// Editing needs exactly one selected device; zero or several selections only show a
		/// message.
		/// </summary>
		private void EditDevice()
		{
			if (SelectedDevices.Count == 0)
			{
				MessageBox.Show(Properties.Resources.SelectOne);
				return;
			}
			else if (SelectedDevices.Count > 1)
			{
				MessageBox.Show(Properties.Resources.JustSelectOneItem);
				return;
			}

			var deviceItemModel = SelectedDevices[0];
			var deviceWindow = new DeviceWindow(deviceItemModel, Devices);
			deviceWindow.Owner = prvMainWindow;
			if (deviceWindow.ShowDialog() == true)
			{
				// Changes are copied to the entity and saved only on OK; the running
				// TalriliaDevice is not rebuilt.
				deviceItemModel.LoadToEntity();
				Program.InternalData.SaveData();
			}
		}
		private void RemoveDevice()
		{
			if (SelectedDevices.Count == 0)
			{
				MessageBox.Show(Properties.Resources.AtLeastSelectOne);
				return;
			}

			if (MessageBox.Show(prvMainWindow, Properties.Resources.DeleteConfirmation, Properties.Resources.Device, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
			{
				// A snapshot is iterated, as SelectedDevices is the list the selection command
				// clears and refills.
				List<DeviceItemModel> items = SelectedDevices.ToList();
				foreach (DeviceItemModel item in items)
				{
					// The device's timer is stopped and all six handlers are detached before
					// removal, so the removed device no longer raises events into this view model.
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
				MessageBox.Show(Properties.Resources.AtLeastSelectOne);
				return;
			}
			// Devices already busy are left out; for example selecting three devices while one is
			// busy queues two, and if all are busy nothing starts and no message is shown.
			var items = SelectedDevices.Where(n => !n.InProgress).ToList();
			if (items.Count > 0)
			{
				items.ForEach(n => n.InProgress = true);
				QueueStarted(items);
				// Only the first device is called here; the completion handler chains the rest.
				items.First().Talrilia.SetDateTimeToCurrentAsync(items);
			}
		}
		private void GetTime()
		{
			if (SelectedDevices.Count == 0)
			{
				MessageBox.Show(Properties.Resources.AtLeastSelectOne);
				return;
			}
			var items = SelectedDevices.Where(n => !n.InProgress).ToList();
			if (items.Count > 0)
			{
				items.ForEach(n => n.InProgress = true);
				QueueStarted(items);
				items.First().Talrilia.GetDateTimeAsync(items);
			}
		}

		private void ApplicationSettings()
		{
			var window = new SettingsWindow();
			window.Owner = prvMainWindow;
			window.ShowDialog();
		}
		private void ChangePassword()
		{
			var window = new PasswordWindow(true);
			window.Owner = prvMainWindow;
			window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			window.ShowDialog();

		}
		private void DownloadAttendanceLogDeviceToDatabase()
		{
			DownloadAttendanceLogDevice(false);
		}
		private void DownloadAttendanceLogDeviceToFile()
		{
			DownloadAttendanceLogDevice(true);
		}
		/// <summary>
		/// Shared by the database and file exports; toFile decides where the completion handler
		/// writes the received traffics.
		/// </summary>
		private void DownloadAttendanceLogDevice(bool toFile)
		{
			if (SelectedDevices.Count == 0)
			{
				MessageBox.Show(Properties.Resources.AtLeastSelectOne);
				return;
			}
			var windows = new ExportTrafficWindow();
			windows.Owner = prvMainWindow;
			// Cancelling the period dialog, or the save dialog on the file path, ends the export
			// before any device is marked busy.
			if (windows.ShowDialog() == true)
			{
				if (toFile)
				{
					if (prvSaveFileDialog.ShowDialog(prvMainWindow) == true)
					{
						prvFileName = prvSaveFileDialog.FileName;
						// Truncates or creates the target file, because the completion handler
						// only appends to it.
						File.WriteAllText(prvFileName, "");
					}
					else
					{
						return;
					}
				}
				var items = SelectedDevices.Where(n => !n.InProgress).ToList();
				if (items.Count > 0)
				{
					items.ForEach(n => { n.InProgress = true; n.Operation = Properties.Resources.RecievingTraffics; });
					QueueStarted(items);
					// The period is passed both as arguments for the first device and inside the
					// user state, in the order the handler unpacks it.
					items.First().Talrilia.GetTrafficsAsync(windows.PeriodDataEntity.FromDate, windows.PeriodDataEntity.ToDate, new object[] { items, windows.PeriodDataEntity.FromDate, windows.PeriodDataEntity.ToDate, toFile });
				}
			}
		}
		private void ClearDeviceTraffics()
		{
			if (SelectedDevices.Count == 0)
			{
				MessageBox.Show(Properties.Resources.AtLeastSelectOne);
				return;
			}

			// This confirmation has no owner window, unlike the one in RemoveDevice.
			if (MessageBox.Show(Properties.Resources.ClearLogConfirmation, Properties.Resources.Device, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
			{
				var items = SelectedDevices.Where(n => !n.InProgress).ToList();
				if (items.Count > 0)
				{
					items.ForEach(n => n.InProgress = true);
					QueueStarted(items);
					items.First().Talrilia.ClearLogsAsync(items);
				}
			}
		}
		private static CultureInfo EnCulture = new CultureInfo("en");
		private void ImportFromFileToDatabase()
		{

			if (prvOpenFileDialog.ShowDialog(prvMainWindow) == true)
			{

				// Refuses to read the file that the save dialog last chose, which is the current
				// or last export target.
				if (prvSaveFileDialog.FileName == prvOpenFileDialog.FileName)
				{
					MessageBox.Show(Properties.Resources.CannotSaveTheFile);
					return;
				}

				StatusBarMessage = Properties.Resources.RecievingTraffics;
				ImportFromFileEnabled = false;

				string openFileName = prvOpenFileDialog.FileName;
				// Parsing and inserts run on a thread-pool thread; every UI change inside goes
				// through the window's dispatcher.
				System.Threading.ThreadPool.QueueUserWorkItem((state) =>
				{
					int deviceID = 0;
					int personelId = 0;
					int typeID1 = 0;
					int typeID2 = 0;
					TimeSpan time = TimeSpan.Zero;
					DateTime dateTime;
					ShamsiDate date;
					// One Traffic object is reused for all lines; a PersonelCode above zero marks
					// that the current line parsed.
					var item = new Traffic();
					var sqlConnection = new SqlConnection(Program.InternalData.ConnectionString);
					try
					{
						sqlConnection.Open();
					}
					catch (Exception ex)
					{
						Program.Logger.AddLog("Sql Connection Error", ex);
					}
					if (sqlConnection.State == ConnectionState.Open)
					{
						try
						{
							int detected = 0;
							int transfered = 0;

							using (FileStream fileStream = new FileStream(openFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
							{
								using (StreamReader reader = new StreamReader(fileStream))
								{
									string text;
									// Reading stops at the first empty line as well as at end of
									// file.
									while (!String.IsNullOrEmpty(text = reader.ReadLine()))
									{
										var trafficString = text.Split('\t');
										// Tab-separated lines need 7 fields: device at index 1,
										// person at 2, integers at 4 and 5, and a date with two
										// spaces before the time; these rows are always stored as
										// Normal.
										if (trafficString.Length == 7)
										{
											if (int.TryParse(trafficString[1], out deviceID) &&
											int.TryParse(trafficString[2], out personelId) &&
											int.TryParse(trafficString[4], out typeID1) &&
											int.TryParse(trafficString[5], out typeID2) &&
											DateTime.TryParseExact(trafficString[6], "yyyy/MM/dd  HH:mm:ss", null, DateTimeStyles.None, out dateTime))
											{
												item.DateTime = dateTime;
												item.DeviceID = (uint)deviceID;
												item.TrafficType = TrafficType.Normal;
												item.PersonelCode = personelId;

											}
										}
										else
										{
											// Otherwise the line is read as 6 comma-separated
											// quoted fields: person at 0, time at 1, ShamsiDate
											// date at 2, type code at 3 and device at 5; index 4
											// is not read.
											trafficString = text.Split(',');
											if (trafficString.Length == 6)
											{
												for (int i = 0; i < trafficString.Length; i++)
												{
													trafficString[i] = trafficString[i].Trim('"');
												}

												if (int.TryParse(trafficString[5], out deviceID) &&
											int.TryParse(trafficString[0], out personelId) &&
											TimeSpan.TryParseExact(trafficString[1], "hh\\:mm\\:ss", null, out time) &&
											ShamsiDate.TryParse(trafficString[2], out date))
												{
													// The ShamsiDate date is turned into a DateTime and
													// the time of day is added, for example the date at
													// midnight plus 08:30:00.
													item.DateTime = date.ToDateTime() + time;
													item.DeviceID = (uint)deviceID;
													item.TrafficType = FromTimax(trafficString[3]);
													item.PersonelCode = personelId;
												}
											}
										}


										// detected counts parsed lines and transfered counts new
										// inserts; for example 5 parsed lines with 2 already
										// stored report 5 and 3.
										if (item.PersonelCode > 0)
										{
											detected++;
											if (!Utility.Exists(item, sqlConnection))
											{
												Utility.Insert(item, item.DeviceID.ToString(), sqlConnection);
												transfered++;

											}
											// Clears the marker so a following line that fails to
											// parse is not stored again with the previous values.
											item.PersonelCode = -1;
										}
									}


								}
							}
							prvMainWindow.Dispatcher.BeginInvoke(new Action(() =>
							{
								ImportFromFileEnabled = true;
								StatusBarMessage = "";
								MessageBox.Show(string.Format(Properties.Resources.TransferCompleted, detected, transfered));

							}));
						}
						catch (Exception ex)
						{
							prvMainWindow.Dispatcher.BeginInvoke(new Action(() =>
							{
								Program.Logger.AddLog("Import From File Exception", ex);
								MessageBox.Show(Properties.Resources.UnexpectedError);
								StatusBarMessage = "";
								ImportFromFileEnabled = true;

							}));
						}
						finally
						{
							sqlConnection.Close();
						}
					}
					else
					{
						prvMainWindow.Dispatcher.BeginInvoke(new Action(() =>
						{
							MessageBox.Show(Properties.Resources.ConnectionFailMessage);
							StatusBarMessage = "";
							ImportFromFileEnabled = true;
						}));
					}

				});


			}
		}
		/// <summary>
		/// Converts only the tab-separated format into the comma format that ToTimax produces,
		/// writing every row with the Normal type.
		/// </summary>
		private void ImportFromFileToFile()
		{

			if (prvOpenFileDialog.ShowDialog(prvMainWindow) == true)
			{
				if (prvSaveFileDialog.ShowDialog(prvMainWindow) == true)
				{
					// The check runs after both dialogs, so reading and writing the same file is
					// refused before anything is created.
					if (prvSaveFileDialog.FileName == prvOpenFileDialog.FileName)
					{
						MessageBox.Show(Properties.Resources.CannotSaveTheFile);
						return;
					}

					StatusBarMessage = Properties.Resources.RecievingTraffics;
					ImportFromFileEnabled = false;
					var openFileName = prvOpenFileDialog.FileName;
					var saveFileName = prvSaveFileDialog.FileName;
					System.Threading.ThreadPool.QueueUserWorkItem((state) =>
					{
						int deviceID = 0;
						int personelId = 0;
						int typeID1 = 0;
						int typeID2 = 0;
						try
						{
							DateTime dateTime;
							using (FileStream fileStreamOld = new FileStream(openFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
							{
								// FileMode.Create overwrites an existing output file.
								using (FileStream fileStreamNew = new FileStream(saveFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
								{
									using (StreamReader readerOld = new StreamReader(fileStreamOld))
									{
										using (StreamWriter writerNew = new StreamWriter(fileStreamNew))
										{
											// The first line is read and discarded before
											// conversion starts, and a blank line ends the loop.
											readerOld.ReadLine();
											string text;
											while (!String.IsNullOrEmpty(text = readerOld.ReadLine()))
											{
												var trafficString = text?.Split('\t');
												if (trafficString.Length == 7)
												{
													if (int.TryParse(trafficString[1], out deviceID) &&
													int.TryParse(trafficString[2], out personelId) &&
													int.TryParse(trafficString[4], out typeID1) &&
													int.TryParse(trafficString[5], out typeID2) &&
													DateTime.TryParseExact(trafficString[6], "yyyy/MM/dd  HH:mm:ss", null, DateTimeStyles.None, out dateTime))
													{
														writerNew.WriteLine(ToTimax1(new Traffic() { DeviceID = (uint)deviceID, DateTime = dateTime, PersonelCode = personelId, TrafficType = TrafficType.Normal }));
													}
												}
											}
											writerNew.Flush();
										}
									}
								}
							}
							// On success the status bar shows Done and no message box appears,
							// unlike the database import.
							prvMainWindow.Dispatcher.BeginInvoke(new Action(() =>
							{
								ImportFromFileEnabled = true;
								StatusBarMessage = Properties.Resources.Done;

							}));

						}
						catch (Exception ex)
						{
							prvMainWindow.Dispatcher.BeginInvoke(new Action(() =>
							{
								Program.Logger.AddLog("Import From File Exception", ex);
								MessageBox.Show(Properties.Resources.UnexpectedError);
								StatusBarMessage = "";
								ImportFromFileEnabled = true;

							}));
						}
					});
				}


			}
		}

		/// <summary>
		/// The device queues (the UserState lists) still running. Each is added when its first
		/// device starts and removed when its last device reports.
		/// </summary>
		private List<List<DeviceItemModel>> prvQueues = new List<List<DeviceItemModel>>();

		/// <summary>
		/// Each list is registered by reference, and Cancel is enabled as soon as any queue starts.
		/// </summary>
		private void QueueStarted(List<DeviceItemModel> items)
		{
			prvQueues.Add(items);
			CancelEnabled = true;
		}

		private void QueueEnded(List<DeviceItemModel> items)
		{
			// List.Remove matches by reference here, so only the finishing queue is removed;
			// Cancel stays enabled while any other queue runs.
			prvQueues.Remove(items);
			CancelEnabled = prvQueues.Count > 0;
		}

		private void CancelOperation()
		{
			// Only the head, the device in hand, stays queued; its completion then ends the queue.
			// The devices dropped are freed for the next operation.
			foreach (List<DeviceItemModel> items in prvQueues)
			{
				// For example [A, B, C] with A running sets B and C idle and leaves [A]; when A
				// reports, the handler empties the list and calls QueueEnded.
				items.Skip(1).ToList().ForEach(n => n.InProgress = false);
				items.RemoveRange(1, items.Count - 1);
			}
		}

		private void Exit()
		{
			prvMainWindow.Close();
		}

		#region Private Method


		/// <summary>
		/// Builds one comma-separated line per traffic, every field quoted: the person code padded
		/// to ten digits (42 gives "0000000042"), time of day, ShamsiDate date, a type code and two
		/// fixed fields.
		/// </summary>
		private List<string> ToTimax(List<Traffic> traffics)
		{
			var result = new List<string>();
			foreach (var item in traffics)
			{
				var st = "ED";
				// With JustNormalTraffic set, every traffic gets the same code as Normal; Custom
				// and enum values not listed in the switch also keep that code.
				if (!Settings.Default.JustNormalTraffic)
				{
					switch (item.TrafficType)
					{
						case TrafficType.Normal:
							st = "ED";
							break;
						case TrafficType.Enter:
							st = "E2";
							break;
						case TrafficType.Exit:
							st = "EB";
							break;
						case TrafficType.Mission:
							st = "CC";
							break;
						case TrafficType.Vacation:
							st = "EC";
							break;
						case TrafficType.ServiceDelay:
							st = "CA";
							break;
						case TrafficType.Custom:
							st = "ED";		
							break;

					}
				}
				var s1 = $"\"{item.PersonelCode.ToString("D10")}\",\"{item.DateTime.TimeOfDay.ToString("hh\\:mm\\:ss")}\",";

				var s4 = $"\"{ShamsiDate.FromGregorian(item.DateTime).ToString("yyyy/MM/dd", null)}\",\"{st}\",\"08\",\"000\"";

				result.Add(s1 + s4);
			}
			return result;
		}

		/// <summary>
		/// Maps a type code back to a TrafficType; unknown codes, the Normal code and any code
		/// while JustNormalTraffic is set all give Normal.
		/// </summary>
		private TrafficType FromTimax(string trafficType)
		{
			var status = TrafficType.Normal;
			if (!Settings.Default.JustNormalTraffic)
			{
				switch (trafficType)
				{
					case "E2":
						status = TrafficType.Enter;
						break;
					case "EB":
						status = TrafficType.Exit;
						break;
					case "CC":
						status = TrafficType.Mission;
						break;
					case "EC":
						status = TrafficType.Vacation;
						break;
					case "CA":
						status = TrafficType.ServiceDelay;
						break;
				}
			}
			return status;
		}

		/// <summary>
		/// Produces the same line as ToTimax for a single traffic.
		/// </summary>
		private string ToTimax1(Traffic traffic)
		{
			var result = "";
			var st = "ED";
			if (!Settings.Default.JustNormalTraffic)
			{
				switch (traffic.TrafficType)
				{
					case TrafficType.Normal:
						st = "ED";
						break;
					case TrafficType.Enter:
						st = "E2";
						break;
					case TrafficType.Exit:
						st = "EB";
						break;
					case TrafficType.Mission:
						st = "CC";
						break;
					case TrafficType.Vacation:
						st = "EC";
						break;
					case TrafficType.ServiceDelay:
						st = "CA";
						break;
					case TrafficType.Custom:
						st = "ED";
						break;

				}
			}
			var s1 = $"\"{traffic.PersonelCode.ToString("D10")}\",\"{traffic.DateTime.TimeOfDay.ToString("hh\\:mm\\:ss")}\",";

			var s4 = $"\"{ShamsiDate.FromGregorian(traffic.DateTime).ToString("yyyy/MM/dd", null)}\",\"{st}\",\"08\",\"000\"";
			result = s1 + s4;
			return result;

		}
		#endregion

		/// <summary>
		/// Receives the view's selected items and copies them into the list shared with
		/// SelectedDevices.
		/// </summary>
		private class SelectedItemsChangedCommand : ICommand
		{
			private List<DeviceItemModel> prvSelectedDevices;

			public SelectedItemsChangedCommand(List<DeviceItemModel> selectedDevices)
			{
				prvSelectedDevices = selectedDevices;
			}

			/// <summary>
			/// Never raises, since CanExecute always returns true.
			/// </summary>
			event EventHandler ICommand.CanExecuteChanged
			{
				add { }
				remove { }
			}

			bool ICommand.CanExecute(object parameter)
			{
				return true;
			}

			void ICommand.Execute(object parameter)
			{
				prvSelectedDevices.Clear();
				// The parameter must be a non-generic IList whose items are all DeviceItemModel;
				// the shared list is cleared and then refilled in selection order.
				prvSelectedDevices.AddRange(((System.Collections.IList)parameter).Cast<DeviceItemModel>());
			}
		}
	}
}
