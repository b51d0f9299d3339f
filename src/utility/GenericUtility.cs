using System;
using System.Globalization;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace calravia.BravaZa.utility
{
    /// <summary>
    /// Applies a host's look to a step control. A host that embeds the wizard may hand one in
    /// through GenericUtility.ThemeParser; with none the controls keep their designer look.
    /// </summary>
    [ComVisible(false)]
    public interface IThemeParser
    {
        void ApplyTheme(Control control);
    }

    /// <summary>
    /// The wizard's string table (Properties/Resources.resx) in one language.
    /// </summary>
    [ComVisible(false)]
    public class StringTable
    {
        private readonly ResourceManager _resources = Properties.Resources.ResourceManager;
        private readonly CultureInfo _culture;

        public StringTable(string language)
        {
            try
            {
                _culture = CultureInfo.GetCultureInfo(language);
            }
            catch (CultureNotFoundException)
            {
                _culture = CultureInfo.InvariantCulture;
            }
        }

        public string GetString(string key)
        {
            return _resources.GetString(key, _culture);
        }

        /// <summary>The text of key with {0}, {1}... replaced by args.</summary>
        public string GetString(string key, params object[] args)
        {
            return string.Format(GetString(key), args);
        }
    }

    [ComVisible(false)]
    public static class GenericUtility
    {
        /// <summary>The string table in use; BravaZa sets it to null when a run ends.</summary>
        public static StringTable RM;

        public static IThemeParser ThemeParser;

        public static void InitApplication(string language)
        {
            RM = new StringTable(language);
        }
    }
}
