using System;
using System.Collections.Generic;

namespace Server
{
    /// <summary>
    /// Sizes of the fields in a DFU frame, in bytes.
    /// </summary>
    public enum DeviceCommunicationPackages
    {
        ThreeByte = 3
    }

    /// <summary>
    /// CRCs of the DFU link: the 32-bit image CRC the STM32 CRC unit computes, and the one-byte
    /// frame check.
    /// </summary>
    public class TalsaTecCrc
    {
        private const int FRAME_CHECK_POLYNOMIAL = 0x07;

        private readonly uint polynomial;
        private readonly uint initial;
        private readonly uint[] table;

        public TalsaTecCrc(uint polynomial, uint initial)
        {
            this.polynomial = polynomial;
            this.initial = initial;
            table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint crc = i << 24;
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 0x80000000) != 0 ? (crc << 1) ^ polynomial : crc << 1;
                table[i] = crc;
            }
        }

        /// <summary>
        /// CRC of data as the STM32 CRC unit gives it over the same bytes in flash: each 32-bit word
        /// is read least significant byte first (as the MCU loads it from memory) and fed in most
        /// significant bit first, no reflection, no final xor. A last partial word is padded with
        /// 0xFF, as erased flash reads. The work is kept between calls on a growing prefix of the
        /// same image: place is the number of bytes already folded in, calc the CRC after each
        /// word so far; pass 0 and an empty list to start over. Mode "stm32fast" uses a table,
        /// "stm32" works bit by bit, with the same result; "big" is the bit order of the unit.
        /// </summary>
        public uint Crc_compute(byte[] data, ref int place, ref List<int> calc, string mode = "stm32", string endian = "big")
        {
            if (mode != "stm32" && mode != "stm32fast")
                throw new ArgumentException("Unknown CRC mode " + mode, nameof(mode));
            if (endian != "big")
                throw new ArgumentException("Unknown CRC bit order " + endian, nameof(endian));

            bool fast = mode == "stm32fast";
            int words = data.Length / 4;
            int done = Math.Min(place / 4, calc.Count);
            uint crc;

            if (words <= done)
            {
                crc = words == 0 ? initial : (uint)calc[words - 1];
            }
            else
            {
                if (calc.Count > done)
                    calc.RemoveRange(done, calc.Count - done);
                crc = done == 0 ? initial : (uint)calc[done - 1];
                for (int word = done; word < words; word++)
                {
                    crc = Crc_word(crc, Read_word(data, word * 4), fast);
                    calc.Add((int)crc);
                }
                place = words * 4;
            }

            int rest = data.Length % 4;
            if (rest > 0)
            {
                byte[] last = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF };
                Array.Copy(data, words * 4, last, 0, rest);
                crc = Crc_word(crc, Read_word(last, 0), fast);
            }
            return crc;
        }

        private static uint Read_word(byte[] data, int start)
        {
            return (uint)(data[start] | (data[start + 1] << 8) | (data[start + 2] << 16) | (data[start + 3] << 24));
        }

        private uint Crc_word(uint crc, uint word, bool fast)
        {
            crc ^= word;
            if (fast)
            {
                for (int i = 0; i < 4; i++)
                    crc = (crc << 8) ^ table[crc >> 24];
            }
            else
            {
                for (int bit = 0; bit < 32; bit++)
                    crc = (crc & 0x80000000) != 0 ? (crc << 1) ^ polynomial : crc << 1;
            }
            return crc;
        }

        /// <summary>
        /// One-byte check of a DFU frame payload: CRC-8 with polynomial 0x07 starting from seed,
        /// most significant bit first, no final xor.
        /// </summary>
        public static int Encode(int seed, List<byte> data)
        {
            int crc = seed & 0xFF;
            foreach (byte value in data)
            {
                crc ^= value;
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 0x80) != 0 ? ((crc << 1) ^ FRAME_CHECK_POLYNOMIAL) & 0xFF : (crc << 1) & 0xFF;
            }
            return crc;
        }
    }
}
