/*
 * Wraps a DeviceEntity as a bindable item for one device. Each property is read and written
 * through the base class's GetValue and SetValue store, and LoadToEntity passes the current values
 * back to the wrapped entity through SaveToObject. The parameterless constructor makes a fresh
 * entity with pinging switched on. The other constructor takes an existing entity together with
 * the IPC.Talrilia instance tied to it.
 */
using Solmevel;
using Solmevel.Presentation;
using Minolin.Talrilia.Face.IPC;
using System;

namespace Minolin.Talrilia.Face
{
    public class DeviceItemModel : PresentationEntity
    {
        public DeviceItemModel()
        {
            // PingDevice is set on both the new entity and this item, so the two start out
            // agreeing.
            Entity = new DeviceEntity();
            Entity.PingDevice = true;
            PingDevice = true;
        }
        public DeviceItemModel(DeviceEntity entity, IPC.Talrilia talrilia)
        {
            // LoadObject receives the argument directly, and Entity is only assigned afterwards.
            LoadObject(entity);
            Entity = entity;
            Talrilia = talrilia;
        }

        public uint ID { get => GetValue<uint>(); set => SetValue(value); }
        public bool AutoTimeAdjust { get => GetValue<bool>(); set => SetValue(value); }
        public string Name { get => GetValue<string>(); set => SetValue(value); }
        public IPv4 IpAddress { get => GetValue<IPv4>(); set => SetValue(value); }
        public ushort Port { get => GetValue<ushort>(); set => SetValue(value); }
        public bool PingDevice { get => GetValue<bool>(); set => SetValue(value); }
        public DeviceNetworkState NetworkState { get => GetValue<DeviceNetworkState>(); set => SetValue(value); }
        public string Operation { get => GetValue<string>(); set => SetValue(value); }
        public int Progress { get => GetValue<int>(); set => SetValue(value); }
        public bool InProgress { get => GetValue<bool>(); set => SetValue(value); }

        public void LoadToEntity()
        {
            SaveToObject(Entity);
        }

        public DeviceEntity Entity { get; }
        public IPC.Talrilia Talrilia { get; set; }
    }
}
