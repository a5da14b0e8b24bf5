/*
 * Keeps a registry of languages, each a dictionary from term keys to texts filled from CSV by
 * L18NLanguage.LoadFromCsv, and translates keys against the current language with "en" as the
 * fallback. SetLanguage accepts only codes already in the registry, which AddLanguage fills.
 * DetectLanguage picks a code from the system language. Translate tries the current language, then
 * "en", then the caller's fallback text, and then applies string.Format arguments. Numbered
 * variants such as "greet.1" and "greet.2" are collected, cached per base term and picked at
 * random, and "{{t=...}}" expressions inside text are expanded the same way. Each Refresh
 * increments a version counter for watchers and reseeds the random generator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Common.Unity;
using JetBrains.Annotations;
using TMPro;
using Unity.Mathematics;
using Common.Unity.Views;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = Unity.Mathematics.Random;

namespace Common.Types
{
    /// <summary>
    /// Localization tool
    /// </summary>
    public static partial class L18N
    {
        
        #region Fields and properties

        // Current language
        private static string _currentLanguageCode = null;
        /// <summary>
        /// Cached result of resolving the current code. AddLanguage and ReloadDomain set it to null
        /// so the next CurrentLanguage read looks the language up again.
        /// </summary>
        private static L18NLanguage _currentLanguage = null;
        // Pref key
        private static readonly OptionPref<string> CurrentLanguageCodePref = new OptionPref<string>("L18N.CurrentLanguageCode", null);
        // <code, terms>
        private static readonly IDictionary<string, L18NLanguage> LanguageTerms = new Dictionary<string, L18NLanguage>();
        // If term not exists - try translate from this language
        private static L18NLanguage FallbackLanguage => GetLanguage("en");
        // term cache
        private static readonly IDictionary<string, List<string>> termSerialCache = new Dictionary<string, List<string>>();
        // version of language
        private static ulong version = 0u;
        // fixed deterministic random for stable local
        private static Random rnd = new Random(1);

        /// <summary>
        /// Supported languages
        /// </summary>
        public static string[] Languages => LanguageTerms.Keys.ToArray();

        /// <summary>
        /// Custom font
        /// </summary>
        public static TMP_FontAsset DefaultFont { get; set; }

        /// <summary>
        /// Custom font material
        /// </summary>
        public static Material DefaultFontMaterial { get; set; }

        /// <summary>
        /// Custom font outline material
        /// </summary>
        public static Material DefaultFontOutlineMaterial { get; set; }

        /// <summary>
        /// Current language
        /// </summary>
        public static L18NLanguage CurrentLanguage
        {
            get
            {
                if (_currentLanguage != null) return _currentLanguage;

                // A null code or an unregistered code yields null. Because null is stored, every
                // later read retries the lookup, so a language added after its code was set is
                // found then.
                var lang = CurrentLanguageCode != null && LanguageTerms.TryGetValue(CurrentLanguageCode, out var value) ? value : null;
                _currentLanguage = lang;
                return lang;
            }
        }

        /// <summary>
        /// Runs at subsystem registration, so static state from a previous play session is cleared
        /// even when the editor skips domain reload.
        /// </summary>
        [UsedImplicitly, RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ReloadDomain()
        {
            DefaultFont = null;
            _currentLanguageCode = null;
            _currentLanguage = null;
            LanguageTerms.Clear();
            termSerialCache.Clear();
            // Seed 1 gives the same sequence of random serial picks as a fresh start.
            // Unity.Mathematics.Random does not accept a zero seed.
            rnd = new Random(1);
        }
        
        #endregion

        #region Observable Value

        /// <summary>
        /// Current language observable value.
        /// onNewValue variable will be locked inside (preventing from GC)
        /// Usages: L18N.LanguageEffector((old, value) => {})
        /// </summary>
        public static ObservableValue<ulong> VersionEffector(ObservableOneValueChange<ulong> onNewValue)
        {
            // The watched getter returns version, which changes only in Refresh. Subscribers can
            // therefore react to every language change or explicit refresh, even when the language
            // object stays the same.
            return ObservableValue<ulong>.Create(() => version, onNewValue);
        }

        /// <summary>
        /// Current language observable value.
        /// onNewValue variable will be locked inside (preventing from GC)
        /// Usages: L18N.LanguageEffector((old, value) => {})
        /// </summary>
        public static ULongValueWatcher VersionWatcher(ObservableULongChange onNewValue)
        {
            // Same source as VersionEffector, but uses the ulong-specific watcher type.
            return ULongValueWatcher.Create(() => version, onNewValue);
        }
        
        #endregion
        
        #region Public Methods

        /// <summary>
        /// Called by SetLanguage and DetectLanguage. Call it directly to force watchers to re-run
        /// without changing the language.
        /// </summary>
        public static void Refresh()
        {
            ++version;

            // Casting the full int range to uint can produce any bit pattern, for example -1
            // becomes 4294967295. Zero is replaced by 1 because the generator rejects a zero seed.
            // After the first Refresh, random picks no longer repeat the seed-1 sequence.
            var randomSeed = (uint)UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            if (randomSeed == 0) randomSeed = 1;

            rnd = new Random(randomSeed);
        }

        /// <summary>
        /// Acts only when no language is resolved or force is true. "en" is set first, so a system
        /// language missing from the switch keeps English. So does a mapped code that was never
        /// added, because SetLanguage returns early on unknown codes.
        /// </summary>
        public static void DetectLanguage(bool force = false)
        {
            if (CurrentLanguage == null || force)
            {
                // setup localization
                SetLanguage("en");

                // Several system languages share one code (Belarusian and Russian give "ru"), and
                // Japanese and ChineseSimplified deliberately map to "en".
                switch (Application.systemLanguage)
                {
                    case SystemLanguage.Belarusian:
                    case SystemLanguage.Russian:
                        SetLanguage("ru");
                        break;
                    case SystemLanguage.French:
                        SetLanguage("fr");
                        break;
                    case SystemLanguage.Spanish:
                        SetLanguage("es");
                        break;
                    case SystemLanguage.German:
                        SetLanguage("de");
                        break;
                    case SystemLanguage.Japanese:
                        SetLanguage("en");
                        break;
                    case SystemLanguage.ChineseSimplified:
                        SetLanguage("en");
                        break;
                    case SystemLanguage.Italian:
                        SetLanguage("it");
                        break;
                    case SystemLanguage.Polish:
                        SetLanguage("pl");
                        break;
                    case SystemLanguage.Turkish:
                        SetLanguage("tr");
                        break;
                    case SystemLanguage.Korean:
                        SetLanguage("kr");
                        break;
                    case SystemLanguage.Czech:
                        SetLanguage("cz");
                        break;
                    case SystemLanguage.Portuguese:
                        SetLanguage("pt");
                        break;
                    case SystemLanguage.Ukrainian:
                        SetLanguage("ua");
                        break;
                    case SystemLanguage.ChineseTraditional:
                        SetLanguage("tw");
                        break;
                    case SystemLanguage.Arabic:
                        SetLanguage("ar");
                        break;
                }
            }

            // Runs even when nothing changed, so a call always bumps version once more. Each
            // successful SetLanguage above has already bumped it.
            Refresh();
        }

        /// <summary>
        /// Get custom language font
        /// </summary>
        /// <returns></returns>
        public static TMP_FontAsset GetCurrentFont()
        {
            // UnityEngine.Object converts to false when null or destroyed, and ?. gives null
            // without a current language. Either case falls back to DefaultFont.
            return CurrentLanguage?.CustomFont ? CurrentLanguage?.CustomFont : DefaultFont;
        }

        /// <summary>
        /// Get custom language font material
        /// </summary>
        /// <returns></returns>
        public static Material GetCurrentFontMaterial()
        {
            // Same fallback rule as GetCurrentFont, applied to the font material.
            return CurrentLanguage?.CustomFontMaterial ? CurrentLanguage?.CustomFontMaterial : DefaultFontMaterial;
        }

        public static Material GetCurrentFontOutlineMaterial()
        {
            // Same fallback rule, applied to the outline material.
            return CurrentLanguage?.CustomFontOutlineMaterial ? CurrentLanguage?.CustomFontOutlineMaterial : DefaultFontOutlineMaterial;
        }

        /// <summary>
        /// Change language by language code
        /// </summary>
        ///
        /// <param name="code">Language code</param>
        public static void SetLanguage(string code)
        {
            Debug.Log($"Change language to '{code}'");
            // An unknown code is logged and returns early, leaving the current code, the serial
            // cache and version unchanged.
            if (!LanguageTerms.ContainsKey(code))
            {
                Debug.LogError($"Language '{code}' is not found");
                return;
            }

            CurrentLanguageCode = code;
            // Cached serial lists were built with HasTerm against the previous language, so they
            // must be dropped before the new language is used.
            termSerialCache.Clear();
            Refresh();
        }

        /// <summary>
        /// Current language observable value.
        /// onNewValue variable will be locked inside (preventing from GC)
        /// Usages: L18N.LanguageEffector((old, value) => {})
        /// </summary>
        public static ObservableValue<L18NLanguage> LanguageEffector(ObservableValueChange<L18NLanguage> onNewValue)
        {
            // Observes the resolved language object rather than the version counter. The extra
            // flag is passed through to ObservableValue.Create.
            return ObservableValue<L18NLanguage>.Create(() => CurrentLanguage, onNewValue, true);
        }


        /// <summary>
        /// Add new language
        /// </summary>
        public static L18NLanguage AddLanguage(string code)
        {
            try
            {
                // Forces CurrentLanguage to resolve again, so replacing the current language's
                // entry is not hidden by a stale cached object.
                _currentLanguage = null;
                // The indexer overwrites any language already registered under this code,
                // discarding its terms. The new entry starts empty with Name equal to Code.
                return LanguageTerms[code] = new L18NLanguage {Code = code, Name = code};
            }
            finally
            {
                // Runs in finally, so the serial cache is cleared even if registration throws.
                termSerialCache.Clear();                
            }
        }

        public static L18NLanguage GetLanguage(string code)
        {
            // Returns null for unknown codes. FallbackLanguage goes through this method, so the
            // fallback stays null until "en" is added.
            return LanguageTerms.TryGetValue(code, out var lang) ? lang : null;
        }
        
        #endregion
        #region Methods

        /// <summary>
        /// Translate terms and skipping error
        /// </summary>
        public static IEnumerable<string> TranslateExistOnly(params string[] terms)
        {
            // Terms missing from both the current and "en" languages are dropped rather than
            // echoed back. Evaluation is deferred, so texts reflect the language active when the
            // sequence is enumerated.
            return terms.Where(HasTerm).Select(it => T(it));
        }

        /// <summary>
        /// Translate term and string arguments
        /// "my.term".T(1, 2, 3) ==> "term text {0} {1} {2}"
        /// </summary>
        public static string T(string term, params object[] objects)
        {
            // Always reaches the params-only Translate overload, so the term itself is the
            // fallback and every extra value is a format argument.
            return Translate(term, objects);
        }

        /// <summary>
        /// Try translate term or expression
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string ExprOrT(string str)
        {
            // A string that is a known term is translated whole. Anything else is expanded as an
            // expression, so plain text returns unchanged and null returns "".
            if (str != null && HasTerm(str))
            {
                return Translate(str);
            }
            return Expr(str);
        }
        
        /// <summary>
        /// Expression like "{{t={MyTerm}}}" translate term {MyTerm}, "{{t_serial={A,B,C}}}" translate serial key {A,B,C}.1, {A,B,C}.2, {A,B,C}.3,...
        /// </summary>
        public static string Expr(string expr)
        {
            // Group 1 is the kind and group 2 the payload. "t_serial" splits the payload on commas
            // and picks one variant across all listed bases, starting at index 1. The regex admits
            // only these two kinds.
            string ReplaceExpression(Match match)
            {
                var type = match.Groups[1].Value;
                var value = match.Groups[2].Value;

                return type switch
                {
                    "t" => Translate(value),
                    "t_serial" => T_RandomOfSerials(value.Split(","), 1),
                    _ => ""
                };
            }

            // Null or empty input returns "" rather than null.
            if (string.IsNullOrEmpty(expr))
            {
                return "";
            }
            // The lazy group stops at the first "}}" after "=". For example, "Hi {{t=menu.name}}!"
            // has payload "menu.name", and two expressions on one line match separately.
            var expression = "{{(t|t_serial)=(.*?)}}";
            var exprText = expr;
            // Matches are computed once on the original text, so translated replacements are not
            // scanned again. Replace substitutes every identical occurrence at once, so repeated
            // "t_serial" expressions all get the same pick.
            foreach (Match match in Regex.Matches(exprText, expression))
            {
                var replacement = ReplaceExpression(match);
                exprText = exprText.Replace(match.Value, replacement);
            }

            return exprText;
        }

        /// <summary>
        /// Return true if current language has term (or fallback = EN)
        /// </summary>
        public static bool HasTerm(string term)
        {
            // Without a current language every term is reported missing, even if "en" has it. The
            // fallback is consulted only when it is a different language.
            if (CurrentLanguage != null)
            {
                if (CurrentLanguage.Terms.ContainsKey(term))
                    return true;

                if (FallbackLanguage != null && FallbackLanguage != CurrentLanguage && FallbackLanguage.Terms.ContainsKey(term))
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// Translate term and string arguments
        /// "my.term".T(1, 2, 3) ==> "term text {0} {1} {2}"
        /// </summary>
        public static string Translate(string term, string fallbackText, params object[] objects)
        {
            // A single string after the term binds to this overload as fallbackText, not as a
            // format argument. For example, Translate("greet", "Bob") returns the greet text
            // unformatted. An empty or null term returns fallbackText without formatting.
            if (string.IsNullOrEmpty(term))
            {
                return fallbackText;
            }
            
            string text = fallbackText;
            // Without a current language, fallbackText is used as is, and "en" is not consulted.
            if (CurrentLanguage != null)
            {
                if (CurrentLanguage.Terms.TryGetValue(term, out var langFound))
                {
                    // LoadFromCsv never stores empty values, so an empty entry here comes only
                    // from code writing to Terms directly.
                    text = langFound;
                    
                    // maybe in this language exists key but with empty value
                    if (string.IsNullOrEmpty(text) && FallbackLanguage != null && FallbackLanguage.Terms.TryGetValue(term, out var fallbackValue))
                    {
                        text = fallbackValue;
                    }
                } else {
                    if (FallbackLanguage != null && FallbackLanguage.Terms.TryGetValue(term, out var fallbackValue))
                    {
                        text = fallbackValue;
                    }
                }

                // If neither language has a non-empty text, the caller's fallback is used. For the
                // params-only overload, that is the term key itself.
                if (string.IsNullOrEmpty(text))
                {
                    text = fallbackText;
                }
            }

            try
            {
                // Without arguments the text is returned raw, so literal braces in a term survive.
                // Passing them to string.Format would throw.
                if (objects == null || objects.Length == 0)
                {
                    return text;
                }

                // For example, "Score: {0}" with argument 5 gives "Score: 5". A malformed pattern
                // or an index beyond the arguments falls into the catch and returns the
                // unformatted text.
                return string.Format(text, objects);
            }
            catch (FormatException)
            {
                return text;
            }
        }
        
        /// <summary>
        /// Translate term and string arguments
        /// "my.term".T(1, 2, 3) ==> "term text {0} {1} {2}"
        /// </summary>
        public static string Translate(string term, params object[] objects)
        {
            return Translate(term, term, objects);
        }

        /// <summary>
        /// Collects "base.1", "base.2", and so on until the first number with no term. If there are
        /// greet.1, greet.2 and greet.4, only the first two are kept. The cache key is baseTerm
        /// alone, so the first call's startIndex decides the cached list. The cached list instance
        /// itself is returned to callers.
        /// </summary>
        public static List<string> GetTermSerial(string baseTerm, int startIndex = 1)
        {
            if (termSerialCache.TryGetValue(baseTerm, out var serial))
            {
                return serial;
            }

            // An empty result is cached too. The cache is cleared only by SetLanguage, AddLanguage
            // and ReloadDomain, so terms loaded later by LoadFromCsv are not seen until one of
            // these runs.
            var result = new List<string>();
            for (int it = startIndex;; it++)
            {
                var term = $"{baseTerm}.{it}";
                if (!HasTerm(term)) break;
                result.Add(term);
            }

            termSerialCache[baseTerm] = result;
            return result;
        }
        
        public static List<string> GetTermSerials(string[] baseTerms, int startIndex = 1)
        {
            if (baseTerms == null || baseTerms.Length == 0)
            {
                return new List<string>();
            }
            // One base returns the cached list itself. Several bases are concatenated in input
            // order into a new list. For ["a","b"] with a.1, a.2 and b.1, the result is three
            // entries, so a base with more variants is picked more often.
            if (baseTerms.Length == 1)
            {
                return GetTermSerial(baseTerms[0], startIndex);
            }
            else
            {
                var list = new List<string>();
                foreach (var baseTerm in baseTerms)
                {
                    list.AddRange(GetTermSerial(baseTerm, startIndex));
                }
                return list;
            }
        }

        /// <summary>
        /// Get random serial term and translate it (serial in form {baseTerm}.{index})
        /// </summary>
        [CanBeNull]
        public static string T_RandomOfSerial(string baseTerm, int startIndex = 1, params object[] args)
        {
            if (baseTerm == null)
            {
                return null;
            }

            // With no current language, HasTerm finds nothing, so the list is empty and baseTerm
            // is returned untranslated.
            var toTranslate = GetTermSerial(baseTerm, startIndex);
            if (toTranslate.Count == 0)
            {
                return baseTerm;
            }

            // The upper bound is exclusive, so the index ranges from 0 to Count-1. The shared
            // generator repeats the seed-1 sequence until the first Refresh.
            var rndIndex = rnd.NextInt(0, toTranslate.Count);
            return Translate(toTranslate[rndIndex], args);
        }

        /// <summary>
        /// Get random serial term and translate it (serial in form {baseTerm}.{index})
        /// </summary>
        [CanBeNull]
        public static string T_RandomOfSerials(IEnumerable<string> baseTerms, int startIndex = 1, params object[] objects)
        {
            if (baseTerms == null)
            {
                return null;
            }

            // Materialized once because the input is used both for the lookup and for the fallback
            // below.
            var terms = baseTerms.ToArray();
            var toTranslate = GetTermSerials(terms, startIndex);
            if (toTranslate.Count == 0)
            {
                // for stable work, return something
                return terms.Length > 0 ? terms[0] : "";
            }

            var rndIndex = rnd.NextInt(0, toTranslate.Count);
            return Translate(toTranslate[rndIndex], objects);
        }
        #endregion
    }

    /// <summary>
    /// Localize language
    /// </summary>
    /// 
    public class L18NLanguage
    {
        /// <summary>
        /// Terms and Keys are filled together by LoadFromCsv. Keys preserves CSV row order, which
        /// the dictionary does not promise.
        /// </summary>
        public Dictionary<string, string> Terms { get; } = new Dictionary<string, string>();
        public readonly List<string> Keys = new List<string>();

        /// <summary>
        /// Read by L18N.GetCurrentFont and its siblings. When unset or destroyed, the defaults on
        /// L18N are used instead.
        /// </summary>
        public TMP_FontAsset CustomFont { get; set; }
        public Material CustomFontMaterial { get; set; }
        public Material CustomFontOutlineMaterial { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Maps a code to an English language name. Several Chinese codes all give "Chinese", and
        /// any unlisted code returns Code itself.
        /// </summary>
        public string LongCode =>
            Code switch
            {
                "en" => "English",
                "ru" => "Russian",
                "de" => "German",
                "fr" => "French",
                "es" => "Spanish",
                "it" => "Italian",
                "pt" => "Portuguese",
                "tr" => "Turkish",
                "pl" => "Polish",
                "ja" => "Japanese",
                "zh" => "Chinese",
                "ko" => "Korean",
                "th" => "Thai",
                "vi" => "Vietnamese",
                "km" => "Khmer",
                "cn" => "Chinese",
                "zh-tw" => "Chinese",
                "tw" => "Chinese",
                "hk" => "Chinese",
                "ua" => "Ukrainian",
                "cs" => "Czech",
                "hu" => "Hungarian",
                "ro" => "Romanian",
                "bg" => "Bulgarian",
                "sk" => "Slovak",
                "sr" => "Serbian",
                "hr" => "Croatian",
                "sl" => "Slovenian",
                "lt" => "Lithuanian",
                "lv" => "Latvian",
                "et" => "Estonian",
                "ar" => "Arabic",
                "fa" => "Persian",
                "he" => "Hebrew",
                "el" => "Greek",
                "hi" => "Hindi",
                "bn" => "Bengali",
                "id" => "Indonesian",
                "ms" => "Malay",
                _ => Code,
            };

        /// <summary>
        /// Builds the display name from LanguageNames. "en" gives "English (United States)", "de"
        /// gives "German (Deutsch)", and "ja" gives "Japanese [(!) Machine-translated]". A code
        /// unknown to LanguageNames has identical names, so the code itself is returned.
        /// </summary>
        public string Title
        {
            get
            {
                var name = LanguageNames.GetName(Code);
                
                // The native name alone is used when it equals the English name, or when it
                // already contains a parenthesis, as with "Español (España)".
                if (name.NativeName == name.Name || name.NativeName.Contains("(")) return name.NativeName;

                string code = Code.ToLowerInvariant();
                
                return code switch
                {
                    "ja" or "zh" or "ko" or "th" or "vi" or "km" or "cn" or "zh-tw" or "tw" or "hk" => $"{name.Name} [(!) Machine-translated]",
                    _ => name.Name + " (" + name.NativeName + ")"
                    
                };
            }
        }
        
        public override string ToString()
        {
            // For example, "de" gives "German (Deutsch) [DE]".
            return Title + " [" + Code.ToUpperInvariant() + "]";
        }

        /// <summary>
        /// Load CSV Data to current language
        /// </summary>
        /// <param name="csvData"></param>
        public void LoadFromCsv(string csvData)
        {
            // Splits text into rows of cells, on commas and on newlines outside quotes. Quote
            // characters toggle quoting and are not kept, except that a doubled quote adds one
            // literal quote. For example, the cell "a,""b""" yields a,"b". The row list is cleared
            // and reused after each callback, so callbacks must not keep it.
            void EachRow(string text, Action<List<string>> onEach)
            {
                var cell = new StringBuilder();
                var row = new List<string>();
                bool inQuotes = false;
                char? previous = null;

                foreach (var ch in text)
                {
                    // line breaks inside quotes are kept, carriage returns outside are skipped
                    if (!inQuotes && ch == '\r') continue;

                    if (!inQuotes && ch == '\n')
                    {
                        if (row.Count > 0)
                        {
                            row.Add(cell.ToString());
                            onEach?.Invoke(row);
                            cell = new StringBuilder();
                            row.Clear();
                        }

                        // Clears previous so that a quote at the start of the next line is not
                        // read as the second half of an escaped quote.
                        previous = null;
                        continue;
                    }

                    if (ch == '"')
                    {
                        // doubled quote is an escaped quote
                        if (previous == '"' && !inQuotes)
                        {
                            cell.Append(ch);
                            inQuotes = true;
                            previous = null;
                            continue;
                        }

                        inQuotes = !inQuotes;
                    }
                    else if (ch == ',' && !inQuotes)
                    {
                        row.Add(cell.ToString());
                        cell.Clear();
                    }
                    else
                    {
                        cell.Append(ch);
                    }

                    previous = ch;
                }

                // Flushes the last row when the text has no trailing newline. After a trailing
                // newline, this emits a row with one empty cell, which the callback drops because
                // it has fewer than two cells.
                row.Add(cell.ToString());
                onEach?.Invoke(row);
            }

            Debug.Log($"Load csv for language '{Code}'");
            
            // skip header
            int csvRow = 0;
            
            try
            {
                EachRow(csvData, parts =>
                {
                    // The first emitted row is treated as the header and skipped.
                    if (csvRow++ == 0) return;

                    // Only the first two columns are used; further columns are ignored.
                    if (parts.Count < 2)
                        return;

                    var key = parts[0];
                    var value = parts[1];
                    
                    // An empty translation cell leaves the term absent, so Translate falls back to
                    // "en" for it.
                    if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
                        return;

                    // The first occurrence wins. This also applies across repeated LoadFromCsv
                    // calls on the same language.
                    if (Terms.ContainsKey(key))
                    {
                        Debug.LogError($"Duplicate key in i18n csv text, lang=" + Code + ": " + key);
                        return;
                    }

                    Terms[key] = value;
                    Keys.Add(key);
                });
            }
            catch (Exception e)
            {
                // Rows added before the exception stay loaded.
                Debug.LogError($"Failed to load csv, lang=" + Code + ":, " + e.Message);
                Debug.LogException(e);
            }
        }
    }

    /// <summary>
    /// Serializable holder for a term key. The text is resolved each time it is converted to
    /// string, so it follows the current language.
    /// </summary>
    [Serializable]
    public struct L18NString
    {
        /// <summary>
        /// Translated term
        /// </summary>
        public string Term;

        public static implicit operator string(L18NString s)
        {
            return s.ToString();
        }

        /// <summary>
        /// Stores the string as the key without translating it.
        /// </summary>
        public static implicit operator L18NString(string term)
        {
            return new L18NString
            {
                Term = term
            };
        }

        public L18NString(L18NString str)
        {
            Term = str.Term;
        }

        /// <summary>
        /// Translate current value by localization
        /// </summary>
        public override string ToString()
        {
            // A missing term returns the key itself, and a null Term returns null.
            return L18N.Translate(Term);
        }
    }

    [Serializable]
    public class L18NTerm
    {
        public string Text;
    }
}
