using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Server
{
    /// <summary>
    /// Conversions shared by the device APIs, the test engine and the table loaders. Multi-byte
    /// values are written and read least significant byte first.
    /// </summary>
    public static class GlobalFunctions
    {
        /// <summary>
        /// Turns an enum item name into text for the user: "Factory_default_hardware" gives
        /// "Factory default hardware".
        /// </summary>
        public static string Convert_enum_item_to_string(string enum_item)
        {
            return enum_item.Replace('_', ' ');
        }

        /// <summary>
        /// Four bytes, least significant first.
        /// </summary>
        public static byte[] Convert_long_value_to_byte_array(uint value)
        {
            return new byte[]
            {
                (byte)(value & 0xFF),
                (byte)((value >> 8) & 0xFF),
                (byte)((value >> 16) & 0xFF),
                (byte)((value >> 24) & 0xFF)
            };
        }

        /// <summary>
        /// Two bytes, least significant first; read back by Convert_byte_array_to_ushort_value.
        /// </summary>
        public static byte[] Convert_short_value_to_byte_array(short value)
        {
            return new byte[]
            {
                (byte)(value & 0xFF),
                (byte)((value >> 8) & 0xFF)
            };
        }

        /// <summary>
        /// The two bytes at start, least significant first.
        /// </summary>
        public static ushort Convert_byte_array_to_ushort_value(byte[] data, int start)
        {
            return (ushort)(data[start] | (data[start + 1] << 8));
        }

        /// <summary>
        /// Writes the pairs as "range1:range2" groups joined by ';', each range a comma list, for
        /// example "0,1:12,0;2:5". Read back by Convert_db_complex_string_to_list.
        /// </summary>
        public static string Convert_db_complex_list_to_string(List<GlobalVariables.DBComplexStringParse> list)
        {
            StringBuilder text = new StringBuilder();
            foreach (GlobalVariables.DBComplexStringParse item in list)
            {
                if (text.Length > 0)
                    text.Append(';');
                text.Append(string.Join(",", item.range1));
                text.Append(':');
                text.Append(string.Join(",", item.range2));
            }
            return text.ToString();
        }

        /// <summary>
        /// Reads "range1:range2" groups joined by ';' (for example "0-1:12,0;2:5" or, for a fail
        /// branch, "12,13:30,31"); range1[i] pairs with range2[i]. A list item "a-b" stands for a to b
        /// inclusive; a doubled "--" is a minus sign, so "--5" is -5, and so is a single leading
        /// "-5". An empty string gives an empty list.
        /// </summary>
        public static List<GlobalVariables.DBComplexStringParse> Convert_db_complex_string_to_list(string text)
        {
            List<GlobalVariables.DBComplexStringParse> result = new List<GlobalVariables.DBComplexStringParse>();
            if (string.IsNullOrWhiteSpace(text))
                return result;

            foreach (string group in text.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (string.IsNullOrWhiteSpace(group))
                    continue;
                string[] parts = group.Split(':');
                GlobalVariables.DBComplexStringParse item = new GlobalVariables.DBComplexStringParse();
                item.range1 = Parse_db_range_list(parts[0]);
                if (parts.Length > 1)
                    item.range2 = Parse_db_range_list(parts[1]);
                result.Add(item);
            }
            return result;
        }

        private static List<int> Parse_db_range_list(string text)
        {
            List<int> values = new List<int>();
            foreach (string raw_item in text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // A doubled "--" is a minus sign; a single '-' after the first character joins the
                // two ends of a range.
                string item = raw_item.Trim().Replace("--", "~");
                if (item.Length == 0)
                    continue;
                int dash = item.IndexOf('-', 1);
                if (dash > 0)
                {
                    int first = int.Parse(item.Substring(0, dash).Replace('~', '-'));
                    int last = int.Parse(item.Substring(dash + 1).Replace('~', '-'));
                    for (int value = first; value <= last; value++)
                        values.Add(value);
                }
                else
                {
                    values.Add(int.Parse(item.Replace('~', '-')));
                }
            }
            return values;
        }

        /// <summary>
        /// "1,2,3" gives 1, 2, 3.
        /// </summary>
        public static List<int> Convert_db_string_format_to_List_int(string text)
        {
            return Convert_db_string_format_to_List(text).Select(int.Parse).ToList();
        }

        /// <summary>
        /// "a, b,c" gives "a", "b", "c".
        /// </summary>
        public static List<string> Convert_db_string_format_to_List(string text)
        {
            return text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                       .Select(item => item.Trim())
                       .Where(item => item.Length > 0)
                       .ToList();
        }

        /// <summary>
        /// Checksum of an API packet: the low byte of the sum of the first length - 1 bytes (the
        /// length counts the checksum itself), leaving out the byte at COM_PACKET_INDEX_INDICATION_2.
        /// </summary>
        public static byte Check_sum(byte[] data, byte length)
        {
            int sum = 0;
            for (int i = 0; i < length - 1 && i < data.Length; i++)
            {
                if (i == GlobalVariables.COM_PACKET_INDEX_INDICATION_2)
                    continue;
                sum += data[i];
            }
            return (byte)(sum & 0xFF);
        }

        /// <summary>
        /// Appends the bytes to the file, creating it when missing.
        /// </summary>
        public static void Append_all_bytes(string path, byte[] bytes)
        {
            using (FileStream stream = new FileStream(path, FileMode.Append, FileAccess.Write))
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }
    }
}
