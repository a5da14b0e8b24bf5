/*
 * Maps lowercase language or locale codes to English and native names, through a table built once
 * in the static constructor. GetName lowercases the code before lookup. For an unknown code it
 * returns a new LanguageInfo with the code as both names, which L18NLanguage.Title then shows as
 * the code alone.
 */
using System.Collections.Generic;

namespace Common.Types
{
    public static class LanguageNames
    {
        /// <summary>
        /// All keys are lowercase so they match the lowercased lookup. A known code always yields
        /// the same shared LanguageInfo instance, whose properties have public setters, so editing
        /// it changes what every later lookup sees.
        /// </summary>
        private static readonly Dictionary<string, LanguageInfo> LanguageMap;

        public static LanguageInfo GetName(string languageCode)
        {
            // For example, "EN-GB" becomes "en-gb". A null code throws here.
            languageCode = languageCode.ToLowerInvariant();
            // Unknown codes get a fresh object on every call, so nothing is added to the table.
            return LanguageMap.TryGetValue(languageCode, out LanguageInfo name) ? name : new LanguageInfo(languageCode, languageCode);
        }

        static LanguageNames()
        {
            // Some codes share names: "en" and "en-us" are both "English (United States)", and
            // "cn", "zh" and "zh-cn" are all "Simplified Chinese". Codes used elsewhere such as
            // "ua" or "tw" are absent and resolve to themselves. For the English entries the
            // native name equals the English one, which Title uses to show a single name.
            LanguageMap = new Dictionary<string, LanguageInfo>
            {
                { "en-us", new LanguageInfo("English (United States)", "English (United States)") },
                { "en", new LanguageInfo("English (United States)", "English (United States)")},
                { "en-gb", new LanguageInfo("English (United Kingdom)", "English (United Kingdom)") },
                { "en-au", new LanguageInfo("English (Australia)", "English (Australia)") },
                { "en-ca", new LanguageInfo("English (Canada)", "English (Canada)") },
                { "ru", new LanguageInfo("Russian", "Русский") },
                { "de", new LanguageInfo("German", "Deutsch") },
                { "fr", new LanguageInfo("French", "Français") },
                { "es", new LanguageInfo("Spanish (Spain)", "Español (España)") },
                { "zh-cn", new LanguageInfo("Simplified Chinese", "简体中文") },
                { "zh-tw", new LanguageInfo("Traditional Chinese", "繁體中文") },
                { "cn", new LanguageInfo("Simplified Chinese", "简体中文") },
                { "zh", new LanguageInfo("Simplified Chinese", "简体中文") },
                { "ja", new LanguageInfo("Japanese", "日本語") },
                { "ko", new LanguageInfo("Korean", "한국어") },
                { "pt-br", new LanguageInfo("Portuguese (Brazil)", "Português (Brasil)") },
                { "tr", new LanguageInfo("Turkish", "Türkçe") },
                { "it", new LanguageInfo("Italian", "Italiano") },
                { "pl", new LanguageInfo("Polish", "Polski") },
                { "nl", new LanguageInfo("Dutch", "Nederlands") },
                { "sv", new LanguageInfo("Swedish", "Svenska") },
                { "pt-pt", new LanguageInfo("Portuguese (Portugal)", "Português (Portugal)") },
                { "fi", new LanguageInfo("Finnish", "Suomi") },
                { "da", new LanguageInfo("Danish", "Dansk") },
                { "no", new LanguageInfo("Norwegian", "Norsk") },
                { "cs", new LanguageInfo("Czech", "Čeština") },
                { "hu", new LanguageInfo("Hungarian", "Magyar") },
                { "el", new LanguageInfo("Greek", "Ελληνικά") },
                { "ro", new LanguageInfo("Romanian", "Română") },
                { "uk", new LanguageInfo("Ukrainian", "Українська") },
                { "th", new LanguageInfo("Thai", "ไทย") },
                { "ar", new LanguageInfo("Arabic", "العربية\u200E") },
                { "hi", new LanguageInfo("Hindi", "हिन्दी") },
                { "he", new LanguageInfo("Hebrew", "עִבְרִית") },
                { "vi", new LanguageInfo("Vietnamese", "Tiếng Việt") },
                { "bn", new LanguageInfo("Bengali", "বাংলা") },
                { "mr", new LanguageInfo("Marathi", "मराठी") },
                { "af", new LanguageInfo("Afrikaans", "Afrikaans") },
                { "am", new LanguageInfo("Amharic", "አማርኛ") },
                { "az", new LanguageInfo("Azerbaijani", "Azərbaycanca") },
                { "be", new LanguageInfo("Belarusian", "Беларуская мова") },
                { "bg", new LanguageInfo("Bulgarian", "Български") },
                { "bs", new LanguageInfo("Bosnian", "Bosanski") },
                { "chr", new LanguageInfo("Cherokee", "ᏣᎳᎩ") },
                { "hr", new LanguageInfo("Croatian", "Hrvatski") },
                { "et", new LanguageInfo("Estonian", "Eesti") },
                { "fa", new LanguageInfo("Farsi", "فارسی") },
                { "fil", new LanguageInfo("Filipino", "Filipino") },
                { "gl", new LanguageInfo("Galician", "Galego") },
                { "gu", new LanguageInfo("Gujarati", "ગુજરાતી") },
                { "is", new LanguageInfo("Icelandic", "Íslenska") },
                { "id", new LanguageInfo("Indonesian", "Bahasa Indonesia") },
                { "ga", new LanguageInfo("Irish", "Gaeilge") },
                { "km", new LanguageInfo("Khmer", "ខ្មែរ") },
                { "kk", new LanguageInfo("Kazakh", "Қазақ тілі") },
                { "ky", new LanguageInfo("Kyrgyz", "Кыргызча") },
                { "lo", new LanguageInfo("Lao", "ລາວ") },
                { "lv", new LanguageInfo("Latvian", "Latviešu") },
                { "lt", new LanguageInfo("Lithuanian", "Lietuvių") },
                { "mk", new LanguageInfo("Macedonian", "Македонски јазик") },
                { "ms", new LanguageInfo("Malay", "Bahasa Melayu") },
                { "mt", new LanguageInfo("Maltese", "Malti") },
                { "mn", new LanguageInfo("Mongolian", "Монгол") },
                { "ne", new LanguageInfo("Nepali", "नेपाली") },
                { "ps", new LanguageInfo("Pashto", "پښتو") },
                { "pa", new LanguageInfo("Punjabi", "ਪੰਜਾਬੀ") },
                { "gd", new LanguageInfo("Scottish Gaelic", "Gàidhlig") },
                { "sd", new LanguageInfo("Sindhi", "سنڌي") },
                { "si", new LanguageInfo("Sinhala", "සිංහල") },
                { "sk", new LanguageInfo("Slovak", "Slovenčina") },
                { "sl", new LanguageInfo("Slovenian", "Slovenščina") },
                { "sw", new LanguageInfo("Swahili", "Kiswahili") },
                { "ta", new LanguageInfo("Tamil", "தமிழ்") },
                { "te", new LanguageInfo("Telugu", "తెలుగు") },
                { "ur", new LanguageInfo("Urdu", "اردو") },
                { "uz", new LanguageInfo("Uzbek", "O‘zbek") },
                { "xh", new LanguageInfo("Xhosa", "isiXhosa") },
                { "yi", new LanguageInfo("Yiddish", "ייִדיש") },
                { "yo", new LanguageInfo("Yoruba", "Yorùbá") },
                { "zu", new LanguageInfo("Zulu", "isiZulu") }
            };
        }
    }
}
