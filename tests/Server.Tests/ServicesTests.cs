using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Server.Events;
using Xunit;
using static Server.GlobalVariables;

namespace Server.Tests
{
    /// <summary>
    /// Services: file-server sync, mail and feedback, updates and notifications, the
    /// Priority ERP (stubs/Priority) and the mainboard replacement, on the fixture's RX robot.
    /// </summary>
    [Collection("Manager")]
    public class ServicesTests
    {
        private readonly ConnectedRobot robot;

        public ServicesTests(ConnectedRobot robot)
        {
            this.robot = robot;
            FileServers.Start();
            Stand_ins.Start_priority();
        }

        /// <summary>
        /// Invokes a non-public static Manager method by name and returns its result boxed as
        /// object. GetMethod returns null for an unknown name, so the call then fails with a
        /// NullReferenceException, and a name with overloads throws AmbiguousMatchException.
        /// </summary>
        private static object Call_private(string method, params object[] arguments)
        {
            return typeof(Manager).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, arguments);
        }

        [Fact]
        public void Ftp_files_newer_or_missing_are_queued_and_downloaded_over_http()
        {
            // The two roots mirror the paths in the FTP and HTTP folder addresses set below; the
            // HTTP copy sits under rt to match the rt segment of that address.
            string ftp = Path.Combine(Path.GetTempPath(), "file-servers", "CommonData");
            string http = Path.Combine(Path.GetTempPath(), "file-servers", "rt", "CommonData");
            string local = Path.Combine(Manager.Application_local_folder_path.Replace('\\', '/'), "Test Images");
            // Only Test Images receives files; the other folders are created and left empty.
            foreach (string folder in new[] { "Test Images", "Software Versions", "Button Icons", "Local DB" })
                Directory.CreateDirectory(Path.Combine(ftp, folder));
            Directory.CreateDirectory(Path.Combine(http, "Test Images"));
            Directory.CreateDirectory(local);
            // server content, local content (null: missing), local time: queued when missing,
            // older than the server's or of another size.
            var files = new[]
            {
                ("missing.txt", "new", (string)null, DateTime.Now, true),
                ("older.txt", "old!", "OLD!", new DateTime(2001, 1, 1), true),
                ("resized.txt", "longer text", "short", DateTime.Now.AddDays(1), true),
                ("same.txt", "same", "SAME", DateTime.Now.AddDays(1), false),
            };
            // Every case writes the same text to both servers. The local copy is deleted first, so
            // a leftover from an earlier run can't decide the outcome, and it is written again
            // only when the case has local content.
            foreach (var (name, server, local_content, time, _) in files)
            {
                File.WriteAllText(Path.Combine(ftp, "Test Images", name), server);
                File.WriteAllText(Path.Combine(http, "Test Images", name), server);
                File.Delete(Path.Combine(local, name));
                if (local_content != null)
                {
                    File.WriteAllText(Path.Combine(local, name), local_content);
                    // The time is set after writing, because writing resets it to now. older.txt
                    // has the same length as its server text (4 characters), so only its old time
                    // can queue it; resized.txt is dated a day ahead, so only its size (5 against
                    // 11) can; same.txt matches in length and is newer, so it stays.
                    File.SetLastWriteTime(Path.Combine(local, name), time);
                }
            }
            Manager.Ftp_server_folder_path = "ftp://fsmain.example:2120/CommonData/";
            Manager.Http_server_folder_path = "http://fsmain.example/rt/CommonData/";
            // Both connection flags are set to true, so the check is not skipped for lack of a
            // connection.
            Manager.Network_connection = true;
            Manager.Remote_files_server_connection = true;

            // The files may arrive after this call returns, so the loop below polls instead of
            // checking once.
            Call_private("Check_for_new_files_to_download", ClientType.Robotools);

            // A queued file must end up with the server text and an unqueued one must keep its
            // local text; Read gives null while missing.txt is absent, so the wait goes on until
            // it is written.
            foreach (var (name, server, local_content, _, queued) in files)
                ConnectedRobot.Wait_until(() => Read(Path.Combine(local, name)) == (queued ? server : local_content), name);
        }

