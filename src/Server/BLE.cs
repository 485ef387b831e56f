/*
 * Lets the server talk to robots over Bluetooth LE through the same CommunicationType interface
 * its serial ports use. The constructor subscribes to the BleAPI device and data events and starts
 * the device watcher. Each device add or remove rebuilds the list of device names and publishes it
 * as the available ports, and Connect finds the device id for a chosen name in that list. Received
 * chunks go both into the inherited cyclic Incomming_buffer, which signals an event per byte, and
 * into a private queue that the read methods serve. Write only sets static BleAPI fields and
 * returns, while open, close and the port name are fixed answers.
 */
using System;
using BLELib;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Management;
using System.Linq;
using Server.Events;

namespace Server
{
    public class BLE : CommunicationType
    {
        #region Constants
            /// <summary>
            /// Returned by Get_port_name in place of a serial port name, since the link is chosen
            /// by device name.
            /// </summary>
            public const string BLE_FIXED_COMPORT = "COM101";
            /// <summary>
            /// Becomes Robot_get_configuration_wait_time, well above the 120 that Usb uses.
            /// </summary>
            private const int ROBOT_GET_CONFIGURATION_BLE_WAIT_TIME = 650;
        #endregion

        #region Private fields
            /// <summary>
            /// Replaced from ble_api.GetDiscovered on each device add or remove, and searched by
            /// name in Connect to get the id.
            /// </summary>
            private List<BleAPI.DeviceInfo> device_info_list;

            private BleAPI ble_api;

            /// <summary>
            /// Set by Connect to the chosen device's id before the connection attempt, so it holds
            /// that id even when connecting fails.
            /// </summary>
            private string current_robot_connection;

            /// <summary>
            /// Bounded FIFO that Bytes_to_read, Read_byte, Read_all and Discard_in_buffer work on.
            /// </summary>
            private Queue<byte> buffer;
        #endregion

        #region Constructor
            public BLE(AutoResetEvent incoming_byte_auto_reset_event)
            {
                // Only a message is shown here; construction and the watcher start go ahead either
                // way.
                if (!IsBleEnabled())
                    Manager.Show_user_message("Bluetooth connection", "The PC Bluetooth device manager is off, Please turn ON.");

                Ports_name = new List<string>();

                Incomming_buffer = new byte[COM_INCOMING_BUFFER_BYTES_NUMBER_MAX];

                Receive_buffer_cyclic_index = 0;

                Robot_get_configuration_wait_time = ROBOT_GET_CONFIGURATION_BLE_WAIT_TIME;

                Incoming_byte_auto_reset_event = incoming_byte_auto_reset_event;

                current_robot_connection = string.Empty;

                device_info_list = new List<BleAPI.DeviceInfo>();

                Communication_port = this;

                buffer = new Queue<byte>();

                ble_api = new BleAPI();
                // Both events go to one handler, which rebuilds the whole list instead of applying
                // the single change.
                ble_api.DeviceAdded += Ble_api_DeviceListChanged;
                ble_api.DeviceRemoved += Ble_api_DeviceListChanged;
                ble_api.DataReceived += Incoming_Handler;

                ble_api.Start();
            }
        #endregion

        #region Public methods
            public static bool IsBleEnabled()
            {
                // Returns true when at least one Plug and Play entity uses the BthLEEnum service.
                SelectQuery query = new SelectQuery("SELECT DeviceId FROM Win32_PnPEntity WHERE service='BthLEEnum'");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                using (ManagementObjectCollection found = searcher.Get())
                    return (found.Count > 0);
            }

            /// <summary>
            /// Copies each received byte into the cyclic Incomming_buffer and signals the matching
            /// event once per byte, so waiters can count bytes. The queue also keeps them, the last
            /// COM_INCOMING_BUFFER_BYTES_NUMBER_MAX at most, for Bytes_to_read, Read_byte and Read_all.
            /// </summary>
            public void Incoming_Handler(object sender, byte[] data)
            {
                try
                {
                    // The whole chunk is queued before trimming, so if the maximum were 1000, 990
                    // queued bytes plus 20 new ones make 1010 and the 10 oldest are dropped.
                    data.ToList().ForEach(received_byte=> buffer.Enqueue(received_byte));
                    while (buffer.Count > COM_INCOMING_BUFFER_BYTES_NUMBER_MAX)
                        buffer.Dequeue();
                    foreach (byte received_byte in data)
                    {
                        Incomming_buffer[Receive_buffer_cyclic_index] = received_byte;
                        // The modulo wraps the index to 0 after the last slot, so new bytes
                        // overwrite the oldest.
                        Receive_buffer_cyclic_index = (Receive_buffer_cyclic_index + 1) % COM_INCOMING_BUFFER_BYTES_NUMBER_MAX;
                        // Software_programmer_mode picks which event fires, so a waiter on the
                        // other event gets no signal while that mode holds.
                        if(!Software_programmer_mode)   Incoming_byte_auto_reset_event.Set();
                        else                            Incoming_byte_software_programmer_auto_reset_event.Set();
                    }
                }
                catch (Exception e)
                {
                    // Errors are reported and swallowed so they never reach the library's event
                    // raising.
                    Manager.Catch_exception(e);
                }
            }

