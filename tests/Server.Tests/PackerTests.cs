using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using static Server.GlobalVariables;

namespace Server.Tests
{
    /// <summary>
    /// Firmware packages: .rks packing of .bin and .hex images, reading them back,
    /// the header rules, AES Crypt decryption.
    /// </summary>
    [Collection("Manager")]
    public class PackerTests
    {
        /// <summary>
        /// An image of size bytes that does not repeat and hardly compresses.
        /// </summary>
        public static byte[] Image(int size, int seed)
        {
            byte[] image = new byte[size];
            new Random(seed).NextBytes(image);
            return image;
        }

        /// <summary>
        /// A folder for the tests' source images (the code copies .hex files to its temp folder).
        /// </summary>
        public static string Folder(string file)
        {
            string folder = Path.Combine(Path.GetTempPath(), "firmware-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(folder);
            Directory.CreateDirectory(DirectoryHelper.TempPath);
            return Path.Combine(folder, file);
        }

        /// <summary>
        /// Places the hex2bin stand-in where the code runs hex2bin.exe.
        /// </summary>
        internal static void Install_hex2bin()
        {
            File.Copy(Path.Combine(SerialLink.Repo_root(), "stubs", "hex2bin", "hex2bin"), Path.Combine(DirectoryHelper.ProgramDataPath, "hex2bin.exe"), true);
        }

        /// <summary>
        /// Writes image as Intel HEX at address, in 16-byte records.
        /// </summary>
        internal static void Write_intel_hex(string path, byte[] image, uint address)
        {
            StringBuilder hex = new StringBuilder();
            Action<int, int, byte[]> record = (offset, type, data) =>
            {
                byte[] line = new byte[] { (byte)data.Length, (byte)(offset >> 8), (byte)offset, (byte)type }.Concat(data).ToArray();
                hex.Append(':').Append(BitConverter.ToString(line).Replace("-", "")).AppendFormat("{0:X2}\n", (byte)-line.Sum(b => b));
            };
            for (int at = 0; at < image.Length; at += 16)
            {
                uint here = address + (uint)at;
                if (at == 0 || (here & 0xFFFF) < 16)
                    record(0, 4, new byte[] { (byte)(here >> 24), (byte)(here >> 16) });
                record((int)(here & 0xFFFF), 0, image.Skip(at).Take(16).ToArray());
            }
            record(0, 1, new byte[0]);
            File.WriteAllText(path, hex.ToString());
        }

        /// <summary>
        /// A package of the given images (target, path), versions 1.2.3, 1.2.4 ...
        /// </summary>
        public static byte[] Pack(string name, params (PackerFile.PackerTargetType target, string path)[] images)
        {
            string package = Path.Combine(DirectoryHelper.TempPath, name + ".rks");
            List<PackerFile> files = images.Select((image, i) => new PackerFile(image.target, "STM32", image.path, 0x1000 * i, 0x8000000 + 0x20000 * i, 1, 2, 3 + i)).ToList();
            Packer.Packer_rks_file(files, package, name, "");
            return File.ReadAllBytes(package);
        }

        [Fact]
        public void Packs_bin_and_hex_images_and_reads_them_back()
        {
            Install_hex2bin();
            byte[] controller = Image(5000, 1);
            byte[] monitor = Image(4099, 2);
            string bin = Folder("packer_controller.bin");
            string hex = Folder("packer_monitor.hex");
            File.WriteAllBytes(bin, controller);
            Write_intel_hex(hex, monitor, 0x08004000);

            byte[] package = Pack("packer_test", (PackerFile.PackerTargetType.Controller, bin), (PackerFile.PackerTargetType.Monitor, hex));
            List<Packer.Fw_file> files = Packer.Unpack_fw_info(package);

            Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), Encoding.ASCII.GetString(package, 6, 8));
            Assert.Equal(2, files.Count);
            for (int i = 0; i < 2; i++)
            {
                byte[] image = i == 0 ? controller : monitor;
                Packer.Fw_file file = files[i];
                Assert.Equal(new[] { i, 1, 0x1000 * i, 0x8000000 + 0x20000 * i, 1, 2, 3 + i, image.Length },
                             new[] { file.target, file.STM32, file.fbuff_offset, file.target_offset, file.major, file.minor, file.patch, file.size });
                Assert.Equal(image, package.Skip(file.start_addr).Take(file.size).ToArray());
                Assert.Equal(Stm32_crc(image), file.crc);
            }
        }

