using System.Xml.Serialization;

namespace MWLib
{
    /// <summary>
    /// The user's settings file (AppSettings\app.xml): editor font, HID usage page mode
    /// ("Prohibited" or "Invisible" hide the runtime's menu), error log type ("0" = no log) and
    /// the hardware mode, wizards and advanced editor switches.
    /// </summary>
    [XmlRoot("AppSettings")]
    public class AppSettings
    {
        public string FontFamily = "Microsoft Sans Serif";
        public float FontSize = 8.25f;
        public string HidUsagePage = "";
        public string ErrorLogType = "1";
        public bool HWModeEnabled = true;
        public bool WizardsEnabled = true;
        public bool AdvEditorEnabled = true;
    }
}
