namespace Nokia.RallaLia.Gadget.Business.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("YOUR_GPSTOOLS_LICENSE_KEY")]
        public string licenceKey {
            get {
                return ((string)(this["licenceKey"]));
            }
            set {
                this["licenceKey"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3000")]
        public int qualityTimeout {
            get {
                return ((int)(this["qualityTimeout"]));
            }
            set {
                this["qualityTimeout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3000")]
        public int fixTimeout {
            get {
                return ((int)(this["fixTimeout"]));
            }
            set {
                this["fixTimeout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("YOUR_SERIALNET_LICENSE_KEY")]
        public string serialToolLicense {
            get {
                return ((string)(this["serialToolLicense"]));
            }
            set {
                this["serialToolLicense"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public int sleepTimeOnReinitialize {
            get {
                return ((int)(this["sleepTimeOnReinitialize"]));
            }
            set {
                this["sleepTimeOnReinitialize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000")]
        public double OK_timeout {
            get {
                return ((double)(this["OK_timeout"]));
            }
            set {
                this["OK_timeout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("61000")]
        public double OGPSEVT5_timeout {
            get {
                return ((double)(this["OGPSEVT5_timeout"]));
            }
            set {
                this["OGPSEVT5_timeout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public int sleepTimeBeforeCheckingNMEA {
            get {
                return ((int)(this["sleepTimeBeforeCheckingNMEA"]));
            }
            set {
                this["sleepTimeBeforeCheckingNMEA"] = value;
            }
        }
    }
}
