/*
 * Wraps one serial port as a CommunicationType link that the server opens, closes, writes to and
 * reads from. Construction sets the port to 8 data bits, no parity, one stop bit and no handshake.
 * It then lists candidate ports from WMI device captions, probes each by opening and closing it,
 * and publishes the names that worked in a ServerSettingEvent. WMI arrival and removal watchers
 * later update that list from event threads. Incoming bytes are copied into a cyclic buffer by the
 * DataReceived handler, or by a polling thread under Mono, and each byte signals an
 * AutoResetEvent. Communication hands out one lazily created instance, guarded by double-checked
 * locking.
 */
using System.IO.Ports;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System;
using static Server.GlobalVariables;
using System.Runtime.CompilerServices;
using System.Management;

namespace Server
{
    public class Communication
    {
        /// <summary>
        /// Written once under lockObj; volatile so that the unlocked check in Instance reads the
        /// reference another thread published.
        /// </summary>
        private static volatile Communication instance;
        private static readonly object lockObj = new object();


        public static Communication Instance
        {
            get
            {
                // This first check skips the lock on every call after creation.
                if (instance == null)
                {
                    lock (lockObj)
                    {
                        // This second check stops two threads that both saw null from each
                        // creating an instance.
                        if (instance == null)
                        {
                            instance = new Communication();
                        }
                    }
                }

                return instance;
            }
        }
        
    }

    /// <summary>
    /// Serial link that adds port discovery and hot-plug tracking to the shared receive buffer and
    /// events it inherits from CommunicationType.
    /// </summary>
    public class ComPort : CommunicationType
    {
        #region Private Fields

        /// <summary>
        /// Tells RaisePortsChangedIfNecessary which watcher fired, so it knows whether to look at
        /// added or removed names.
        /// </summary>
        public enum EventType
        {
            Insertion, Removal,
        }

        public SerialPort Serial_port;
        /// <summary>
        /// Names that failed a probe open or were reported through Add_new_locked_comport. Static,
        /// so all ComPort instances share it, and each Available_ports call resets it to empty.
        /// </summary>
        private static List<string> Locked_comports;
        /// <summary>
        /// Port names parsed from WMI device captions. Static and rebuilt by each constructor.
        /// </summary>
        private static List<string> PC_comports;
        /// <summary>
        /// Snapshot of SerialPort.GetPortNames for this link, diffed against the live names on each
        /// device event.
        /// </summary>
        private List<string> All_ports;
        private const  int          ROBOT_GET_CONFIGURATION_WAIT_TIME = 120;

        private ManagementEventWatcher arrival;
        private ManagementEventWatcher removal;
        private static ManagementEventWatcher configuration_changed;
        private static ManagementEventWatcher docking;

        public static Mutex com_port_mutex;

        private const Parity  PARITY = Parity.None; 
        private const byte    DATA_BYTES = 8;
        private const StopBits STOP_BIT = StopBits.One; 
        private const Handshake HAND_SHAKE = Handshake.None;
        private const bool    DTR_ENABLE = false;
        private const int     WRITE_TIMEOUT = 5000;
        private const int     MAX_CONNECTION_RETRY = 5;
        /// <summary>
        /// Detected by whether the Mono.Runtime type exists; it decides whether Open starts
        /// Mono_reader.
        /// </summary>
        private static readonly bool Is_mono = Type.GetType("Mono.Runtime") != null;
        #endregion

