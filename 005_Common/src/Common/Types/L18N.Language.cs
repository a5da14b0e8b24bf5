namespace Common.Types
{
    public static partial class L18N
    {
        /// <summary>
        /// Code of the current language, kept in the option prefs so the choice outlives the run.
        /// </summary>
        private static string CurrentLanguageCode
        {
            get => _currentLanguageCode ??= CurrentLanguageCodePref.Value;
            set
            {
                _currentLanguageCode = value;
                _currentLanguage = null;
                CurrentLanguageCodePref.Value = value;
            }
        }
    }
}
