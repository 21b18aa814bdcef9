namespace Valvanix.BasecampBugReporter.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    internal sealed partial class F10 : global::System.Configuration.ApplicationSettingsBase {
        
        private static F10 defaultInstance = ((F10)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new F10())));
        
        public static F10 Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool OpenInBasecampCheckedByDefault {
            get {
                return ((bool)(this["OpenInBasecampCheckedByDefault"]));
            }
            set {
                this["OpenInBasecampCheckedByDefault"] = value;
            }
        }
    }
}