        /// <summary>
        /// Order matters here: Available_ports creates Locked_comports, and the probe below writes
        /// to it when a port fails to open.
        /// </summary>
        public ComPort(AutoResetEvent incoming_byte_auto_reset_event)
        {
            Receive_buffer_cyclic_index = 0;
            Serial_port                 = new SerialPort();

            /* Configure communication parameters. */
            Serial_port.Parity =             PARITY;
            Serial_port.DataBits =           DATA_BYTES;
            Serial_port.StopBits =           STOP_BIT;
            Serial_port.Handshake =          HAND_SHAKE;
            Serial_port.DtrEnable =          DTR_ENABLE;
            Serial_port.WriteTimeout =       WRITE_TIMEOUT;
            Serial_port.WriteTimeout =       500;

            /* Get all system comm ports */
            Available_ports();
            Ports_name = new List<string>();
            // Only the WMI-found names are probed. The result replaces Ports_name and is
            // published.
            Get_available_port_names(PC_comports);

            /* Set communication parameters */
            Serial_port.WriteTimeout = WRITE_TIMEOUT;
            // A threshold of 1 raises DataReceived as soon as a single byte arrives. Mono implements
            // neither (the setter throws): there Open starts Mono_reader instead.
            if (!Is_mono)
                Serial_port.ReceivedBytesThreshold = 1;
            // Attached on every runtime; under Mono, Mono_reader calls this handler directly.
            Serial_port.DataReceived += new SerialDataReceivedEventHandler(Incoming_Handler);
            Incomming_buffer = new byte[COM_INCOMING_BUFFER_BYTES_NUMBER_MAX];

            /* Set communication handlers.  */
            Communication_port = Serial_port;
            // In normal mode Incoming_Handler sets this event once for each byte it stores.
            Incoming_byte_auto_reset_event = incoming_byte_auto_reset_event;

            Robot_get_configuration_wait_time = ROBOT_GET_CONFIGURATION_WAIT_TIME;

            // Each name is followed by ", ", so {COM3, COM4} logs as "COM3, COM4, ".
            string com_ports_str = "";
            foreach (string port in PC_comports)
                com_ports_str += port + ", ";

            Manager.Add_line_to_log_file("PC Comport", com_ports_str);

            com_ports_str = "";

            foreach (string port in Ports_name)
                com_ports_str += port + ", ";
            Manager.Add_line_to_log_file("Available Comport", com_ports_str);
        }

        /// <summary>
        /// Rebuilds the static port lists, fills PC_comports from WMI, and starts this instance's
        /// insertion and removal watchers.
        /// </summary>
        private void Available_ports()
        {

            PC_comports = new List<string>();
            Locked_comports = new List<string>();
            // Taken before the watchers start, so the first device event is diffed against the
            // names seen here.
            All_ports = SerialPort.GetPortNames().ToList();
            // Enumerates every Plug and Play device; only captions ending in a bracketed COM or
            // /dev/ name are kept.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPEntity"))
            using (ManagementObjectCollection found = searcher.Get())
            foreach (ManagementObject queryObj in found)
                using (queryObj)
                if (queryObj["Caption"] != null)
                {
                    // The caption ends with the port in brackets, e.g. "USB Serial Device (COM3)".
                    string comm_port = Caption_port_name(queryObj["Caption"].ToString());
                    if (comm_port != null)
                        PC_comports.Add(comm_port);

                }
            try
            {
                // arrival and removal are instance fields, so each new ComPort creates and starts
                // its own pair.
                if (arrival == null || removal == null)
                {
                    // In Win32_DeviceChangeEvent, EventType 1 is configuration changed, 2 device
                    // arrival, 3 device removal and 4 docking.
                    WqlEventQuery insertQuery = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2");
                    WqlEventQuery removeQuery = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3");
                    WqlEventQuery configurationChange = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 1");
                    WqlEventQuery dockQuery = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 4");
                    arrival = new ManagementEventWatcher(insertQuery);
                    removal = new ManagementEventWatcher(removeQuery);
                    configuration_changed = new ManagementEventWatcher(configurationChange);
                    docking = new ManagementEventWatcher(dockQuery);

                    arrival.EventArrived -= (object o, EventArrivedEventArgs args) => RaisePortsChangedIfNecessary(EventType.Insertion, args);
                    removal.EventArrived -= (object sender, EventArrivedEventArgs eventArgs) => RaisePortsChangedIfNecessary(EventType.Removal, eventArgs);

                    // These handlers run on WMI threads, at the same time as the rest of the
                    // server.
                    arrival.EventArrived += (object o, EventArrivedEventArgs args) => RaisePortsChangedIfNecessary(EventType.Insertion, args);
                    removal.EventArrived += (object sender, EventArrivedEventArgs eventArgs) => RaisePortsChangedIfNecessary(EventType.Removal, eventArgs);

                    arrival.Start();
                    removal.Start();
                }
             }
            catch (ManagementException e)
            {
                Manager.Catch_exception(e, "Available_ports");
            }

        }

