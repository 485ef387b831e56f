/*
 * Tests the robot connection over BLE. The first test starts a robot process with a TCP relay in
 * front of it and points the BLE device list at that relay. It then moves the Manager from the
 * fixture's serial robot to the BLE robot, checks the serial number and the BLE commands that
 * arrive, and moves the Manager back in its finally block. The second test feeds bytes straight
 * into a BLE link's incoming handler and reads them back. BleRobot owns the process and the relay;
 * the relay takes one host connection and pumps each direction on its own thread, recording
 * host-to-robot bytes in a locked list that Miscellaneous_sent searches for frames.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// A robot reached over BLE: the BLE stand-in (stubs/BLELib) lists an RT robot stand-in by
    /// name in BLE_STANDIN_DEVICES and carries the frames over its loopback data port.
    /// </summary>
    [Collection("Manager")]
    public class BleTests
    {
        /// <summary>
        /// The name the BLE device list offers and Find_robot searches for; it is the key of the
        /// BLE_STANDIN_DEVICES entry below.
        /// </summary>
        private const string BLE_NAME = "RT_garden";

        /// <summary>
        /// The fixture's serial robot; this class uses it only in the finally block, to put the
        /// Manager back on its port.
        /// </summary>
        private readonly ConnectedRobot robot;

        public BleTests(ConnectedRobot robot)
        {
            this.robot = robot;
        }

        [Fact]
        public void Find_robot_by_ble_name_connects_and_ble_commands_reach_the_robot()
        {
            // The using block disposes the robot process after the finally block has already moved
            // the Manager back to the serial robot.
            using (BleRobot ble_robot = new BleRobot("RT"))
            {
                try
                {
                    // The entry has the form name=host:port and names the relay port, not the data
                    // port, so every byte the host sends passes through the recorded pump.
                    Environment.SetEnvironmentVariable("BLE_STANDIN_DEVICES", BLE_NAME + "=127.0.0.1:" + ble_robot.Relay_port);
                    // The serial robot is released before the BLE one is added, so Find_robot
                    // below works on the BLE device.
                    Manager.Release_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Serial_port);
                    Manager.Add_new_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Ble, GlobalVariables.RobotType.RT_robot);

                    // Wait_for runs the Find_robot call and returns once a change event reports an
                    // RT robot on a BLE connection.
                    ConnectedRobot.Wait_for<ConnectedRobotChangeEvent>(e => e.Robot_type == GlobalVariables.RobotType.RT_robot && e.Connection_type == GlobalVariables.ConnectionType.Ble,
                        () => Manager.Find_robot(true, BLE_NAME, GlobalVariables.ConnectionType.Ble));
                    // The serial number reached Robot_info, so the info exchange ran over the
                    // relay.
                    Assert.Equal("RT0000654", Manager.Robot_info.Robot_serial_number);

                    Manager.Enable_ble_debug(true);
                    // The frame reaches the relay on its own thread, so the check is polled; the
                    // parameter 1 matches the true passed to Enable_ble_debug.
                    ConnectedRobot.Wait_until(() => ble_robot.Miscellaneous_sent(RtAPI.MiscellaneousType.Enable_ble_debug, 1), "the BLE debug command");
                    // The robot names itself after its serial number.
                    Assert.True(Manager.Set_robot_eeprom_string(0, "RT0004321"));
                    // With EEPROM string 0 set to RT0004321, the name written back into EEPROM
                    // string 3 is RT_4321.
                    Manager.Robot_set_ble_name();
                    // Eeprom_string_get takes a test device descriptor; only its device type is
                    // needed here.
                    var robot_device = new GlobalVariables.TestDeviceType { Device_type = GlobalVariables.DeviceType.Robot };
                    ConnectedRobot.Wait_until(() => Manager.Eeprom_string_get(robot_device, 3) == "RT_4321", "the BLE name of the new serial number");
                }
                finally
                {
                    // Removing the variable empties the BLE device list for the tests that follow.
                    Environment.SetEnvironmentVariable("BLE_STANDIN_DEVICES", null);
                    // Reconnects the fixture's serial robot on its own port and waits for its
                    // change event, so the next test finds the Manager where the fixture left it.
                    Manager.Add_new_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Serial_port, GlobalVariables.RobotType.RS_robot, robot.Link.Port_name);
                    ConnectedRobot.Wait_for<ConnectedRobotChangeEvent>(e => e.Robot_type == GlobalVariables.RobotType.RX_robot,
                        () => Manager.Find_robot(true, robot.Link.Port_name));
                }
            }
        }

        [Fact]
        public void Bytes_received_over_ble_are_there_to_read()
        {
            // No device is behind this link; Incoming_Handler is called directly with a null
            // sender and queues the three bytes.
            BLE link = new BLE(new AutoResetEvent(false));
            link.Incoming_Handler(null, new byte[] { 1, 2, 3 });
            // Reads keep the order of arrival: Read_byte takes 1 from the front and Read_all
            // returns the remaining 2 and 3.
            Assert.Equal(3, link.Bytes_to_read());
            Assert.Equal(1, link.Read_byte());
            Assert.Equal(new byte[] { 2, 3 }, link.Read_all());
        }

        /// <summary>
        /// A robot stand-in on its own loopback data port, with no serial link in front of it.
        /// </summary>
        private sealed class BleRobot : IDisposable
        {
            private readonly Process device;
            /// <summary>
            /// Both ports are chosen before the process starts and are passed to it on its command
            /// line.
            /// </summary>
            private readonly int data_port = Free_port();
            private readonly int control_port = Free_port();
            /// <summary>
            /// Port 0 lets the OS choose a port; Relay_port reads the chosen one from LocalEndpoint
            /// after Start.
            /// </summary>
            private readonly TcpListener relay = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// Every byte the host sent to the robot, in order; Pump and Miscellaneous_sent both
            /// lock the list itself before touching it.
            /// </summary>
            private readonly List<byte> sent = new List<byte>();

            /// <summary>
            /// The address the BLE link connects to: a relay to the data port that keeps the bytes
            /// sent to the robot.
            /// </summary>
            public int Relay_port => ((IPEndPoint)relay.LocalEndpoint).Port;

            public BleRobot(string robot_type)
            {
                // The listener starts before the relay thread and before the port is handed out,
                // so an early connect waits in the backlog until AcceptTcpClient.
                relay.Start();
                // A background thread, so a relay still blocked in AcceptTcpClient does not keep
                // the test process alive.
                new Thread(Relay) { IsBackground = true }.Start();

                string devices_py = Path.Combine(SerialLink.Repo_root(), "stubs", "Devices", "devices.py");
                ProcessStartInfo start = new ProcessStartInfo("python3", "\"" + devices_py + "\" robot --type " + robot_type + " --port " + data_port + " --control " + control_port)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                };
                // LD_PRELOAD is taken out of the child's environment, so whatever the test host
                // preloads is not loaded into python3.
                start.EnvironmentVariables.Remove("LD_PRELOAD");
                device = Process.Start(start);
                // Blocks on the script's first output line and fails unless it starts with
                // "ready", so the robot is up before the BLE link connects.
                Assert.StartsWith("ready", device.StandardOutput.ReadLine());
            }

            /// <summary>
            /// True when a Miscellaneous frame of that sub-type (and those first parameters) was
            /// sent to the robot.
            /// </summary>
            public bool Miscellaneous_sent(object sub_type, params byte[] parameters)
            {
                // The pattern: message type, the value 22, two zero bytes that the comparison
                // skips (k 2 and 3), the sub-type, then the parameters.
                byte[] pattern = new byte[] { GlobalVariables.API_MSG_TYPE_UART, 22, 0, 0, Convert.ToByte(sub_type) }.Concat(parameters).ToArray();
                lock (sent)
                {
                    // A frame is matched at i: sent[i] must be the preamble, sent[i + 1] is not
                    // compared, and pattern byte k is compared with sent[i + 2 + k]. With one
                    // parameter the pattern has 6 bytes, so a match needs 8 bytes from i, which
                    // the loop bound keeps inside the list.
                    for (int i = 0; i + 2 + pattern.Length <= sent.Count; i++)
                    {
                        if (sent[i] == GlobalVariables.API_MSG_PREAMBLE && pattern.Select((b, k) => k == 2 || k == 3 || sent[i + 2 + k] == b).All(x => x))
                            return true;
                    }
                }
                return false;
            }

            private void Relay()
            {
                try
                {
                    // Only one host connection is ever accepted; relay.Stop in Dispose makes a
                    // pending accept throw, and the catch below ends the thread quietly.
                    using (TcpClient host = relay.AcceptTcpClient())
                    using (TcpClient device = new TcpClient())
                    {
                        // The robot side is opened only after the host connects, so there is one
                        // robot connection per host connection.
                        device.Connect(IPAddress.Loopback, data_port);
                        NetworkStream to_host = host.GetStream();
                        NetworkStream to_device = device.GetStream();
                        // Robot-to-host runs on a new thread without recording, host-to-robot on
                        // this one into sent; when this pump ends, the using block closes both
                        // clients and the other pump's read fails into its catch.
                        new Thread(() => Pump(to_device, to_host, null)) { IsBackground = true }.Start();
                        Pump(to_host, to_device, sent);
                    }
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
                {
                }
            }

            /// <summary>
            /// Copies from one stream to the other until either closes, keeping the bytes in kept.
            /// </summary>
            private static void Pump(Stream from, Stream to, List<byte> kept)
            {
                byte[] buffer = new byte[1024];
                int count;
                try
                {
                    // Read returns 0 once the sending side closes, which ends the loop.
                    while ((count = from.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (kept != null)
                        {
                            // Bytes are recorded before they are forwarded, so a request is
                            // already in sent by the time the robot can answer it.
                            lock (kept)
                                kept.AddRange(buffer.Take(count));
                        }
                        to.Write(buffer, 0, count);
                    }
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                }
            }

            public void Dispose()
            {
                // Stopping the relay first ends a pending accept; the process is killed only if it
                // is still running, and it is waited for before being disposed.
                relay.Stop();
                if (!device.HasExited)
                    device.Kill();
                device.WaitForExit();
                device.Dispose();
            }

            private static int Free_port()
            {
                // Binding to port 0 makes the OS pick a free loopback port; the listener is
                // stopped at once so the robot process can bind that port.
                TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                return port;
            }
        }
    }
}
