namespace LicenseManager.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        #region ------------------- private variables ------------
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        #endregion

        #region ------------------- properties -----------------------------------

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        /// <summary>
        /// The last license file accessed
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastFile {
            get {
                return ((string)(this["LastFile"]));
            }
            set {
                this["LastFile"] = value;
            }
        }


        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("error")]
        public global::Lantalix.Util.Logging.Severity LogLevel {
            get {
                return ((global::Lantalix.Util.Logging.Severity)(this["LogLevel"]));
            }
            set {
                this["LogLevel"] = value;
            }
        }

        /// <summary>
        /// The address of the licence server
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:8735/")]
        public string LicenseServerUrl {
            get {
                return ((string)(this["LicenseServerUrl"]));
            }
            set {
                this["LicenseServerUrl"] = value;
            }
        }
        #endregion

    }
}
