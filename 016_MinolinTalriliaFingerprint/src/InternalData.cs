/*
 * Declares the settings kept in a FileSettings store: the device list, free-form plug-in key/value
 * strings, a password string, and schedule values made of times of day, a period and a flag.
 */
using Minolin.Talrilia.Fingerprint.IPC;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Solmevel;
using static System.Security.Cryptography.Aes;
using System.Security.Cryptography.X509Certificates;

namespace Minolin.Talrilia.Fingerprint
{
    [SerializationAttribute(SerializationType.Attribute)]
    public class InternalData : FileSettings
    {
        [Default]
        public List<DeviceEntity> Devices
        {
            get { return GetValue<List<DeviceEntity>>(); }
            set { SetValue(value); }
        }

        [Default]
        public Dictionary<string, string> PlugInData
        {
            get { return GetValue<Dictionary<string, string>>(); }
            set { SetValue(value); }
        }

        public string Password
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Default is one time, given as the string "20:00".
        /// </summary>
        [Default(new string[] { "20:00" })]
        public List<TimeSpan> TimesOfDay
        {
            get { return GetValue<List<TimeSpan>>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Default period is given as the string "00:10"; the property is nullable, so it can also
        /// hold no value.
        /// </summary>
        [Default("00:10")]
        public TimeSpan? Periode
        {
            get { return GetValue<TimeSpan?>(); }
            set { SetValue(value); }
        }

        public bool IsTimesOfDay
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
    }
}
