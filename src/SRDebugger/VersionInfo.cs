namespace SRDebugger
{
    /// <summary>
    /// Defines the version.
    /// </summary>
    public static class VersionInfo
    {
        /// <summary>
        /// The version number.
        /// </summary>
        public const string Version = "1.4.7";
    }
}