        /// <summary>
        /// The port in a WMI caption's last brackets: "COM3" in "USB Serial Device (COM3)",
        /// "/dev/ttyUSB0" in "USB Serial Port (/dev/ttyUSB0)"; null when the caption names no port.
        /// </summary>
        protected static string Caption_port_name(string caption)
        {
            // Traced for "USB Serial Device (COM3)": start is 18 and end is 23, so Substring(19,
            // 4) gives "COM3".
            int start = caption.LastIndexOf('(');
            int end = caption.LastIndexOf(')');
            // start < 0 covers a caption with no '(' at all. end < start covers a missing ')' (end
            // is -1) or a ')' that only comes before the last '('.
            if (start < 0 || end < start)
                return null;
            string port = caption.Substring(start + 1, end - start - 1);
            // Other bracketed text, such as "(Standard)", gives null.
            return port.StartsWith("COM") || port.StartsWith("/dev/") ? port : null;
        }

        private void RaisePortsChangedIfNecessary(EventType eventType, EventArrivedEventArgs event_args)
        {
            try
            {

                // Both lists compare the current system port names with this link's All_ports
                // snapshot, taken in Available_ports and kept up to date below with each port
                // added or removed. They say which names have gone and which have appeared.
                List<string> removed = All_ports.Except(SerialPort.GetPortNames().ToList()).ToList();
                List<string> added = SerialPort.GetPortNames().ToList().Except(All_ports).ToList();

                bool          updated = false;

                if (Ports_name == null)
                    return;

                // Example: All_ports {COM1} and live names {COM1, COM5} give added {COM5}, so an
                // insertion adds COM5 to both lists.
                if (eventType==EventType.Insertion && added.Count != 0)
                {
                    updated = true;
                    // Only the first newly seen port is added for each event. Distinct keeps a
                    // name from being listed twice if it is reported again. The lists are
                    // replaced, not changed, since other threads read them.
                    Ports_name = Ports_name.Append(added[0]).Distinct().ToList();
                    All_ports = All_ports.Append(added[0]).ToList();
                }
                else
                    if (eventType == EventType.Removal && removed.Count != 0)
                    {
                        updated = true;

                        Ports_name = Ports_name.Where(x => x != removed[0]).ToList();
                        All_ports = All_ports.Where(x => x != removed[0]).ToList();
                    }

                // Re-probes the whole of Ports_name and publishes the result. A newly added port
                // that cannot be opened drops out here and goes into Locked_comports.
                if (updated)
                {
                    Get_available_port_names();
                }
            }
            catch (Exception e)
            {
                Manager.Catch_exception(e, "RaisePortsChangedIfNecessary");
            }
        }

