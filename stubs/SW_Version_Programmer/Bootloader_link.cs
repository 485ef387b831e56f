// Part of the stand-ins for the robot programmer DLLs (SW_Version_Programmer and
// STM_Software_Programmer, which both compile this file): writes an image to the robot over its
// serial port in the STM32 USART bootloader protocol, as the robot stand-in
// (stubs/Devices/firmware.py) answers it.
using System;
using System.IO;
using System.IO.Ports;

namespace Programmer_stand_in
{
    internal sealed class Bootloader_link : IDisposable
    {
        public const int PAGE_SIZE = 256;
        private const byte SYNC = 0x7F;
        private const byte ACK = 0x79;
        private const byte ERASE = 0x43;
        private const byte WRITE_MEMORY = 0x31;
        private const byte READ_MEMORY = 0x11;
        private const byte GO = 0x21;
        private const uint FLASH_BASE = 0x08000000;
        private const int TIMEOUT_MS = 3000;

        private readonly SerialPort port;

        private Bootloader_link(string port_name, int baud_rate)
        {
            port = new SerialPort(port_name, baud_rate, Parity.None, 8, StopBits.One) { ReadTimeout = TIMEOUT_MS, WriteTimeout = TIMEOUT_MS };
            port.Open();
            port.DiscardInBuffer();
        }

        /// <summary>
        /// args as the Manager passes them: verify flag, image path, port name, "True", "COMPort",
        /// baud rate, CPU memory size (RobotCpuMemorySize: 0 = 384 KB, 1 = 512 KB, else no limit),
        /// "1". Erases, writes the image page by page (reporting pages written and the total), reads
        /// it back when verify is set, then starts it. Throws with a text for the user on failure.
        /// </summary>
        public static void Program(string[] args, Action<uint, uint> progress)
        {
            bool verify = bool.Parse(args[0]);
            byte[] image = File.ReadAllBytes(args[1]);
            int memory_size = args[6] == "0" ? 384 * 1024 : args[6] == "1" ? 512 * 1024 : int.MaxValue;
            if (image.Length > memory_size)
                throw new InvalidDataException("The image (" + image.Length + " bytes) does not fit the robot's memory");
            uint total_pages = (uint)((image.Length + PAGE_SIZE - 1) / PAGE_SIZE);
            progress(0, total_pages);

            using (Bootloader_link link = new Bootloader_link(args[2], int.Parse(args[5])))
            {
                link.Send(new byte[] { SYNC }, "synchronisation");
                link.Command(ERASE);
                link.Send(new byte[] { 0xFF, 0x00 }, "erase");
                for (uint page = 0; page < total_pages; page++)
                {
                    int start = (int)page * PAGE_SIZE;
                    int count = Math.Min(PAGE_SIZE, image.Length - start);
                    link.Command(WRITE_MEMORY);
                    link.Address(FLASH_BASE + (uint)start);
                    byte[] block = new byte[count + 2];
                    block[0] = (byte)(count - 1);
                    Array.Copy(image, start, block, 1, count);
                    byte checksum = 0;
                    for (int i = 0; i < count + 1; i++)
                        checksum ^= block[i];
                    block[count + 1] = checksum;
                    link.Send(block, "write of page " + page);
                    progress(page + 1, total_pages);
                }
                if (verify)
                {
                    for (int start = 0; start < image.Length; start += PAGE_SIZE)
                    {
                        int count = Math.Min(PAGE_SIZE, image.Length - start);
                        link.Command(READ_MEMORY);
                        link.Address(FLASH_BASE + (uint)start);
                        link.Send(new byte[] { (byte)(count - 1), (byte)((count - 1) ^ 0xFF) }, "read");
                        for (int i = 0; i < count; i++)
                        {
                            if ((byte)link.port.ReadByte() != image[start + i])
                                throw new InvalidDataException("Verify failed at byte " + (start + i));
                        }
                    }
                }
                link.Command(GO);
                link.Address(FLASH_BASE);
            }
        }

        private void Command(byte command)
        {
            Send(new byte[] { command, (byte)(command ^ 0xFF) }, "command 0x" + command.ToString("X2"));
        }

        private void Address(uint address)
        {
            byte[] bytes = { (byte)(address >> 24), (byte)(address >> 16), (byte)(address >> 8), (byte)address, 0 };
            bytes[4] = (byte)(bytes[0] ^ bytes[1] ^ bytes[2] ^ bytes[3]);
            Send(bytes, "address 0x" + address.ToString("X8"));
        }

        /// <summary>
        /// Writes the bytes and waits for the robot's ACK.
        /// </summary>
        private void Send(byte[] bytes, string what)
        {
            port.Write(bytes, 0, bytes.Length);
            int answer;
            try
            {
                answer = port.ReadByte();
            }
            catch (TimeoutException)
            {
                throw new TimeoutException("The robot did not answer the " + what);
            }
            if (answer != ACK)
                throw new InvalidDataException("The robot refused the " + what);
        }

        public void Dispose()
        {
            port.Close();
        }
    }
}
