/*
 * Drives a firmware update of an RK robot through TalsaTec over a ComPort opened on the port of a
 * SerialLink robot of its own. The constructor opens that link and hands it to TalsaTec.Instance.
 * Every DFU session follows one order: Start_dfu sends the enter frame, switches to programmer
 * mode and starts DFU; Download_to_flash_buffer then runs once per firmware file; Finish_dfu ends
 * the session. SerialLink.Control reads versions and per-message counts back from the robot.
 * Dispose leaves programmer mode before it closes the link and the robot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;
using static Server.GlobalVariables;
using ResultType = Server.TalsaTec.TalsaTecResultType;
using Target = Server.GlobalVariables.PackerFile.PackerTargetType;

namespace Server.Tests
{
    /// <summary>
    /// DFU to an RK robot: TalsaTec against an RK stand-in of its own, on a
    /// serial link the Manager does not use.
    /// </summary>
    [Collection("Manager")]
    public sealed class DfuTests : IDisposable
    {
        /// <summary>
        /// A fresh robot per test class instance; its Port_name is the port the link opens, not the
        /// Manager's port.
        /// </summary>
        private readonly SerialLink rk = new SerialLink("RK");
        private CommunicationType link;
        private readonly TalsaTec dfu;

        public DfuTests(ConnectedRobot robot)
        {
            // The event is created unsignalled and owned by this ComPort.
            link = new ComPort(new AutoResetEvent(false));
            link.Update_port_name(rk.Port_name);
            Assert.True(link.Open());
            // The link is already open when TalsaTec receives it by reference; Assert stops the
            // test first if Open fails.
            dfu = TalsaTec.Instance(ref link);
        }

        public void Dispose()
        {
            // Programmer mode is switched off before Close, so the next test starts from the
            // normal API mode.
            link.Set_programmer_mode(false);
            link.Close();
            rk.Dispose();
        }

        /// <summary>
        /// Sends the robot API message Enter_firmware_update (35) and starts DFU.
        /// </summary>
        private void Start_dfu()
        {
            link.Set_programmer_mode(false);
            // Seven bytes whose second byte gives the frame length; 35 is the message id named
            // above. The last byte stays 0 until the checksum is written.
            byte[] enter = { 0xAA, 7, 30, 35, 0, 0, 0 };
            // The checksum is taken over all 7 bytes while the last one is still 0, then stored
            // there.
            enter[6] = GlobalFunctions.Check_sum(enter, 7);
            link.Write(enter, 0, enter.Length);
            // The 300 ms pause lies between the frame in normal mode and the switch to programmer
            // mode.
            Thread.Sleep(300);
            link.Set_programmer_mode(true);
            Assert.True(dfu.Start_dfu());
        }

        [Fact]
        public void Downloads_uploads_and_the_robot_runs_the_new_versions()
        {
            string controller = PackerTests.Folder("dfu_controller.bin");
            string monitor = PackerTests.Folder("dfu_monitor.bin");
            File.WriteAllBytes(controller, PackerTests.Image(9000, 7));
            File.WriteAllBytes(monitor, PackerTests.Image(6000, 8));
            // Both images go into one package; Unpack_fw_info lists its entries, which the loop
            // downloads in order.
            byte[] package = PackerTests.Pack("dfu_test", (Target.Controller, controller), (Target.Monitor, monitor));
            List<Packer.Fw_file> files = Packer.Unpack_fw_info(package);

            Start_dfu();
            var results = new Dictionary<Target, ResultType>();
            foreach (Packer.Fw_file file in files)
                results[(Target)file.target] = dfu.Download_to_flash_buffer(file, package, false, true);
            dfu.Finish_dfu();

            // One line per target, each preceded by a newline, Controller before Monitor; the
            // spelling must match the library's text exactly.
            Assert.Equal(Environment.NewLine + "Controller : upgarde success" + Environment.NewLine + "Monitor : upgarde success", dfu.Prepare_user_result_info(results));
            // param.0 of the robot reads 10203 once the controller runs version 1.2.3, as the wait
            // message names it.
            ConnectedRobot.Wait_until(() => rk.Control("get param.0") == "10203", "the controller version 1.2.3");

            // The same images again: already current, unless forced.
            Start_dfu();
            // The same image is not forced (third argument false), so the download is skipped as
            // current and count.1013 stays at 2.
            Assert.Equal(ResultType.Version_is_current, dfu.Download_to_flash_buffer(files[0], package, false, true));
            Assert.Equal("2", rk.Control("get count.1013"));
            // Forced with true, the same image downloads again and count.1013 rises from 2 to 3.
            Assert.Equal(ResultType.Success, dfu.Download_to_flash_buffer(files[0], package, true, true));
            Assert.Equal("3", rk.Control("get count.1013"));
            dfu.Finish_dfu();
        }

        [Fact]
        public void A_target_the_robot_refuses_and_an_image_whose_crc_it_rejects_fail()
        {
            string controller = PackerTests.Folder("dfu_bad_crc.bin");
            File.WriteAllBytes(controller, PackerTests.Image(3000, 9));
            byte[] package = PackerTests.Pack("dfu_bad_crc", (Target.Controller, controller));
            Packer.Fw_file file = Packer.Unpack_fw_info(package)[0];
            // Flipping the lowest bit makes the stated CRC wrong, for example 0x...5 becomes
            // 0x...4, so the robot rejects the image.
            file.crc ^= 1;
            Packer.Fw_file gsm = Packer.Unpack_fw_info(package)[0];
            // A second entry from the same package is given the Gsm target, which the RK robot
            // refuses.
            gsm.target = (int)FwType.Gsm;

            Start_dfu();
            Assert.Equal(ResultType.Download_to_target_failed, dfu.Download_to_flash_buffer(gsm, package, false, true));
            Assert.Equal(ResultType.Download_to_target_failed, dfu.Download_to_flash_buffer(file, package, false, true));
            dfu.Finish_dfu();

            Assert.Equal(Environment.NewLine + "Controller : download to target failed",
                         dfu.Prepare_user_result_info(new Dictionary<Target, ResultType> { { Target.Controller, ResultType.Download_to_target_failed } }));
            // Neither failed download reached the robot: count.1013 is still 0 and the version in
            // param.0 is unchanged at 10403.
            Assert.Equal("0", rk.Control("get count.1013"));
            Assert.Equal("10403", rk.Control("get param.0"));
        }
    }
}
