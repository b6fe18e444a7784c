/*
 * Static access to the stored application settings. Every setter saves at once, so an assignment
 * persists without a separate save call.
 */
using System.Globalization;

namespace ViSTATIONServerEdition
{
    class Preferences
    {
        /// <summary>
        /// Read-only and not stored: the two-letter code of the installed UI culture (for example,
        /// de for German), which MainWindow.SetLanguage uses.
        /// </summary>
        public static string LanguageCode
        {
            get
            {
                return CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
            }
        }

        public static bool PortAutomatic
        {
            get => Properties.Settings.Default.PortAutomatic;

            set
            {
                Properties.Settings.Default.PortAutomatic = value;
                Properties.Settings.Default.Save();
            }
        }

        public static string BuildingControlSystem
        {
            get => Properties.Settings.Default.BuildingControlSystem;

            set
            {
                Properties.Settings.Default.BuildingControlSystem = value;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Kept as text. SoftwareUpdate writes it in round-trip format and reads it back with
        /// DateTime.Parse.
        /// </summary>
        public static string SWUpdateLastCheck
        {
            get => Properties.Settings.Default.SWUpdateLastCheck;

            set
            {
                Properties.Settings.Default.SWUpdateLastCheck = value;
                Properties.Settings.Default.Save();
            }
        }
    }
}
