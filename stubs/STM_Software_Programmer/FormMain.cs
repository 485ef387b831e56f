// Stands in for the RX/RT firmware programmer DLL's FormMain (STM_Software_Programmer): the members
// Manager.Burn_new_software_verion calls. It sends the image to the robot over the port
// (Bootloader_link, compiled from stubs/SW_Version_Programmer) and reports the robot's answer
// through m_result.
using System;
using Programmer_stand_in;

namespace STM_Software_Programmer
{
    public class FormMain
    {
        /// <summary>
        /// 2 on success, 3 on failure.
        /// </summary>
        public int m_result;

        private string[] args;

        /// <summary>
        /// The caller passes null; the programming arguments come with Start.
        /// </summary>
        public FormMain(string[] args)
        {
            this.args = args;
        }

        /// <summary>
        /// flag: the caller passes true. args: verify flag, image path, port name, "True",
        /// "COMPort", baud rate, CPU memory size, "1". Keeps the arguments for the next
        /// Software_version_program_start.
        /// </summary>
        public void Start(bool flag, string[] args)
        {
            this.args = args;
            m_result = 0;
        }

        /// <summary>
        /// Programs the robot and returns when it is done.
        /// </summary>
        public void Software_version_program_start()
        {
            try
            {
                Bootloader_link.Program(args, (received, total) => { });
                m_result = 2;
            }
            catch (Exception)
            {
                m_result = 3;
            }
        }
    }
}
