// Stand-in for HandyControl.Tools (HandyControl is not served by the registry here): keeps the language chosen for the controls.
using System.Windows.Markup;

namespace HandyControl.Tools
{
    public class ConfigHelper
    {
        public static ConfigHelper Instance { get; } = new ConfigHelper();
        internal XmlLanguage Language { get; private set; } = XmlLanguage.GetLanguage("en");
        public void SetLang(string lang) => Language = XmlLanguage.GetLanguage(lang);
    }
}
