// Stands in for the SharpAESCrypt package: reads files in the AES Crypt stream format, versions 1
// and 2 ("AES", version, reserved octet, [v2: extensions], 16-octet IV, 48-octet IV+key block
// encrypted with the password key, its HMAC-SHA256, AES-256-CBC ciphertext, one octet holding the
// plaintext length modulo 16, HMAC-SHA256 of the ciphertext). The password key is the IV padded to
// 32 octets and hashed 8192 times with SHA-256 together with the UTF-16LE password.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SharpAESCrypt
{
    public class SharpAESCrypt
    {
        private const int IV_SIZE = 16;
        private const int KEY_SIZE = 32;
        private const int HMAC_SIZE = 32;
        private const int BLOCK_SIZE = 16;
        private const int KEY_DERIVATION_ROUNDS = 8192;

        /// <summary>
        /// Decrypts in_file into out_file; a wrong password or a damaged file throws
        /// CryptographicException and leaves out_file unwritten.
        /// </summary>
        public static void Decrypt(string password, string in_file, string out_file)
        {
            byte[] file = File.ReadAllBytes(in_file);
            if (file.Length < 5 || Encoding.ASCII.GetString(file, 0, 3) != "AES")
                throw new CryptographicException("Not an AES Crypt file: " + in_file);
            byte version = file[3];
            // A version 0 file is rejected here with CryptographicException, unlike the
            // SharpAESCrypt package, which also reads that older stream format.
            if (version != 1 && version != 2)
                throw new CryptographicException("Unsupported AES Crypt stream version " + version);
            int position = 5;

            if (version == 2)
            {
                // Extensions: a big-endian length, then that many octets; a zero length ends them.
                int length;
                do
                {
                    Require(file, position, 2);
                    length = (file[position] << 8) | file[position + 1];
                    position += 2 + length;
                }
                while (length != 0);
            }

            Require(file, position, IV_SIZE + IV_SIZE + KEY_SIZE + HMAC_SIZE);
            byte[] iv = Slice(file, position, IV_SIZE);
            byte[] key_block = Slice(file, position + IV_SIZE, IV_SIZE + KEY_SIZE);
            byte[] key_block_hmac = Slice(file, position + IV_SIZE + IV_SIZE + KEY_SIZE, HMAC_SIZE);
            position += IV_SIZE + IV_SIZE + KEY_SIZE + HMAC_SIZE;

            byte[] password_key = Password_key(iv, password);
            using (HMACSHA256 hmac = new HMACSHA256(password_key))
            {
                if (!hmac.ComputeHash(key_block).SequenceEqual(key_block_hmac))
                    throw new CryptographicException("Invalid password or corrupted data");
            }

            byte[] session = Aes_cbc_decrypt(password_key, iv, key_block);
            byte[] session_iv = Slice(session, 0, IV_SIZE);
            byte[] session_key = Slice(session, IV_SIZE, KEY_SIZE);

            int cipher_length = file.Length - position - 1 - HMAC_SIZE;
            if (cipher_length < 0 || cipher_length % BLOCK_SIZE != 0)
                throw new CryptographicException("Corrupted AES Crypt file: " + in_file);
            byte[] cipher = Slice(file, position, cipher_length);
            int last_block_length = file[position + cipher_length] & 0x0F;
            byte[] cipher_hmac = Slice(file, position + cipher_length + 1, HMAC_SIZE);

            using (HMACSHA256 hmac = new HMACSHA256(session_key))
            {
                if (!hmac.ComputeHash(cipher).SequenceEqual(cipher_hmac))
                    throw new CryptographicException("Corrupted AES Crypt file: message authentication failed");
            }

            byte[] plain = Aes_cbc_decrypt(session_key, session_iv, cipher);
            int plain_length = plain.Length;
            if (last_block_length != 0)
                plain_length -= BLOCK_SIZE - last_block_length;

            using (FileStream output = new FileStream(out_file, FileMode.Create, FileAccess.Write))
            {
                output.Write(plain, 0, plain_length);
            }
        }

        private static byte[] Password_key(byte[] iv, string password)
        {
            byte[] digest = new byte[KEY_SIZE];
            Array.Copy(iv, digest, IV_SIZE);
            byte[] password_bytes = Encoding.Unicode.GetBytes(password);

            using (SHA256 sha = SHA256.Create())
            {
                byte[] input = new byte[KEY_SIZE + password_bytes.Length];
                Array.Copy(password_bytes, 0, input, KEY_SIZE, password_bytes.Length);
                for (int i = 0; i < KEY_DERIVATION_ROUNDS; i++)
                {
                    Array.Copy(digest, input, KEY_SIZE);
                    digest = sha.ComputeHash(input);
                }
            }
            return digest;
        }

        private static byte[] Aes_cbc_decrypt(byte[] key, byte[] iv, byte[] data)
        {
            using (Aes aes = Aes.Create())
            {
                aes.KeySize = KEY_SIZE * 8;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.None;
                using (ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
                {
                    return decryptor.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }

        private static void Require(byte[] file, int position, int count)
        {
            if (position + count > file.Length)
                throw new CryptographicException("Corrupted AES Crypt file: it ends too early");
        }

        private static byte[] Slice(byte[] data, int offset, int count)
        {
            byte[] slice = new byte[count];
            Array.Copy(data, offset, slice, 0, count);
            return slice;
        }
    }
}
