using System.Linq;
using Evrivik.Classes;

namespace K2config
{
    /// <summary>Compile time settings, build target configuration specific.</summary>
    static class BuildInfo
    {
#pragma warning disable 162
        /// <summary>Implemented only in BRIREREL builds.</summary>
        public static readonly bool ALLOW_LICENSING = false;

        /// <summary>Whether application will display dialog for requesting license acquiring from license server.</summary>
        public static readonly bool CAN_ACQUIRE_LICENSE = false;

        /// <summary>Whether application allow download updates.</summary>
        public static readonly bool ALLOW_UPDATES = true;

        /// <summary>
        /// Nullable so that a build can leave the default access right unset; this build presets
        /// the installer level.
        /// </summary>
        public static readonly AccessRight? DEFAULT_ACCESS_RIGHT = AccessRight.Installer;

        /// <summary>Default e-mail address sent to license server.
        /// Used in non-BRIREREL builds also when custom UID is entered.</summary>
        public const string DEFAULT_LICENSE_EMAIL = "license@vendor.example";

        /// <summary>
        /// Identifier of this build target, the same name that appears in the update path and
        /// version postfix.
        /// </summary>
        public const string SYSTEM_SETTING_ID = "BRIREREL";

        public const string UPDATES_URL = "http://updates.example/updates/BRIREREL/K2Config/";

        /// <summary>
        /// Lowest access right allowed to change the COA setting in this build.
        /// </summary>
        public const AccessRight COA_CHANGE_MIN_ACCESS_RIGHT = AccessRight.Installer;

        /// <summary>
        /// Appended to the displayed version text to mark the build target.
        /// </summary>
        public const string BUILD_VERSION_POSTFIX = " (BRIREREL)";
    }
}
