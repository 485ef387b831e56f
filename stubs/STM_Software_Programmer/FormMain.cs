// Stands in for the RX/RT firmware programmer DLL's FormMain (STM_Software_Programmer): the members
// Manager.Burn_new_software_verion calls. The bodies are placeholders until the firmware work fills
// them (send the image to the device stand-in over the port and report what it answers).
using System;

namespace STM_Software_Programmer
{
    public class FormMain
    {
        /// <summary>
        /// 2 on success, any other value on failure.
        /// </summary>
        public int m_result;

        /// <summary>
        /// The caller passes null; the programming arguments come with Start.
        /// </summary>
        public FormMain(string[] args)
        {
        }

        /// <summary>
        /// flag: the caller passes true. args: verify flag, image path, port name, "True",
        /// "COMPort", baud rate, CPU memory size, "1".
        /// </summary>
        public void Start(bool flag, string[] args)
        {
            throw new NotImplementedException();
        }

        public void Software_version_program_start()
        {
            throw new NotImplementedException();
        }
    }
}
