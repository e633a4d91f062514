/*
 * Holds the program's persisted settings: the device list, per-plug-in string data, a password,
 * the scheduling choices, and the database connection and server port. Each value is read and
 * written through the FileSettings value store, and the class is marked for binary serialization.
 */
using Solmevel;
using Minolin.Talrilia.Face.IPC;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Minolin.Talrilia.Face
{
    [Serialization(SerializationType.Binary)]
    public class InternalData : FileSettings
    {
        [Default()]
        public List<DeviceEntity> Devices { get => GetValue<List<DeviceEntity>>(); set => SetValue(value); }
        [Default()]
        public Dictionary<string, string> PlugInData { get => GetValue<Dictionary<string, string>>(); set => SetValue(value); }
        public string Password { get => GetValue<string>(); set => SetValue(value); }
        /// <summary>
        /// Defaults are given as strings: four times of day here, a period of 00:10 below, and port
        /// 5005, the same port a new device starts with in the device dialog.
        /// </summary>
        [Default("8:00", "10:00", "12:00", "15:00")]
        public List<TimeSpan> TimesOfDay { get => GetValue<List<TimeSpan>>(); set => SetValue(value); }
        [Default("00:10")]
        public TimeSpan? Periode { get => GetValue<TimeSpan?>(); set => SetValue(value); }
        [Default("True")]
        public bool IsTimesOfDay { get => GetValue<bool>(); set => SetValue(value); }
        public bool IsSchedulingDisabled { get => GetValue<bool>(); set => SetValue(value); }
        public bool OnlineTraffic { get => GetValue<bool>(); set => SetValue(value); }
        [Default("Data Source=.;Initial Catalog=dbDataCenter;Integrated Security=True")]
        public string ConnectionString { get => GetValue<string>(); set => SetValue(value); }
        [Default("5005")]
        public ushort ServerPort { get => GetValue<ushort>(); set => SetValue(value); }
    }
}
