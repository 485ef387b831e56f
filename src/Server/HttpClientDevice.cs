using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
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
        private int pull_data_interval;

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

        public override bool Update_port_parameters(string robot_serial, string station_name, int session_id, bool start_session)
        {
            throw new NotImplementedException();
        }

        public override bool Open(int max_connection_retry = 5, bool send_user_message = false)
        {
            throw new NotImplementedException();
        }

        public override List<string> Get_available_port_names(List<string> ports = null)
        {
            throw new NotImplementedException();
        }

        public override bool Write(byte[] packet_to_send, int offset, int count)
        {
            throw new NotImplementedException();
        }

        public override byte[] Read_all()
        {
            throw new NotImplementedException();
        }

        public override byte Read_byte()
        {
            throw new NotImplementedException();
        }

        public override void Discard_in_buffer()
        {
            throw new NotImplementedException();
        }

        public override int Bytes_to_read()
        {
            throw new NotImplementedException();
        }

        public override bool Is_open()
        {
            throw new NotImplementedException();
        }

        public override bool Try_open()
        {
            throw new NotImplementedException();
        }

        public override string Get_port_name()
        {
            throw new NotImplementedException();
        }

        public override bool Close([CallerMemberName] string caller_name = null)
        {
            throw new NotImplementedException();
        }
    }
}
