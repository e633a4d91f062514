/*
 * Lets the user add or edit one device record in a dialog and validates it against the devices in
 * Setting.Instance before storing it. The constructor either starts a new record with the next
 * free DeviceID or works on a clone of the given record, and binds that working copy as the
 * DataContext. The OK handler checks the name, the IP address and the DeviceID, and collects
 * failures into an error list that ShowError reveals. Any property change on the working copy
 * clears that list. On success the copy is added, or loaded into the stored entry with the same
 * DeviceID, and DialogResult becomes true.
 */
namespace Minolin.Timax.DeviceManager.Server.UI
{
	#region Usings

	using Minolin.Timax.DeviceManager.Server.Common;
	using Minolin.Timax.DeviceManager.Server.Properties;
	using Minolin.Timax.DeviceManager.Server.UI.Model;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows;

	#endregion Usings

	/// <summary>
	/// Interaction logic for DeviceWindow.xaml
	/// </summary>
	public partial class DeviceWindow : Window
	{
		#region Fields

		/// <summary>
		/// Working copy edited through the bindings; a stored entry is only changed by Load in the
		/// OK handler.
		/// </summary>
		private DeviceData prvDeviceData;
		/// <summary>
		/// Errors collected by the OK handler and bound to uxErrorContainer; emptied by HideError.
		/// </summary>
		private ObservableCollection<ErrorItem> prvErrors;

		#endregion Fields

		#region Constructors

		public DeviceWindow(DeviceData item)
		{
			this.InitializeComponent();
			this.prvErrors = new ObservableCollection<ErrorItem>();
			this.uxErrorContainer.ItemsSource = this.prvErrors;
			if (item == null)
			{
				this.prvDeviceData = new DeviceData();
				if (Setting.Instance.Devices.Count == 0)
				{
					this.prvDeviceData.DeviceID = 1;
				}
				else
				{
					// New IDs are one past the highest existing ID, so gaps are not reused: with
					// IDs 3 and 7 the new device gets 8.
					this.prvDeviceData.DeviceID = Setting.Instance.Devices.Max(n => n.DeviceID) + 1;
				}
			}
			else
			{
				this.prvDeviceData = (DeviceData)item.Clone();
				// Editing locks the ID, and the OK handler reads this read-only flag to decide
				// whether to run the ID uniqueness check.
				this.uxDeviceIDTextBox.IsReadOnly = true;
			}
			// After any edit the error panel disappears, so it only reflects the last OK attempt
			// on unchanged data.
			this.prvDeviceData.PropertyChanged += new PropertyChangedEventHandler(this.prvDeviceData_PropertyChanged);
			this.DataContext = this.prvDeviceData;
		}

		#endregion Constructors

		#region Methods

		private void HideError()
		{
			this.prvErrors.Clear();
			this.uxDummyBorder.Visibility = Visibility.Hidden;
			this.uxErrorContainer.Visibility = Visibility.Hidden;
		}

		private void prvDeviceData_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			this.HideError();
		}

		/// <summary>
		/// Returns true when at least one error exists and only then makes the error panel visible;
		/// the OK handler treats true as "do not save".
		/// </summary>
		private bool ShowError()
		{
			if (this.prvErrors.Count > 0)
			{
				this.uxDummyBorder.Visibility = Visibility.Visible;
				this.uxErrorContainer.Visibility = Visibility.Visible;
			}
			return this.prvErrors.Count > 0;
		}

		private void uxCancelButton_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		private void uxOkButton_Click(object sender, RoutedEventArgs e)
		{
			// Check name
			if (this.prvDeviceData.Name == null || this.prvDeviceData.Name.Trim() == "")
			{
				// The error title is the DeviceName label text with its final character dropped.
				this.prvErrors.Add(new ErrorItem { Title = Properties.Resources.DeviceName.Substring(0, Properties.Resources.DeviceName.Length - 1), Description = Properties.Resources.PleaseEnterValidDeviceName });
			}
			else
			{
				this.prvDeviceData.Name = this.prvDeviceData.Name.Trim();
				// Entries with the same DeviceID are excluded so an edited device does not clash
				// with its own stored entry.
				if (Setting.Instance.Devices.Any(n => n.Name == this.prvDeviceData.Name && n.DeviceID != this.prvDeviceData.DeviceID))
				{
					this.prvErrors.Add(new ErrorItem { Title = Properties.Resources.DeviceName.Substring(0, Properties.Resources.DeviceName.Length - 1), Description = Properties.Resources.OtherDeviceBySameName });
				}
			}
			// Check IP address
			if (!this.prvDeviceData.IPAddress.HasValue || !this.prvDeviceData.IPAddress.Value.IsValidForNodeAssignment)
			{
				this.prvErrors.Add(new ErrorItem { Title = Properties.Resources.SerialNumber.Substring(0, Properties.Resources.SerialNumber.Length - 1), Description = Properties.Resources.PleaseEnterValidIPAddress });
			}
			else
			{
				// To Normalize extra 0
				this.prvDeviceData.IPAddress = this.prvDeviceData.IPAddress;
				// Same self-exclusion by DeviceID as the name check, applied to the IP address.
				if (Setting.Instance.Devices.Any(n => n.IPAddress == this.prvDeviceData.IPAddress && n.DeviceID != this.prvDeviceData.DeviceID))
				{
					this.prvErrors.Add(new ErrorItem { Title = Properties.Resources.PSAddressIP.Substring(0, Properties.Resources.PSAddressIP.Length - 1), Description = Properties.Resources.OtherDeviceBySameIPAddress });
				}
			}
			// Check Device Number
			if (!this.prvDeviceData.DeviceID.HasValue)
			{
				this.prvErrors.Add(new ErrorItem { Title = Properties.Resources.DeviceNumber.Substring(0, Properties.Resources.DeviceNumber.Length - 1), Description = Properties.Resources.PleaseEnterValidDeviceNumber });
			}
			else if (this.uxDeviceIDTextBox.IsReadOnly == false)
			{
				if (Setting.Instance.Devices.Any(n => n.DeviceID == this.prvDeviceData.DeviceID))
				{
					this.prvErrors.Add(new ErrorItem { Title = Properties.Resources.DeviceNumber.Substring(0, Properties.Resources.DeviceNumber.Length - 1), Description = Properties.Resources.OtherDeviceBySameDeviceNumber });
				}
			}
			if (!this.ShowError())
			{
				// The DeviceID match decides between adding a new entry and updating the existing
				// one in place.
				DeviceData result = Setting.Instance.Devices.FirstOrDefault(n => n.DeviceID == this.prvDeviceData.DeviceID);
				if (result == null)
				{
					Setting.Instance.Devices.Add(this.prvDeviceData);
				}
				else
				{
					result.Load(this.prvDeviceData);
				}
				// Setting DialogResult closes the dialog and reports success to the caller.
				this.DialogResult = true;
			}
		}

		#endregion Methods
	}
}
