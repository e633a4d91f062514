/*
 * A bindable row for one device: its identity, name, address, connection state and the current
 * operation with its progress. Each property is stored through DataEntity's GetValue and SetValue
 * under a string key, and that key must match the property name. CreateInstance overrides the base
 * factory to return a new DeviceData.
 */
using System;
using System.Windows;
using Solmevel;
using Minolin.Timax.DeviceManager.Server.Common;

namespace Minolin.Timax.DeviceManager.Server.UI.Model
{
    [Serializable]
    public class DeviceData : DataEntity
    {
        public Nullable<int> DeviceID
        {
            get { return GetValue<Nullable<int>>("DeviceID"); }
            set { SetValue("DeviceID", value); }
        }

        public String Name
        {
            get { return GetValue<String>("Name"); }
            set { SetValue("Name", value); }
        }

        public Nullable<IPv4> IPAddress
        {
            get { return GetValue<Nullable<IPv4>>("IPAddress"); }
            set { SetValue("IPAddress", value); }
        }

        public ConnectionState ConnectionState
        {
            get { return GetValue<ConnectionState>("ConnectionState"); }
            set { SetValue("ConnectionState", value); }
        }
        
        public String Operation
        {
            get { return GetValue<String>("Operation"); }
            set { SetValue("Operation", value); }
        }

        public Double Progress
        {
            get { return GetValue<Double>("Progress"); }
            set { SetValue("Progress", value); }
        }

        /// <summary>
        /// This visibility is held separately from Progress, so setting a Progress value does not
        /// by itself show the indicator.
        /// </summary>
        public Visibility InProgress
        {
            get { return GetValue<Visibility>("InProgress"); }
            set { SetValue("InProgress", value); }
        }

        public DeviceData()
        {
            // Starts collapsed, so a new row shows no progress until InProgress is set to Visible.
            InProgress = Visibility.Collapsed;
        }
        protected override DataEntity CreateInstance()
        {
            return new DeviceData();
        }
    }
}
