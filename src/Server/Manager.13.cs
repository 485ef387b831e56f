using System;
using System.Management;

namespace Server
{
    public static partial class Manager
    {
        /// <summary>
        /// A user who can log in to the client.
        /// </summary>
        public class UserTableType
        {
            /// <summary>
            /// Empty (or null) while no user is logged in.
            /// </summary>
            public string Login_name = string.Empty;
        }

        /// <summary>
        /// The logged-in user.
        /// </summary>
        public static UserTableType User_table = new UserTableType();

        /// <summary>
        /// Opens the connection to the main database.
        /// </summary>
        public static void Main_database_start_connection()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Takes the chosen data from the server database.
        /// </summary>
        public static void Get_data_from_server_database(API.Database.DataBaseSyncOption sync_option)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Loads the tips table.
        /// </summary>
        public static void Get_tips_table()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves whether the com0com driver (BLE pseudo ports) is installed.
        /// </summary>
        public static void Set_Com0com_driver_install_flag(bool installed)
        {
            Properties.Settings.Default.Com0com_driver_install = installed;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Saves whether the BLE dongle driver is installed.
        /// </summary>
        public static void Set_ble_dongle_driver_flag(bool installed)
        {
            Ble_dongle_driver_install = installed;
            Properties.Settings.Default.Ble_dongle_driver_install = installed;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Device change seen while the com0com driver installs.
        /// </summary>
        public static void Install_com0com_event(object sender, EventArrivedEventArgs e)
        {
            throw new NotImplementedException();
        }
    }
}