        /// <summary>
        /// The file's text; null while it is missing or still being written.
        /// </summary>
        private static string Read(string path)
        {
            try
            {
                return File.ReadAllText(path);
            }
            catch (IOException)
            {
                // FileNotFoundException and DirectoryNotFoundException derive from IOException, so
                // a missing file or folder also ends here.
                return null;
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task Http_file_size_and_ftp_download_with_the_download_login()
        {
            string root = Path.Combine(Path.GetTempPath(), "file-servers");
            // size.bin differs per server, 3000 x characters over HTTP and 5000 y characters over
            // FTP, so each assertion shows which server answered.
            File.WriteAllText(Path.Combine(root, "rt", "CommonData", "size.bin"), new string('x', 3000));
            File.WriteAllText(Path.Combine(root, "CommonData", "size.bin"), new string('y', 5000));
            string target = Path.Combine(Path.GetTempPath(), "services-ftp-download");
            Directory.CreateDirectory(target);
            // Deleting first makes the later read prove that a fresh download took place.
            File.Delete(Path.Combine(target, "size.bin"));

            // File_size_http returns a Task<int> boxed as object, so it is cast before it is
            // awaited.
            Assert.Equal(3000, await (System.Threading.Tasks.Task<int>)Call_private("File_size_http", "http://fsmain.example/rt/CommonData/size.bin"));
            // The file is read right after this call, so the test relies on the download being
            // complete when it returns.
            Call_private("Download_file_from_ftp", "ftp://fsmain.example:2120/CommonData/size.bin", target);
            Assert.Equal(new string('y', 5000), File.ReadAllText(Path.Combine(target, "size.bin")));

            // The software version, with the software login, into the local Software Versions folder.
            string version = Path.Combine(Manager.Application_local_folder_path.Replace('\\', '/'), "Software Versions", "size.bin");
            File.Delete(version);
            // Robot_info is shared by the whole collection, so its path is saved here and put back
            // in finally even if the download throws.
            string update_path = Manager.Robot_info.Software_update_version_path;
            Manager.Robot_info.Software_update_version_path = "ftp://fsmain.example:2120/CommonData/size.bin";
            try
            {
                // Takes no arguments; the source is the Software_update_version_path set just
                // above.
                Call_private("Download_software_verion");
            }
            finally
            {
                Manager.Robot_info.Software_update_version_path = update_path;
            }
            // The y content is the FTP copy, so the version came over FTP and not from the HTTP
            // file of the same name.
            Assert.Equal(new string('y', 5000), File.ReadAllText(version));
        }

        [Fact]
        public void Missing_stm_programmer_files_are_downloaded_and_unpacked()
        {
            string programmer = Path.Combine(Path.GetTempPath(), "stm-programmer");
            Directory.CreateDirectory(programmer);
            File.WriteAllText(Path.Combine(programmer, "programmer.txt"), "programmer");
            string zip = Path.Combine(Path.GetTempPath(), "file-servers", "CommonData", LOCAL_ZIP_FILE_NAME_STM_PROGRAMER);
            // ZipFile.CreateFromDirectory throws when the target already exists, so a zip left by
            // an earlier run is deleted first.
            File.Delete(zip);
            System.IO.Compression.ZipFile.CreateFromDirectory(programmer, zip);
            Manager.Ftp_server_folder_path = "ftp://fsmain.example:2120/CommonData/";

            // This machine has no STM Software Programmer folder, or not the full one.
            Manager.Check_for_local_files();
            // Stm_files_exist must start false, or the wait below could pass without any download
            // taking place.
            Assert.False(Manager.Stm_files_exist);
            // The download is the background thread's work, done while it is awake: this test wakes it.
            Manager.Renew_communication_retry = 0;
            ConnectedRobot.Background_thread_pause_event.Set();
            // Allows up to 60 seconds for the background download and unpacking.
            ConnectedRobot.Wait_until(() => Manager.Stm_files_exist, "the background download", 60000);
            // The unpacked file must hold the text zipped above, which proves it came from this
            // zip.
            Assert.Equal("programmer", File.ReadAllText(SOFTWARE_PROGRAMER_FOLDER + "programmer.txt"));
        }

        private static MailConfigurationType Mail_configuration(int port, double max_size)
        {
            return new MailConfigurationType
            {
                Application_type = "ROBOTOOLS",
                Feedback_type = MailFeedbackType.Bug_report,
                Source_mail = "tool@mail.example",
                Smtp = "127.0.0.1",
                Port = port,
                Mail_adresses = new List<string> { "support@mail.example" },
                Max_size = max_size
            };
        }

        /// <summary>
        /// Three cases: no logs requested gives no zip, logs under a large limit give an attached
        /// zip, and logs over a limit of 1 still send the mail but without the zip.
        /// </summary>
        [Theory]
        [InlineData(false, 10000000, false)]
        [InlineData(true, 10000000, true)]
        [InlineData(true, 1, false)]
        public void Feedback_reaches_the_smtp_server_with_the_logs_zipped_under_the_size_limit(bool attach_logs, double max_size, bool zip_attached)
        {
            // Only the first call starts the SMTP server; later cases reuse the same maildir and
            // port.
            string mailbox = Stand_ins.Start_smtp();
            // A log line makes sure the Logs folder has something to zip.
            File.WriteAllText(Manager.Application_local_folder_path.Replace('\\', '/') + "Logs/services-test.txt", "a log line");
            Manager.Mails_configuration = new List<MailConfigurationType> { Mail_configuration(Stand_ins.Smtp_port, max_size) };
            Manager.Network_connection = true;
            // The count taken before sending lets the wait tell this case's mail apart from those
            // of earlier cases.
            int mails = Directory.Exists(mailbox) ? Directory.GetFiles(mailbox).Length : 0;

            var answer = ConnectedRobot.Wait_for<SendFeedbackResponseEvent>(e => true, () => Manager.Send_Feedback("Subject " + max_size, "the message", attach_logs, "Bug_report"));

            Assert.True(answer.Success, answer.Message);
            ConnectedRobot.Wait_until(() => Directory.Exists(mailbox) && Directory.GetFiles(mailbox).Length > mails, "the mail");
            // The newest file by write time is taken as this case's mail; the subject carries
            // max_size so the cases differ.
            string mail = File.ReadAllText(Directory.GetFiles(mailbox).OrderBy(File.GetLastWriteTime).Last());
            Assert.Contains("Subject " + max_size, mail);
            // The attachment is recognised by the text zip temp.zip in the raw mail.
            Assert.Equal(zip_attached, mail.Contains("zip temp.zip"));
        }

        [Fact]
        public void Feedback_without_network_answers_the_error_and_addresses_are_validated()
        {
            // The flag is shared, so its old value is restored in finally even when the assertion
            // fails.
            bool network = Manager.Network_connection;
            Manager.Network_connection = false;
            try
            {
                var answer = ConnectedRobot.Wait_for<SendFeedbackResponseEvent>(e => true, () => Manager.Send_Feedback("s", "m", false, "Bug_report"));
                Assert.False(answer.Success);
            }
            finally
            {
                Manager.Network_connection = network;
            }
            // Only a bare address passes; a display-name form and a string without @ are both
            // rejected.
            Assert.True(Manager.Validate_Email_address("support@mail.example"));
            Assert.False(Manager.Validate_Email_address("Support <support@mail.example>"));
            Assert.False(Manager.Validate_Email_address("support.mail.example"));
        }

        [Fact]
        public void Software_update_by_esb_and_notifications_with_the_stolen_flag_from_the_erp()
        {
            // The global version table is replaced by a single RX entry and restored in finally.
            var table = Software_version_table;
            Software_version_table = new List<SoftwareVerions>
            {
                new SoftwareVerions { Robot_type = (int)RobotType.RX_robot, Configuration = 5, Mainboard_versions = new List<int> { 40 }, Software_version_path = "Software Versions/rx.bin",
                    software_version_release_id = 99, software_version_test_id = 255, esb = new List<string> { "ESB-77" } }
            };
            try
            {
                var update = ConnectedRobot.Wait_for<SoftwareUpdatesEvent>(e => true, () => Manager.Check_for_software_update());
                Assert.True(update.Have_update, "the connected RX robot (release != 99)");
                // Without a robot the ESB picks the version.
                Manager.Robot_info.Is_connected = false;
                SoftwareUpdatesEvent by_esb, unknown_esb;
                try
                {
                    // Is_connected is set back in the inner finally before anything is asserted,
                    // so a throwing call can't leave the collection without a robot.
                    by_esb = Manager.Get_Software_Update_Event("ESB-77");
                    unknown_esb = Manager.Get_Software_Update_Event("ESB-00");
                }
                finally
                {
                    Manager.Robot_info.Is_connected = true;
                }
                // The version path joins the entry's release and test ids with a dot: 99 and 255
                // give 99.255.
                Assert.Equal("99.255", by_esb.Version_path);
                Assert.Equal("Invalid ESB", unknown_esb.Error);
                // A list that includes the connected robot's configuration passes, while -7 alone
                // matches nothing.
                Assert.True(Manager.Check_robot_validation(new List<int> { 1, Manager.Robot_info.Robot_configuration }));
                Assert.False(Manager.Check_robot_validation(new List<int> { -7 }));

                Stand_ins.Set_priority_field("RX0000789", "Stolen", "True");
                // Any notification that contains stolen counts, and a null notification is treated
                // as empty text.
                ConnectedRobot.Wait_for<UserNotificationEvent>(e => (e.Notification ?? "").Contains("stolen"), () => Manager.Check_for_notifications());
                // Reads the replaced table, whose only RX entry has configuration 5.
                Assert.Equal(new List<string> { "5" }, Manager.Get_all_robot_configurations(RobotType.RX_robot));

                // Each call must raise its own UserNotificationEvent: a clear, a plain text, and a
                // robot message.
                ConnectedRobot.Wait_for<UserNotificationEvent>(e => e.Clear, () => Manager.Clear_notification());
                ConnectedRobot.Wait_for<UserNotificationEvent>(e => e.Notification == "hello", () => Manager.Send_notifications("hello"));
                ConnectedRobot.Wait_for<UserNotificationEvent>(e => e.Robot_user_message == "robot says", () => Manager.Send_robot_message_Notification("robot says", RobotMessageType.User_message));
            }
            finally
            {
                Software_version_table = table;
                Stand_ins.Set_priority_field("RX0000789", "Stolen", "False");
            }
        }

        [Fact]
        public void Erp_checks_parse_the_reply()
        {
            Assert.True(Manager.Check_priority_connection());
            Assert.True(Manager.Check_robot_serial_vs_priority("RX0000789"));
            Assert.False(Manager.Check_robot_serial_vs_priority("RX0000000"));
            Assert.Equal(RobotType.RC_robot, Manager.Check_robot_type_vs_priority("RC1751024068"));
            Assert.Equal(RobotType.RS_robot, Manager.Check_robot_type_vs_priority("RS0000000"));

            object url = Stand_ins.Settings["Priority_server_url"];
            Stand_ins.Settings["Priority_server_url"] = "http://127.0.0.1:1/priority/";
            try
            {
                Assert.False(Manager.Check_priority_connection());
                Assert.False(Manager.Check_robot_serial_vs_priority("RX0000789"));
            }
            finally
            {
                Stand_ins.Settings["Priority_server_url"] = url;
            }
        }

        [Fact]
        public void Mainboard_replacement_writes_the_erp_serial_and_software_version_into_the_robot()
        {
            // The serial, version, model and mainboard values are read first and written back in
            // finally.
            string serial = robot.Link.Control("get string.0");
            string version = robot.Link.Control("get param.0");
            string model = robot.Link.Control("get param.1");
            string mainboard = robot.Link.Control("get string.1");
            robot.Link.Control("set string.0 RX0000000");
            robot.Link.Control("set string.1 MBX9999999");
            try
            {
                // Robot_mainboard_replacement returns a task; Wait blocks inside the action, and
                // the event must arrive within 60 seconds.
                var done = ConnectedRobot.Wait_for<MainboardReplecementEvent>(e => true, () => Manager.Robot_mainboard_replacement("RX0000789").Wait(), 60000);
                Assert.Contains("Finished Successfully", done.Message);
                Assert.Equal("RX0000789", robot.Link.Control("get string.0"));
                Assert.Equal("5", robot.Link.Control("get param.0"));
                Assert.Equal("4", robot.Link.Control("get param.1"));
                // The mainboard serial set above must be written into the ERP data file.
                Assert.Contains("MainboardSerial=MBX9999999", Stand_ins.Priority_data());
            }
            finally
            {
                robot.Link.Control("set string.0 " + serial);
                robot.Link.Control("set string.1 " + mainboard);
                robot.Link.Control("set param.0 " + version);
                robot.Link.Control("set param.1 " + model);
                // Later tests need the robot connected, so the cleanup waits out its reset.
                ConnectedRobot.Wait_until(() => Manager.Robot_info.Is_connected, "the robot back after its reset");
            }
        }
        [Fact]
        public void Remote_access_reads_a_robot_through_the_relay_and_goes_back_to_the_serial_link()
        {
            Stand_ins.Settings["Remote_access_relay_url"] = Stand_ins.Start_relay("BENCH");
            var events = new List<RemoteAccessEvent>();
            // Events are raised on other threads, so the list is locked both when adding and when
            // reading.
            EventHandler<BaseEventArgs> handler = (sender, e) =>
            {
                if (e is RemoteAccessEvent remote)
                    lock (events)
                        events.Add(remote);
            };
            // The handler is removed in finally, so later tests don't keep collecting events.
            Publisher.Instance.Raise_custom_event += handler;
            try
            {
                Manager.Remote_access(true, "RS0000123", "BENCH");
                // Expected order: an open session with a positive id, then the robot reported as
                // RS, then reading progress.
                ConnectedRobot.Wait_until(() => { lock (events) return events.Any(e => e.Is_open && !e.Progress && e.Session_id > 0); }, "the relay session");
                ConnectedRobot.Wait_until(() => Manager.Robot_info.Robot_type == RobotType.RS_robot, "the remote RS robot");
                ConnectedRobot.Wait_until(() => { lock (events) return events.Any(e => e.Progress); }, "the reading progress", 60000);
                Manager.Set_incoming_timer_interval(-1, -1, 30);
            }
            finally
            {
                Publisher.Instance.Raise_custom_event -= handler;
                // Closing remote access must bring back the serial RX robot; the wait confirms
                // this for the tests that follow.
                Manager.Remote_access(false, "", "");
                ConnectedRobot.Wait_until(() => Manager.Robot_info.Robot_type == RobotType.RX_robot && Manager.Robot_info.Is_connected, "the serial RX robot back", 60000);
            }
        }

        [Fact]
        public void Remote_access_without_a_robot_serial_keeps_the_serial_link()
        {
            try
            {
                // An empty serial must give a user message headed Remote Access, and the checks
                // below show that the serial port device, ComPort and keep-alive were never
                // replaced.
                ConnectedRobot.Wait_for<UserMessageEvent>(e => e.Header == "Remote Access", () => Manager.Remote_access(true, "", "BENCH"));
                Assert.Equal(ConnectionType.Serial_port, Manager.Devices[0].Connection_type);
                Assert.IsType<ComPort>(Manager.Robot_api.Communication_device);
                Assert.True(Manager.Robot_connector_keep_alive_enable);
            }
            finally
            {
                Back_to_the_serial_robot();
            }
        }

        [Fact]
        public void Remote_access_that_fails_to_open_goes_back_to_the_serial_robot()
        {
            object relay = Stand_ins.Settings["Remote_access_relay_url"];
            // A relay address with nothing behind it makes opening fail.
            Stand_ins.Settings["Remote_access_relay_url"] = "http://127.0.0.1:1/relay/";
            try
            {
                // A closed RemoteAccessEvent signals the failure, and the following checks show
                // that the link and keep-alive are back on the serial port.
                ConnectedRobot.Wait_for<RemoteAccessEvent>(e => !e.Is_open, () => Manager.Remote_access(true, "RS0000123", "BENCH"), 60000);
                Assert.IsType<ComPort>(Manager.Robot_api.Communication_device);
                Assert.True(Manager.Robot_connector_keep_alive_enable);
                ConnectedRobot.Wait_until(() => Manager.Robot_info.Robot_type == RobotType.RX_robot && Manager.Robot_info.Is_connected, "the serial RX robot back", 60000);
            }
            finally
            {
                Stand_ins.Settings["Remote_access_relay_url"] = relay;
                Back_to_the_serial_robot();
            }
        }

        /// <summary>
        /// Ends a remote access left on the HTTP link and waits for the fixture's RX robot.
        /// </summary>
        private static void Back_to_the_serial_robot()
        {
            // Remote access is closed only when the device is no longer the ComPort, so a link
            // that is already restored isn't closed a second time.
            if (!(Manager.Robot_api.Communication_device is ComPort))
                Manager.Remote_access(false, "", "");
            ConnectedRobot.Wait_until(() => Manager.Robot_info.Robot_type == RobotType.RX_robot && Manager.Robot_info.Is_connected, "the serial RX robot back", 60000);
        }
    }

    /// <summary>
    /// The Priority stand-in (stubs/Priority, on a copy of its data file) and the SMTP server
    /// (Debian's python3-aiosmtpd, into a maildir), on loopback; started once, ended with the run.
    /// </summary>
    public static class Stand_ins
    {
        /// <summary>
        /// A copy of the stub's robots.txt; Set_priority_field and Priority_data edit and read this
        /// copy, leaving the repository file unchanged.
        /// </summary>
        public static readonly string Priority_file = Path.Combine(Path.GetTempPath(), "services-priority-robots.txt");
        /// <summary>
        /// Set the first time the Mailbox Lazy runs and 0 before that, so Start_smtp must be called
        /// before the port is read.
        /// </summary>
        public static int Smtp_port { get; private set; }

        /// <summary>
        /// The library's user settings (its Settings class is internal).
        /// </summary>
        public static System.Configuration.ApplicationSettingsBase Settings =>
            (System.Configuration.ApplicationSettingsBase)typeof(Manager).Assembly.GetType("Server.Properties.Settings").GetProperty("Default", BindingFlags.Public | BindingFlags.Static).GetValue(null);
        private static readonly Lazy<string> Priority = new Lazy<string>(() =>
        {
            File.Copy(Path.Combine(SerialLink.Repo_root(), "stubs", "Priority", "robots.txt"), Priority_file, true);
            int port = Free_port();
            Run("'" + Path.Combine(SerialLink.Repo_root(), "stubs", "Priority", "priority.py") + "' --port " + port + " --data '" + Priority_file + "'", port);
            return "http://127.0.0.1:" + port + "/priority/";
        });
        private static readonly Lazy<string> Mailbox = new Lazy<string>(() =>
        {
            // The maildir is named by process id, so separate runs don't share mails; aiosmtpd's
            // Mailbox handler delivers to the maildir's new subfolder, and that subfolder is what
            // gets returned.
            string mailbox = Path.Combine(Path.GetTempPath(), "services-mailbox-" + Process.GetCurrentProcess().Id);
            Smtp_port = Free_port();
            Run("-m aiosmtpd -n -l 127.0.0.1:" + Smtp_port + " -c aiosmtpd.handlers.Mailbox '" + mailbox + "'", Smtp_port);
            return Path.Combine(mailbox, "new");
        });

        /// <summary>
        /// A robot stand-in (RS) at the station and the relay (stubs/RemoteAccessRelay) to it;
        /// the relay's address.
        /// </summary>
        public static string Start_relay(string station)
        {
            // Three free ports: the robot's data and control ports and the relay's own; the robot
            // counts as started once its control port listens.
            int data = Free_port(), control = Free_port(), relay = Free_port();
            Run("'" + Path.Combine(SerialLink.Repo_root(), "stubs", "Devices", "devices.py") + "' robot --type RS --port " + data + " --control " + control, control);
            // The relay maps the station name to the robot's data port.
            Run("'" + Path.Combine(SerialLink.Repo_root(), "stubs", "RemoteAccessRelay", "relay.py") + "' --port " + relay + " --station " + station + "=127.0.0.1:" + data, relay);
            return "http://127.0.0.1:" + relay + "/relay/";
        }

        public static void Start_priority()
        {
            Stand_ins.Settings["Priority_server_url"] = Priority.Value;
        }

        /// <summary>
        /// The maildir folder the mails arrive in.
        /// </summary>
        public static string Start_smtp()
        {
            return Mailbox.Value;
        }

        public static string Priority_data()
        {
            return File.ReadAllText(Priority_file);
        }

        public static void Set_priority_field(string serial, string key, string value)
        {
            // Only the line that starts with SerialNumber=<serial>| is rewritten, and within it
            // every field that starts with key= gets the new value; for example, Stolen=False
            // becomes Stolen=True. An unknown serial changes nothing, and a key missing from the
            // line is not added.
            File.WriteAllLines(Priority_file, File.ReadAllLines(Priority_file).Select(line => !line.StartsWith("SerialNumber=" + serial + "|") ? line :
                string.Join("|", line.Split('|').Select(field => field.StartsWith(key + "=") ? key + "=" + value : field))));
        }

        public static int Free_port()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Starts Debian's python with the arguments under a shell that ends it when this process
        /// ends, and waits until it listens on the port.
        /// </summary>
        public static void Run(string arguments, int port)
        {
            FileServers.Run(arguments);
            // Fails the test if the process isn't listening within 10 seconds.
            ConnectedRobot.Wait_until(() => FileServers.Listening(port), "a stand-in on port " + port, 10000);
        }
    }
}
