/*
 * Persisted application data: the device list, a plug-in key/value store, a password and
 * scheduling values. Each is held in FileSettings' storage, keyed by property name through
 * GetValue and SetValue. The class attribute selects saving it as a data-entity file.
 */
using System;
using System.Collections.Generic;
using Solmevel;

namespace Minolin.Talrilia.Face
{
    [Serialization(SerializationType.DataEntityFile)]
    public class InternalData : FileSettings
    {
        [Default()]
        public List<Face.IPC.DeviceEntity> Devices
        {
            get { return GetValue<List<Face.IPC.DeviceEntity>>("Devices"); }
            set { SetValue<List<Face.IPC.DeviceEntity>>("Devices", value); }
        }
        [Default()]
        public Dictionary<string, string> PlugInData
        {
            get { return GetValue<Dictionary<string, string>>("PlugInData"); }
            set { SetValue<Dictionary<string, string>>("PlugInData", value); }
        }
        public string Password
        {
            set { SetValue<string>("Password", value); }
            get { return GetValue<string>("Password"); }
        }
        /// <summary>
        /// A fresh store starts with a single time of day, 20:00. Like Periode's default of 00:10,
        /// it is written as hh:mm text.
        /// </summary>
        [Default(new string[] { "20:00" })]
        public List<TimeSpan> TimesOfDay
        {
            set { SetValue<List<TimeSpan>>("TimesOfDay", value); }
            get { return GetValue<List<TimeSpan>>("TimesOfDay"); }
        }

        [Default("00:10")]
        public TimeSpan? Periode
        {
            set { SetValue<TimeSpan?>("Periode", value); }
            get { return GetValue<TimeSpan?>("Periode"); }
        }

        public bool IsTimesOfDay
        {
            set { SetValue<bool>("IsTimesOfDay", value); }
            get { return GetValue<bool>("IsTimesOfDay"); }
        }
    }

}