        /// <summary>
        /// A name counts as available only if it opens and closes without throwing. The list is
        /// copied first so Ports_name can be replaced at the end. With ports null, Ports_name must
        /// not be null, or the List copy throws.
        /// </summary>
        public override List<string> Get_available_port_names(List<string> ports = null)
        {
            List<string> com_ports = new List<string>();
            SerialPort probe_port = new SerialPort();
            List<string> ports_to_check;
            if (ports != null)
                ports_to_check = new List<string>(ports);
            else
                ports_to_check = new List<string>(Ports_name);

            foreach (string portName in ports_to_check)
            {
                try
                {
                    probe_port.PortName = portName;
                    if (probe_port.IsOpen)
                        probe_port.Close();

                    probe_port.Open();
                    probe_port.Close();
                    // A port held by another process throws in Open and does not reach this line.
                    com_ports.Add(portName);
                }
                catch (Exception e)
                {
                    // Each failed name is recorded only once.
                    if (!Locked_comports.Contains(portName))
                        Locked_comports.Add(portName);

                    Manager.Catch_exception(e, "Get_available_port_names");
  
                }
            }

            // The port this link holds open would fail the probe above, so it is added back here
            // while it is open.
            if (Is_open())
                com_ports.Add(Serial_port.PortName);


            /* Remove duplicates. */
            Ports_name = com_ports.Distinct().ToList();
            // ToDictionary throws on duplicate keys, which the Distinct above rules out. Every
            // name is mapped to ConnectionType.Serial_port.
            Manager.Publish(new Server.Events.ServerSettingEvent(null, null, null, null) { All_ports = this.Ports_name.ToDictionary(x => x, x => ConnectionType.Serial_port) }, false);
            return com_ports;
        }

        public override string Get_port_name() { return Serial_port.PortName; }

        /// <summary>
        /// Always records the name as locked, but removes it and publishes a new list only if it
        /// was in Ports_name.
        /// </summary>
        public override void Add_new_locked_comport(string comport_name)
        {
            if (!Locked_comports.Contains(comport_name))
            {
                Locked_comports.Add(comport_name);

            }

            if (Ports_name.Contains(comport_name))
            {
                Ports_name.Remove(comport_name);
               Manager.Publish(new Server.Events.ServerSettingEvent(null, null, null, null) { All_ports = this.Ports_name.ToDictionary(x => x, x => ConnectionType.Serial_port) }, false);
            }
        }

        /// <summary>
        /// Runs on the SerialPort event thread, or on Mono_reader under Mono. Each byte goes to the
        /// cyclic index, which wraps at COM_INCOMING_BUFFER_BYTES_NUMBER_MAX. With a maximum of 4,
        /// index 3 moves to 0 and overwrites the oldest slot whether or not it was consumed.
        /// </summary>
        public virtual void Incoming_Handler(object sender, SerialDataReceivedEventArgs e)
        {

            try
            {
                SerialPort serial_port = sender as SerialPort;

                while (serial_port.IsOpen && serial_port.BytesToRead > 0)
                {
                    Incomming_buffer[Receive_buffer_cyclic_index] = (byte)(serial_port.ReadByte());
                    Receive_buffer_cyclic_index = (Receive_buffer_cyclic_index + 1) % COM_INCOMING_BUFFER_BYTES_NUMBER_MAX;
                    // Software_programmer_mode decides which waiter is woken. Setting an
                    // AutoResetEvent that is already set has no further effect, so one wake can
                    // cover many bytes.
                    if (!Software_programmer_mode)
                        Incoming_byte_auto_reset_event.Set();
                    else
                        Incoming_byte_software_programmer_auto_reset_event.Set();
                }

            }
            catch (Exception er)
            {
                Manager.Catch_exception(er, "Incoming_Handler");
            }
        }

        /// <summary>
        /// Mono never raises DataReceived: while the port stays open on the stream it was opened
        /// with, this thread hands the waiting bytes to Incoming_Handler.
        /// </summary>
        private void Mono_reader(object stream)
        {
            try
            {
                // A reopen creates a new BaseStream, so the thread from an earlier open exits and
                // at most one reader serves the current stream.
                while (Serial_port.IsOpen && Serial_port.BaseStream == stream)
                {
                    if (Serial_port.BytesToRead > 0)
                        Incoming_Handler(Serial_port, null);
                    else
                        Thread.Sleep(1);
                }
            }
            catch (Exception)
            {
                // The port was closed under the reader.
            }
        }

