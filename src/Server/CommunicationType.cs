using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using static Server.GlobalVariables;

namespace Server
{
    /// <summary>
    /// Common face of every link to a device (serial port, USB, BLE, HTTP relay). Received bytes
    /// go into the cyclic Incomming_buffer; readers follow Receive_buffer_cyclic_index and wait on
    /// one of the two incoming-byte events, chosen by Software_programmer_mode.
    /// </summary>
    public abstract class CommunicationType
    {
        /// <summary>
        /// Size of the cyclic receive buffer, the same as TalsaTec's.
        /// </summary>
        public const int COM_INCOMING_BUFFER_BYTES_NUMBER_MAX = 1024;

        public byte[] Incomming_buffer;

        /// <summary>
        /// Next write position in Incomming_buffer.
        /// </summary>
        public int Receive_buffer_cyclic_index;

        /// <summary>
        /// Names of the ports (or devices) this link can use, as last found.
        /// </summary>
        public List<string> Ports_name;

        /// <summary>
        /// The object that carries the bytes (a SerialPort, the BLE link ...).
        /// </summary>
        public object Communication_port;

        /// <summary>
        /// Set once per received byte while Software_programmer_mode is off.
        /// </summary>
        public AutoResetEvent Incoming_byte_auto_reset_event;

        /// <summary>
        /// Set once per received byte while Software_programmer_mode is on; the programmer
        /// (TalsaTec) puts its own event here.
        /// </summary>
        public AutoResetEvent Incoming_byte_software_programmer_auto_reset_event = new AutoResetEvent(false);

        public int Robot_get_configuration_wait_time;

        /// <summary>
        /// True while a firmware programmer, not the robot API, reads the incoming bytes.
        /// </summary>
        public bool Software_programmer_mode;

        public abstract List<string> Get_available_port_names(List<string> ports = null);

        public abstract bool Write(byte[] packet_to_send, int offset, int count);

        public abstract byte[] Read_all();

        public abstract byte Read_byte();

        public abstract void Discard_in_buffer();

        public abstract int Bytes_to_read();

        public abstract bool Is_open();

        public abstract bool Try_open();

        public abstract string Get_port_name();

        public abstract bool Close([CallerMemberName] string caller_name = null);

        /// <summary>
        /// Connects to a device by name. Only links that pick their device by name (BLE) do so;
        /// the others report false.
        /// </summary>
        public virtual bool Connect(string name)
        {
            return false;
        }

        public virtual bool Open(int max_connection_retry = 5, bool send_user_message = false)
        {
            return Try_open();
        }

        public virtual void Add_new_locked_comport(string comport_name)
        {
        }

        public virtual void Update_port_name(string port_name)
        {
        }

        public virtual void Update_port_baudrate(int baudrate)
        {
        }

        public virtual bool Is_buffer_empty()
        {
            return Bytes_to_read() <= 0;
        }

        public virtual void Dtr_enable(bool status)
        {
        }

        /// <summary>
        /// Sets the port for a device and robot type; false when nothing changed.
        /// </summary>
        public virtual bool Update_port_parameters(string port_name, DeviceType device_type, RobotType robot_type)
        {
            return false;
        }

        public virtual bool Update_port_parameters(string port_name, int baud_rate)
        {
            return false;
        }

        /// <summary>
        /// Sets the remote robot, relay station and session of a relayed link; false when the
        /// link is not relayed.
        /// </summary>
        public virtual bool Update_port_parameters(string robot_serial, string station_name, int session_id, bool start_session)
        {
            return false;
        }

        /// <summary>
        /// 0 for links that have no baud rate.
        /// </summary>
        public virtual int Get_baudrate()
        {
            return 0;
        }

        public List<string> Get_ports_name()
        {
            return Ports_name;
        }

        public void Set_programmer_mode(bool programmer_mode)
        {
            Software_programmer_mode = programmer_mode;
        }
    }
}
