namespace Common.Types
{
    /// <summary>
    /// English and native display names used to build L18NLanguage titles.
    /// </summary>
    public class LanguageInfo
    {
        /// <summary>
        /// English name of language
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// Native name of language
        /// </summary>
        public string NativeName { get; set; }

        public LanguageInfo(string name, string nativeName)
        {
            Name = name;
            NativeName = nativeName;
        }
    }
}
