using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace Server
{
    /// <summary>
    /// Link to a remote robot through the HTTP remote-access relay: the robot is named by its
    /// serial number and the relay station, and the relay keeps a session for it.
    /// </summary>
    public class HttpClientDevice : CommunicationType
    {
        private int http_server_type;
        private int session_id;
        private int pull_data_interval = PULL_DATA_INTERVAL_DEFAULT_MS;
        private string robot_serial;
        private string station_name;
        private bool start_session;
        private volatile bool is_open;
        private int read_index;
        private Thread pull_thread;
        private readonly object open_lock = new object();

        private const int PULL_DATA_INTERVAL_DEFAULT_MS = 20;
        private const int REQUEST_TIMEOUT_MS = 5000;
        private const int RETRY_DELAY_MS = 200;

        public HttpClientDevice(AutoResetEvent incoming_byte_auto_reset_event)
        {
            Ports_name = new List<string>();
            Incomming_buffer = new byte[COM_INCOMING_BUFFER_BYTES_NUMBER_MAX];
            Receive_buffer_cyclic_index = 0;
            Incoming_byte_auto_reset_event = incoming_byte_auto_reset_event;
            Communication_port = this;
        }

        public int Get_http_server_type()
        {
            return http_server_type;
        }

        /// <summary>
        /// The session the relay gave on the last open (or the one passed in before it).
        /// </summary>
        public int Get_Session_id()
        {
            return session_id;
        }

        /// <summary>
        /// -1 keeps the current value of a setting.
        /// </summary>
        public void Set_client_setting(int http_server_type, int robot_get_configuration_wait_time, int pull_data_interval)
        {
            if (http_server_type != -1)
                this.http_server_type = http_server_type;
            if (robot_get_configuration_wait_time != -1)
                Robot_get_configuration_wait_time = robot_get_configuration_wait_time;
            if (pull_data_interval != -1)
                this.pull_data_interval = pull_data_interval;
        }

        /// <summary>
        /// Names the remote robot, its station and the session to reuse; start_session lets the
        /// relay open a new session when that one is not open. Takes effect on the next Open.
        /// </summary>
        public override bool Update_port_parameters(string robot_serial, string station_name, int session_id, bool start_session)
        {
            this.robot_serial = robot_serial;
            this.station_name = station_name;
            this.session_id = session_id;
            this.start_session = start_session;
            return true;
        }

        /// <summary>
        /// Opens the relay session (up to max_connection_retry tries) and starts pulling the
        /// robot's bytes; with send_user_message a failure is shown to the user.
        /// </summary>
        public override bool Open(int max_connection_retry = 5, bool send_user_message = false)
        {
            lock (open_lock)
                return Open_session(max_connection_retry, send_user_message);
        }

        private bool Open_session(int max_connection_retry, bool send_user_message)
        {
            if (is_open)
                return true;
            string error = string.Empty;
            for (int i = 0; i < Math.Max(1, max_connection_retry); i++)
            {
                try
                {
                    string answer = Encoding.ASCII.GetString(Call("open", "&serial=" + Uri.EscapeDataString(robot_serial ?? string.Empty) +
                        "&station=" + Uri.EscapeDataString(station_name ?? string.Empty) + "&start=" + (start_session ? "1" : "0"), null));
                    session_id = int.Parse(answer.Substring(answer.IndexOf('=') + 1));
                    is_open = true;
                    pull_thread = new Thread(Pull_loop) { IsBackground = true, Name = "Remote access pull" };
                    pull_thread.Start();
                    return true;
                }
                catch (Exception e) when (e is WebException || e is FormatException)
                {
                    error = e.Message;
                    Thread.Sleep(RETRY_DELAY_MS);
                }
            }
            if (send_user_message)
                Manager.Show_user_message("Remote Access", "The relay did not open the robot " + robot_serial + " at " + station_name + ": " + error);
            return false;
        }

        public override List<string> Get_available_port_names(List<string> ports = null)
        {
            return string.IsNullOrEmpty(robot_serial) ? new List<string>() : new List<string> { robot_serial };
        }

        public override bool Write(byte[] packet_to_send, int offset, int count)
        {
            if (!is_open)
                return false;
            byte[] bytes = new byte[count];
            Array.Copy(packet_to_send, offset, bytes, 0, count);
            try
            {
                Call("send", string.Empty, bytes);
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        public override byte[] Read_all()
        {
            List<byte> bytes = new List<byte>();
            while (Bytes_to_read() > 0)
                bytes.Add(Read_byte());
            return bytes.ToArray();
        }

        public override byte Read_byte()
        {
            if (Bytes_to_read() == 0)
                throw new InvalidOperationException("No byte to read");
            byte value = Incomming_buffer[read_index];
            read_index = (read_index + 1) % COM_INCOMING_BUFFER_BYTES_NUMBER_MAX;
            return value;
        }

        public override void Discard_in_buffer()
        {
            read_index = Receive_buffer_cyclic_index;
        }

        public override int Bytes_to_read()
        {
            return (Receive_buffer_cyclic_index - read_index + COM_INCOMING_BUFFER_BYTES_NUMBER_MAX) % COM_INCOMING_BUFFER_BYTES_NUMBER_MAX;
        }

        public override bool Is_open()
        {
            return is_open;
        }

        public override bool Try_open()
        {
            return Open(1);
        }

        public override string Get_port_name()
        {
            return robot_serial;
        }

        /// <summary>
        /// Stops pulling and closes the relay session (the session id is kept for the next open).
        /// </summary>
        public override bool Close([CallerMemberName] string caller_name = null)
        {
            lock (open_lock)
            {
                if (!is_open)
                    return true;
                is_open = false;
                pull_thread?.Join(REQUEST_TIMEOUT_MS);
                try
                {
                    Call("close", string.Empty, null);
                }
                catch (WebException)
                {
                }
                return true;
            }
        }

        /// <summary>
        /// Every pull_data_interval ms asks the relay for the robot's new bytes and puts them in
        /// the receive buffer.
        /// </summary>
        private void Pull_loop()
        {
            while (is_open)
            {
                try
                {
                    byte[] bytes = Call("receive", string.Empty, null);
                    foreach (byte value in bytes)
                    {
                        Incomming_buffer[Receive_buffer_cyclic_index] = value;
                        Receive_buffer_cyclic_index = (Receive_buffer_cyclic_index + 1) % COM_INCOMING_BUFFER_BYTES_NUMBER_MAX;
                    }
                    if (bytes.Length > 0)
                        (Software_programmer_mode ? Incoming_byte_software_programmer_auto_reset_event : Incoming_byte_auto_reset_event)?.Set();
                }
                catch (WebException)
                {
                }
                Thread.Sleep(pull_data_interval);
            }
        }

        /// <summary>
        /// One relay request for the session: GET, or POST of body when not null; the answer's
        /// bytes.
        /// </summary>
        private byte[] Call(string command, string arguments, byte[] body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Properties.Settings.Default.Remote_access_relay_url + command + "?session=" + session_id + arguments);
            request.Timeout = REQUEST_TIMEOUT_MS;
            request.ServicePoint.Expect100Continue = false;
            if (body != null)
            {
                request.Method = "POST";
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
            }
            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (MemoryStream answer = new MemoryStream())
            {
                stream.CopyTo(answer);
                return answer.ToArray();
            }
        }
    }
}
