/*
 * Handles robots on USB serial ports with the ComPort base class. The constructor sets a shorter
 * configuration wait than BLE, allocates the incoming buffer, finds the ports and logs them.
 * Finding ports queries WMI for Plug and Play entities of one device class, keeps those whose
 * caption carries a fixed vendor text and a port name, removes duplicates and publishes them as
 * Usb ports.
 */
using System.Collections.Generic;
using System.Management;
using System.Linq;
using System.Threading;

namespace Server
{
    #region USB Class
    public class Usb : ComPort
    {
        private const int ROBOT_GET_CONFIGURATION_WAIT_TIME = 120;

        public Usb(AutoResetEvent incoming_byte_auto_reset_event) : base(incoming_byte_auto_reset_event)
        {
            Incoming_byte_auto_reset_event = incoming_byte_auto_reset_event;
            Robot_get_configuration_wait_time = ROBOT_GET_CONFIGURATION_WAIT_TIME;
            Incomming_buffer = new byte[COM_INCOMING_BUFFER_BYTES_NUMBER_MAX];
            // Called for its side effects of filling Ports_name and publishing the list; the
            // return value is ignored here.
            Get_available_port_names();
            string port_list = "";
            foreach (string port in Ports_name)
            {
                // Each name is followed by ", ", so the log line ends with a separator, or is
                // empty when no ports are found.
                port_list += port + ", ";
            }
            Manager.Add_line_to_log_file("Available USB Devices", port_list);
        }

        public override List<string> Get_available_port_names(List<string> ports = null)
        {
            List<string> usb_ports = new List<string>();
            string port_name;
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\cimv2", "SELECT * FROM Win32_PnPEntity WHERE ClassGuid=\"{4d36e978-e325-11ce-bfc1-08002be10318}\""))
            using (ManagementObjectCollection found = searcher.Get())
            foreach (ManagementObject queryObj in found)
            {
                // Takes the port from the caption's last brackets, so "Device (COM5)" becomes "COM5".
                port_name = Caption_port_name(queryObj["Caption"].ToString());
                if (queryObj["Caption"].ToString().Contains("STMicro") && port_name != null)
                    usb_ports.Add(port_name);
            }
            // Distinct keeps a port reported twice to one entry, which also keeps ToDictionary
            // below from throwing on a repeated key.
            Ports_name = usb_ports.Distinct().ToList();
            Manager.Publish(new Events.ServerSettingEvent() { All_ports = Ports_name.ToDictionary(x => x, x => GlobalVariables.ConnectionType.Usb) });

            return Ports_name;
        }
    }
    #endregion
}
