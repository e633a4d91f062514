/*
 * Wraps a stored DeviceEntity as a bindable row for the device list, adding display-only values
 * such as network state, current operation and progress. The entity-taking constructor passes the
 * entity to LoadObject and keeps that same instance, and LoadToEntity later hands it to
 * SaveToObject; the parameterless constructor starts from a fresh entity instead.
 */
using Solmevel;
using Solmevel.Presentation;
using Minolin.Talrilia.Fingerprint.IPC;
using System;

namespace Minolin.Talrilia.Fingerprint
{
    public class DeviceItemModel : PresentationEntity
    {
        public DeviceItemModel()
        {
            Entity = new DeviceEntity();
        }

        public DeviceItemModel(DeviceEntity entity, IPC.Talrilia talrilia)
        {
            this.LoadObject(entity);
            // The reference itself is stored, so LoadToEntity works on the entity the caller
            // already holds.
            Entity = entity;
            this.Talrilia = talrilia;
        }

        public DeviceEntity Entity { get; }


        public IPC.Talrilia Talrilia { get; set; }

        public uint ID
        {
            get { return GetValue<uint>(); }
            set { SetValue(value); }
        }

        public bool AutoTimeAdjust
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public string Name
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public IPv4 IpAddress
        {
            get { return GetValue<IPv4>(); }
            set { SetValue(value); }
        }

        public ushort Port
        {
            get { return GetValue<ushort>(); }
            set { SetValue(value); }
        }

        public DeviceNetworkState NetworkState
        {
            get { return GetValue<DeviceNetworkState>(); }
            set { SetValue(value); }
        }

        public string Operation
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public int Progress
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }

        public bool InProgress
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Counterpart of the LoadObject call in the constructor, applied to the same Entity
        /// instance through SaveToObject.
        /// </summary>
        public void LoadToEntity()
        {
            this.SaveToObject(Entity);
        }
    }
}
