/*
 * Chooses the interface language and looks up localized strings for it. GuessCulture maps the
 * thread's UI culture to a supported language through LanguageCodeToCalteto. SetCulture replaces
 * the shared wxCulture and saves the choice in the registry, and GetString reads resources in
 * whatever wxCulture holds at the time. GetLanguages supplies the fixed list offered to the user.
 * Because wxCulture is static, one SetCulture call changes the culture used by every later
 * GetString call in the process.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Resources;
using System.Reflection;
using System.Threading;
using GarroTo.SimpleTapAddons.CylaTo.Properties;
using System.IO.IsolatedStorage;

namespace GarroTo.SimpleTapAddons.CylaTo
{
    public static class GlobalizationUtils
    {
        /// <summary>
        /// Reads the same embedded resource set as the generated Resources class, but passes a
        /// culture explicitly, so lookups follow wxCulture rather than the thread culture.
        /// </summary>
        public static ResourceManager resource = new ResourceManager("GarroTo.SimpleTapAddons.CylaTo.Properties.Resources", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Captured once, when the class is first used. Later changes to the thread's UI culture
        /// are not seen here until SetCulture replaces the value.
        /// </summary>
        public static CultureInfo wxCulture = Thread.CurrentThread.CurrentUICulture;
        
        /// <summary>
        /// Builds a CultureInfo from the code first, so an unknown code throws before wxCulture or
        /// the registry changes. A neutral code is widened to a specific culture: "es" becomes a
        /// specific Spanish culture such as es-ES, while "pt-br" stays pt-BR. Only after both steps
        /// succeed are the id and code written through RegistryAccess.SetLang.
        /// </summary>
        public static void SetCulture(LanguagesEntity le)
        {
            try
            {
                CultureInfo ci = new CultureInfo(le.langCode);
                wxCulture = CultureInfo.CreateSpecificCulture(ci.Name);
                RegistryAccess.SetLang(le.langId, le.langCode);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Looks up baseString for wxCulture. ResourceManager falls back through parent cultures to
        /// the neutral resources when the culture has no entry of its own.
        /// </summary>
        public static string GetString(string baseString)
        {
            return resource.GetString(baseString, GlobalizationUtils.wxCulture);
        }
        /// <summary>
        /// Builds a new list on every call, in display order. The ids follow no sequence; they are
        /// the values SetLang stores and LanguageCodeToCalteto produces.
        /// </summary>
        public static List<LanguagesEntity> GetLanguages()
        {
            List<LanguagesEntity> rv = new List<LanguagesEntity>();
            rv.Add(new LanguagesEntity(1, "en-us", "English (US)", "English(US)"));
            rv.Add(new LanguagesEntity(28, "en-gb", "English (UK)", "English(UK)"));
            rv.Add(new LanguagesEntity(2, "es", "Español", "Spanish"));
            rv.Add(new LanguagesEntity(15, "es-ar", "Español (Argentina)", "Spanish"));
            rv.Add(new LanguagesEntity(16, "es-mx", "Español (Latin America)", "Spanish Latin America"));
            rv.Add(new LanguagesEntity(22, "ca", "Català", "Catalan"));
            rv.Add(new LanguagesEntity(23, "pt-br", "Português (Brasil)", "Português Brazil"));
            rv.Add(new LanguagesEntity(5, "pt", "Português (Europe)", "Portugues Europe"));
            rv.Add(new LanguagesEntity(3, "fr", "Français", "French"));
            rv.Add(new LanguagesEntity(32, "fr-ca", "Français (Canada)", "Canadian French"));
            rv.Add(new LanguagesEntity(8, "it", "Italiano", "Italian"));
            rv.Add(new LanguagesEntity(9, "de", "Deutsch", "German"));
            rv.Add(new LanguagesEntity(12, "zh-hk", "中文 (HK)", "Chinese Hong Kong"));
            rv.Add(new LanguagesEntity(13, "zh-cn", "中文 (SIM)", "Simplified Chinese"));
            rv.Add(new LanguagesEntity(14, "zh-tw", "中文 (Taiwan)", "Chinese Taiwan"));
            rv.Add(new LanguagesEntity(29, "ja", "日本語", "Japanese"));
            rv.Add(new LanguagesEntity(30, "ko", "한국어", "Korean"));
            rv.Add(new LanguagesEntity(6, "nl", "Nederlands", "Dutch"));
            rv.Add(new LanguagesEntity(4, "da", "Dansk", "Danish"));
            rv.Add(new LanguagesEntity(7, "no", "Norsk", "Norwegian"));
            rv.Add(new LanguagesEntity(10, "sv", "Svenska", "Swedish"));
            rv.Add(new LanguagesEntity(11, "fi", "Suomi", "Finnish"));
            rv.Add(new LanguagesEntity(17, "sk", "Slovenčinu", "Slovak"));
            rv.Add(new LanguagesEntity(18, "ro", "Romana", "Romanian"));
            rv.Add(new LanguagesEntity(19, "cs", "Čeština", "Czech"));
            rv.Add(new LanguagesEntity(20, "hu", "Magyar", "Hungarian"));
            rv.Add(new LanguagesEntity(21, "pl", "Polski", "Polish"));
            rv.Add(new LanguagesEntity(27, "el", "Ελληνικά", "Greek"));
            rv.Add(new LanguagesEntity(24, "hi", "हिन्दी", "Hindi"));
            rv.Add(new LanguagesEntity(31, "tr", "Türkçe", "Turkish"));
            rv.Add(new LanguagesEntity(25, "ru", "русский", "Russian"));
            rv.Add(new LanguagesEntity(35, "uk", "Українське", "Ukranian"));
            rv.Add(new LanguagesEntity(36, "id", "Bahasa Indoneisa", "Indonesian"));
            return rv;
        }

        /// <summary>
        /// Takes the thread's UI culture name, for example "en-AU", and maps it to a supported
        /// language. An unsupported culture comes back as US English, id 1.
        /// </summary>
        public static LanguagesEntity GuessCulture()
        {
            CultureInfo cul = Thread.CurrentThread.CurrentUICulture;
            LanguagesEntity le = LanguageCodeToCalteto(cul.Name);
            return le;
        }

        /// <summary>
        /// Maps a culture name to a language the add-on supports. The primary subtag, the part
        /// before the first hyphen, picks the outer case. For languages with regional variants, the
        /// nested switch then picks the variant from the whole name in lower case. Cases without a
        /// nested switch keep the primary subtag as the code.
        /// </summary>
        public static LanguagesEntity LanguageCodeToCalteto(string languageCode)
        {
            LanguagesEntity le = new LanguagesEntity();

            string langCode = languageCode;
            // Only the text before the first hyphen is kept, so "it-CH" becomes "it" and
            // "zh-Hant-TW" becomes "zh".
            if (languageCode.Contains("-"))
            {
                char[] splitter = { '-' };
                string[] langSplitter = languageCode.Split(splitter);
                langCode = langSplitter[0];
            }
            //default is USA EN
            le.langId = 1;
            // The outer switch compares case-sensitively, so the primary subtag must be lower
            // case, as .NET culture names give it. Only the nested switches lowercase the full
            // name. With this start, "it-CH" ends as code "it" and id 8.
            le.langCode = langCode;

            switch (langCode)
            {
                case "ar":
                    le.langId = 26;
                    break;

                case "ca":
                    le.langId = 22;
                    break;

                case "cs":
                    le.langId = 19;
                    break;

                case "da":
                    le.langId = 4;
                    break;

                case "de":
                    le.langId = 9;
                    break;

                case "el":
                    le.langId = 27;
                    break;

                case "en":
                    // Compares the lowercased full name. "en-IE" becomes "en-ie" and maps to UK
                    // English, id 28. Every other English region, listed or not, reaches US
                    // English, id 1.
                    switch (languageCode.ToLower())
                    {
                        case "en-gb":
                        case "en-ie":
                            le.langId = 28;
                            le.langCode = "en-gb";// UK UK
                            break;

                        case "en": //Generic
                        case "en-us": //USA
                        case "en-au": //Austraila
                        case "en-nz": //New Zealand
                        case "en-ph": //Philippines
                        case "en-za": //South Africa
                        case "en-zw": //Zimbabwe
                        case "en-bz": //Belize
                        case "en-ca": //Canada
                        case "en-cb": //Carribean
                        case "en-jm": //Jamaica
                        case "en-tt": //Trinidad
                        default:
                            le.langId = 1;
                            le.langCode = "en-us";// us us
                            break;
                    }
                    break;

                case "es":
                    // South American regions group under "es-ar" (id 15), and Central American,
                    // Caribbean and Mexican ones under "es-mx" (id 16). Spain and any unlisted
                    // region fall to plain "es" (id 2). For example, "es-CL" gives id 15 with code
                    // "es-ar".
                    switch (languageCode.ToLower())
                    {
                        case "es-ar":
                        case "es-bo":
                        case "es-cl":
                        case "es-co":
                        case "es-ec":
                        case "es-pe":
                        case "es-py":
                        case "es-ve":
                        case "es-uy":
                            le.langId = 15;
                            le.langCode = "es-ar";
                            break;

                        case "es-cr":
                        case "es-do":
                        case "es-sv":
                        case "es-gt":
                        case "es-hn":
                        case "es-mx":
                        case "es-ni":
                        case "es-pa":
                        case "es-pr":
                            le.langId = 16;
                            le.langCode = "es-mx";
                            break;

                        case "es":
                        case "es-es":
                        default:
                            le.langId = 2;
                            le.langCode = "es";
                            break;

                    }
                    break;

                case "fi":
                    le.langId = 11;
                    break;

                case "fr":
                    // Only Canada has its own French entry, id 32. "fr-BE" and every other region
                    // map to id 3, code "fr".
                    switch (languageCode.ToLower())
                    {

                        case "fr-ca":
                            //Canadian
                            le.langId = 32;
                            le.langCode = "fr-ca";
                            break;

                        case "fr":
                        case "fr-fr":
                        case "fr-be":
                        case "fr-lu":
                        case "fr-ch":
                        case "fr-mc":
                        default:
                            le.langId = 3;
                            le.langCode = "fr";
                            break;
                    }
                    break;

                case "he":
                    le.langId = 33;
                    break;

                case "hi":
                    le.langId = 24;
                    break;

                case "hu":
                    le.langId = 20;
                    break;

                case "id":
                    le.langId = 36;
                    break;

                case "it":
                    le.langId = 8;
                    break;

                case "ja":
                    le.langId = 29;
                    break;

                case "ko":
                    le.langId = 30;
                    break;

                case "nl":
                    le.langId = 6;
                    break;

                case "no":
                    le.langId = 7;
                    break;

                case "pl":
                    le.langId = 21;
                    break;


                case "pt":
                    // Only Brazil is split out, as id 23. "pt-PT" and any unlisted region map to
                    // European Portuguese, id 5, code "pt".
                    switch (languageCode.ToLower())
                    {
                        case "pt-br":
                            le.langId = 23;
                            le.langCode = "pt-br";
                            break;

                        case "pt":
                        case "pt-pt":
                        default:
                            le.langId = 5;
                            le.langCode = "pt";
                            break;
                    }
                    break;

                case "ro":
                    le.langId = 18;
                    break;

                case "ru":
                    le.langId = 25;
                    break;

                case "sl":
                    le.langId = 34;
                    break;

                case "sk":
                    le.langId = 17;
                    break;

                case "sv":
                    le.langId = 10;
                    break;

                case "tr":
                    le.langId = 31;
                    break;

                case "uk":
                    le.langId = 35;
                    break;

                case "zh":
                    // Hong Kong names map to "zh-hk" and Taiwan names to "zh-tw". Any other name,
                    // including one with a script subtag such as "zh-hant-tw", reaches "zh-cn", id
                    // 13.
                    switch (languageCode.ToLower())
                    { 
                        case "zh-mi":
                        case "zh-hk":
                            le.langId = 12;
                            le.langCode = "zh-hk";
                            break;

                        case "zh-cht":
                        case "zh-tw":
                            le.langId = 14;
                            le.langCode = "zh-tw";
                            break;

                        case "zh":
                        case "zh-chs":
                        case "zh-sg":
                        case "zh-cn":
                            le.langId = 13;
                            le.langCode = "zh-cn";
                            break;

                        default:
                            le.langId = 13;
                            le.langCode = "zh-cn";
                            break;
                    }

                    break;

                // Any primary subtag not listed becomes US English. This includes the empty name
                // of the invariant culture, which contains no hyphen and matches no case.
                default:
                    le.langId = 1;
                    le.langCode = "en-us";
                    break;
            }

            return le;
        }
    }
}
