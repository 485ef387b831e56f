using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Server
{
    /// <summary>
    /// User manager class.
    /// The class manges all the content that doeasnt realted to device APIs.
    /// It unites all the device api classes under one API in order to exchange information between different devices.
    /// In addtion the class controlls the interface application.
    /// </summary>
    public static partial class Manager
    {
        #region Info Apis
        /// <summary>
        /// Get from API enum type {Faults, Warnings, Messages...} dictionary of value <->description.
        /// </summary>
        /// <param name="device_type">Device type of the API (robot, multimeter, docking station...)</param>
        /// <param name="robot_type">Corresponding robot type id all device is robot</param>
        /// <param name="enum_name">Name of the enum type (Faults, Warnings, Messages...)</param>
        /// <returns></returns>
        public static Dictionary<int, string> Get_enum_as_dictionary(GlobalVariables.DeviceType device_type, GlobalVariables.RobotType robot_type, string enum_name)
        {
            Dictionary<int,string> enum_dictionary = new Dictionary<int,string>();
            string api_name = Get_api_name_of_device(device_type, robot_type);
            if (api_name == string.Empty)
                return enum_dictionary;

            // Nested enums are found as "Namespace.Api+Enum". Type.GetType without an assembly
            // name only searches the calling assembly and mscorlib, and an unknown name returns an
            // empty dictionary.
            Type reflection_type = Type.GetType(api_name + "+" + enum_name);
            if (reflection_type == null)
                return enum_dictionary;

            foreach (object value in Enum.GetValues(reflection_type))
            {
                // GetHashCode on a boxed enum returns its underlying value for int-backed enums.
                // Two members that share a value make Add throw.
                enum_dictionary.Add(value.GetHashCode(), value.ToString());
            }
            return enum_dictionary;
        }

        /// <summary>
        /// Get by reflection max value of enum.
        /// </summary>
        /// <param name="type">Enum name of corresponding robot api </param>
        /// <returns></returns>
        public static int Get_max_value_of_enum(string type)
        {
            // There is no null check here. If the enum is not found, Enum.GetValues throws, and
            // Cast<int> requires an int-backed enum.
            Type reflection_type = Type.GetType(Robot_api.GetType().ToString() + "+" + type);
            return Enum.GetValues(reflection_type).Cast<int>().Max();
        }

        /// <summary>
        /// Get corresponding name of api by {device type, robot type (if robot)}.
        /// </summary>
        /// <param name="device_type">Device type (robot, multimeter, etc..)</param>
        /// <param name="robot_type">Himself (robot, robot, etc)</param>
        /// <returns></returns>
        public static string Get_api_name_of_device(GlobalVariables.DeviceType device_type, GlobalVariables.RobotType robot_type)
        {
            switch (device_type)
            {
                case GlobalVariables.DeviceType.Robot:
                    switch (robot_type)
                    {
                        case GlobalVariables.RobotType.RS_robot:
                            return "Server.RsAPI";
                        case GlobalVariables.RobotType.RC_robot:
                            return "Server.RcAPI";
                        case GlobalVariables.RobotType.RX_robot:
                            return "Server.RxAPI";
                        case GlobalVariables.RobotType.RK_robot:
                            return "Server.RkAPI";
                        case GlobalVariables.RobotType.RT_robot:
                            return "Server.RtAPI";
                        default:
                            return "";
                    }
                case GlobalVariables.DeviceType.Mulitimeter:
                    return "Server.MultimeterAPI";
                case GlobalVariables.DeviceType.Ate:
                    return "Server.AteAPI";
                case GlobalVariables.DeviceType.Docking_station:
                    return "Server.DockingStationAPI";
                case GlobalVariables.DeviceType.Gsm:
                    // An empty string means the device has no API type, and callers test for that
                    // value.
                    return "";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Initial Api messages dictionary - by device type, robot type and type of command message (get, set).
        /// The function initial the inforamtion in the messages using diractored opretor and loop on all the classes that needed this information. 
        /// </summary>
        /// <returns></returns>
        public static GlobalVariables.TwoKeyDictionary<GlobalVariables.DeviceType, GlobalVariables.RobotType, List<GlobalVariables.ApiMessageCommandType>> Get_api_messges()
        {
            // Every concrete DeviceTypeAPI subclass must have a constructor that takes
            // (ConnectionType, string). Each one is created with a serial connection and a null
            // port. Two APIs with the same device and robot type pair may collide in Add.
            var apis = typeof(DeviceTypeAPI).Assembly.GetTypes()
             .Where(t => t.IsSubclassOf(typeof(DeviceTypeAPI)) && !t.IsAbstract)
             .Select(t => (DeviceTypeAPI)Activator.CreateInstance(t, GlobalVariables.ConnectionType.Serial_port, null));
            
            // Api_messages is replaced on every call, not merged with earlier results.
            Api_messages = new GlobalVariables.TwoKeyDictionary<GlobalVariables.DeviceType, GlobalVariables.RobotType, List<GlobalVariables.ApiMessageCommandType>>();

            foreach (DeviceTypeAPI api in apis)
            {
                Api_messages.Add(api.Device_type, api.Robot_type, api.Build_api_messages());
            }
            
            return Api_messages;
        }

        /// <summary>
        /// Get the edge end reseon description, by id.
        /// </summary>
        /// <param name="id">Reason id</param>
        /// <returns></returns>
        public static string Get_Robot_edge_end_reasons(int id)
        {
            // Empty also before the reasons table is loaded.
            GlobalVariables.RobotEdgeEndReasonType edge_end_reason = GlobalVariables.Robot_edge_end_reasons?.Find(reason => reason.Id == id);
            return edge_end_reason != null ? edge_end_reason.Edge_end_reason : string.Empty;
        }
        #endregion

        #region Download & Burning Process

        /// <summary>
        /// Call http_api for download file from remote machine, using http protocol -for redmine path verson.
        /// </summary>
        /// <param name="remote_server_http_path">Rdmine http path</param>
        /// <param name="local_path"> Local path that the redmine version will be tranfer to</param>
        private static async Task File_download_http(string remote_server_http_path, string local_path)
        {
            await HttpAPI.File_download(remote_server_http_path, local_path, Properties.Logins.Default.Service_user_name, Properties.Logins.Default.Service_password, null);
        }

        /// <summary>
        /// Call http_api for get file size from remote machine, using http protocol.
        /// </summary>
        /// <param name="remote_server_http_path">Redmine http path</param>
        /// <returns></returns>
        private static async Task<int> File_size_http(string remote_server_http_path)
        {
            return await HttpAPI.File_size(remote_server_http_path);
        }

        /// <summary>
        /// Download from remote server (ftp / redmine) the software version path that was selected from SQL server, to the local software version folder in appdata.
        /// The function show download progress until it finished.
        /// </summary>
        private static void Download_software_verion()
        {
            string update_version_name = System.IO.Path.GetFileName(Robot_info.Software_update_version_path);
            software_version_local_full_path = Application_local_folder_path + "Software Versions\\" + update_version_name;
            int destination_file_size = 0;
            int source_file_size = 0;
            int tries = 0;
            
            // A version file that already exists locally is reused, with no size check.
            if (!System.IO.File.Exists(software_version_local_full_path))
            {
                API.FtpAPI ftp_api = new API.FtpAPI(Properties.Logins.Default.Software_client_user_name, Properties.Logins.Default.Software_client_password);
                source_file_size = ftp_api.File_size(Robot_info.Software_update_version_path);

                if (source_file_size == 0)
                    Publish(new Events.UpdateProgressBarEvent(GlobalVariables.ProcesState.file_download, 0, "Can't find the file in the server, Please check your FTP connection and the robot serial number"), false);
                else
                    Publish(new Events.UpdateProgressBarEvent(GlobalVariables.ProcesState.file_download, 0, "Download burning file"), false);
              
                // The download is tried at most 3 times until the local size equals the server
                // size. When the server size reads as 0, an empty local file ends the loop after
                // one try.
                do
                {
                    ftp_api.File_download(Robot_info.Software_update_version_path, software_version_local_full_path, true, source_file_size);
                    destination_file_size = (int)(new System.IO.FileInfo(software_version_local_full_path).Length);
                    tries++;
                }
                while ((destination_file_size != source_file_size) && (tries != 3));
            }
        }
        #endregion

        #region Connection

        /// <summary>
        /// Check remote sql server connection, using the input prameters.
        /// </summary>
        /// <param name="db_path">Path of database</param>
        /// <param name="user_name">Username login name</param>
        /// <param name="pass">Password login name</param>
        /// <param name="port">Port number for communication with the sql server</param>
        /// <returns></returns>
        private static bool Check_sql_connection(string db_path, string user_name, string pass , string port)
        {
            try
            {
                Server.API.SqlAPI api = new Server.API.SqlAPI(false)
                {
                    Database_path = db_path + port,
                    Database_username = user_name,
                    Database_password = pass,
                    Database_initial_catalog = "SW_ROBOTOOLS"
                };

                // The FTP timeout value is reused as the SQL connect timeout, at least 1 s (0
                // before the first network check would wait without end).
                bool connected = api.Connect(Math.Max(Check_ftp_connection_timeout, 1).ToString(), false);

                api.Disconnect();

                return connected;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Check the local sql server connection, using the input prameters.
        /// </summary>
        /// <param name="db_path">Path of database</param>
        /// <param name="user_name">Username login name</param>
        /// <param name="pass">Password login name</param>
        /// <returns></returns>
        private static bool Check_local_sql_connection(string db_path, string user_name, string pass)
        {
            try
            {
                DatabaseAPI api;
                if (!GlobalVariables.IsWorkingWithSQLExpress)
                {
                    api = new Server.API.AccessOleDbAPI()
                    {
                        Database_path = db_path,
                        Database_username = user_name,
                        Database_password = pass,
                        Database_initial_catalog = "SW_ROBOTOOLS"
                    };
                }
                else
                {
                    string local_rt_path = System.IO.Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, "SW_ROBOTOOLS.mdf");
                    api = new Server.API.SqlAPI(true)
                    {
                        Database_path = local_rt_path,
                        Database_initial_catalog = "(LocalDB)\\MTDSQLLocalDB" //Server name
                    };
                }
                
                // The local check uses a fixed connect timeout of "3".
                bool connected = api.Connect("3", false);
                
                api.Disconnect();

                return connected;
            }
            catch (Exception e)
            { 
                Catch_exception(e, "Check_local_sql_connection", 6209, string.Empty);
                return false;
            }
        }

        /// <summary>
        /// Check the ftp server connection, using the input prameters.
        /// </summary>
        /// <param name="ftp_path">Path of ftp remote location</param>
        /// <param name="user_name">Username login name</param>
        /// <param name="pass">Password login name</param>
        /// <returns></returns>
        private static bool Check_ftp_connection(string ftp_path, string user_name, string pass)
        {
            try
            {
                System.Net.FtpWebRequest request = (System.Net.FtpWebRequest)System.Net.WebRequest.Create(ftp_path);
                request.Method = System.Net.WebRequestMethods.Ftp.ListDirectory;
                request.Credentials = new System.Net.NetworkCredential(user_name, pass);
                request.UsePassive = true;
                request.UseBinary = true;
                // The timeout is the FTP timeout setting multiplied by
                // LONG_TIME_FOR_ROBOT_RESPONSE, in milliseconds.
                request.Timeout = Check_ftp_connection_timeout * LONG_TIME_FOR_ROBOT_RESPONSE;

                System.Net.FtpWebResponse response = (System.Net.FtpWebResponse)request.GetResponse();

                if (response != null)
                {
                    response.Close();
                    return true;
                }
                return false;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Check the redmine server connection, using the input prameters.
        /// </summary>
        /// <param name="http_path">Http database path</param>
        /// <param name="user_name">Username login name</param>
        /// <param name="pass">Password login name</param>
        /// <returns></returns>
        private static bool Check_http_connection(string http_path, string user_name, string pass)
        {
            try
            {
                System.Net.HttpWebRequest request = System.Net.WebRequest.Create(http_path) as System.Net.HttpWebRequest;
                request.Credentials = new System.Net.NetworkCredential(user_name, pass);
                // HEAD asks for the status only, without downloading the body.
                request.Method = "HEAD";
                using (System.Net.HttpWebResponse response = request.GetResponse() as System.Net.HttpWebResponse)
                {
                    response.Close(); ;
                    // StatusCode is still readable after Close, and only 200 counts as connected.
                    return response.StatusCode == System.Net.HttpStatusCode.OK;
                }
            }
            catch(System.Net.Sockets.SocketException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Function that status that the ftp server is ok for sure, and download from it the files that need (logs directory, id database backup),
        /// Using this function for creating admin pkg order archive in the remote server.  
        /// </summary>
        /// <param name="ftp_file_path">File path in the ftp server</param>
        /// <param name="destination_path">File path in the local machine</param>
        private static void Download_file_from_ftp(string ftp_file_path, string destination_path)
        {
            int tries = 0;
            int source_file_size = 0;
            int destination_file_size = 0;

            String destination_file_path = destination_path + "\\" + System.IO.Path.GetFileName(ftp_file_path);
            if (!System.IO.Directory.Exists(destination_path))
                System.IO.Directory.CreateDirectory(destination_path);
            API.FtpAPI ftp_api = new API.FtpAPI(Properties.Logins.Default.Service_user_name, Properties.Logins.Default.Service_password);
            source_file_size = ftp_api.File_size(ftp_file_path);

            do
            {
                ftp_api.File_download(ftp_file_path, destination_file_path, true, source_file_size);
                destination_file_size = (int)(new System.IO.FileInfo(destination_path + "\\" + System.IO.Path.GetFileName(ftp_file_path)).Length);
                tries++;
            }
            while ((destination_file_size != source_file_size) && (tries <= 3));
        }
        #endregion

        #region Burning

        /// <summary>
        /// return list of string of Baud rate - used for updaptre last configuarion updated.
        /// </summary>
        /// <returns></returns>
        public static List<string> Get_Baud_rate_List()
        {
            return new List<string> {"9600", "19200","38400","57600", "115200" };
        }

        /// <summary>
        /// The function prepare all lists of robot information, before start burning process - by calling all apis that pass robot information- 
        /// { Software type tables, Fault counter, Fault list, PCBA list}
        /// After all prepared, the function call burning process for each robot type {RS, RC, RR, STM}
        /// </summary>
        /// <param name="robot_type">Robot type</param>
        /// <param name="baud_rate">Baud rate use only in RS, RC robots.</param>
        /// <param name="path">Path that the selected in the UI.</param>
        /// <param name="com_port">In case of RC burning usb com that coverts robot burning port.</param>
        /// <param name="verify"> Use verify flag in burning process RS,RC </param>
        /// <returns></returns>
        public static async Task<Dictionary<int, int>> Burn_new_software_verion(GlobalVariables.RobotType robot_type, string baud_rate, string path, string com_port = null, bool verify = false)
        {
            Dictionary<int, int> programming_result = new Dictionary<int, int>();
            // Key 0 holds the overall status and starts as UNKNOWN. For RK robots, one extra entry
            // is added per firmware target, under target + 1.
            programming_result[0] = (int)RsAPI.RsErrCode.UNKNOWN;

            // The chosen baud rate is stored in the user settings before burning starts, so it is
            // kept even if the burn fails.
            Properties.Settings.Default.update_version_baud_rate = baud_rate;
            Properties.Settings.Default.Save();
            Properties.Settings.Default.Upgrade();
            
            try
            {
                int update_result = 0;

                string[] update_version_data = new string[8];

                if (com_port == null)
                    com_port = Robot_api.Communication_device.Get_port_name();
                Robot_api.Communication_device.Close("Burn_new_software_verion");
                System.Threading.Thread.Sleep(200);
                // The first Close result is ignored. After a 200 ms pause the port is closed again
                // every 50 ms until Close reports success, with no retry limit, so a port that
                // never closes blocks here indefinitely.
                while (!Robot_api.Communication_device.Close("Burn_new_software_verion"))
                {
                    System.Threading.Thread.Sleep(50);
                }

                path = path.Replace("\\\\", "\\");

                update_version_data[0] = verify.ToString();
                update_version_data[1] = path;
                update_version_data[2] = com_port;
                update_version_data[3] = true.ToString();
                update_version_data[4] = "COMPort";
                // Burn_new_software_verion and the positional argument array it fills. The slot
                // order is fixed: verify flag, path, COM port, a literal true, the port kind
                // "COMPort", baud rate, the CPU memory size as an int, and a literal 1. Both
                // programmer forms receive this same array, so moving a slot changes what each
                // programmer reads.
                update_version_data[5] = baud_rate;
                update_version_data[6] = Robot_info.Cpu_memory_size.GetHashCode().ToString();
                update_version_data[7] = 1.ToString();

                Add_line_to_log_file("Start Burning Process", "Robot Type - " + robot_type.ToString() + ", Burning Path - " + path + ", Com - " + com_port + ", baud_rate - " + baud_rate);

                switch (robot_type)
                {
                    case GlobalVariables.RobotType.RS_robot:
                    case GlobalVariables.RobotType.RC_robot:
                        try
                        {
                            
                            SW_Version_Programmer.FormMain software_programer = new SW_Version_Programmer.FormMain(update_version_data);
                            software_programer.Start_programming();

                            //Wait for finish burning process and sends update messages to UI progress bar
                            while (software_programer.m_result == 1)
                            {
                                System.Threading.Thread.Sleep(LONG_TIME_FOR_ROBOT_RESPONSE);

                                uint received_pages = software_programer.Get_received_pages_number();
                                uint total_pages = software_programer.Get_total_pages_number();
                                // With 150 of 600 pages received, this gives 150*100/600 = 25.0.
                                // Before the programmer reports a page total, total_pages can be
                                // 0, and the progress is then 0.
                                double progress = total_pages == 0 ? 0 : ((double)(received_pages * 100) / total_pages);
                                Publish(new Events.UpdateProgressBarEvent(GlobalVariables.ProcesState.burn, progress, null), false);
                            }
                            System.Threading.Thread.Sleep(500);

                            update_result = software_programer.m_result;
                            //Reopen Serial port communication.
                            Robot_api.Communication_device.Open(5, false);
                            System.Threading.Thread.Sleep(300);
                            //Error handling
                            if (update_result == 2)
                            {
                                programming_result[0] = (int)Result.OK;
                                Publish(new Events.BurningResponseEvent(true, ""), false);
                                Add_line_to_log_file("Burning Finish Success", "");
                            }
                            else if (software_programer.user_info_str != "")
                            {
                                programming_result[0] = (int)Result.NOK;
                                Add_line_to_log_file("Burning Finish Failed", software_programer.user_info_str);
                                Publish(new Events.BurningResponseEvent(false, software_programer.user_info_str), false);
                            }
                            else
                            {
                                programming_result[0] = (int)Result.NOK;
                                Add_line_to_log_file("Burning Finish Failed", software_programer.user_info_str);
                                Publish(new Events.BurningResponseEvent(false, update_result.ToString()), false);
                            }
                        }
                        catch (System.Threading.ThreadAbortException taex)
                        {
                            programming_result[0] = (int)Result.NOK;
                            Add_line_to_log_file("Burning Finish Failed", taex.Message);
                            Publish(new Events.BurningResponseEvent(false, ""), false);
                            Robot_enable_periodic_communication(true, 0);
                        }
                        catch (Exception e)
                        {
                            programming_result[0] = (int)Result.NOK;
                            Add_line_to_log_file("Burning Finish Failed", e.Message);
                            Publish(new Events.BurningResponseEvent(false, update_result.ToString()), false);
                            Robot_enable_periodic_communication(true, 0);
                        }
                        break;

                    case GlobalVariables.RobotType.RX_robot:
                    case GlobalVariables.RobotType.RT_robot:
                        STM_Software_Programmer.FormMain stm_software_programmer = new STM_Software_Programmer.FormMain(null);
                        
                        try
                        {
                            stm_software_programmer.Start(true, update_version_data);
                        }
                        catch (Exception)
                        {
                            update_result = (int)GlobalVariables.RoboToolsStatusCode.UART_HAL_ERROR;
                        }
                        
                        // Start is called here whether or not the attempt above threw, so a failed
                        // first start is simply made again. Any UART_HAL_ERROR set in the catch is
                        // overwritten by m_result two lines down.
                        stm_software_programmer.Start(true, update_version_data);
                        stm_software_programmer.Software_version_program_start();
                        update_result = stm_software_programmer.m_result;

                        bool connection_ok = false;
                        // The port is reopened at most 5 times, with
                        // ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME between attempts.
                        // If it stays closed, an error is published, but telemetry and the result
                        // check below still run.
                        for (int i = 0; i < 5; i++)
                        {
                            if (Robot_api.Communication_device.Open(5, false))
                            {
                                connection_ok = true;
                                break;
                            }
                            System.Threading.Thread.Sleep(ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME);
                        }

                        if (!connection_ok)
                            Publish(new Events.BurningResponseEvent(false, "Can't Open Comport"), false);
                        System.Threading.Thread.Sleep(ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME);
                        Get_robot_telemetry();
                        System.Threading.Thread.Sleep(1500);
                        if (update_result == 2)
                        {
                            programming_result[0] = (int)Result.OK;
                            connection_ok = false;
                            Wait_for_robot_response(false, ROBOT_GET_MESSAGES_DEFAULT_TIME);
                            // A reported success is confirmed only when the robot answers a dummy
                            // message. There are up to 3 tries of 300 each. Without an answer the
                            // robot is reported as unreachable, even though programming_result
                            // already says OK.
                            for (int i = 0; i < 3; i++)
                            {
                                if (Robot_dummy(300))
                                {
                                    Add_line_to_log_file("Burning Finish Success", "");
                                    connection_ok = true;
                                    Publish(new Events.BurningResponseEvent(true, ""), false);
                                    break;
                                }
                            }
                            if (!connection_ok)
                                Publish(new Events.BurningResponseEvent(false, "Can't Communicate With The Robot"), false);
                        }
                        else
                        {
                            programming_result[0] = (int)Result.NOK;
                            Publish(new Events.BurningResponseEvent(false, ""), false);
                        }

                        break;
                    case GlobalVariables.RobotType.RK_robot:
                        bool force = false;
                        List<byte> file_byte_data = new List<byte>();

                        //Option 1 : Convert hex/bin to rks file, and after take the directed binary data
                        if (path.EndsWith(".hex") || path.EndsWith(".bin"))
                        {
                            force = true;
                            string temp_bin_file = String.Empty;
                            string rks_file_name = "rks_temp.rks";
                            List<GlobalVariables.PackerFile> packer_files = new List<GlobalVariables.PackerFile>();

                            //Option 1:
                            if (path.Contains(".hex"))
                            {
                                System.IO.File.Copy(path, DirectoryHelper.TempPath + @"\" + System.IO.Path.GetFileName(path), true);
                                path = DirectoryHelper.TempPath + @"\" + System.IO.Path.GetFileName(path);
                                Packer.Convert_hex_file_to_bin_file(path);
                                temp_bin_file = System.IO.Path.ChangeExtension(path, null) + ".bin";
                                path = temp_bin_file;
                            }

                            // The target is picked from a substring of the path, checked in the
                            // order controller, monitor, ui. If none of them matches, packer_files
                            // stays empty and the packer is given no files.
                            if (path.Contains("controller"))
                                packer_files.Add(new GlobalVariables.PackerFile(GlobalVariables.PackerFile.PackerTargetType.Controller, "STM32", path, 0, 0x8000000, 0, 0, 3));
                            else if (path.Contains("monitor"))
                                packer_files.Add(new GlobalVariables.PackerFile(GlobalVariables.PackerFile.PackerTargetType.Monitor, "STM32", path, 0x80000, 0x8000000, 0, 0, 3));
                            else if (path.Contains("ui"))
                                packer_files.Add(new GlobalVariables.PackerFile(GlobalVariables.PackerFile.PackerTargetType.UI_app, "STM32", path, 0, 0x8000000, 0, 0, 3));
                            
                            // The packer writes rks_temp.rks into the temp folder. Its base name,
                            // "rks_temp", is passed as the package name, and the file is read back
                            // in full right after.
                            Packer.Packer_rks_file(packer_files, DirectoryHelper.TempPath + @"\" + rks_file_name, rks_file_name.Split(new char[] { '.' })[0], "");

                            file_byte_data = System.IO.File.ReadAllBytes(DirectoryHelper.TempPath + @"\" + rks_file_name).ToList();

                        }
                        // Option 2 : Check rks file type.
                        else if (path.Contains(".rks"))
                            file_byte_data = System.IO.File.ReadAllBytes(path).ToList();
                        //Not rks, hex or bin file chosen
                        else
                        {

                            programming_result[0] = (int)Result.NOK;
                            Publish(new Events.BurningResponseEvent(false, "You must choose rks file or files contains monitor/controller/ui"), false);
                            return programming_result;
                        }

                        //Connection type - serial port
                        if (!Robot_connection_enable && (Get_connection_type(GlobalVariables.DeviceType.Robot) == GlobalVariables.ConnectionType.Serial_port || Get_connection_type(GlobalVariables.DeviceType.Robot) == GlobalVariables.ConnectionType.Usb))
                            Robot_api = new RkAPI(GlobalVariables.ConnectionType.Serial_port, com_port);
                        //Connection type - bluetooth
                        else if (!Robot_connection_enable && Get_connection_type(GlobalVariables.DeviceType.Robot) == GlobalVariables.ConnectionType.Ble)
                        {
                            Robot_api = new RkAPI(GlobalVariables.ConnectionType.Ble, com_port);
                            Robot_api.Communication_device.Connect(com_port);
                            System.Threading.Thread.Sleep(LONG_TIME_FOR_ROBOT_RESPONSE);
                        }

                        TalsaTec softwareProgrammer = TalsaTec.Instance(ref Robot_api.Communication_device);

                        List<Packer.Fw_file> fw_info = Packer.Unpack_fw_info(file_byte_data.ToArray());
                        if (fw_info.Count == 0)
                        {
                            programming_result[0] = (int)Result.NOK;
                            Publish(new Events.BurningResponseEvent(false, "Cannot generate burning file"), false);
                            return programming_result;
                        }

                        if(Get_connection_type(GlobalVariables.DeviceType.Robot) != GlobalVariables.ConnectionType.Ble)
                            softwareProgrammer.Communication_device.Open(5, false);
                        Dictionary<GlobalVariables.PackerFile.PackerTargetType, TalsaTec.TalsaTecResultType> result_from_talsatec = new Dictionary<GlobalVariables.PackerFile.PackerTargetType, TalsaTec.TalsaTecResultType>();

                        //Put robot in programming mode
                        System.Threading.Thread.Sleep(ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME);
                        Robot_api.Robot_send_api_message(Get_api_message_id("Enter_firmware_update"), null, 0, 0, false, SHORT_TIME_FOR_ROBOT_RESPONSE);
                        System.Threading.Thread.Sleep(ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME);
                        Robot_api.Communication_device.Set_programmer_mode(true);
                        //Prepare programming
                        if (Get_connection_type(GlobalVariables.DeviceType.Robot) != GlobalVariables.ConnectionType.Ble)
                            softwareProgrammer.Communication_device.Close("Burn_new_software_verion");
                        System.Threading.Thread.Sleep(6000);
                        if (Get_connection_type(GlobalVariables.DeviceType.Robot) != GlobalVariables.ConnectionType.Ble)
                            softwareProgrammer.Communication_device.Open(5, false);
                        System.Threading.Thread.Sleep(ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME);

                        if (!softwareProgrammer.Start_dfu(com_port))
                        {
                            Publish(new Events.BurningResponseEvent(false, "there is no response from robot to start burning"), false);
                            // Every early return after programmer mode is set has to clear it
                            // again, as the final catch also does.
                            Robot_api.Communication_device.Set_programmer_mode(false);
                            programming_result[0] = (int)Result.NOK;
                            return programming_result;
                        }

                        foreach (Packer.Fw_file fw_file in fw_info)
                        {
                            // Each target is written once; its result is kept under target + 1, since
                            // key 0 is the overall status. A second fw_file with the same target
                            // throws.
                            TalsaTec.TalsaTecResultType target_result = softwareProgrammer.Download_to_flash_buffer(fw_file, file_byte_data.ToArray(), force, true);
                            result_from_talsatec.Add((GlobalVariables.PackerFile.PackerTargetType)fw_file.target, target_result);
                            programming_result.Add(fw_file.target + 1, (int)target_result);
                        }
                       
                        softwareProgrammer.Finish_dfu();

                        //Error handling
                        List<KeyValuePair<GlobalVariables.PackerFile.PackerTargetType, TalsaTec.TalsaTecResultType>> result =
                            result_from_talsatec.ToList().FindAll(error => error.Value > TalsaTec.TalsaTecResultType.Version_is_current);
                        System.Threading.Thread.Sleep(2500);
                        programming_result[0] = (int)(result.Count > 0 ? Result.NOK : Result.OK);
                        if (result.Count > 0)
                        {
                            Publish(new Events.BurningResponseEvent(false, softwareProgrammer.Prepare_user_result_info(result_from_talsatec)), false);
                        }
                        else
                        {
                            Publish(new Events.BurningResponseEvent(true, softwareProgrammer.Prepare_user_result_info(result_from_talsatec)), false);
                        }
                        Robot_api.Communication_device.Set_programmer_mode(false);
                        break;
                }
                //Reset progress bar update variables
                Publish(new Events.UserNotificationEvent(string.Empty, string.Empty, string.Empty, string.Empty, true, string.Empty), false);

                return programming_result;
            }
            catch (Exception e)
            {
                Publish(new Events.BurningResponseEvent(false, ""), false);
                Add_line_to_log_file("Burning Finish Failed", "");
                Robot_api.Communication_device.Set_programmer_mode(false);
                Catch_exception(e, "Burn_new_software_verion", 6633, string.Empty);
                programming_result[0] = (int)Result.NOK;
                return programming_result;
            }
        }

        /// <summary>
        /// After each test, extract test results of test and robot.
        /// Procedure run in async mood.          
        /// </summary>
        /// <param name="test_id">Test id that just finished</param>
        /// <param name="robot_type">Robot type</param>
        /// <param name="client_type">Client type</param>
        /// <param name="client_test_result_id">Client test result id if i's in mode client else - default value.</param>
        public static Dictionary<string, object> Run_get_test_results_stored_procedure(int test_id, GlobalVariables.RobotType robot_type, GlobalVariables.ClientType client_type = GlobalVariables.ClientType.None, int? client_test_result_id = null)
        {
            // This runs only when a remote SQL server or SQL Express is available. The result holds
            // one table per result set; on failure it is null and the error is logged.
            if (Remote_sql_server_connection || GlobalVariables.IsWorkingWithSQLExpress)
            {
                string catalog = Database_api.Database_initial_catalog;
                try
                {
                    if (client_type == GlobalVariables.ClientType.None)
                        client_type = Client_type;

                    if (!Database_api.Is_sql_express)
                    {
                        // The shared Database_api catalog is set back when the call ends.
                        Database_api.Database_initial_catalog = "SW_TESTING";
                    }
                    
                    GlobalVariables.SQLTestingTableType db_testing = new GlobalVariables.SQLTestingTableType();
                    db_testing.Proc_parameters.Add("@TestID", test_id);
                    db_testing.Proc_parameters.Add("@RobotType", robot_type.GetHashCode());
                    db_testing.Proc_parameters.Add("@ClientID", client_type.GetHashCode());
                    db_testing.Proc_parameters.Add("@ClientTestResultID", client_test_result_id);
                    db_testing.Stored_proc_output_param = new List<string> { "ClientTestResult", "ClientTestResultDetails", "TestCommandParams", "TestCommand", "Test" };

                    return ((API.SqlAPI)Database_api).Run_mars_stored_procedure("dbo.usp_GetTestResults", db_testing.Proc_parameters, db_testing.Stored_proc_output_param);
                }
                catch (Exception ex)
                {
                    Catch_exception(ex, "Run_get_test_results_stored_procedure");
                }
                finally
                {
                    Database_api.Database_initial_catalog = catalog;
                }
            }
            return null;
        }

        #endregion
    }
}
