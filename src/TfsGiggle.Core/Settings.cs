/*
 * Reads its appSettings values once, when the class is first used, so a changed value takes effect
 * only after a restart.
 */
using System.Configuration;
using System.Text.RegularExpressions;

namespace TfsGiggle.Core
{
    /// <summary>
    /// The engine's settings, read from its appSettings; a missing one falls back to the value the engine ships with.
    /// </summary>
    internal static class Settings
    {
        /// <summary>
        /// The default accepts 1 to 512 characters, none of them '&lt;' or '&gt;'.
        /// </summary>
        internal static readonly Regex RegexForValidatingUserQuery = new Regex(Read("RegexForValidatingUserQuery", @"^[^<>]{1,512}$"));

        /// <summary>
        /// Matched against an extension with its dot, in any case: ".CS" matches, "cs" does not.
        /// </summary>
        internal static readonly Regex RegexForKnownFileExtensions = new Regex(Read("RegexForKnownFileExtensions", @"^\.(cs|vb|fs|c|cpp|h|hpp|java|js|ts|sql|ps1|xml|xaml|config|aspx|cshtml|html|css|txt|md)$"), RegexOptions.IgnoreCase);

        /// <summary>
        /// A non-numeric value makes int.Parse fail in the static initializer, and the class can't
        /// be used after that.
        /// </summary>
        internal static readonly int MaxNumberOfDocumentsToReturn = int.Parse(Read("MaxNumberOfDocumentsToReturn", "100"));

        internal static readonly int MaxJobAgeInDays = int.Parse(Read("MaxJobAgeInDays", "30"));

        internal static readonly int MaxJobRetries = int.Parse(Read("MaxJobRetries", "10"));

        internal static readonly int MaxNumberOfTasksToProcessChangeset = int.Parse(Read("MaxNumberOfTasksToProcessChangeset", "4"));

        private static string Read(string name, string defaultValue)
        {
            return ConfigurationManager.AppSettings[name] ?? defaultValue;
        }
    }
}
