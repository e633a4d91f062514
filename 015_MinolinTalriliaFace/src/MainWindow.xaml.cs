/*
 * Main window, whose view model receives the window itself, plus DeviceItemModel, the bindable row
 * for one device. A row is built either empty, backed by a new DeviceEntity, or from an existing
 * DeviceEntity whose values LoadObject copies into the row's properties. LoadToEntity sends the
 * row's values back into that same entity through SaveToObject. Besides the stored fields, each
 * row carries status properties for network state, the current operation and its progress.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Minolin.Talrilia.Face.IPC;
using Solmevel.Threading;
using Solmevel;
using Solmevel.Presentation;
using Minolin.Talrilia.Face.Properties;
using Solmevel.Localization;
using Solmevel.Graphics;
using Solmevel.Graphics.Drawing;
using Minolin.Talrilia.Face.UserControls;

namespace Minolin.Talrilia.Face
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            MainWindowViewModel main = new MainWindowViewModel(this);
            DataContext = main;
        }
    }


    public class DeviceItemModel : PresentationEntity
    {
        /// <summary>
        /// ID is never set here, and DeviceViewModel treats an ID of 0 as a new device.
        /// </summary>
        public DeviceItemModel()
        {
            Entity = new DeviceEntity();
        }
        public DeviceItemModel(DeviceEntity entity, Face.IPC.Talrilia talrilia)
        {
            // Values come from the entity through LoadObject before the entity itself is kept.
            // Changes to the row reach it only when LoadToEntity runs.
            LoadObject(entity);
            Entity = entity;
            Talrilia = talrilia;
        }
        #region ID - Model
        public uint ID
        {
            get { return GetValue<uint>("ID"); }
            set { SetValue<uint>("ID", value); }
        }
        #endregion
        #region AutoTimeAdjust - Model
        public bool AutoTimeAdjust
        {
            get { return GetValue<bool>("AutoTimeAdjust"); }
            set { SetValue<bool>("AutoTimeAdjust", value); }
        }
        #endregion
        #region Name - Model
        public string Name
        {
            get { return GetValue<string>("Name"); }
            set { SetValue<string>("Name", value); }
        }
        #endregion
        #region IpAddress -Model
        public IPv4 IpAddress
        {
            get { return GetValue<IPv4>("IpAddress"); }
            set { SetValue<IPv4>("IpAddress", value); }
        }
        #endregion
        #region Port - Model
        public ushort Port
        {
            get { return GetValue<ushort>("Port"); }
            set { SetValue<ushort>("Port", value); }
        }
        #endregion
        #region NetworkState - Model
        public DeviceNetworkState NetworkState
        {
            get { return GetValue<DeviceNetworkState>("NetworkState"); }
            set { SetValue<DeviceNetworkState>("NetworkState", value); }
        }
        #endregion

        #region Operation = Model
        public string Operation
        {
            get { return GetValue<string>("Operation"); }
            set { SetValue<string>("Operation", value); }
        }
        #endregion
        #region Progress - Model
        public Int32 Progress
        {
            get { return GetValue<Int32>("Progress"); }
            set { SetValue<Int32>("Progress", value); }
        }
        #endregion
        #region InProgress - Model
        public bool InProgress
        {
            get { return GetValue<bool>("InProgress"); }
            set { SetValue<bool>("InProgress", value); }
        }
        #endregion

        public void LoadToEntity()
        {
            SaveToObject(Entity);
        }



        /// <summary>
        /// Get-only and assigned only in the constructors, so LoadToEntity always writes into the
        /// entity the row was created with.
        /// </summary>
        public DeviceEntity Entity { get; }
        /// <summary>
        /// Settable, unlike Entity. The parameterless constructor leaves it null.
        /// </summary>
        public Face.IPC.Talrilia Talrilia { get; set; }
    }
}
