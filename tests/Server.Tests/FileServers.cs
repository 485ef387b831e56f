using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace Server.Tests
{
    /// <summary>
    /// The file servers and SQL server names the code holds, on this machine: /etc/hosts sends
    /// them to 127.0.0.1 (the tests run as root); Debian's python3 http.server answers on port
    /// 80 and pyftpdlib on port 2120 (ftp_server.py, with each login the code uses), each serving
    /// a folder with rt/CommonData and CommonData.
    /// Nothing listens on the SQL port, so SQL connections are refused. Servers already listening
    /// are used as they are; the ones started here end with the test run.
    /// </summary>
    public static class FileServers
    {
        public static readonly string[] HOST_NAMES =
        {
            "fsmain.example", "fsback1.example", "fsback2.example",
            "sqlmain.example", "sqlback1.example", "sqlback2.example"
        };

        /// <summary>
        /// Debian's python, which has the python3-pyftpdlib package.
        /// </summary>
        const string PYTHON = "/usr/bin/python3";

        static readonly Lazy<bool> Started = new Lazy<bool>(Start_servers);

        public static void Start()
        {
            Assert_started(Started.Value);
        }

        static void Assert_started(bool started)
        {
            if (!started)
                throw new InvalidOperationException("the file servers did not start");
        }

        static bool Start_servers()
        {
            string hosts = File.ReadAllText("/etc/hosts");
            string missing = string.Concat(HOST_NAMES.Where(name => !hosts.Split('\n').Any(line => line.Split(' ', '\t').Skip(1).Contains(name)))
                                                     .Select(name => "127.0.0.1 " + name + "\n"));
            if (missing.Length > 0)
                File.AppendAllText("/etc/hosts", (hosts.EndsWith("\n") ? "" : "\n") + missing);

            string root = Path.Combine(Path.GetTempPath(), "file-servers");
            Directory.CreateDirectory(Path.Combine(root, "rt", "CommonData"));
            Directory.CreateDirectory(Path.Combine(root, "CommonData"));

            if (!Listening(80))
                Run("-m http.server 80 --bind 127.0.0.1 --directory '" + root + "'");
            if (!Listening(2120))
                Run("'" + Path.Combine(SerialLink.Repo_root(), "tests", "Server.Tests", "ftp_server.py") + "' 2120 '" + root + "'");

            var waited = Stopwatch.StartNew();
            while (!(Listening(80) && Listening(2120)))
            {
                if (waited.ElapsedMilliseconds > 10000)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>
        /// Starts python with the arguments under a shell that ends it when this process ends
        /// (its standard input closes).
        /// </summary>
        public static void Run(string arguments)
        {
            var process = Process.Start(new ProcessStartInfo("/bin/sh", "-c \"" + PYTHON + " " + arguments + " >/dev/null 2>&1 & read line; kill $!\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true
            });
            Shells.Add(process);
        }

        static readonly System.Collections.Generic.List<Process> Shells = new System.Collections.Generic.List<Process>();

        public static bool Listening(int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect("127.0.0.1", port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
