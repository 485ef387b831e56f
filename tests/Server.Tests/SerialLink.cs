using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace Server.Tests
{
    /// <summary>
    /// One robot stand-in (stubs/Devices/devices.py) reached as a serial port: socat links a pty at
    /// /dev/ttyUSB&lt;n&gt; to the stand-in's loopback data port, so Mono's SerialPort (with the
    /// ptyshim preloaded) opens Port_name like a USB serial adapter. The link survives the port
    /// being opened, closed and reopened; Stop() takes the whole device away (the port disappears)
    /// and Start() brings it back under the same name.
    /// </summary>
    public sealed class SerialLink : IDisposable
    {
        private const int FIRST_TTY_NUMBER = 40;
        private const int START_TIMEOUT_MS = 10000;
        private const int CONTROL_TIMEOUT_MS = 5000;

        private static readonly object Tty_lock = new object();
        private static readonly HashSet<int> Taken_tty_numbers = new HashSet<int>();

        private readonly string robot_type;
        private readonly int tty_number;
        private Process device;
        private Process socat;

        /// <summary>
        /// The serial port name, e.g. "/dev/ttyUSB40".
        /// </summary>
        public string Port_name { get; }

        /// <summary>
        /// The stand-in's loopback data port (socat's other end) and its control port.
        /// </summary>
        public int Data_port { get; }
        public int Control_port { get; }

        /// <summary>
        /// Starts a robot stand-in of the type ("RS", "RC", "RX", "RK", "RT"), or the bench device of
        /// that devices.py subcommand ("ate", "docking", "multimeter"), and its serial link.
        /// </summary>
        public SerialLink(string robot_type = "RS")
        {
            this.robot_type = robot_type;
            TcpListener data = new TcpListener(IPAddress.Loopback, 0);
            TcpListener control = new TcpListener(IPAddress.Loopback, 0);
            data.Start();
            control.Start();
            Data_port = ((IPEndPoint)data.LocalEndpoint).Port;
            Control_port = ((IPEndPoint)control.LocalEndpoint).Port;
            data.Stop();
            control.Stop();
            lock (Tty_lock)
            {
                tty_number = FIRST_TTY_NUMBER;
                while (Taken_tty_numbers.Contains(tty_number) || Directory.GetFileSystemEntries("/dev", "ttyUSB" + tty_number).Length > 0)
                    tty_number++;
                Taken_tty_numbers.Add(tty_number);
            }
            Port_name = "/dev/ttyUSB" + tty_number;
            try
            {
                Start();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// The repository root: the folder holding Server.sln above the test assembly (or, when the
        /// build output lies elsewhere, above this source file).
        /// </summary>
        public static string Repo_root([CallerFilePath] string source_file = "")
        {
            foreach (string start in new[] { Path.GetDirectoryName(typeof(SerialLink).Assembly.Location), Path.GetDirectoryName(source_file) })
            {
                for (DirectoryInfo folder = new DirectoryInfo(start); folder != null; folder = folder.Parent)
                {
                    if (File.Exists(Path.Combine(folder.FullName, "Server.sln")))
                        return folder.FullName;
                }
            }
            throw new DirectoryNotFoundException("No Server.sln above " + typeof(SerialLink).Assembly.Location);
        }

        /// <summary>
        /// Starts the device stand-in, waits for its "ready" line, then links the pty to it. Does
        /// nothing while it runs.
        /// </summary>
        public void Start()
        {
            if (device != null)
                return;

            string devices_py = Path.Combine(Repo_root(), "stubs", "Devices", "devices.py");
            device = Start_process("python3", "\"" + devices_py + "\" " + (robot_type.Length == 2 ? "robot --type " + robot_type : robot_type) + " --port " + Data_port + " --control " + Control_port, "ready");

            // socat opens its addresses in order: the link appears once the data port is connected.
            socat = Start_process("socat", "tcp:127.0.0.1:" + Data_port + " pty,link=" + Port_name + ",raw,echo=0", null);
            Stopwatch waited = Stopwatch.StartNew();
            while (!File.Exists(Port_name))
            {
                if (socat.HasExited || waited.ElapsedMilliseconds > START_TIMEOUT_MS)
                    throw new InvalidOperationException("socat did not link " + Port_name + " to port " + Data_port);
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Takes the whole device away: the link (the port disappears, an open port loses its
        /// other end) and the stand-in with its state.
        /// </summary>
        public void Stop()
        {
            Kill(ref socat);
            Kill(ref device);
            // A killed socat leaves its link behind.
            if (Directory.GetFileSystemEntries("/dev", Path.GetFileName(Port_name)).Length > 0)
                File.Delete(Port_name);
        }

        /// <summary>
        /// Sends one line to the stand-in's control port and returns its one-line answer.
        /// </summary>
        public string Control(string line)
        {
            using (TcpClient client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, Control_port);
                client.ReceiveTimeout = CONTROL_TIMEOUT_MS;
                client.SendTimeout = CONTROL_TIMEOUT_MS;
                NetworkStream stream = client.GetStream();
                byte[] request = Encoding.UTF8.GetBytes(line + "\n");
                stream.Write(request, 0, request.Length);
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    return reader.ReadLine();
            }
        }

        public void Dispose()
        {
            Stop();
            lock (Tty_lock)
                Taken_tty_numbers.Remove(tty_number);
        }

        /// <summary>
        /// Starts a helper process without the test host's LD_PRELOAD; with ready_line, waits until
        /// it prints a line starting with it.
        /// </summary>
        private static Process Start_process(string file, string arguments, string ready_line)
        {
            ProcessStartInfo start = new ProcessStartInfo(file, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables.Remove("LD_PRELOAD");

            StringBuilder output = new StringBuilder();
            ManualResetEvent ready = new ManualResetEvent(false);
            Process process = new Process { StartInfo = start };
            DataReceivedEventHandler collect = (sender, e) =>
            {
                if (e.Data == null)
                    return;
                lock (output)
                    output.AppendLine(e.Data);
                if (ready_line != null && e.Data.StartsWith(ready_line))
                    ready.Set();
            };
            process.OutputDataReceived += collect;
            process.ErrorDataReceived += collect;
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            if (ready_line != null)
            {
                Stopwatch waited = Stopwatch.StartNew();
                while (!ready.WaitOne(50))
                {
                    if (process.HasExited || waited.ElapsedMilliseconds > START_TIMEOUT_MS)
                    {
                        if (!process.HasExited)
                            process.Kill();
                        lock (output)
                            throw new InvalidOperationException(file + " " + arguments + " did not print '" + ready_line + "':\n" + output);
                    }
                }
            }
            return process;
        }

        private static void Kill(ref Process process)
        {
            if (process == null)
                return;
            try
            {
                if (!process.HasExited)
                    process.Kill();
                process.WaitForExit(START_TIMEOUT_MS);
            }
            catch (InvalidOperationException)
            {
                // It has exited meanwhile.
            }
            process.Dispose();
            process = null;
        }
    }
}
