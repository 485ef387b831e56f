/*
 * Writes and reads a firmware package made of a short text header followed by one block per
 * firmware image. Packer_rks_file writes the header, which holds its own length, "MTD", the date,
 * the package name and the image count. It then appends, for each image, a SUBHEADER_LEN-byte
 * subheader, the image bytes and a 4-byte CRC, turning .hex inputs into .bin through an external
 * hex2bin tool first. Unpack_fw_info walks the same layout in a byte array and returns Fw_file
 * records. These records hold offsets into that array rather than copies of the images.
 * Decrypt_rks_fie turns an encrypted package into such a byte array by way of a temporary file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using static Server.GlobalVariables;
using static Server.GlobalFunctions;

namespace Server
{
    public static class Packer
    {
        public const int DATA_OFFSET = 0;
        public const int HEADER_LEN = 0;
        public const int TARGET_LEN = 1;
        public const int MCU_LEN = 1;
        public const int FBUFF_OFFSET_LEN = 4;
        public const int TARGET_OFFSET_LEN = 4;
        public const int MAJOR_VERSION_LEN = 1;
        public const int MINOR_VERSION_LEN = 1;
        public const int PATCH_VERSION_LEN = 1;
        public const int FW_SIZE_LEN = 4;
        /// <summary>
        /// Adds up to 17 bytes, laid out in the same order in which Packer_rks_file writes them and
        /// Unpack_fw_info reads them.
        /// </summary>
        public const int SUBHEADER_LEN = TARGET_LEN + MCU_LEN + FBUFF_OFFSET_LEN + TARGET_OFFSET_LEN + MAJOR_VERSION_LEN + MINOR_VERSION_LEN + PATCH_VERSION_LEN + FW_SIZE_LEN;
        public const int CRC_LEN = 4;
        /// <summary>
        /// The header's first byte is its total length, so the first subheader begins at that
        /// offset.
        /// </summary>
        private const int HEADER_SIZE_INDEX = 0;

        /// <summary>
        /// SharpAESCrypt decrypts the input into a fixed temporary file. The whole file is then
        /// read into memory and the temporary file is deleted.
        /// </summary>
        public static byte[] Decrypt_rks_fie(string input_rks_file, string password = "")
        {
            SharpAESCrypt.SharpAESCrypt.Decrypt(password, input_rks_file, DirectoryHelper.TempPath + "\\rk_decrypt_file.text");
            byte[] decrypted_data;
            {
                BinaryReader reader = new BinaryReader(new FileStream(DirectoryHelper.TempPath + "\\rk_decrypt_file.text", FileMode.Open, FileAccess.Read, FileShare.None));
                reader.BaseStream.Position = 0;
                decrypted_data = reader.ReadBytes((int)reader.BaseStream.Length);
                reader.Close();
            }
            // The decrypted copy on disk is removed once its bytes are in memory.
            File.Delete(DirectoryHelper.TempPath + "\\rk_decrypt_file.text");
            if (password == "")
            {
                return decrypted_data;
            }
            else
            {
                return decrypted_data;
            }
        }

        public static void Packer_rks_file(List<PackerFile> packer_files, string output_rks_file, string output_rks_file_name, string password)
        {
            try
            {
                // Everything that follows is appended, so any old output must go first or the new
                // package would land after the old one.
                File.Delete(output_rks_file);
                int file_count = packer_files.Count;
                string current_date;
                // The date chars are picked by position from a fixed dd/MM/yyyy form.
                current_date = DateTime.Now.Date.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                // Each header field is one char, with spaces between fields. The header is 20
                // chars plus the length of output_rks_file_name; a name of 8 chars gives 28.
                List<char> header = new List<char>();
                header.Add(' ');
                header.Add(' '); //header size
                header.AddRange("MTD".ToCharArray());
                header.Add(' ');
                // Indexes 6 to 9, 3 to 4 and 0 to 1 of dd/MM/yyyy give the year, month and day, so
                // the header holds the date as yyyyMMdd.
                header.Add(current_date[6]);
                header.Add(current_date[7]);
                header.Add(current_date[8]);
                header.Add(current_date[9]);
                header.Add(current_date[3]);
                header.Add(current_date[4]);
                header.Add(current_date[0]);
                header.Add(current_date[1]);
                header.Add(' ');
                header.AddRange(output_rks_file_name.ToCharArray());
                header.Add(' ');
                header.Add('1');
                header.Add(' ');
                header.Add(' ');
                // The image count is a single char and is the header's last byte. Unpack_fw_info
                // reads it from there.
                header.Add(Convert.ToChar(file_count));
                // Replaces the first placeholder with the final header length, which counts this
                // byte as well. With an 8-char name this is 28, and the reader's first subheader
                // starts at index 28.
                header[0] = Convert.ToChar(header.Count());
                File.AppendAllText(output_rks_file, string.Join("", header.ToArray()));
                foreach (PackerFile packer_file in packer_files)
                {
                    // A .hex file is copied into the temp folder so that conversion runs on the
                    // copy. The path is then moved to a .bin of the same name next to it, which is
                    // where the code expects hex2bin's output.
                    if (packer_file.Bin_file.Contains(".hex"))
                    {
                        File.Copy(packer_file.Bin_file, DirectoryHelper.TempPath + "\\" + Path.GetFileName(packer_file.Bin_file), true);
                        packer_file.Bin_file = DirectoryHelper.TempPath + "\\" + Path.GetFileName(packer_file.Bin_file);
                        Convert_hex_file_to_bin_file(packer_file.Bin_file);
                        string new_file_name = Path.ChangeExtension(packer_file.Bin_file, null) + ".bin";
                        packer_file.Bin_file = new_file_name;
                    }
                    uint crc = 0;
                    // The polynomial 0x04C11DB7 with the initial value 0xFFFFFFFF are the standard
                    // CRC-32 parameters.
                    TalsaTecCrc image_crc = new TalsaTecCrc(0x04C11DB7, 0xFFFFFFFF);
                    List<byte> list_packer_file = new List<byte>();
                    // The size written to the subheader is the on-disk length of the .bin, which
                    // is also the number of image bytes appended below.
                    long bin_file_size = new System.IO.FileInfo(packer_file.Bin_file).Length;
                    {
                        BinaryReader reader = new BinaryReader(new FileStream(packer_file.Bin_file, FileMode.Open, FileAccess.Read, FileShare.None));
                        reader.BaseStream.Position = 0;
                        byte[] data_array = reader.ReadBytes((int)reader.BaseStream.Length);
                        reader.Close();
                        List<int> word_crcs = new List<int>(data_array.Length / 4);
                        int crc_place = 0;
                        crc = image_crc.Crc_compute(data_array, ref crc_place, ref word_crcs);
                        list_packer_file.Add((byte)(packer_file.Target).GetHashCode());
                        // The MCU byte is always 1. Unpack_fw_info reads it back into the STM32
                        // field.
                        list_packer_file.Add(1);
                        // BitConverter uses machine byte order, and Unpack_fw_info reads these
                        // values with BitConverter too, so the two stay consistent.
                        byte[] byte_data = BitConverter.GetBytes(packer_file.Fbuff_offset);
                        list_packer_file.Add(byte_data[0]);
                        list_packer_file.Add(byte_data[1]);
                        list_packer_file.Add(byte_data[2]);
                        list_packer_file.Add(byte_data[3]);
                        byte_data = BitConverter.GetBytes(packer_file.Target_offset);
                        list_packer_file.Add(byte_data[0]);
                        list_packer_file.Add(byte_data[1]);
                        list_packer_file.Add(byte_data[2]);
                        list_packer_file.Add(byte_data[3]);
                        // Each version part must fit in one byte; Convert.ToByte throws on
                        // out-of-range numeric values.
                        list_packer_file.Add(Convert.ToByte(packer_file.Version_major));
                        list_packer_file.Add(Convert.ToByte(packer_file.Version_minor));
                        list_packer_file.Add(Convert.ToByte(packer_file.Version_patch));
                        byte_data = BitConverter.GetBytes((int)bin_file_size);
                        list_packer_file.Add(byte_data[0]);
                        list_packer_file.Add(byte_data[1]);
                        list_packer_file.Add(byte_data[2]);
                        list_packer_file.Add(byte_data[3]);
                        list_packer_file.AddRange(data_array);
                        // The CRC follows the image bytes, matching where the reader expects it
                        // once it has skipped the image size.
                        byte_data = BitConverter.GetBytes(crc);
                        list_packer_file.Add(byte_data[0]);
                        list_packer_file.Add(byte_data[1]);
                        list_packer_file.Add(byte_data[2]);
                        list_packer_file.Add(byte_data[3]);
                    }
                    // Each image block is appended as soon as it is built, so the file grows one
                    // image at a time.
                    Append_all_bytes(output_rks_file, list_packer_file.ToArray());
                }
            }
            catch (Exception ex)
            {
                // Errors are logged by the shared handler and rethrown, so the caller does not
                // take an incomplete package for a whole one.
                Manager.Catch_exception(ex);
                throw;
            }
        }

        public static List<Fw_file> Unpack_fw_info(Byte[] rks_file_data)
        {
            // Rejects input that has no usable header: a null or empty array, a header length of
            // zero, or a header length beyond the array.
            if (rks_file_data == null || rks_file_data.Length == 0 || rks_file_data[HEADER_SIZE_INDEX] == 0 || rks_file_data[HEADER_SIZE_INDEX] > rks_file_data.Length)
            {
                throw new InvalidDataException("Invalid firmware package header.");
            }
            // The image count is the last byte of the header, at index header length minus 1.
            int file_count = rks_file_data[rks_file_data[HEADER_SIZE_INDEX] - 1];
            List<Fw_file> FW_files = new List<Fw_file>();
            int FW_data_index = rks_file_data[HEADER_SIZE_INDEX];
            for (int i = 0; i < file_count; i++)
            {
                Fw_file file = new Fw_file();

                // At least 17 subheader bytes must remain before any field is read.
                if ((long)FW_data_index + SUBHEADER_LEN > rks_file_data.Length)
                {
                    throw new InvalidDataException("Truncated firmware package.");
                }
                file.target = rks_file_data[FW_data_index];
                FW_data_index += TARGET_LEN;
                file.STM32 = rks_file_data[FW_data_index];
                FW_data_index += MCU_LEN;
                // The Take argument simplifies to FBUFF_OFFSET_LEN, so exactly 4 bytes are
                // converted. The same pattern reads the other 4-byte fields.
                file.fbuff_offset = BitConverter.ToInt32(rks_file_data.Skip(FW_data_index).Take(FW_data_index + FBUFF_OFFSET_LEN - FW_data_index).ToArray(), 0);
                FW_data_index += FBUFF_OFFSET_LEN;
                file.target_offset = BitConverter.ToInt32(rks_file_data.Skip(FW_data_index).Take(FW_data_index + TARGET_OFFSET_LEN - FW_data_index).ToArray(), 0);
                FW_data_index += TARGET_OFFSET_LEN;
                file.major = rks_file_data[FW_data_index];
                FW_data_index += MAJOR_VERSION_LEN;
                file.minor = rks_file_data[FW_data_index];
                FW_data_index += MINOR_VERSION_LEN;
                file.patch = rks_file_data[FW_data_index];
                FW_data_index += PATCH_VERSION_LEN;
                file.size = BitConverter.ToInt32(rks_file_data.Skip(FW_data_index).Take(FW_data_index + FW_SIZE_LEN - FW_data_index).ToArray(), 0);
                FW_data_index += FW_SIZE_LEN;
                // A negative size, or one that puts the image plus its CRC past the array's end,
                // is rejected. This keeps the CRC read below in range.
                if (file.size < 0 || (long)FW_data_index + file.size + CRC_LEN > rks_file_data.Length)
                {
                    throw new InvalidDataException("Invalid firmware image size in package.");
                }
                // start_addr is the index of the image's first byte in rks_file_data. The image is
                // not copied out.
                file.start_addr = FW_data_index;
                FW_data_index += file.size;
                // The CRC bytes are read as a signed int and reinterpreted as uint, so values with
                // the top bit set keep their bit pattern.
                file.crc = (uint)BitConverter.ToInt32(rks_file_data.Skip(FW_data_index).Take(FW_data_index + CRC_LEN - FW_data_index).ToArray(), 0);
                FW_data_index += CRC_LEN;
                FW_files.Add(file);
            }
            return FW_files;
        }
        /// <summary>
        /// One record per image. The fields mirror the subheader in order, plus start_addr and the
        /// trailing CRC.
        /// </summary>
        public class Fw_file
        {
            public int target;
            public int STM32;
            public int fbuff_offset;
            public int target_offset;
            public int major;
            public int minor;
            public int patch;
            public int size;
            public int start_addr;
            public uint crc;
        }
        /// <summary>
        /// Runs hex2bin.exe from ROBOTOOLS_LOCAL_FOLDER in a hidden window and blocks until it
        /// exits, so the caller can rely on the conversion having finished.
        /// </summary>
        public static void Convert_hex_file_to_bin_file(string file_path) {
            try
            {
                System.Diagnostics.Process convert_process = new System.Diagnostics.Process();
                string hex2bin_path = ROBOTOOLS_LOCAL_FOLDER + "\\hex2bin.exe";
                convert_process.StartInfo.FileName = hex2bin_path;
                // The path is wrapped in quotes so a path with spaces reaches hex2bin as one
                // argument.
                convert_process.StartInfo.Arguments = " \"" + file_path + "\"";
                convert_process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                convert_process.Start();
                convert_process.WaitForExit();
                convert_process.Dispose();
            }
            catch (Exception ex)
            {
                // Logged and rethrown: without hex2bin there is no .bin for the caller to take.
                Manager.Catch_exception(ex);
                throw;
            }
        }
    }
}
