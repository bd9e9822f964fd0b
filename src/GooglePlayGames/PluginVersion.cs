namespace GooglePlayGames
{
    /// <summary>
    /// Keeps track of the plugin version number.
    /// </summary>
    public class PluginVersion
    {
        /// <summary>
        /// The version key (for display purposes) for the C++ plugin.
        /// </summary>
        public const string VersionKeyCPP = "00911";

        /// <summary>
        /// The version key (for display purposes) for the Unity5+ plugin.
        /// </summary>
        public const string VersionKeyU5 = "00915";

        /// <summary>
        /// The plugin version constant.
        /// </summary>
        public const int VersionInt = 2325;

        /// <summary>
        /// The plugin version string.
        /// </summary>
        public const string VersionString = "0.9.15";

        /// <summary>
        /// The plugin version key (human readable display purposes).
        /// </summary>
        public const string VersionKey = VersionKeyU5;

        /// <summary>
        /// The minimum version of Google Play Services Core needed by this plugin.
        /// </summary>
        public const int MinGmsCoreVersionCode = 0;
    }
}
