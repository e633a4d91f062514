/*
 * Wraps a DeviceEntity as a bindable presentation object whose properties are all stored in the
 * PresentationEntity base, keyed by their own names. The parameterless constructor pairs the model
 * with a new entity and turns pinging on. The other constructor passes an existing entity to
 * LoadObject and keeps it with its TalriliaDevice. LoadToEntity hands the model's values to
 * SaveToObject with that same Entity, the only entity the model ever holds.
 */
using Solmevel;
using Solmevel.Presentation;

namespace Minolin.Talrilia.DFace
{
    using Minolin.Talrilia.DFace.IPC;
    public class DeviceItemModel : PresentationEntity
    {
        public DeviceItemModel()
        {
            Entity = new DeviceEntity();
            // Both flags are set because the model's PingDevice is read from the base store, not
            // from Entity, so setting one leaves the other unchanged.
            Entity.PingDevice = true;
            PingDevice = true;
        }

        public DeviceItemModel(DeviceEntity entity, TalriliaDevice talrilia)
        {
            // LoadObject runs before Entity is assigned and uses only the argument.
            this.LoadObject(entity);
            Entity = entity;
            Talrilia = talrilia;
        }

        public uint ID
        {
            get { return GetValue<uint>(nameof(ID)); }
            set { SetValue(nameof(ID), value); }
        }

        public bool AutoTimeAdjust
        {
            get { return GetValue<bool>(nameof(AutoTimeAdjust)); }
            set { SetValue(nameof(AutoTimeAdjust), value); }
        }

        public string Name
        {
            get { return GetValue<string>(nameof(Name)); }
            set { SetValue(nameof(Name), value); }
        }

        public IPv4 IpAddress
        {
            get { return GetValue<IPv4>(nameof(IpAddress)); }
            set { SetValue(nameof(IpAddress), value); }
        }

        public ushort Port
        {
            get { return GetValue<ushort>(nameof(Port)); }
            set { SetValue(nameof(Port), value); }
        }

        public bool PingDevice
        {
            get { return GetValue<bool>(nameof(PingDevice)); }
            set { SetValue(nameof(PingDevice), value); }
        }

        public DeviceNetworkState NetworkState
        {
            get { return GetValue<DeviceNetworkState>(nameof(NetworkState)); }
            set { SetValue(nameof(NetworkState), value); }
        }

        public string Operation
        {
            get { return GetValue<string>(nameof(Operation)); }
            set { SetValue(nameof(Operation), value); }
        }

        public int Progress
        {
            get { return GetValue<int>(nameof(Progress)); }
            set { SetValue(nameof(Progress), value); }
        }

        public bool InProgress
        {
            get { return GetValue<bool>(nameof(InProgress)); }
            set { SetValue(nameof(InProgress), value); }
        }

        public void LoadToEntity()
        {
            this.SaveToObject(Entity);
        }

        /// <summary>
        /// Get-only and assigned only in the constructors, so LoadToEntity always targets the
        /// entity the model was built with.
        /// </summary>
        public DeviceEntity Entity { get; }
        public TalriliaDevice Talrilia { get; set; }
    }
}
