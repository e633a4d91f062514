/*
 * Holds the application's settings, with the Serialization attribute choosing JSON for the
 * FileSettings base. Each property reads and writes the base store under its own name, the same
 * pattern as the presentation models. Default attributes supply starting values, written as text
 * for the TimeSpan-typed TimesOfDay and Periode. The settings cover the device list, scheduling
 * choices, database connection and service port.
 */
using Solmevel;
using Minolin.Talrilia.DFace.IPC;
using System;
using System.Collections.Generic;

namespace Minolin.Talrilia.DFace
{
    [Serialization(SerializationType.JsonType)]
    public class InternalData : FileSettings
    {
        [Default()]
        public List<DeviceEntity> Devices
        {
            get { return GetValue<List<DeviceEntity>>(nameof(Devices)); }
            set { SetValue(nameof(Devices), value); }
        }

        public string Password
        {
            get { return GetValue<string>(nameof(Password)); }
            set { SetValue(nameof(Password), value); }
        }

        /// <summary>
        /// Starts with a single time-of-day entry, given as text like the Periode default.
        /// </summary>
        [Default(new string[] { "20:00" })]
        public List<TimeSpan> TimesOfDay
        {
            get { return GetValue<List<TimeSpan>>(nameof(TimesOfDay)); }
            set { SetValue(nameof(TimesOfDay), value); }
        }

        [Default("00:10")]
        public TimeSpan? Periode
        {
            get { return GetValue<TimeSpan?>(nameof(Periode)); }
            set { SetValue(nameof(Periode), value); }
        }

        public bool IsTimesOfDay
        {
            get { return GetValue<bool>(nameof(IsTimesOfDay)); }
            set { SetValue(nameof(IsTimesOfDay), value); }
        }

        /// <summary>
        /// The default connects to a local server with Windows integrated authentication.
        /// </summary>
        [Default("Data Source=.;Initial Catalog=dbDataCenter;Integrated Security=True")]
        public string ConnectionString
        {
            get { return GetValue<string>(nameof(ConnectionString)); }
            set { SetValue(nameof(ConnectionString), value); }
        }

        /// <summary>
        /// The service port defaults to 7005, separate from the 5005 that DeviceViewModel gives new
        /// devices.
        /// </summary>
        [Default((ushort)7005)]
        public ushort ServicePort
        {
            get { return GetValue<ushort>(nameof(ServicePort)); }
            set { SetValue(nameof(ServicePort), value); }
        }

        public bool IsOleDb
        {
            get { return GetValue<bool>(nameof(IsOleDb)); }
            set { SetValue(nameof(IsOleDb), value); }
        }

        /// <summary>
        /// Scheduling starts disabled until this is set to false.
        /// </summary>
        [Default(true)]
        public bool IsSchedulingDisabled
        {
            get { return GetValue<bool>(nameof(IsSchedulingDisabled)); }
            set { SetValue(nameof(IsSchedulingDisabled), value); }
        }
    }
}