            /// <summary>
            /// Returns the names known at call time; devices found by this scan arrive later
            /// through Ble_api_DeviceListChanged.
            /// </summary>
            public List<String> Start_scan()
            {
                try
                {
                    ble_api.Start();
                }
                catch (Exception e)
                {
                    Manager.Catch_exception(e);
                }
                return Ports_name;
            }

            public override List<String> Get_available_port_names(List<string> ports = null)
            {
                if (Ports_name == null)
                    return new List<string>();

                // ToDictionary would throw on a repeated name, so this depends on
                // Ble_api_DeviceListChanged having made Ports_name distinct.
                Manager.Publish(new ServerSettingEvent() { All_ports = Ports_name.ToDictionary(x => x, x => GlobalVariables.ConnectionType.Ble) });
                return Ports_name;
            }

            public override bool Connect(string robot_name)
            {
                try
                {
                    bool connected = false;
                    // An existing connection returns true without checking that it belongs to
                    // robot_name.
                    if (ble_api.Connected)
                        return true;
                    if (robot_name == "" || device_info_list.Count == 0)
                        return false;
                    // The watcher is stopped before connecting unless it is only Created or
                    // already Stopped.
                    if (!(ble_api.Connection_status == Windows.Devices.Enumeration.DeviceWatcherStatus.Created
                        || ble_api.Connection_status == Windows.Devices.Enumeration.DeviceWatcherStatus.Stopped))
                        ble_api.Stop();

                    // First throws when no discovered device has this name, which the catch turns
                    // into false; with duplicate names the first listed device is used.
                    current_robot_connection = device_info_list.First(x => x.name == robot_name).id;
                    connected = ble_api.Connect(device_info_list.First(x => x.name == robot_name).id);
                    // The flag keeps communication from being started twice on reconnects.
                    if (connected && !ble_api.Start_communication)
                        ble_api.Start_Communication();

                    return connected;
                }
                catch(Exception e)
                {
                    Manager.Catch_exception(e);
                    return false;
                }
            }

            public void Disconnect()
            {
                if (ble_api.Connected)
                {
                    ble_api.Disconnect();
                    // Blocks the caller for 250 after disconnecting; nothing happens when not
                    // connected.
                    Thread.Sleep(250);
                }
            }

            public void Terminate()
            {
                // Goes through Write, so it returns as soon as the payload is set.
                byte[] bytes = Encoding.ASCII.GetBytes("$TERMINATE");
                Write(bytes, 0, bytes.Length);
            }

            public override bool Write(byte[] packet_to_send, int offset, int count)
            {
                try
                {
                    // payload and Paused are static, so a later Write replaces an earlier payload
                    // and all instances share them; the whole array is copied regardless of offset
                    // and count.
                    BleAPI.payload = packet_to_send.ToList();
                    BleAPI.Paused = false;
                    return true;
                }
                catch (Exception e)
                {
                    Manager.Catch_exception(e);
                    return false;
                }
            }

            private void Ble_api_DeviceListChanged(BleAPI.DeviceInfo device)
            {
                // Devices without a name are skipped, and Distinct merges devices that share a
                // name into one entry.
                Ports_name = new List<string>();
                device_info_list = ble_api.GetDiscovered();
                foreach (var device_info in device_info_list)
                {
                    if (device_info.name != null)
                        Ports_name.Add(device_info.name);
                }
                Ports_name = Ports_name.Distinct().ToList();
                if (Ports_name != null)
                    Manager.Publish(new ServerSettingEvent() { All_ports = Ports_name.ToDictionary(x => x, x => GlobalVariables.ConnectionType.Ble) });

            }

            public override byte[] Read_all()
            {
                // Copies the queue without removing anything; call Discard_in_buffer to empty it.
                return buffer.ToArray();
            }

            public override byte Read_byte()
            {
                // Queue.Dequeue throws on an empty queue, so check Bytes_to_read first.
                return buffer.Dequeue();
            }

            public override void Discard_in_buffer()
            {
                buffer.Clear();
            }

            public override int Bytes_to_read()
            {
                return buffer.Count();
            }

            public override bool Is_open()
            {
                // Reports true whatever the link state; connection is tracked by Connect and
                // Disconnect instead.
                return true;
            }

            public override bool Try_open()
            {
                return true;
            }

            public override string Get_port_name()
            {
                return BLE_FIXED_COMPORT;
            }

            public override bool Close([System.Runtime.CompilerServices.CallerMemberName] String caller_name = null)
            {
                return true;
            }
        #endregion

    }
}
