// Stands in for the in-house BLE library's BleAPI (Windows BLE radio). Devices are device stand-ins
// listening on loopback TCP, listed in the environment variable BLE_STANDIN_DEVICES as
// "name=127.0.0.1:port;...": discovery reports each listed device (its id is the address),
// Connect opens a TCP connection to it, bytes that arrive raise DataReceived, and each packet a
// writer sets as the static payload is sent in turn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Windows.Devices.Enumeration;

namespace BLELib
{
    public class BleAPI
    {
        private const string BLE_STANDIN_DEVICES = "BLE_STANDIN_DEVICES";
        private const int RECEIVE_BUFFER_SIZE = 1024;
        private const int SEND_POLL_INTERVAL_MS = 1;

        private static readonly Queue<List<byte>> outgoing = new Queue<List<byte>>();
        private static List<byte> last_payload = new List<byte>();

        /// <summary>
        /// The packet to send: each list a writer sets is queued and sent in turn, so packets set
        /// in quick succession are not lost. One BLE link per process.
        /// </summary>
        public static List<byte> payload
        {
            get
            {
                lock (outgoing)
                    return last_payload;
            }
            set
            {
                lock (outgoing)
                {
                    last_payload = value;
                    if (value != null)
                        outgoing.Enqueue(value);
                }
            }
        }

        /// <summary>
        /// True while nothing is waiting to be sent; a writer clears it after setting payload.
        /// </summary>
        public static bool Paused = true;

        public class DeviceInfo
        {
            public string name;
            public string id;
        }

        private readonly object sync = new object();
        private readonly List<DeviceInfo> discovered = new List<DeviceInfo>();
        private TcpClient client;
        private NetworkStream stream;
        private volatile bool connected;

        public BleAPI()
        {
            Connection_status = DeviceWatcherStatus.Created;
        }

        public event Action<DeviceInfo> DeviceAdded;

        public event Action<DeviceInfo> DeviceRemoved;

        public event EventHandler<byte[]> DataReceived;

        /// <summary>
        /// State of discovery (Created, then Started/EnumerationCompleted, Stopped).
        /// </summary>
        public DeviceWatcherStatus Connection_status { get; private set; }

        public bool Connected => connected;

        /// <summary>
        /// True once Start_Communication has started the data exchange on the open connection.
        /// </summary>
        public bool Start_communication { get; private set; }

        /// <summary>
        /// Reads the device list again: devices no longer listed are reported through DeviceRemoved,
        /// new ones through DeviceAdded (GetDiscovered already holds the new list when they fire).
        /// </summary>
        public void Start()
        {
            Connection_status = DeviceWatcherStatus.Started;
            List<DeviceInfo> listed = Listed_devices();
            List<DeviceInfo> added;
            List<DeviceInfo> removed;
            lock (sync)
            {
                removed = discovered.Where(d => !listed.Any(l => l.name == d.name && l.id == d.id)).ToList();
                added = listed.Where(l => !discovered.Any(d => d.name == l.name && d.id == l.id)).ToList();
                discovered.RemoveAll(d => removed.Contains(d));
                discovered.AddRange(added);
            }
            foreach (DeviceInfo device in removed)
                DeviceRemoved?.Invoke(device);
            foreach (DeviceInfo device in added)
                DeviceAdded?.Invoke(device);
            Connection_status = DeviceWatcherStatus.EnumerationCompleted;
        }

        public void Stop()
        {
            Connection_status = DeviceWatcherStatus.Stopped;
        }

        public List<DeviceInfo> GetDiscovered()
        {
            lock (sync)
            {
                return new List<DeviceInfo>(discovered);
            }
        }

        /// <summary>
        /// Opens a TCP connection to the device's address ("host:port"); false when it cannot.
        /// </summary>
        public bool Connect(string id)
        {
            if (connected)
                return true;
            try
            {
                int colon = id.LastIndexOf(':');
                TcpClient new_client = new TcpClient();
                new_client.Connect(id.Substring(0, colon), int.Parse(id.Substring(colon + 1)));
                new_client.NoDelay = true;
                lock (sync)
                {
                    client = new_client;
                    stream = new_client.GetStream();
                    connected = true;
                }
                return true;
            }
            catch (Exception e) when (e is SocketException || e is FormatException || e is ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Starts a receiver (raises DataReceived with each chunk read) and a sender (sends the
        /// packets set as payload from now on) for the open connection.
        /// </summary>
        public void Start_Communication()
        {
            NetworkStream link = stream;
            if (!connected || Start_communication)
                return;
            Start_communication = true;
            lock (outgoing)
                outgoing.Clear();

            Thread receiver = new Thread(() => Receive(link)) { IsBackground = true, Name = "BleAPI receive" };
            Thread sender = new Thread(() => Send(link)) { IsBackground = true, Name = "BleAPI send" };
            receiver.Start();
            sender.Start();
        }

        public void Disconnect()
        {
            Close_connection();
        }

        private void Receive(NetworkStream link)
        {
            byte[] buffer = new byte[RECEIVE_BUFFER_SIZE];
            try
            {
                int count;
                while ((count = link.Read(buffer, 0, buffer.Length)) > 0)
                {
                    byte[] data = new byte[count];
                    Array.Copy(buffer, data, count);
                    DataReceived?.Invoke(this, data);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
            Close_connection(link);
        }

        /// <summary>
        /// Sends the queued packets in order, and sets Paused once the queue is empty.
        /// </summary>
        private void Send(NetworkStream link)
        {
            try
            {
                while (Start_communication && stream == link)
                {
                    List<byte> data = null;
                    lock (outgoing)
                    {
                        if (outgoing.Count > 0)
                            data = outgoing.Dequeue();
                        else
                            Paused = true;
                    }
                    if (data == null)
                    {
                        Thread.Sleep(SEND_POLL_INTERVAL_MS);
                        continue;
                    }
                    byte[] bytes = data.ToArray();
                    link.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                Close_connection(link);
            }
        }

        /// <summary>
        /// Closes the given connection (the current one when null) if it is still the open one.
        /// </summary>
        private void Close_connection(NetworkStream link = null)
        {
            lock (sync)
            {
                if (client == null || (link != null && link != stream))
                    return;
                connected = false;
                Start_communication = false;
                stream = null;
                client.Close();
                client = null;
            }
        }

        private static List<DeviceInfo> Listed_devices()
        {
            List<DeviceInfo> devices = new List<DeviceInfo>();
            string setting = Environment.GetEnvironmentVariable(BLE_STANDIN_DEVICES) ?? "";
            foreach (string entry in setting.Split(';'))
            {
                int equals = entry.LastIndexOf('=');
                if (equals <= 0)
                    continue;
                devices.Add(new DeviceInfo { name = entry.Substring(0, equals).Trim(), id = entry.Substring(equals + 1).Trim() });
            }
            return devices;
        }
    }
}
