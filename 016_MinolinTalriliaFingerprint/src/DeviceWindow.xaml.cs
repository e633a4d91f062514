/*
 * Provides the add/edit dialog for one device. DeviceWindow builds a DeviceViewModel from the
 * device being edited and the full device list. The model keeps the editable fields nullable, so
 * an empty input shows up as null in Validate. An ID of 0 on the passed device means a new entry;
 * otherwise its fields are loaded and it is excluded from duplicate checks. OK runs Validate and,
 * only on success, passes this model to the original's Load and closes the dialog with true;
 * failures fill ErrorItems, which drives ErrorVisibility until CloseError clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Solmevel.Presentation;
using Solmevel;
using Minolin.Talrilia.Fingerprint.IPC;

namespace Minolin.Talrilia.Fingerprint
{
    public partial class DeviceWindow : Window
    {
        public DeviceWindow(DeviceItemModel device, ObservableCollection<DeviceItemModel> devices)
        {
            InitializeComponent();
            DataContext = new DeviceViewModel(this, device, devices);
        }
    }

    /// <summary>
    /// ErrorVisibility has no stored value; the attribute ties it to ErrorItems, from which it is
    /// computed.
    /// </summary>
    [Dependency("ErrorVisibility", "ErrorItems")]
    public class DeviceViewModel : PresentationEntity
    {
        private DeviceWindow prvDeviceWindow;
        private DeviceItemModel prvOriginal;
        private ObservableCollection<DeviceItemModel> prvDevices;
        private List<ErrorItemViewModel> prvErrorItems;

        public DeviceViewModel(DeviceWindow deviceWindow, DeviceItemModel original, ObservableCollection<DeviceItemModel> devices)
        {
            prvDevices = devices;
            prvErrorItems = new List<ErrorItemViewModel>();
            prvOriginal = original;
            // Defaults for a new device; in edit mode Load(original) runs after these, so it is
            // called with these values already set.
            Port = 5005;
            ID = 1;
            // An ID of 0 marks a device not yet in the list; Validate uses the same test to decide
            // whether prvOriginal is excluded from duplicate checks.
            if (original.ID != 0)
            {
                Title = Properties.Resources.EditDevice;
                Load(original);
            }
            else
            {
                Title = Properties.Resources.NewDevice;
            }
            prvDeviceWindow = deviceWindow;
        }

        public bool AutoTimeAdjust
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public uint? ID
        {
            get { return GetValue<uint?>(); }
            set { SetValue(value); }
        }

        public string Name
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public IPv4? IpAddress
        {
            get { return GetValue<IPv4?>(); }
            set { SetValue(value); }
        }

        public ushort? Port
        {
            get { return GetValue<ushort?>(); }
            set { SetValue(value); }
        }

        public string Title
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        private void OK()
        {
            if (Validate())
            {
                // Reached only when every field passed, so Load is never called with values that
                // failed validation; setting DialogResult then closes a window opened with
                // ShowDialog.
                prvOriginal.Load(this);
                prvDeviceWindow.DialogResult = true;
            }
        }

        private void Cancel()
        {
            prvDeviceWindow.DialogResult = false;
        }


        public List<ErrorItemViewModel> ErrorItems
        {
            get { return GetValue<List<ErrorItemViewModel>>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Collapsed while ErrorItems is null, Visible otherwise; CloseError sets it to null to
        /// hide the errors.
        /// </summary>
        public Visibility ErrorVisibility
        {
            get
            {
                return ErrorItems == null ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private bool Validate()
        {
            // Each run starts empty so errors from an earlier attempt do not linger.
            prvErrorItems.Clear();
            if (ID == null || ID == 0)
            {
                prvErrorItems.Add(new ErrorItemViewModel()
                {
                    Title = Properties.Resources.DeviceID,
                    Description = Properties.Resources.InvalidDeviceID
                });
            }
            else
            {
                // A new device clashes with any listed device. When editing, the device itself is
                // skipped by reference. For example, editing device 3 and keeping ID 3 passes, but
                // changing it to 5 fails if another device has 5.
                if (prvOriginal.ID == 0)
                {
                    if (prvDevices.Any(n => n.ID == ID))
                    {
                        prvErrorItems.Add(new ErrorItemViewModel()
                        {
                            Title = Properties.Resources.DeviceID,
                            Description = Properties.Resources.DuplicateDeviceID
                        });
                    }
                }
                else
                {
                    if (prvDevices.Any(n => n.ID == ID && n != prvOriginal))
                    {
                        prvErrorItems.Add(new ErrorItemViewModel()
                        {
                            Title = Properties.Resources.DeviceID,
                            Description = Properties.Resources.DuplicateDeviceID
                        });
                    }
                }
            }
            // Whitespace-only names count as empty.
            if (Name == null || Name.Trim() == "")
            {
                prvErrorItems.Add(new ErrorItemViewModel()
                {
                    Title = Properties.Resources.DeviceName,
                    Description = Properties.Resources.InvalidDeviceName
                });
            }
            else
            {
                // The trimmed name is written back before the duplicate check, so " Gate " is
                // stored as "Gate" and matches an existing "Gate". The comparison is
                // case-sensitive, so "gate" does not match.
                Name = Name.Trim();
                if (prvOriginal.ID == 0)
                {
                    if (prvDevices.Any(n => n.Name == Name))
                    {
                        prvErrorItems.Add(new ErrorItemViewModel()
                        {
                            Title = Properties.Resources.DeviceName,
                            Description = Properties.Resources.DuplicateDeviceName
                        });
                    }
                }
                else
                {
                    if (prvDevices.Any(n => n.Name == Name && n != prvOriginal))
                    {
                        prvErrorItems.Add(new ErrorItemViewModel()
                        {
                            Title = Properties.Resources.DeviceName,
                            Description = Properties.Resources.DuplicateDeviceName
                        });
                    }
                }
            }

            // Null, or an address that IsValidForNodeAssignment rejects, is reported before any
            // duplicate check.
            if (IpAddress == null || IpAddress.Value.IsValidForNodeAssignment == false)
            {
                prvErrorItems.Add(new ErrorItemViewModel()
                {
                    Title = Properties.Resources.IpAddress,
                    Description = Properties.Resources.InvalidIpAddress
                });
            }
            else
            {
                if (prvOriginal.ID == 0)
                {
                    if (prvDevices.Any(n => n.IpAddress == IpAddress))
                    {
                        prvErrorItems.Add(new ErrorItemViewModel()
                        {
                            Title = Properties.Resources.IpAddress,
                            Description = Properties.Resources.DuplicateIpAddress
                        });
                    }
                }
                else
                {
                    if (prvDevices.Any(n => n.IpAddress == IpAddress && n != prvOriginal))
                    {
                        prvErrorItems.Add(new ErrorItemViewModel()
                        {
                            Title = Properties.Resources.IpAddress,
                            Description = Properties.Resources.DuplicateIpAddress
                        });
                    }
                }
            }

            // Port has no duplicate check; only null or 0 is rejected.
            if (Port == null || Port == 0)
            {
                prvErrorItems.Add(new ErrorItemViewModel()
                {
                    Title = Properties.Resources.Port,
                    Description = Properties.Resources.InvalidPortNumber
                });
            }

            if (prvErrorItems.Count > 0)
            {
                // A copy is assigned so that clearing prvErrorItems on the next call does not
                // empty the list the view is showing; with no errors ErrorItems is left as it was.
                ErrorItems = new List<ErrorItemViewModel>(prvErrorItems);
            }
            return prvErrorItems.Count == 0;
        }

        private void CloseError()
        {
            // Setting null collapses ErrorVisibility; the next failed Validate makes it visible
            // again.
            ErrorItems = null;
        }
    }
}
