namespace ValbeRio.Models
{
    /// <summary>A receipt language offered in the user's settings: the culture code and the name shown.</summary>
    public class LanguageItem
    {
        public string Code { get; set; }
        public string DisplayName { get; set; }
    }
}
