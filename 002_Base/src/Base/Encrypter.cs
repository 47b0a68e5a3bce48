using System;
using System.Security.Cryptography;
using System.Text;

namespace Base
{
    public static class Encrypter
    {
        private static readonly byte[] Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("Base.Encrypter.Key"));
        private static readonly byte[] IV = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("Base.Encrypter.IV"));

        public static string md5(string text)
        {
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                return BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
        }

        public static string EncryptString(string text)
        {
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(Key, IV))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        /// <summary>解密失败时返回空文本</summary>
        public static string DecryptString(string text)
        {
            try
            {
                using (var aes = Aes.Create())
                using (var decryptor = aes.CreateDecryptor(Key, IV))
                {
                    byte[] bytes = Convert.FromBase64String(text);
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
