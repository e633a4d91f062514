namespace Minolin.Face.Service.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.5.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// Entries of the form "id,mode", where id is the device's attendance state and mode an
        /// InOutMode name, for example "3,Exit".
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3." +
            "org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public global::System.Collections.Specialized.StringCollection TrafficTypeLookup {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["TrafficTypeLookup"]));
            }
        }
        
        /// <summary>
        /// Named pipe the service listens on; the application must use the same name.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("MinolinFaceService")]
        public string EndPointName {
            get {
                return ((string)(this["EndPointName"]));
            }
        }
        
        /// <summary>
        /// Line format of the online text export AttendanceLogs.txt: 1, 2 or 3; 0 turns it off.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ExportType {
            get {
                return ((int)(this["ExportType"]));
            }
        }
        
        /// <summary>
        /// Seconds between two runs of the online text export.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public int OnlineAttendancePeriod {
            get {
                return ((int)(this["OnlineAttendancePeriod"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool JustNormalTraffic {
            get {
                return ((bool)(this["JustNormalTraffic"]));
            }
        }
        
        /// <summary>
        /// Stores the punches the devices push as they happen.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool RealTimeAttendance {
            get {
                return ((bool)(this["RealTimeAttendance"]));
            }
        }
    }
}
