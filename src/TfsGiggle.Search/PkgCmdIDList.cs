namespace TfsGiggle.Search
{
    /// <summary>
    /// Helper class that exposes all command IDs used across VS Package.
    /// </summary>
    static class PkgCmdIDList
    {
        /// <summary>
        /// These values have to match the command IDs the package declares for its commands.
        /// </summary>
        public const uint cmdidTfsGiggleSearchCombo = 0x105;
        public const uint cmdidTfsGiggleSearchTool = 0x106;
    }
}
