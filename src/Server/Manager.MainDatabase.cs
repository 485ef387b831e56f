using System;
using System.Data;
using System.IO.Ports;
using System.Linq;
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
        /// The tips table of SW_ROBOTOOLS, as Get_tips_table last read it.
        /// </summary>
        public static DataTable Tips_table;

        /// <summary>
        /// Opens the connection to the main database: probes the servers (Check_network_connection
        /// picks Database_api), creates the missing local SQL Express files when mirroring, and
        /// once connected checks for a new client version and queues the files the file server has
        /// newer.
        /// </summary>
        public static void Main_database_start_connection()
        {
            Check_network_connection();

            if (Remote_sql_server_connection && GlobalVariables.IsWorkingWithSQLExpress)
                CreateLocalDBFiles();

            if (Network_connection)
            {
                Check_for_new_version(Client_type);
                Check_for_new_files_to_download(Client_type);
            }
        }

        /// <summary>
        /// Takes the chosen data from the server database (remote, or local when working offline):
        /// the client type's tables through their loaders, then the dates of its table types and
        /// stored procedures, for the local mirror.
        /// </summary>
        public static void Get_data_from_server_database(API.Database.DataBaseSyncOption sync_option)
        {
            if (!Remote_sql_server_connection && !Work_offline)
                return;

            Sql_server_get_tables(Database_api);
            if (sync_option == API.Database.DataBaseSyncOption.all)
            {
                Sql_server_get_user_defined_tables(Database_api);
                Sql_server_get_stored_procedures(Database_api);
            }
        }

        /// <summary>
        /// Loads the tips table into Tips_table.
        /// </summary>
        public static void Get_tips_table()
        {
            Database_api.Database_initial_catalog = "SW_ROBOTOOLS";
            Tips_table = Database_api.Get_table("Tips");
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
        /// Device change seen while the com0com driver installs: once the BLE pseudo port is there,
        /// the driver counts as installed and the watcher stops.
        /// </summary>
        public static void Install_com0com_event(object sender, EventArrivedEventArgs e)
        {
            if (SerialPort.GetPortNames().Contains(BLE.BLE_FIXED_COMPORT))
            {
                Set_Com0com_driver_install_flag(true);
                ((ManagementEventWatcher)sender).Stop();
            }
        }
    }
}