        /// <summary>
        /// The STM32 CRC unit's CRC (polynomial 0x04C11DB7, initial 0xFFFFFFFF, little-endian words
        /// fed most significant bit first, last partial word padded with 0xFF), bit by bit.
        /// </summary>
        private static uint Stm32_crc(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            for (int at = 0; at < data.Length; at += 4)
            {
                for (int i = 3; i >= 0; i--)
                {
                    crc ^= (uint)(at + i < data.Length ? data[at + i] : 0xFF) << 24;
                    for (int bit = 0; bit < 8; bit++)
                        crc = (crc & 0x80000000) != 0 ? (crc << 1) ^ 0x04C11DB7 : crc << 1;
                }
            }
            return crc;
        }

        [Theory]
        [InlineData(-1)]    // no data
        [InlineData(0)]     // header length 0
        [InlineData(1)]     // header length beyond the data
        [InlineData(10)]    // subheader cut
        [InlineData(2)]     // image and CRC cut
        public void Bad_or_truncated_packages_are_refused(int damage)
        {
            File.WriteAllBytes(Folder("packer_rules.bin"), Image(300, 3));
            byte[] package = Pack("packer_rules", (PackerFile.PackerTargetType.Controller, Folder("packer_rules.bin")));
            int header = package[0];
            byte[] bad = damage == -1 ? new byte[0]
                       : damage == 0 ? new byte[] { 0 }.Concat(package.Skip(1)).ToArray()
                       : damage == 1 ? package.Take(header - 1).ToArray()
                       : damage == 10 ? package.Take(header + 10).ToArray()
                       : package.Take(package.Length - damage).ToArray();

            Assert.Throws<InvalidDataException>(() => Packer.Unpack_fw_info(bad));
        }

        [Fact]
        public void Decrypts_an_aes_crypt_package_with_its_password()
        {
            byte[] package = Encoding.ASCII.GetBytes("a package of 37 bytes, not 16-aligned");
            string encrypted = Folder("packer_test.rks.aes");
            Aes_crypt(encrypted, package, "s3cret pass");

            Assert.Equal(package, Packer.Decrypt_rks_fie(encrypted, "s3cret pass"));
            Assert.Throws<CryptographicException>(() => Packer.Decrypt_rks_fie(encrypted, "wrong"));
        }

        /// <summary>
        /// Writes plain as an AES Crypt version 2 file: header with an empty extension, IV, the
        /// session IV and key encrypted with the password key and their HMAC, the AES-256-CBC
        /// ciphertext, the plain length modulo 16 and the ciphertext's HMAC.
        /// </summary>
        private static void Aes_crypt(string path, byte[] plain, string password)
        {
            byte[] iv = Image(16, 4), session_iv = Image(16, 5), session_key = Image(32, 6);
            byte[] key = iv.Concat(new byte[16]).ToArray();
            using (SHA256 sha = SHA256.Create())
            {
                for (int i = 0; i < 8192; i++)
                    key = sha.ComputeHash(key.Concat(Encoding.Unicode.GetBytes(password)).ToArray());
            }
            byte[] key_block = Aes_cbc(key, iv, session_iv.Concat(session_key).ToArray());
            int padding = 16 - plain.Length % 16;
            byte[] cipher = Aes_cbc(session_key, session_iv, plain.Concat(Enumerable.Repeat((byte)padding, padding % 16)).ToArray());

            List<byte> file = new List<byte>(Encoding.ASCII.GetBytes("AES")) { 2, 0, 0, 4, 0, 0, 0, 0, 0, 0 };
            file.AddRange(iv);
            file.AddRange(key_block);
            file.AddRange(new HMACSHA256(key).ComputeHash(key_block));
            file.AddRange(cipher);
            file.Add((byte)(plain.Length % 16));
            file.AddRange(new HMACSHA256(session_key).ComputeHash(cipher));
            File.WriteAllBytes(path, file.ToArray());
        }

        private static byte[] Aes_cbc(byte[] key, byte[] iv, byte[] data)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.None;
                using (ICryptoTransform encryptor = aes.CreateEncryptor(key, iv))
                    return encryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }
    }
}
