/*
 * Edits a copy of a device record and, when OK is clicked, checks its name and its IP address and
 * port against the devices in GlobalData.Settings. If the checks pass, a new device is added with
 * a fresh ID, or the values are copied onto the existing entry. Errors collect in an observable
 * list bound to the error panel. ShowError reveals that panel and reports whether any errors
 * exist, and any property change on the edited copy clears them through HideError. Cancel closes
 * the dialog with a false result and leaves the settings untouched.
 */
using System;
using System.Linq;
namespace Minolin.Face.App {
    public partial class DeviceWindow : System.Windows.Window {
        System.Collections.ObjectModel.ObservableCollection<ErrorItem> prvErrors;
        Minolin.Face.Socket.DeviceData prvDeviceData;

        /// <summary>
        /// A null item starts a fresh DeviceData. Otherwise the dialog edits a clone, so Cancel
        /// leaves the stored device unchanged.
        /// </summary>
        public DeviceWindow(Minolin.Face.Socket.DeviceData item) {
            InitializeComponent();

            prvErrors = new System.Collections.ObjectModel.ObservableCollection<ErrorItem>();
            uxErrorContainer.ItemsSource = prvErrors;

            if (item == null) {
                prvDeviceData = new Minolin.Face.Socket.DeviceData();
            }
            else {
                prvDeviceData = (Minolin.Face.Socket.DeviceData)item.Clone();
            }
            // Every edit made through the bound controls raises PropertyChanged, which clears the
            // shown errors, so old messages go away once the user corrects a field.
            prvDeviceData.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(prvDeviceData_PropertyChanged);
            this.DataContext = prvDeviceData;

            // The port-change checkbox is enabled only when the CriticalItems setting is on.
            uxChangePortCheckBox.IsEnabled = Minolin.Face.App.Properties.Settings.Default.CriticalItems;
        }

        void prvDeviceData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            HideError();
        }



        private void uxCancelButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            DialogResult = false;
        }
        private void uxOkButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (prvDeviceData.Name == null || prvDeviceData.Name.Trim() == "") {
                prvErrors.Add(new ErrorItem() { Title = "نام دستگاه", Description="لطفا یک نام معتبر برای دستگاه انتخاب نمایید." });
            }
            else {
                // The trimmed name is stored back before the uniqueness check, so " A " and "A"
                // count as the same name.
                prvDeviceData.Name = prvDeviceData.Name.Trim();
                // A DeviceID of 0 marks a new device, so any existing device with this name
                // clashes. For an existing device, its own entry is excluded by ID.
                if (prvDeviceData.DeviceID == 0) {
                    if (GlobalData.Settings.Devices.Any(n => n.Name == prvDeviceData.Name)) {
                        prvErrors.Add(new ErrorItem() { Title = "نام دستگاه", Description="دستگاه دیگری با این نام وجود دارد." });
                    }
                }
                else {
                    if (GlobalData.Settings.Devices.Any(n => n.Name == prvDeviceData.Name && n.DeviceID != prvDeviceData.DeviceID)) {
                        prvErrors.Add(new ErrorItem() { Title = "نام دستگاه", Description="دستگاه دیگرس با این نام وجود دارد." });
                    }
                }
            }

            // A null IPAddress, or one whose IsValidForNodeAssignment is false, is rejected.
            if (prvDeviceData.IPAddress == null || !prvDeviceData.IPAddress.Value.IsValidForNodeAssignment) {
                prvErrors.Add(new ErrorItem() { Title = "آدرس آی پی", Description = "لطفا یک آدرس آی پی معتبر برای دستگاه انتخاب نمایید." });
            }
            else {
                // A clash needs both IPAddress and Port to match, so the same IP on a different
                // port is accepted.
                if (prvDeviceData.DeviceID == 0) {
                    if (GlobalData.Settings.Devices.Any(n => n.IPAddress == prvDeviceData.IPAddress && n.Port == prvDeviceData.Port)) {
                        prvErrors.Add(new ErrorItem() { Title = "نام دستگاه", Description="دستگاه دیگری با این آی پی وجود دارد." });
                    }
                }
                else {
                    if (GlobalData.Settings.Devices.Any(n => n.IPAddress == prvDeviceData.IPAddress && n.Port == prvDeviceData.Port && n.DeviceID != prvDeviceData.DeviceID)) {
                        prvErrors.Add(new ErrorItem() { Title = "نام دستگاه", Description="دستگاه دیگرس با این آی پی وجود دارد." });
                    }
                }
            }

            // Both checks add their errors before this single test, so every problem found is
            // shown at once.
            if (!ShowError()) {
                if (prvDeviceData.DeviceID == 0) {
                    if (GlobalData.Settings.Devices.Count == 0) {
                        prvDeviceData.DeviceID = 1;
                    }
                    else {
                        // A new ID is one past the current maximum. For example, existing IDs 1, 2
                        // and 5 give 6. An empty list starts at 1.
                        prvDeviceData.DeviceID = GlobalData.Settings.Devices.Max(n => n.DeviceID) + 1;
                    }

                    GlobalData.Settings.Devices.Add(prvDeviceData);
                }
                else {
                    // First throws if no entry has this ID. The stored instance is updated through
                    // Load rather than replaced in the list.
                    var device = GlobalData.Settings.Devices.First(n => n.DeviceID == prvDeviceData.DeviceID);
                    device.Load(prvDeviceData);
                }

                // Setting DialogResult closes the dialog. On a failed check it stays open with the
                // errors showing.
                DialogResult = true;
            }
        }


        /// <summary>
        /// Only reveals the panel. Hiding is left to HideError, which runs on the next property
        /// change.
        /// </summary>
        private bool ShowError() {
            if (prvErrors.Count > 0) {
                uxDummyBorder.Visibility = System.Windows.Visibility.Visible;
                uxErrorContainer.Visibility = System.Windows.Visibility.Visible;
            }
            return prvErrors.Count > 0;
        }
        private void HideError() {
            prvErrors.Clear();
            uxDummyBorder.Visibility = System.Windows.Visibility.Hidden;
            uxErrorContainer.Visibility = System.Windows.Visibility.Hidden;
        }
    }
}
