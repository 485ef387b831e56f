// Stands in for the RS/RC firmware programmer DLL's FormMain (SW_Version_Programmer): the members
// Manager.Burn_new_software_verion calls. It sends the image to the robot over the port
// (Bootloader_link) on a thread of its own and reports the robot's answer through m_result,
// user_info_str and the page counts.
using System;
using System.Threading;
using Programmer_stand_in;

namespace SW_Version_Programmer
{
    public class FormMain
    {
        /// <summary>
        /// 1 while programming runs, 2 on success, 3 on failure.
        /// </summary>
        public int m_result;

        /// <summary>
        /// Text for the user when programming failed; empty otherwise.
        /// </summary>
        public string user_info_str = "";

        private readonly string[] args;
        private uint received_pages;
        private uint total_pages;

        /// <summary>
        /// args: verify flag, image path, port name, "True", "COMPort", baud rate, CPU memory size,
        /// "1".
        /// </summary>
        public FormMain(string[] args)
        {
            this.args = args;
        }

        /// <summary>
        /// Starts programming and returns; m_result is 1 until it ends.
        /// </summary>
        public void Start_programming()
        {
            m_result = 1;
            user_info_str = "";
            new Thread(Program) { IsBackground = true }.Start();
        }

        private void Program()
        {
            try
            {
                Bootloader_link.Program(args, (received, total) => { received_pages = received; total_pages = total; });
                m_result = 2;
            }
            catch (Exception e)
            {
                user_info_str = e.Message;
                m_result = 3;
            }
        }

        /// <summary>
        /// Pages the robot has acknowledged.
        /// </summary>
        public uint Get_received_pages_number()
        {
            return received_pages;
        }

        public uint Get_total_pages_number()
        {
            return total_pages;
        }
    }
}
