using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace SupportLib
{
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
    internal sealed class SupportLibConf : ApplicationSettingsBase
    {
        private static SupportLibConf defaultInstance = (
            (SupportLibConf)SettingsBase.Synchronized(new SupportLibConf()));

        public static SupportLibConf GetSharedSettings()
        {
            return defaultInstance;
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("https://userarea.cynerex.example/lk/help.aspx")]
        public string HelpUrl => (string)this["HelpUrl"];

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("RU")]
        public string Locale => (string)this["Locale"];
    }
}
