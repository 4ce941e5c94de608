/*
 * Typed access to the resources of Properties/Resources.resx, kept by hand (the build does not
 * generate this file). The resx embeds the files under src/Resources: Lang.ini (the language
 * sections LangIniParser reads), Strings.txt (TranslationManager's string table) and the menu
 * group icons as PNG bytes.
 */
namespace Rebecca.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The program's embedded resources, by name.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        /// The manager over the manifest resource "Rebecca.Properties.Resources.resources".
        /// </summary>
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Rebecca.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Culture used for the lookups; null means the current UI culture.
        /// </summary>
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        /// INI text of the language sections ([US], [JP] ...) with their LCIDs as "=0x409", CRLF lines.
        /// </summary>
        internal static string Lang
        {
            get { return ResourceManager.GetString("Lang", resourceCulture); }
        }

        /// <summary>
        /// The string table: "id=text" lines.
        /// </summary>
        internal static string Strings
        {
            get { return ResourceManager.GetString("Strings", resourceCulture); }
        }

        /// <summary>
        /// PNG bytes of the help group icon.
        /// </summary>
        internal static byte[] icon_help
        {
            get { return (byte[])ResourceManager.GetObject("icon_help", resourceCulture); }
        }

        /// <summary>
        /// PNG bytes of the settings group icon.
        /// </summary>
        internal static byte[] icon_settings
        {
            get { return (byte[])ResourceManager.GetObject("icon_settings", resourceCulture); }
        }

        /// <summary>
        /// PNG bytes of the precautions group icon.
        /// </summary>
        internal static byte[] icon_precautions
        {
            get { return (byte[])ResourceManager.GetObject("icon_precautions", resourceCulture); }
        }
    }
}
