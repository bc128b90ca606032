/*
 * Turns a string into Base64 DES ciphertext and back, using a key built from the machine name and
 * user name, so decryption needs the same names that encryption used. Both methods derive the key
 * and IV the same way through ResizeBytesArray, which fits the UTF-8 key bytes to the cipher's
 * sizes. Decryption returns an empty string on any failure.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace SimpleLogger
{
    public class Encrypt
    {
        public static string EncryptString(string str)
        {
            string key;
            byte[] bytesString;
            DESCryptoServiceProvider des;
            byte[] bytesKey;
            MemoryStream mStream;
            ICryptoTransform encryptor;
            CryptoStream cStream;
            byte[] bytesEncrypted;

            // DecryptString must build exactly this string from the current Environment values, or
            // its key will not match.
            key = "_" + Environment.MachineName + "_" + Environment.UserName + "_SimpleLogger_Key_";

            bytesString = UTF8Encoding.UTF8.GetBytes(str);

            des = new DESCryptoServiceProvider();
            bytesKey = UTF8Encoding.UTF8.GetBytes(key);
            // Key and IV come from the same bytes, and for DES both are 8 bytes, so they end up
            // identical.
            des.Key = ResizeBytesArray(bytesKey, des.Key.Length);
            des.IV = ResizeBytesArray(bytesKey, des.IV.Length);

            mStream = new System.IO.MemoryStream();

            encryptor = des.CreateEncryptor();

            cStream = new CryptoStream(mStream, encryptor, CryptoStreamMode.Write);
            cStream.Write(bytesString, 0, bytesString.Length);
            // FlushFinalBlock writes the padded last block, so it must run before ToArray reads
            // the stream.
            cStream.FlushFinalBlock();

            bytesEncrypted = mStream.ToArray();
            cStream.Close();
            mStream.Close();
            return Convert.ToBase64String(bytesEncrypted);
        }

        public static string DecryptString(string str)
        {
            string key;
            DESCryptoServiceProvider des;
            byte[] bytesKey;
            byte[] bytesStr;
            MemoryStream mStream;
            ICryptoTransform decryptor;
            CryptoStream cStream;
            StreamReader sReader;
            string output;

            try
            {
                key = "_" + Environment.MachineName + "_" + Environment.UserName + "_SimpleLogger_Key_";

                des = new DESCryptoServiceProvider();

                bytesKey = UTF8Encoding.UTF8.GetBytes(key);
                des.Key = ResizeBytesArray(bytesKey, des.Key.Length);
                des.IV = ResizeBytesArray(bytesKey, des.IV.Length);

                bytesStr = Convert.FromBase64String(str);

                mStream = new System.IO.MemoryStream(bytesStr);

                decryptor = des.CreateDecryptor();
                cStream = new CryptoStream(mStream, decryptor, CryptoStreamMode.Read);

                sReader = new StreamReader(cStream, UTF8Encoding.UTF8);
                output = sReader.ReadToEnd();
                sReader.Close();
                cStream.Close();
                mStream.Close();

                return output;
            }
            catch (Exception)
            {
                // Invalid Base64, a mismatched key and padding errors all land here, so callers
                // cannot tell a failure from an empty plaintext.
                return "";
            }
        }

        private static byte[] ResizeBytesArray(byte[] bytes, int newSize)
        {
            byte[] newBytes = new byte[newSize];
            // Shorter input is copied to the front and the rest stays zero.
            if (bytes.Length <= newSize)
            {
                for (int i = 0; i < bytes.Length; i++)
                    newBytes[i] = bytes[i];
            }
            else
            {
                int j = 0;
                for (int i = 0; i < bytes.Length; i++)
                {
                    // Longer input is XOR-folded, so byte i goes to index i mod newSize; folding
                    // 20 bytes into 8 gives newBytes[0] = b0^b8^b16.
                    newBytes[j++] ^= bytes[i];
                    if (j >= newBytes.Length)
                        j = 0;
                }
            }
            return newBytes;
        }
    }
}
