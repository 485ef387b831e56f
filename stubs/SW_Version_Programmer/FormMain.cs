// Stands in for the RS/RC firmware programmer DLL's FormMain (SW_Version_Programmer): the members
// Manager.Burn_new_software_verion calls. The bodies are placeholders until the firmware work fills
// them (send the image to the device stand-in over the port and report what it answers).
using System;

namespace SW_Version_Programmer
{
    public class FormMain
    {
        /// <summary>
        /// 1 while programming runs, 2 on success, any other value on failure.
        /// </summary>
        public int m_result;

        /// <summary>
        /// Text for the user when programming failed; empty otherwise.
        /// </summary>
        public string user_info_str = "";

        /// <summary>
        /// args: verify flag, image path, port name, "True", "COMPort", baud rate, CPU memory size,
        /// "1".
        /// </summary>
        public FormMain(string[] args)
        {
            throw new NotImplementedException();
        }

        public void Start_programming()
        {
            throw new NotImplementedException();
        }

        public uint Get_received_pages_number()
        {
            throw new NotImplementedException();
        }

        public uint Get_total_pages_number()
        {
            throw new NotImplementedException();
        }
    }
}
