/*
 * Backs the add/edit device dialog. The constructor copies the chosen DeviceItemModel into this
 * model with Load, and an ID of 0 on that model marks a new device. OK runs Validate, which checks
 * ID, name, port and IP address against the shared devices collection. Only when every check
 * passes does OK load the values back into the original and set a true DialogResult. Failures are
 * published through ErrorItems, from which ErrorVisibility is computed; CloseError sets it back to
 * null.
 */
using Solmevel;
using Solmevel.Presentation;
using Minolin.Talrilia.DFace.IPC;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Minolin.Talrilia.DFace
{
    /// <summary>
    /// ErrorVisibility has no setter of its own and is derived from ErrorItems; the attribute pairs
    /// the two names.
    /// </summary>
    [Dependency(nameof(ErrorVisibility), nameof(ErrorItems))]
    public class DeviceViewModel : PresentationEntity
    {
        private DeviceWindow prvDeviceWindow;

        public DeviceViewModel(DeviceWindow deviceWindow, DeviceItemModel original, ObservableCollection<DeviceItemModel> devices)
        {
            prvDevices = devices;
            prvErrorItems = new List<ErrorItemViewModel>();
            prvOriginal = original;

            // ID, IpAddress and Port here are nullable, so a cleared field reads as null, which
            // Validate rejects just like 0.
            this.Load(original);

            if(original.ID != 0)
            {
                Title = Properties.Resources.EditDevice;
            }
            else
            {
                Title = Properties.Resources.NewDevice;
                // A new device starts with port 5005 and ID 1, which Validate still rejects if
                // another device already has ID 1.
                Port = 5005;
                ID = 1;
            }

            prvDeviceWindow = deviceWindow;
        }

        public bool AutoTimeAdjust
        {
            get { return GetValue<bool>(nameof(AutoTimeAdjust)); }
            set { SetValue(nameof(AutoTimeAdjust), value); }
        }

        public Nullable<uint> ID
        {
            get { return GetValue<Nullable<uint>>(nameof(ID)); }
            set { SetValue(nameof(ID), value); }
        }

        public string Name
        {
            get { return GetValue<string>(nameof(Name)); }
            set { SetValue(nameof(Name), value); }
        }

        public Nullable<IPv4> IpAddress
        {
            get { return GetValue<Nullable<IPv4>>(nameof(IpAddress)); }
            set { SetValue(nameof(IpAddress), value); }
        }

        public Nullable<ushort> Port
        {
            get { return GetValue<Nullable<ushort>>(nameof(Port)); }
            set { SetValue(nameof(Port), value); }
        }

        public string Title
        {
            get { return GetValue<string>(nameof(Title)); }
            set { SetValue(nameof(Title), value); }
        }

        public bool PingDevice
        {
            get { return GetValue<bool>(nameof(PingDevice)); }
            set { SetValue(nameof(PingDevice), value); }
        }

        private void OK()
        {
            if (Validate())
            {
                // The original is only updated after validation, so a cancelled or failed edit
                // leaves it as it was.
                prvOriginal.Load(this);
                // Setting DialogResult closes the modal window and returns this value to whoever
                // showed it.
                prvDeviceWindow.DialogResult = true;
            }
        }

        private void Cancel()
        {
            prvDeviceWindow.DialogResult = false;
        }

        public List<ErrorItemViewModel> ErrorItems
        {
            get { return GetValue<List<ErrorItemViewModel>>(nameof(ErrorItems)); }
            set { SetValue(nameof(ErrorItems), value); }
        }

        public Visibility ErrorVisibility
        {
            get { return ErrorItems == null ? Visibility.Collapsed : Visibility.Visible; }
        }

        private DeviceItemModel prvOriginal;
        private ObservableCollection<DeviceItemModel> prvDevices;
        private List<ErrorItemViewModel> prvErrorItems;
        /// <summary>
        /// Every check runs and adds its own error instead of stopping at the first, so the dialog
        /// lists all problems together.
        /// </summary>
        private bool Validate()
        {
            // The same list is reused on each call and must be emptied so errors from an earlier
            // attempt don't remain.
            prvErrorItems.Clear();

            if(ID == null || ID == 0)
            {
                prvErrorItems.Add(new ErrorItemViewModel()
                {
                    Title = Properties.Resources.DeviceID,
                    Description = Properties.Resources.InvalidDeviceID
                });
            }
            else
            {
                // For a new device any match in the collection is a duplicate; when editing, the
                // original is itself in the collection with the same ID, so the other branch
                // excludes it by reference.
                if(prvOriginal.ID == 0)
                {
                    // Example: with devices 1 and 2 listed, a new device given ID 2 gets the
                    // duplicate ID error.
                    if(prvDevices.Any(n => n.ID == ID))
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
                    if(prvDevices.Any(n => n.ID == ID && n != prvOriginal))
                    {
                        prvErrorItems.Add(new ErrorItemViewModel()
                        {
                            Title = Properties.Resources.DeviceID,
                            Description = Properties.Resources.DuplicateDeviceID
                        });
                    }
                }
            }

            if(Name == null || Name.Trim() == "")
            {
                prvErrorItems.Add(new ErrorItemViewModel()
                {
                    Title = Properties.Resources.DeviceName,
                    Description = Properties.Resources.InvalidDeviceName
                });
            }
            else
            {
                // The trimmed name is written back and then compared with string ==, which is
                // case-sensitive, so "Gate" and "gate" count as different names.
                Name = Name.Trim();
                if(prvOriginal.ID == 0)
                {
                    if(prvDevices.Any(n => n.Name == Name))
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
                    if(prvDevices.Any(n => n.Name == Name && n != prvOriginal))
                    {
                        prvErrorItems.Add(new ErrorItemViewModel()
                        {
                            Title = Properties.Resources.DeviceName,
                            Description = Properties.Resources.DuplicateDeviceName
                        });
                    }
                }
            }

            // Null or 0 is rejected; any other ushort value is accepted.
            if(Port == null || Port == 0)
            {
                prvErrorItems.Add(new ErrorItemViewModel()
                {
                    Title = Properties.Resources.Port,
                    Description = Properties.Resources.InvalidPortNumber
                });
            }


            // The address must be present and pass IsValidForNodeAssignment before any duplicate
            // check runs.
            if (IpAddress == null || !IpAddress.Value.IsValidForNodeAssignment)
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
                    // A duplicate needs both the same address and the same port, so one address
                    // may be shared by devices on port 5005 and port 5006.
                    if (prvDevices.Any(n => n.IpAddress == IpAddress && n.Port == Port))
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
                    // When editing, the error depends on the inner check, which also needs a
                    // matching port and excludes the original.
                    if (prvDevices.Any(n => n.IpAddress == IpAddress && n != prvOriginal))
                    {
                        if (prvDevices.Any(n => n.IpAddress == IpAddress && n.Port == Port && n != prvOriginal))
                        {
                            prvErrorItems.Add(new ErrorItemViewModel()
                            {
                                Title = Properties.Resources.IpAddress,
                                Description = Properties.Resources.DuplicateIpAddress
                            });
                        }

                    }
                }
            }

            if(prvErrorItems.Count > 0)
            {
                // A copy is published, so the next Clear of prvErrorItems does not empty the list
                // the window is showing.
                ErrorItems = new List<ErrorItemViewModel>(prvErrorItems);
            }

            return prvErrorItems.Count == 0;
        }

        private void CloseError()
        {
            // Null makes ErrorVisibility return Collapsed, hiding the error panel.
            ErrorItems = null;
        }
    }
}
