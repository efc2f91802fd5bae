// Stand-in for HandyControl.Tools (HandyControl is not served by the registry here): keeps the language chosen for the controls.
namespace HandyControl.Tools
{
    public class ConfigHelper
    {
        public static ConfigHelper Instance { get; } = new ConfigHelper();
        public string Lang { get; private set; } = "en";
        public void SetLang(string lang) => Lang = lang;
    }
}
