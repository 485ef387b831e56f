/*
 * Tests firmware burning through the Manager. Burn wraps Burn_new_software_verion: it pauses the
 * connection thread first, turns periodic communication back on afterwards, and collects the
 * progress and burning-response events published meanwhile. Each burn is checked against the
 * robot's reported ROM CRC, which Rom_crc computes locally over the same image. The RK test moves
 * the Manager to a second serial robot and back with Move_manager_to. The Robot_burnning tests
 * serve or withhold an image over HTTP and restore Robot_info.Software_update_version_path
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Server.Events;
using Xunit;
using static Server.GlobalVariables;
using Target = Server.GlobalVariables.PackerFile.PackerTargetType;

namespace Server.Tests
{
    /// <summary>
    /// Burning: Burn_new_software_verion for RS/RC and RX/RT robots through the
    /// programmer stand-ins (on the fixture's RX robot), for RK robots through DFU (on an RK robot
    /// the Manager is moved to), and Robot_burnning with its HTTP download.
    /// </summary>
    [Collection("Manager")]
    public class BurningTests
    {
        private readonly ConnectedRobot robot;
        /// <summary>
        /// The last entry of the Manager's baud rate list, used for every burn here.
        /// </summary>
        private static readonly string Baud_rate = Manager.Get_Baud_rate_List().Last();

        public BurningTests(ConnectedRobot robot)
        {
            this.robot = robot;
        }

        /// <summary>
        /// Burns and returns the result, the progress events and the burning response.
        /// </summary>
        private static Dictionary<int, int> Burn(RobotType type, string path, List<UpdateProgressBarEvent> progress, out BurningResponseEvent response)
        {
            // Only the first burning response is kept, since answer is set only while it is still
            // null.
            BurningResponseEvent answer = null;
            // The handler may run on other threads, so progress is locked; one list can collect
            // the events of several burns in a test.
            EventHandler<BaseEventArgs> handler = (sender, e) =>
            {
                if (e is UpdateProgressBarEvent bar)
                    lock (progress)
                        progress.Add(bar);
                if (e is BurningResponseEvent burning && answer == null)
                    answer = burning;
            };
            // The handler is subscribed before the burn and removed in finally, so a failing burn
            // does not leave it on the shared publisher.
            Publisher.Instance.Raise_custom_event += handler;
            try
            {
                Dictionary<int, int> result;
                Pause_connection_thread();
                try
                {
                    // Blocks on the task's Result. Key 0 holds the overall Result value; for RK
                    // robots the result of each target sits at key 1 + its target index.
                    result = Manager.Burn_new_software_verion(type, Baud_rate, path, null, true).Result;
                }
                finally
                {
                    // As Robot_burnning does after the burn.
                    Manager.Robot_enable_periodic_communication(true);
                }
                // The response may not have arrived when Result returns, so it is polled for.
                ConnectedRobot.Wait_until(() => answer != null, "the burning response");
                response = answer;
                return result;
            }
            finally
            {
                Publisher.Instance.Raise_custom_event -= handler;
            }
        }

        /// <summary>
        /// The client's part before burning: the connection thread, which would use the port the
        /// programmer takes, is paused and given time to end its pass.
        /// </summary>
        private static void Pause_connection_thread()
        {
            Manager.Robot_enable_periodic_communication(false);
            // Disabling only stops new passes; the 3000 ms sleep lets a pass already under way
            // finish.
            System.Threading.Thread.Sleep(3000);
        }

        /// <summary>
        /// The robot's program memory CRC as rom_memory_test gives it: CRC-32 as a signed int.
        /// </summary>
        private static string Rom_crc(byte[] program)
        {
            // Reflected CRC-32: start from all ones, XOR each byte into the low bits, shift eight
            // times folding in 0xEDB88320 whenever the dropped bit is 1, and invert at the end.
            uint crc = 0xFFFFFFFF;
            foreach (byte value in program)
            {
                crc ^= value;
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            // The inverted value is cast to int, so CRCs of 2^31 or more print negative; for the
            // ASCII bytes "123456789" the CRC-32 is 0xCBF43926, printed as -873187034.
            return ((int)~crc).ToString();
        }

        private static void Move_manager_to(string port, RobotType type)
        {
            // Releases the robot, adds it on the given port, and returns only after Find_robot
            // there publishes a change event of the expected type.
            Manager.Release_device(DeviceType.Robot, ConnectionType.Serial_port);
            Manager.Add_new_device(DeviceType.Robot, ConnectionType.Serial_port, type, port);
            ConnectedRobot.Wait_for<ConnectedRobotChangeEvent>(e => e.Robot_type == type, () => Manager.Find_robot(true, port));
        }

        [Fact]
        public void Rs_and_rx_robots_are_burnt_through_their_programmers()
        {
            // The two images differ in length, and each burn is checked against the CRC of its own
            // image.
            byte[] rs_image = PackerTests.Image(20000, 11);
            byte[] rx_image = PackerTests.Image(30001, 12);
            File.WriteAllBytes(PackerTests.Folder("burn_rs.bin"), rs_image);
            File.WriteAllBytes(PackerTests.Folder("burn_rx.bin"), rx_image);
            var progress = new List<UpdateProgressBarEvent>();

            Dictionary<int, int> result = Burn(RobotType.RS_robot, PackerTests.Folder("burn_rs.bin"), progress, out BurningResponseEvent response);
            Assert.True(response.Success, response.Message);
            Assert.Equal((int)Result.OK, result[0]);
            // The CRC is read from the fixture robot's control port; an RS burn is carried out on
            // that robot as well.
            Assert.Equal(Rom_crc(rs_image), robot.Link.Control("get rom_crc"));
            // At least one progress event of the burn state reached 100 percent.
            Assert.Contains(progress, e => e.Proces_state == ProcesState.burn && e.Percent == 100);

            result = Burn(RobotType.RX_robot, PackerTests.Folder("burn_rx.bin"), progress, out response);
            Assert.True(response.Success, response.Message);
            Assert.Equal((int)Result.OK, result[0]);
            Assert.Equal(Rom_crc(rx_image), robot.Link.Control("get rom_crc"));

            // An image larger than the robot's memory: the programmer's refusal reaches the user.
            File.WriteAllBytes(PackerTests.Folder("burn_big.bin"), new byte[600 * 1024]);
            // 600 KB of zeros burnt as an RC robot; the burn must fail with the "does not fit"
            // text in the response message.
            result = Burn(RobotType.RC_robot, PackerTests.Folder("burn_big.bin"), progress, out response);
            Assert.False(response.Success);
            Assert.Contains("does not fit", response.Message);
            Assert.Equal((int)Result.NOK, result[0]);
            // The CRC still matches the RX image, so the refused burn left program memory
            // untouched.
            Assert.Equal(Rom_crc(rx_image), robot.Link.Control("get rom_crc"));
        }

        [Fact]
        public void Rk_robots_are_burnt_from_rks_bin_and_hex_files()
        {
            // hex2bin is installed for the .hex burn further down.
            PackerTests.Install_hex2bin();
            File.WriteAllBytes(PackerTests.Folder("burn_rk_controller.bin"), PackerTests.Image(7000, 13));
            File.WriteAllBytes(PackerTests.Folder("burn_rk_ui.bin"), PackerTests.Image(5000, 14));
            // The two targets are packed into burn_rk.rks in the temp folder, which is then copied
            // next to the other test files.
            PackerTests.Pack("burn_rk", (Target.Controller, PackerTests.Folder("burn_rk_controller.bin")), (Target.UI_app, PackerTests.Folder("burn_rk_ui.bin")));
            File.Copy(Path.Combine(DirectoryHelper.TempPath, "burn_rk.rks"), PackerTests.Folder("burn_rk.rks"), true);
            PackerTests.Write_intel_hex(PackerTests.Folder("burn_rk_controller.hex"), PackerTests.Image(6000, 15), 0x08000000);
            var progress = new List<UpdateProgressBarEvent>();

            // A second serial robot of type RK; the Manager is moved onto it here and moved back
            // in finally.
            SerialLink rk = new SerialLink("RK");
            Move_manager_to(rk.Port_name, RobotType.RK_robot);
            try
            {
                Dictionary<int, int> result = Burn(RobotType.RK_robot, PackerTests.Folder("burn_rk.rks"), progress, out BurningResponseEvent response);
                Assert.True(response.Success, response.Message);
                Assert.Contains("Controller : upgarde success", response.Message);
                Assert.Contains("Ui app : upgarde success", response.Message);
                Assert.Equal((int)Result.OK, result[0]);
                Assert.Equal((int)TalsaTec.TalsaTecResultType.Success, result[1 + (int)Target.Controller]);
                // count.1013 goes up by one for each target burnt: 2 after the two-target package,
                // 4 after the .bin and .hex burns below.
                Assert.Equal("2", rk.Control("get count.1013"));
                Assert.Equal("10203", rk.Control("get param.0"));
                Assert.Contains(progress, e => e.Proces_state == ProcesState.burn && e.Text.Contains("Controller"));

                foreach (string file in new[] { "burn_rk_controller.bin", "burn_rk_controller.hex" })
                {
                    // param.0 is reset to 0 before each single-file burn and must read 3 after it,
                    // so each file's burn is seen on its own.
                    rk.Control("set param.0 0");
                    result = Burn(RobotType.RK_robot, PackerTests.Folder(file), progress, out response);
                    Assert.True(response.Success, file + ": " + response.Message);
                    Assert.Equal((int)Result.OK, result[0]);
                    Assert.Equal("3", rk.Control("get param.0"));
                }
                Assert.Equal("4", rk.Control("get count.1013"));
            }
            finally
            {
                // The RK port goes first, so the port change it brings is over before the
                // Manager is back on the RX robot.
                rk.Dispose();
                // Waits for the RX robot's change event, so later tests find the Manager back on
                // the fixture robot.
                Move_manager_to(robot.Link.Port_name, RobotType.RX_robot);
            }
        }

        [Fact]
        public void Robot_burnning_downloads_the_image_from_the_file_server_then_burns()
        {
            FileServers.Start();
            byte[] image = PackerTests.Image(12000, 16);
            string served = PackerTests.Folder("served");
            Directory.CreateDirectory(served);
            File.WriteAllBytes(Path.Combine(served, "rx_http.bin"), image);
            string local = Path.Combine(DirectoryHelper.ProgramDataPath, "Software Versions", "rx_http.bin");
            // The local copy is deleted, so the byte comparison below proves a fresh download.
            File.Delete(local);

            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            // A free port is found by binding port 0 and releasing it at once, then handed to
            // python's http.server.
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Process server = Process.Start(new ProcessStartInfo("python3", "-m http.server " + port + " --bind 127.0.0.1 --directory \"" + served + "\"") { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            // Saved so that finally can restore it for the tests that follow.
            string saved_path = Manager.Robot_info.Software_update_version_path;
            try
            {
                // The server process gives no ready signal, so the test polls with TCP connects
                // until one is accepted.
                ConnectedRobot.Wait_until(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } }, "the HTTP server");
                // The file name rx_http.bin is also the name the download is saved under in
                // Software Versions, as the check against local shows.
                Manager.Robot_info.Software_update_version_path = "http://fsmain.example:" + port + "/rx_http.bin";

                Pause_connection_thread();
                // The outer wait needs a download progress event with that text; inside it, the
                // inner wait runs Robot_burnning and requires a successful burning response within
                // 60000 ms.
                ConnectedRobot.Wait_for<UpdateProgressBarEvent>(e => e.Proces_state == ProcesState.file_download && e.Text == "Download burning file",
                    () => Assert.True(ConnectedRobot.Wait_for<BurningResponseEvent>(e => true, () => Manager.Robot_burnning(RobotType.RX_robot, Baud_rate), 60000).Success), 1);

                Assert.Equal(image, File.ReadAllBytes(local));
                Assert.Equal(Rom_crc(image), robot.Link.Control("get rom_crc"));
            }
            finally
            {
                Manager.Robot_info.Software_update_version_path = saved_path;
                // Periodic communication is turned back on here whatever the burn did.
                Manager.Robot_enable_periodic_communication(true);
                server.Kill();
            }
        }

        [Fact]
        public void Robot_burnning_leaves_the_robot_as_it_is_when_the_download_is_empty()
        {
            // The ROM CRC before the attempt; it must be the same afterwards.
            string rom_crc = robot.Link.Control("get rom_crc");
            File.Delete(Path.Combine(DirectoryHelper.ProgramDataPath, "Software Versions", "rx_missing.bin"));
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // The Manager's private static pause event, read by reflection; once it is set again,
            // Robot_burnning has turned polling back on.
            var polling = (System.Threading.ManualResetEvent)typeof(Manager).GetField("Robot_connection_thread_pause_event", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            string saved_path = Manager.Robot_info.Software_update_version_path;
            try
            {
                // Nothing listens there: the download leaves an empty file.
                Manager.Robot_info.Software_update_version_path = "http://127.0.0.1:" + port + "/rx_missing.bin";
                Pause_connection_thread();
                ConnectedRobot.Wait_for<UpdateProgressBarEvent>(e => e.Proces_state == ProcesState.file_download && e.Text.StartsWith("Can't find the file"),
                    () => Manager.Robot_burnning(RobotType.RX_robot, Baud_rate));
                // WaitOne(0) only reads the event's state and never blocks; the wait gives up
                // after 60000 ms.
                ConnectedRobot.Wait_until(() => polling.WaitOne(0), "Robot_burnning to turn polling back on", 60000);
                Assert.Equal(rom_crc, robot.Link.Control("get rom_crc"));
            }
            finally
            {
                Manager.Robot_info.Software_update_version_path = saved_path;
                Manager.Robot_enable_periodic_communication(true);
            }
        }
    }
}
