/*
 * Backs the add/edit device dialog. It loads a DeviceItemModel's values into its own nullable
 * fields and checks them against the other devices in the shared list. Only when every check
 * passes does it write them back into the original item and close the window with a true result.
 * An ID of 0 on the original marks a new device, which picks the title, the defaults and whether
 * duplicate checks must skip the original. Errors collect in a reused private list and are
 * published as a copy through ErrorItems, whose being non-null shows the error panel; CloseError
 * hides it again.
 */
using Solmevel;
using Solmevel.Presentation;
using Minolin.Talrilia.Face.IPC;
using Minolin.Talrilia.Face.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Minolin.Talrilia.Face
{
    /// <summary>
    /// ErrorVisibility has no setter of its own; this attribute names ErrorItems as the property it
    /// is derived from.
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
            Load(original);

            // ID 0 means the item has not been saved yet, so the dialog starts with ID 1 and port
            // 5005, overwriting what Load just set.
            if (original.ID != 0)
            {
                Title = Resources.EditDevice;
            }
            else
            {
                Title = Resources.NewDevice;
                Port = 5005;
                ID = 1;
            }

            prvDeviceWindow = deviceWindow;
        }

        public bool AutoTimeAdjust
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }
        /// <summary>
        /// Nullable so that an empty input box can be held; Validate treats null the same as 0.
        /// </summary>
        public uint? ID
        {
            get => GetValue<uint?>();
            set => SetValue(value);
        }
        public string Name
        {
            get => GetValue<string>();
            set => SetValue(value);
        }
        public IPv4? IpAddress
        {
            get => GetValue<IPv4?>();
            set => SetValue(value);
        }
        public ushort? Port
        {
            get => GetValue<ushort?>();
            set => SetValue(value);
        }
        public string Title
        {
            get => GetValue<string>();
            set => SetValue(value);
        }
        public bool PingDevice
        {
            get => GetValue<bool>(); set => SetValue(value);
        }

        /// <summary>
        /// The original item is only changed after validation passes, so a failed or cancelled
        /// dialog leaves the list entry untouched; setting DialogResult then closes the window.
        /// </summary>
        private void OK()
        {
            if (Validate())
            {
                prvOriginal.Load(this);
                prvDeviceWindow.DialogResult = true;
            }
        }
        private void Cancel() => prvDeviceWindow.DialogResult = false;
        public List<ErrorItemViewModel> ErrorItems { get => GetValue<List<ErrorItemViewModel>>(); set => SetValue(value); }
        public Visibility ErrorVisibility => ErrorItems == null ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Runs every check instead of stopping at the first failure, so all problems are listed
        /// together, and returns true only when no error was added.
        /// </summary>
        private bool Validate()
        {
            prvErrorItems.Clear();
            if (ID == null || ID == 0)
            {
                prvErrorItems.Add(new ErrorItemViewModel() { Title = Resources.DeviceID, Description = Resources.InvalidDeviceID });
            }
            else
            {
                // For a new device, any match in the list is a duplicate. When editing, the
                // original item itself is excluded, so keeping an unchanged ID is allowed.
                if (prvOriginal.ID == 0)
                {
                    if (prvDevices.Any(n => n.ID == ID))
                    {
                        prvErrorItems.Add(new ErrorItemViewModel() { Title = Resources.DeviceID, Description = Resources.DuplicateDeviceID });
                    }
                }
                else
                {
                    if (prvDevices.Any(n => n.ID == ID && n != prvOriginal))
                    {
                        prvErrorItems.Add(new ErrorItemViewModel() { Title = Resources.DeviceID, Description = Resources.DuplicateDeviceID });
                    }
                }
            }

            if (Name == null || Name.Trim() == "")
            {
                prvErrorItems.Add(new ErrorItemViewModel() { Title = Resources.DeviceName, Description = Resources.InvalidDeviceName });
            }
            else
            {
                // The trimmed name is written back before the duplicate check, so surrounding
                // spaces cannot make two equal names look different, and the trimmed form is what
                // OK saves.
                Name = Name.Trim();

                if (prvOriginal.ID == 0)
                {
                    if (prvDevices.Any(n => n.Name == Name))
                    {
                        prvErrorItems.Add(new ErrorItemViewModel() { Title = Resources.DeviceName, Description = Resources.DuplicateDeviceName });
                    }
                }
                else
                {
                    if (prvDevices.Any(n => n.Name == Name && n != prvOriginal))
                    {
                        prvErrorItems.Add(new ErrorItemViewModel() { Title = Resources.DeviceName, Description = Resources.DuplicateDeviceName });
                    }
                }
            }

            // The port is checked only once the address is valid. An address shared with another
            // device counts as a duplicate only if the port matches too. For example, an existing
            // device on the same address with port 5006 allows a new one on 5005, but not another
            // one on 5006.
            if (IpAddress == null || !IpAddress.Value.IsValidForNodeAssignment)
            {
                prvErrorItems.Add(new ErrorItemViewModel() { Title = Resources.IpAddress, Description = Resources.InvalidIpAddress });
            }
            else
            {
                if (prvOriginal.ID == 0)
                {
                    if (prvDevices.Any(n => n.IpAddress == IpAddress))
                    {
                        // A missing or zero port is reported in both branches, whether or not the
                        // address is shared.
                        if (Port == null || Port == 0)
                        {
                            prvErrorItems.Add(new ErrorItemViewModel() { Title = Resources.Port, Description = Resources.InvalidPortNumber });
                        }
                        else if (prvDevices.Any(n => n.IpAddress == IpAddress && n.Port == (int)Port))
                        {
                            prvErrorItems.Add(new ErrorItemViewModel() { Title = Resources.IpAddress, Description = Resources.DuplicateIpAddress });

                        }
                    }
                    else if (Port == null || Port == 0)
                    {
                        prvErrorItems.Add(new ErrorItemViewModel() { Title = Resources.Port, Description = Resources.InvalidPortNumber });
                    }
                }
                else
                {
                    if (prvDevices.Any(n => n.IpAddress == IpAddress && n != prvOriginal))
                    {
                        if (Port == null || Port == 0)
                        {
                            prvErrorItems.Add(new ErrorItemViewModel() { Title = Resources.Port, Description = Resources.InvalidPortNumber });
                        }
                        else if (prvDevices.Any(n => n.IpAddress == IpAddress && n.Port == (int)Port && n != prvOriginal))
                        {
                            prvErrorItems.Add(new ErrorItemViewModel() { Title = Resources.IpAddress, Description = Resources.DuplicateIpAddress });
                        }
                    }
                    else if (Port == null || Port == 0)
                    {
                        prvErrorItems.Add(new ErrorItemViewModel() { Title = Resources.Port, Description = Resources.InvalidPortNumber });
                    }
                }
            }

            // ErrorItems gets a copy rather than the private list, so the next Validate clearing
            // prvErrorItems does not empty what is on screen; with no errors it is left as it was.
            if (prvErrorItems.Count > 0)
            {
                ErrorItems = new List<ErrorItemViewModel>(prvErrorItems);
            }

            return (prvErrorItems.Count == 0);
        }
        private void CloseError()
        {
            ErrorItems = null;
        }
    }
}
