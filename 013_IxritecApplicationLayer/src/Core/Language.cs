namespace Ixritec.ApplicationLayer.Core
{
    /// <summary>
    /// UI language, identified by its language tag (for example "en-US").
    /// </summary>
    public class Language
    {
        public Language(string languageTag)
        {
            LanguageTag = languageTag;
        }

        public string LanguageTag { get; private set; }
    }
}
