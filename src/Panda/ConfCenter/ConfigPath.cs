namespace Panda.ConfCenter
{
    /// <summary>
    /// File-system roots, set by ConfigHelper.Init from the "ConfCenter" settings.
    /// </summary>
    public static class ConfigPath
    {
        /// <summary>
        /// Root folder of the application's files (templates, uploads, reports).
        /// </summary>
        public static string Root { get; set; }

        /// <summary>
        /// Folder of temporary export files.
        /// </summary>
        public static string CityTempSolutionPath { get; set; }
    }
}
