/*
 * Works out which UI languages are installed and which one the application shows. UpdateLanguage
 * compares the language names saved in settings with a list built by scanning the executable's
 * folder, picks the display language, saves the new list and applies that language as the UI
 * culture. Inflate and Deflate convert between cultures and the name strings kept in settings.
 * LanguageOptions is null until UpdateLanguage has run.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Common
{
    public static class LanguagePackUtilities
    {
        private static List<CultureInfo> _LanguageOptions;
        public static IList<CultureInfo> LanguageOptions { get { return _LanguageOptions; } }

        public static void UpdateLanguage()
        {
            var savedCultures = Inflate(Settings.Default.Options_AvailableLanguages);
            var cultures = BuildAvailableLanguagesOnDisk();
            // An empty saved list (nothing stored, or no stored name parses) selects the first
            // language found on disk after the default, or the default when it is the only one.
            if (savedCultures.Count == 0)
            {
                if (cultures.Count > 1)
                    Settings.Default.User_Options_Display_Language = cultures[1];
                else
                    Settings.Default.User_Options_Display_Language = cultures[0];
            }
            else
            {
                // Otherwise the first disk language missing from the saved list wins, so a newly
                // installed pack takes over; e.g. saved default, fr-FR and disk default, fr-FR,
                // ja-JP selects ja-JP. If nothing is new, the current choice stays.
                foreach (var culture in cultures)
                {
                    if (!savedCultures.Contains(culture))
                    {
                        Settings.Default.User_Options_Display_Language = culture;
                        break;
                    }
                }
            }

            _LanguageOptions = cultures as List<CultureInfo>;
            // Saving the current disk list makes a language count as new only on the first run
            // after it appears.
            Settings.Default.Options_AvailableLanguages = Deflate(cultures);
            // The first sets the calling thread; the second sets threads started afterwards.
            Thread.CurrentThread.CurrentUICulture = Settings.Default.User_Options_Display_Language;
            CultureInfo.DefaultThreadCurrentUICulture = Settings.Default.User_Options_Display_Language;
        }

        private static StringCollection Deflate(IList<CultureInfo> cultures)
        {
            var cultureNames = new StringCollection();
            foreach (var culture in cultures)
                cultureNames.Add(culture.Name);
            return cultureNames;
        }

        /// <summary>
        /// Names that don't parse as cultures throw ArgumentException and are skipped, so the
        /// result can be shorter than the input; null gives an empty list.
        /// </summary>
        private static IList<CultureInfo> Inflate(StringCollection cultureNames)
        {
            var cultures = new List<CultureInfo>();
            if (cultureNames == null)
                return cultures;
            foreach (var name in cultureNames)
            {
                try
                {
                    var culture = new CultureInfo(name);
                    cultures.Add(culture);
                }
                catch (ArgumentException)
                {
                    // Ignore and keep building.
                }            
            }
            
            return cultures;
        }

        /// <summary>
        /// Returns the default display language, then each subfolder of the executable's folder
        /// whose name matches a culture ignoring case and which holds a help file or a
        /// Kaluza.*.resources.dll. If the folder can't be listed, only the default is returned.
        /// </summary>
        private static IList<CultureInfo> BuildAvailableLanguagesOnDisk()
        {
            var cultures = new List<CultureInfo> { Settings.Default.Default_Options_Display_Language };
            var exe = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            DirectoryInfo[] directories = null;

            try
            {
                directories = new FileInfo(exe.Location).Directory.GetDirectories();
            }
            catch (UnauthorizedAccessException)
            {
                return cultures;
            }
            catch (SecurityException)
            {
                return cultures;
            }

            var allCultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
            foreach (var subDir in directories)
            {
                var culture = allCultures.SingleOrDefault(c => c.Name.Equals(subDir.Name, StringComparison.OrdinalIgnoreCase));
                if (culture == null)
                {
                    // Not a language subdirectory.
                    continue;
                }

                foreach (var file in subDir.GetFiles())
                {
                    if (file.Name.Equals(Properties.Resources.Common_AnalysisHelpFile_Path, StringComparison.OrdinalIgnoreCase) ||
                        file.Name.Equals(Properties.Resources.Common_AcquisitionHelpFile_Path, StringComparison.OrdinalIgnoreCase) || 
                        file.Name.StartsWith("Kaluza.", StringComparison.OrdinalIgnoreCase) && file.Name.EndsWith(".resources.dll", StringComparison.OrdinalIgnoreCase))
                    {
                        // It's a language subdirectory with a resource dll.
                        // Note that we filter resource dlls by string matching here to alleviate the startup penalty of performing 
                        // time-consuming assembly load inspection via reflection.

                        cultures.Add(culture);
                        // Stops at the first matching file, so each folder adds its culture once.
                        break;
                    }
                }
            }
 
            return cultures;
       }
    }
}
