/*
 * Saves the server, user and password as one AES-encrypted "keyword=value;" string in a file and
 * reads that string back. Both directions get their cipher from CreateAes, which derives the key
 * and IV each time from the same fixed passphrase and salt. A file therefore decrypts only with
 * these constants. DecryptSplit then parses the decrypted text into a dictionary by keyword.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BridaVio
{
    /// <summary>
    /// 数据库设置的加密保存与读取
    /// </summary>
    public static class EncryptHelper
    {
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("BridaVio.DataBase");

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            // PBKDF2 runs with 1000 iterations. Successive GetBytes calls continue one derived
            // stream, so the first 32 bytes become the 256-bit key and the next 16 the IV, and
            // both are identical on every run.
            using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes("BridaVio", Salt, 1000))
            {
                aes.Key = key.GetBytes(32);
                aes.IV = key.GetBytes(16);
            }
            return aes;
        }

        /// <summary>
        /// 加密保存到工作目录 + path
        /// </summary>
        public static bool encrypt(string path, string server, string user, string password)
        {
            try
            {
                // Uses the same layout that DecryptSplit parses and that DBHelper.SavedSettings
                // returns.
                byte[] plain = Encoding.UTF8.GetBytes(string.Format("Data Source={0};User ID={1};Password={2}", server, user, password));
                using (Aes aes = CreateAes())
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    // The path is appended to the working directory with no separator added, so it
                    // must begin with one, as DBHelper.SettingsPath does.
                    File.WriteAllBytes(Directory.GetCurrentDirectory() + path, encryptor.TransformFinalBlock(plain, 0, plain.Length));
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing folder or a denied write, is logged and reported
                // as false instead of thrown.
                Utils.Log.WriteLog("EncryptHelper", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 解密文件内容；文件不存在时为空
        /// </summary>
        public static string Decrypt(string fullPath)
        {
            // Takes a full path, unlike encrypt, which takes a path relative to the working
            // directory.
            if (!File.Exists(fullPath))
                return string.Empty;
            byte[] cipher = File.ReadAllBytes(fullPath);
            using (Aes aes = CreateAes())
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                // Content not written with this key, or cut short, makes TransformFinalBlock throw
                // CryptographicException. Nothing here catches it.
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        /// <summary>
        /// 拆分为 Data Source、User ID、Password
        /// </summary>
        public static Dictionary<string, string> DecryptSplit(string text)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            foreach (string pair in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = pair.IndexOf('=');
                // The check i > 0 skips pairs with no '=' or with an empty keyword. Only the first
                // '=' splits a pair, so "Password=a=b" gives Password "a=b". A repeated keyword
                // overwrites the earlier value.
                if (i > 0)
                    data[pair.Substring(0, i)] = pair.Substring(i + 1);
            }
            return data;
        }
    }
}
