/*
 * Dialog for adding or editing one device entry. DeviceWindow gives its view model the row being
 * edited and the full device list. The view model holds editable copies of the fields and checks
 * them against that list on OK. Only when every check passes does it pass itself to the row's Load
 * and close the dialog with DialogResult true. A row whose ID is 0 counts as new, which changes
 * both the title and the way duplicates are found. Failures are gathered into ErrorItems, which
 * drives ErrorVisibility until CloseError clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Solmevel.Presentation;
using Minolin.Talrilia.Face.Properties;
using Solmevel.Threading;
using Minolin.Talrilia.Face.IPC;
using Solmevel;

namespace Minolin.Talrilia.Face
{
    /// <summary>
    /// Interaction logic for DeviceWindow.xaml
    /// </summary>
    public partial class DeviceWindow : Window
    {
        public DeviceWindow(DeviceItemModel device, ObservableCollection<DeviceItemModel> devices)
        {
            InitializeComponent();
            // The view model keeps a reference to this window so OK and Cancel can set its
            // DialogResult.
            DataContext = new DeviceViewModel(this, device, devices);
        }
    }

    /// <summary>
    /// ErrorVisibility is computed from ErrorItems rather than stored, and this attribute names the
    /// two properties together.
    /// </summary>
    [Dependency("ErrorVisibility", "ErrorItems")]
    public class DeviceViewModel : PresentationEntity
    {

        #region Constructor
        public DeviceViewModel(DeviceWindow deviceWindow, DeviceItemModel original, ObservableCollection<DeviceItemModel> devices)
        {
            prvDevices = devices;
            prvErrorItems = new List<Face.IPC.ErrorItemViewModel>();
            prvOriginal = original;
            // These are the defaults for a new device. For an existing one (nonzero ID), Load runs
            // after these assignments, so the original's values replace them wherever Load sets
            // them.
            Port = 5005;
            ID = 1;
            if (original.ID != 0)
            {
                Title = Resources.EditDevice;
                Load(original);
            }
            else
            {
                Title = Resources.NewDevice;
            }
            prvDeviceWindow = deviceWindow;
        }
        #endregion

        #region AutoTimeAdjust - Model
        public bool AutoTimeAdjust
        {
            get { return GetValue<bool>("AutoTimeAdjust"); }
            set { SetValue<bool>("AutoTimeAdjust", value); }
        }
        #endregion
        #region ID - Model
        /// <summary>
        /// Nullable here, while DeviceItemModel.ID is not, so the field can be unset while editing.
        /// Validate rejects both null and 0 before anything is copied back.
        /// </summary>
        public uint? ID
        {
            get { return GetValue<uint?>("ID"); }
            set { SetValue<uint?>("ID", value); }
        }
        #endregion
        #region Name - Model
        public string Name
        {
            get { return GetValue<string>("Name"); }
            set { SetValue<string>("Name", value); }
        }
        #endregion
        #region IpAddress - Model
        public IPv4? IpAddress
        {
            get { return GetValue<IPv4?>("IpAddress"); }
            set { SetValue<IPv4?>("IpAddress", value); }
        }
        #endregion
        #region Port - Model
        public ushort? Port
        {
            get { return GetValue<ushort?>("Port"); }
            set { SetValue<ushort?>("Port", value); }
        }
        #endregion


        DeviceWindow prvDeviceWindow;
        DeviceItemModel prvOriginal;
        ObservableCollection<DeviceItemModel> prvDevices;

        public string Title
        {
            get { return GetValue<string>("Title"); }
            set { SetValue<string>("Title", value); }
        }

        #region OK
        /// <summary>
        /// Nothing reaches the edited row unless every check passes. Setting DialogResult then ends
        /// a window shown with ShowDialog and reports true to its caller.
        /// </summary>
        private void OK()
        {
            if (Validate())
            {
                prvOriginal.Load(this);
                prvDeviceWindow.DialogResult = true;
            }
        }
        #endregion

        #region Cancel
        /// <summary>
        /// Leaves prvOriginal untouched, so every change made in the dialog is discarded.
        /// </summary>
        private void Cancel()
        {
            prvDeviceWindow.DialogResult = false;
        }
        #endregion
        #region Validation
        List<ErrorItemViewModel> prvErrorItems;

        #region ErrorItems - Model
        public List<ErrorItemViewModel> ErrorItems
        {
            get { return GetValue<List<ErrorItemViewModel>>("ErrorItems"); }
            set { SetValue<List<ErrorItemViewModel>>("ErrorItems", value); }
        }
        #endregion

        #region ErrorVisibility - Model
        /// <summary>
        /// Visible whenever ErrorItems is non-null. CloseError hides the panel by setting
        /// ErrorItems back to null.
        /// </summary>
        public Visibility ErrorVisibility
        {
            get
            {
                return
                (ErrorItems == null) ?
                                Visibility.Collapsed : Visibility.Visible;
            }
        }
        #endregion

        /// <summary>
        /// Runs every check and collects all failures instead of stopping at the first, so the user
        /// sees each problem at once. It returns true only when the list stays empty.
        /// </summary>
        bool Validate()
        {
            // A new list instance is built on each run, so setting ErrorItems always hands the
            // binding a different object and the panel refreshes.
            prvErrorItems = new List<ErrorItemViewModel>();
            if (ID == null || ID == 0)
            {
                prvErrorItems.Add(new ErrorItemViewModel()
                {
                    Title = Resources.DeviceID,
                    Description = Resources.InvalidDeviceID
                });
            }
            else
            {
                // For a new device (original ID 0), any existing row with the same ID is a clash.
                // When editing, the row being edited is excluded by reference. So a device that
                // already has ID 3 may keep ID 3, but taking another row's 3 fails.
                if (prvOriginal.ID == 0)
                {
                    if (prvDevices.Any(n => n.ID == ID))
                    {
                        prvErrorItems.Add(new ErrorItemViewModel()
                        {
                            Title = Resources.DeviceID,
                            Description = Resources.DuplicateDeviceID
                        });
                    }
                }
                else
                {
                    if (prvDevices.Any(n => n.ID == ID && n != prvOriginal))
                    {
                        prvErrorItems.Add(new ErrorItemViewModel()
                        {
                            Title = Resources.DeviceID,
                            Description = Resources.DuplicateDeviceID
                        });
                    }
                }
            }
            if (Name == null || Name.Trim() == "")
            {
                prvErrorItems.Add(new ErrorItemViewModel()
                {
                    Title = Resources.DeviceName,
                    Description = Resources.InvalidDeviceName
                });
            }
            else
            {
                // The trimmed name is written back before the duplicate checks, so " Gate " and
                // "Gate" collide. The == comparison is ordinal and case-sensitive, so "gate" does
                // not collide with "Gate".
                Name = Name.Trim();

                if (prvOriginal.ID == 0)
                {
                    if (prvDevices.Any(n => n.Name == Name))
                    {
                        prvErrorItems.Add(new ErrorItemViewModel()
                        {
                            Title = Resources.DeviceName,
                            Description = Resources.DuplicateDeviceName
                        });
                    }
                }
                else
                {
                    if (prvDevices.Any(n => n.Name == Name && n != prvOriginal))
                    {
                        prvErrorItems.Add(new ErrorItemViewModel()
                        {
                            Title = Resources.DeviceName,
                            Description = Resources.DuplicateDeviceName
                        });
                    }
                }
            }
            // Null means no address was entered, and a given address must also pass the IPv4
            // type's IsValidForNodeAssignment test. The duplicate checks compare this nullable
            // value with each row's address through lifted equality.
            if (IpAddress == null || IpAddress.Value.IsValidForNodeAssignment == false)
            {
                prvErrorItems.Add(new ErrorItemViewModel()
                {
                    Title = Resources.IpAddress,
                    Description = Resources.InvalidIpAddress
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
                            Title = Resources.IpAddress,
                            Description = Resources.DuplicateIpAddress
                        });
                    }
                }
                else
                {
                    if (prvDevices.Any(n => n.IpAddress == IpAddress && n != prvOriginal))
                    {
                        prvErrorItems.Add(new ErrorItemViewModel()
                        {
                            Title = Resources.IpAddress,
                            Description = Resources.DuplicateIpAddress
                        });
                    }
                }
            }

            // The port gets no duplicate check, so several devices may share a port number.
            if (Port == null || Port == 0)
            {
                prvErrorItems.Add(new ErrorItemViewModel()
                {
                    Title = Resources.Port,
                    Description = Resources.InvalidPortNumber
                });
            }


            // ErrorItems is assigned only when something failed; a successful run leaves it as it
            // was.
            if (prvErrorItems.Count > 0)
            {
                ErrorItems = prvErrorItems;
            }

            return prvErrorItems.Count == 0;
        }

        #region CloseError
        /// <summary>
        /// Hides the error panel. prvErrorItems is rebuilt on the next Validate in any case.
        /// </summary>
        private void CloseError()
        {
            ErrorItems = null;
        }
        #endregion
        #endregion
    }
}