        public override bool Try_open()
        {
            if (Is_open()) return true;
            else
            {
                // "None" means no port is assigned; no open is attempted.
                if (Serial_port.PortName != "None")
                {
                    return Open(MAX_CONNECTION_RETRY, false);
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Retries only when Open throws. A name missing from GetPortNames returns false at once,
        /// without retrying. A retry count of zero returns false.
        /// </summary>
        public override bool Open(int max_connection_retry =  MAX_CONNECTION_RETRY, bool send_user_message = false)
        {
            if (Serial_port.IsOpen)
                return true;

            for (int i = 0; i < max_connection_retry; i++)
            {
                try
                {
                    if (!SerialPort.GetPortNames().Any(port => port == Serial_port.PortName))
                        return false;

                
                    Serial_port.Open();
                    if (Is_mono && Serial_port.IsOpen)
                        new Thread(Mono_reader) { IsBackground = true, Name = "ComPort reader" }.Start(Serial_port.BaseStream);
                    /* Return if port opens, otherwise retry.  */
                    return Serial_port.IsOpen;
                }
                catch (Exception e)
                {
                    Manager.Catch_exception(e, "Open");

                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the port is already closed or closes cleanly. Returns false if the
        /// port is open under the name "None" or if Close throws.
        /// </summary>
        public override bool Close([CallerMemberName] string caller_name = null)
        {
            if (!Serial_port.IsOpen)
                return true;
            else
                try
                {    
                    if (Serial_port.PortName != "None")
                    {
                        // Unread input is dropped before closing, so stale bytes cannot be read
                        // after the next open. A port whose device has gone (Mono: EIO) is closed
                        // all the same.
                        try
                        {
                            Serial_port.DiscardInBuffer();
                        }
                        catch (System.IO.IOException)
                        {
                        }
                        Serial_port.Close();
                        if (!Serial_port.IsOpen)
                            return true;
                    }
                }
                catch (Exception e)
                {
                    Manager.Catch_exception(e, "Close");
                }
            return false;
        }

        public override void Update_port_name(string port_name)
        {
            if (Serial_port.IsOpen)
            {
                // SerialPort refuses a new PortName while open, so the port is closed, renamed and
                // reopened; Open's result is not checked.
                Close("Update_port_name");
                Serial_port.PortName = port_name;
                Open(MAX_CONNECTION_RETRY);
            }
            else
            {
                Serial_port.PortName = port_name;
            }
        }

        public override void Update_port_baudrate(int baudrate)
        {
            if (Serial_port.IsOpen)
            {
                // Applies the same close, set and reopen sequence to the baud rate.
                Close("Update_port_baudrate");
                Serial_port.BaudRate = baudrate;
                Open(MAX_CONNECTION_RETRY);
            }
            else
            {
                Serial_port.BaudRate = baudrate;
            }
        }

        /// <summary>
        /// Swift uses 19200 baud. Generic_prober, Dexter, Dual_swift and every Tester use 57600.
        /// Any other robot or device type returns false and leaves the port unchanged.
        /// </summary>
        public override bool Update_port_parameters(string port_name, DeviceType device_type, RobotType robot_type)
        {
            switch (device_type)
            {
                case DeviceType.Robot_handler:
                    switch (robot_type)
                    {
                        case RobotType.Swift:
                            return Update_port_parameters(port_name, 19200);
                        case RobotType.Generic_prober:
                        case RobotType.Dexter:
                        case RobotType.Dual_swift:
                            return Update_port_parameters(port_name, 57600);
                    }
                    break;
                case DeviceType.Tester:                        
                    return Update_port_parameters(port_name, 57600);
            }
            return false;
        }

        /// <summary>
        /// Only assigns the values and never reopens. Returns true when either value changed.
        /// Returns false when nothing changed or an assignment throws, for example a name set on an
        /// open port. If the name is set and the baud rate then throws, the name stays changed.
        /// </summary>
        public override bool Update_port_parameters(string port_name, int baud_rate)
        {
            try
            {
                if (port_name != Serial_port.PortName || baud_rate != Serial_port.BaudRate)
                {
                    Serial_port.PortName = port_name;
                    Serial_port.BaudRate = baud_rate;
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false on a closed port, and also when Serial_port.Write throws, for example on a
        /// write timeout.
        /// </summary>
        public override bool Write(byte[] packet_to_send, int offset, int count)
        {
            try
            {
                if (Is_open())
                {
                    Serial_port.Write(packet_to_send, offset, count);
                    return true;
                }
                return false;

            }
            catch (Exception e)
            {
                Manager.Catch_exception(e, "Write");
                return false;
            }
        }

        public override bool Is_open()
        {
            if (Serial_port != null)
                return Serial_port.IsOpen;

            return false;
        }

        /// <summary>
        /// A closed port counts as empty.
        /// </summary>
        public override bool Is_buffer_empty()
        {
            if (Serial_port.IsOpen)
            {
                /* Check the buffer of the port if there is anything */
                return Serial_port.BytesToRead <= 0;
            }
            return true;
        }

        /// <summary>
        /// A timeout ends the loop but keeps the bytes already read, and finally restores the
        /// caller's ReadTimeout in every case. Example: with 10 bytes waiting and an 8-byte buffer,
        /// one pass reads 8 and the loop stops because the buffer is full.
        /// </summary>
        public override byte[] Read_all()
        {
            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch() ;
            byte[] buffer = new byte[COM_INCOMING_BUFFER_BYTES_NUMBER_MAX];
            int stop_threshold_ms = 2000;

            int bytes_read = 0;
            int bytes_count  = 0;

            stopwatch.Start ();
            // Draining stops after 2000 ms even if bytes keep arriving, or when the buffer is full.
            // Each pass appends whatever is waiting, as much as fits, at the current offset.
            // A Read whose bytes the receive handler took first waits no longer than that either.
            int read_timeout = Serial_port.ReadTimeout;
            Serial_port.ReadTimeout = stop_threshold_ms;
            try
            {
                while (Serial_port.BytesToRead > 0 && bytes_read < buffer.Length && stopwatch.ElapsedMilliseconds < stop_threshold_ms )
                {
                    bytes_count = Math.Min(Serial_port.BytesToRead, buffer.Length - bytes_read);
                    bytes_read += Serial_port.Read(buffer, bytes_read, bytes_count);
                }
            }
            catch (TimeoutException)
            {
            }
            finally
            {
                Serial_port.ReadTimeout = read_timeout;
            }

            stopwatch.Restart ();
            stopwatch.Stop ();
            // Only the bytes read.
            return buffer.Take(bytes_read).ToArray();

        }

        public override byte Read_byte()
        {
            // Blocks for up to ReadTimeout waiting for one byte.
            return byte.Parse(Serial_port.ReadByte().ToString());
        }

        public override void Discard_in_buffer()
        {
            // Does nothing when the port is closed.
            if (Serial_port.IsOpen)
            {
                Serial_port.DiscardInBuffer();
            }
        }

        public void Discard_out_buffer()
        {
            if (Serial_port.IsOpen)
            {
                Serial_port.DiscardOutBuffer();
            }
        }

        public int Baud_rate()
        {
            return Serial_port.BaudRate;
        }

        /// <summary>
        /// Unlike Is_buffer_empty, it reads BytesToRead without checking IsOpen, and SerialPort
        /// throws on a closed port.
        /// </summary>
        public override int Bytes_to_read()
        {
            return Serial_port.BytesToRead;
        }

        /// <summary>
        /// Blocks until the port's NewLine arrives or ReadTimeout expires.
        /// </summary>
        public string Read_line() { return Serial_port.ReadLine(); }

        public void Rts_enable(bool status) { Serial_port.RtsEnable = status; }

        public override void Dtr_enable(bool status) { Serial_port.DtrEnable = status; }

        public override int Get_baudrate()
        {
            return Serial_port.BaudRate;
        }
    }
}
