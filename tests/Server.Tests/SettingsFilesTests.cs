/*
 * Tests the Manager's settings files against the fixture's RX robot. The constructor waits for the
 * robot, records the original value of one parameter and loads the robot's EEPROM parameters.
 * Dispose writes that value back and deletes every file a test registered. Write_settings_file
 * creates CSV user settings named by serial and time stamp, and Load runs Load_robot_settings and
 * returns the result event's success flag. Further tests dump the EEPROM, corrupt and delete the
 * user.config, and round-trip the server settings and the dealer logo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The robot settings files (EEPROM dump, user settings saved and loaded back), the server
    /// settings and the dealer logo, with the fixture's RX robot.
    /// </summary>
    [Collection("Manager")]
    public class SettingsFilesTests : IDisposable
    {
        /// <summary>
        /// API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP, a named parameter and so a user setting.
        /// </summary>
        private const int PARAM_ID = 2;

        private readonly ConnectedRobot robot;
        private readonly string param_before;
        /// <summary>
        /// Paths registered by tests for Dispose to delete; File.Delete does nothing for a file
        /// that doesn't exist.
        /// </summary>
        private readonly List<string> files_to_delete = new List<string>();

        public SettingsFilesTests(ConnectedRobot robot)
        {
            this.robot = robot;
            ConnectedRobot.Wait_until(() => Manager.Robot_info.Is_connected, "the robot");
            param_before = robot.Link.Control("get param." + PARAM_ID);
            // The robot's current parameters, as the settings download reads them.
            ConnectedRobot.Wait_until(() => Manager.Get_robot_eeprom_parameters(true) && Manager.Get_robot_eeprom_parameters(false), "the robot's parameters");
        }

        public void Dispose()
        {
            // xUnit disposes each test's instance, so this runs after every test and resets the
            // parameter even after a failed assertion.
            robot.Link.Control("set param." + PARAM_ID + " " + param_before);
            foreach (string file in files_to_delete)
                File.Delete(file);
        }

        private static string Folder(string name)
        {
            return Path.Combine(Manager.Application_local_folder_path.Replace('\\', '/'), name);
        }

        /// <summary>
        /// Writes a user settings file of the connected robot, "index,name,value" rows.
        /// </summary>
        private string Write_settings_file(string time_stamp, params string[] rows)
        {
            // The file name is the serial, " - ", the time stamp and .csv.
            string path = Path.Combine(Folder("User Settings"), Manager.Robot_info.Robot_serial_number + " - " + time_stamp + ".csv");
            File.WriteAllLines(path, rows);
            files_to_delete.Add(path);
            return path;
        }

        private static bool Load(string path = null)
        {
            // Any LoadSettingsResultEvent counts; a null path leaves the choice of file to the
            // Manager.
            return ConnectedRobot.Wait_for<LoadSettingsResultEvent>(e => true, () => Manager.Load_robot_settings(path)).Success;
        }

        [Fact]
        public void Saved_robot_settings_are_listed_and_load_back_into_the_robot()
        {
            Dictionary<string, string> before = Manager.Get_robot_settings_List();
            Assert.True(Manager.Save_user_setting());
            Assert.True(Manager.Save_robot_setting());

            // Single throws unless exactly one key is new after the two saves.
            KeyValuePair<string, string> saved = Manager.Get_robot_settings_List().Single(x => !before.ContainsKey(x.Key));
            files_to_delete.Add(saved.Value.Replace('\\', '/'));
            // With false, the keys are expected to carry the serial and " - " before the time
            // stamp.
            Assert.Contains(Manager.Robot_info.Robot_serial_number + " - " + saved.Key, Manager.Get_robot_settings_List(false).Keys);

            // The parameter is changed to 77, so loading the saved file must put the original
            // value back.
            robot.Link.Control("set param." + PARAM_ID + " 77");
            Assert.True(Load(saved.Value));
            Assert.Equal(param_before, robot.Link.Control("get param." + PARAM_ID));
        }

        [Fact]
        public void Without_a_path_the_newest_settings_file_is_loaded()
        {
            // The files are written out of order: 42 is expected, which shows that the latest time
            // stamp was chosen and not the last file written (43).
            Write_settings_file("2099.12.31_23.59.59", PARAM_ID + ",P,42");
            Write_settings_file("2000.01.01_00.00.00", PARAM_ID + ",P,41");
            Write_settings_file("2050.06.15_12.00.00", PARAM_ID + ",P,43");

            Assert.True(Load());
            Assert.Equal("42", robot.Link.Control("get param." + PARAM_ID));
        }

        [Fact]
        public void A_parameter_the_robot_refuses_fails_the_load()
        {
            // Row 999 names a parameter the robot refuses; the load must fail, and the valid row
            // for PARAM_ID must not be applied either.
            string path = Write_settings_file("2001.01.01_00.00.00", "999,NO_SUCH_PARAM,1", PARAM_ID + ",P,44");

            Assert.False(Load(path));
            Assert.Equal(param_before, robot.Link.Control("get param." + PARAM_ID));
        }

        [Fact]
        public void Eeprom_dump_holds_id_name_default_and_value_of_each_parameter()
        {
            Assert.True(Manager.Set_robot_eeprom_param(PARAM_ID, 55, true));
            // The start is set a second early so that a dump written in the same second still
            // passes the time filter.
            DateTime start = DateTime.Now.AddSeconds(-1);

            Assert.True(Manager.Save_robot_eeprom_to_file());

            // Takes the dump written since start that sorts last by name, since the names end in
            // the time stamp.
            FileInfo dump = new DirectoryInfo(Folder("Temp")).GetFiles(Manager.Robot_info.Robot_serial_number + " - *.csv")
                .Where(f => f.LastWriteTime >= start).OrderBy(f => f.Name).Last();
            files_to_delete.Add(dump.FullName);
            string[] rows = File.ReadAllLines(dump.FullName);
            // One row per EepromParameterId name.
            Assert.Equal(Enum.GetNames(typeof(RxAPI.EepromParameterId)).Length, rows.Length);
            // Each row is the id, the enum name, the robot's default and the value, here the 55
            // set above.
            Assert.Contains(PARAM_ID + "," + (RxAPI.EepromParameterId)PARAM_ID + "," + robot.Link.Control("get default." + PARAM_ID) + ",55", rows);
        }

        [Fact]
        public void A_corrupt_user_config_is_deleted()
        {
            // Saving unchanged settings makes the provider write user.config, which is then found
            // as the most recently written one under local application data.
            Manager.Set_server_settings(Manager.Get_server_settings());
            // The settings provider's file, just saved.
            string path = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData))
                .GetFiles("user.config", SearchOption.AllDirectories).OrderBy(f => f.LastWriteTimeUtc).Last().FullName;
            Assert.Contains("update_version_baud_rate", File.ReadAllText(path));
            // Malformed XML takes the place of the file before delete_user_config runs.
            File.WriteAllText(path, "<configuration><broken");
            Manager.delete_user_config();
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void Server_settings_and_the_dealer_logo_survive_a_settings_round_trip()
        {
            string logo = Path.Combine(Path.GetTempPath(), "dealer logo " + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(logo, new byte[] { 0x89, 0x50, 0x4E, 0x47 });
            string copied = Path.Combine(Folder("Company Settings"), Path.GetFileName(logo));
            files_to_delete.Add(logo);
            files_to_delete.Add(copied);
            GlobalVariables.ServerSettingsInfo settings = Manager.Get_server_settings();
            string baud_rate = settings.update_version_baud_rate;
            try
            {
                // The logo is copied into Company Settings under its own file name, while the
                // original path is what gets reported back.
                Manager.Set_dealer_info(GlobalVariables.DealerDetails.logo_path, logo);
                Assert.Equal(File.ReadAllBytes(logo), File.ReadAllBytes(copied));
                Assert.Equal(logo, Manager.Get_dealer_info().Logo_image_path);

                settings.update_version_baud_rate = "115200";
                Manager.Set_server_settings(settings);
                Assert.Equal("115200", Manager.Get_server_settings().update_version_baud_rate);
                Assert.Equal(logo, Manager.Get_server_settings().Dealer_logo_image_path);
                Assert.False(Manager.Get_debug_mode());
            }
            finally
            {
                // The logo path is cleared and the baud rate restored, so the shared settings stay
                // as they were.
                Manager.Set_dealer_info(GlobalVariables.DealerDetails.logo_path, "");
                settings.update_version_baud_rate = baud_rate;
                Manager.Set_server_settings(settings);
            }
        }
    }
}
