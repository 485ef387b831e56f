/*
 * Holds folder-name constants for building local paths: relative folder names that each end in a
 * backslash, plus absolute base folders for a programmer tool and two other client projects.
 */
namespace Server
{
    public static partial class GlobalVariables
    {
        #region Paths

        /// <summary>
        /// Each relative name ends with a backslash, so it can go straight after a base folder that
        /// also ends in one, such as ROBOTOOLS_LOCAL_FOLDER, and be followed by a file name.
        /// </summary>
        public const string SETTINGS_FOLDER_NAME = @"Robot Settings\";
        public const string COMPANY_SETTING = @"Company Settings\";
        public const string SOFTWARE_VERSIONS_FOLDER_NAME = @"Software Versions\";
        public const string TESTS_IMAGES_FOLDER_NAME = @"Test Images\";
        public const string BUTTONS_ICON_FOLDER_NAME = @"Button Icons\";
        public const string BETA_FOLDER_NAME = @"Beta\";
        public const string DEBUG_FILES_FOLDER_NAME = @"Debug Files\";
        public const string TEMP_FOLDER_NAME = @"Temp\";
        public const string LOGS_FOLDER_NAME = @"Logs\";
        public const string LOCAL_DB_FOLDER_NAME = @"Local DB\";
        public const string USER_SETTINGS_FOLDER_NAME = @"User Settings\";
        public const string BLE_FOLDER_NAME = @"Robotools Ble\";
        public const string SOFTWARE_PROGRAMER_FOLDER = @"C:\RenbeLio\STM Software Programmer\";

        #endregion

        public const string BRISALIAS_LOCAL_FOLDER = @"C:\RenbeLio\Brisalias\Project\Files\";
        public const string RNDTOOLS_LOCAL_FOLDER = @"C:\RenbeLio\RndTools\Project\Files\";
    }
}
