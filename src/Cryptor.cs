using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ElroNex
{
    /// <summary>
    /// Encrypts the offline cache. A key string (empty is allowed) is stretched with PBKDF2 into an
    /// AES-256 key and an HMAC-SHA256 key. Output is Base64 of IV + ciphertext + tag, so it can be
    /// stored as text. A wrong key or damaged text makes DecryptText throw a
    /// CryptographicException. Safe to call from several threads.
    /// </summary>
    public class Cryptor
    {
        public static readonly Cryptor Instance = new Cryptor();

        private const int Iterations = 10000;
        private const int IVSize = 16;
        private const int TagSize = 32;
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("ElroNex.OfflineCache.v1");

        // Derived keys per key string, so PBKDF2 runs once per key and not once per record.
        private readonly ConcurrentDictionary<string, byte[]> _keys = new ConcurrentDictionary<string, byte[]>();

        private Cryptor() { }

        public string EncryptText(string text, string key)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            byte[] keys = GetKeys(key);
            byte[] plain = Encoding.UTF8.GetBytes(text);

            using (Aes aes = Aes.Create())
            {
                aes.Key = GetEncryptionKey(keys);
                aes.GenerateIV();
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    {
                        byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                        ms.Write(cipher, 0, cipher.Length);
                    }
                    using (HMACSHA256 hmac = new HMACSHA256(GetMacKey(keys)))
                    {
                        byte[] tag = hmac.ComputeHash(ms.GetBuffer(), 0, (int)ms.Length);
                        ms.Write(tag, 0, tag.Length);
                    }
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        public string DecryptText(string cipher, string key)
        {
            if (cipher == null)
                throw new ArgumentNullException("cipher");

            byte[] data;
            try
            {
                data = Convert.FromBase64String(cipher);
            }
            catch (FormatException e)
            {
                throw new CryptographicException("The encrypted text is not valid.", e);
            }
            if (data.Length < IVSize + 16 + TagSize)
                throw new CryptographicException("The encrypted text is not valid.");

            byte[] keys = GetKeys(key);
            int bodyLength = data.Length - TagSize;
            using (HMACSHA256 hmac = new HMACSHA256(GetMacKey(keys)))
            {
                byte[] tag = hmac.ComputeHash(data, 0, bodyLength);
                // Compares every byte so the time taken does not tell where a mismatch is.
                int diff = 0;
                for (int i = 0; i < TagSize; i++)
                {
                    diff |= tag[i] ^ data[bodyLength + i];
                }
                if (diff != 0)
                    throw new CryptographicException("Wrong key or damaged encrypted text.");
            }

            using (Aes aes = Aes.Create())
            {
                aes.Key = GetEncryptionKey(keys);
                byte[] iv = new byte[IVSize];
                Buffer.BlockCopy(data, 0, iv, 0, IVSize);
                aes.IV = iv;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, IVSize, bodyLength - IVSize);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        /// <summary>
        /// 64 bytes: the first 32 are the AES key, the last 32 the HMAC key.
        /// </summary>
        private byte[] GetKeys(string key)
        {
            return _keys.GetOrAdd(key ?? "", k =>
            {
                using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(k), Salt, Iterations, HashAlgorithmName.SHA256))
                {
                    return kdf.GetBytes(64);
                }
            });
        }

        private static byte[] GetEncryptionKey(byte[] keys)
        {
            byte[] encKey = new byte[32];
            Buffer.BlockCopy(keys, 0, encKey, 0, 32);
            return encKey;
        }

        private static byte[] GetMacKey(byte[] keys)
        {
            byte[] macKey = new byte[32];
            Buffer.BlockCopy(keys, 32, macKey, 0, 32);
            return macKey;
        }
    }
}
