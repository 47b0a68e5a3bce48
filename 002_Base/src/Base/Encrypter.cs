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

        /// <summary>按当前用户加密 (DPAPI), 每次结果不同</summary>
        public static string EncryptString(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            return Convert.ToBase64String(ProtectedData.Protect(bytes, null, DataProtectionScope.CurrentUser));
        }

        /// <summary>解密失败时返回空文本; 仍能读出旧版以固定密钥保存的文本, 再保存时即按用户加密</summary>
        public static string DecryptString(string text)
        {
            try
            {
                byte[] bytes = Convert.FromBase64String(text);
                try
                {
                    return Encoding.UTF8.GetString(ProtectedData.Unprotect(bytes, null, DataProtectionScope.CurrentUser));
                }
                catch (Exception)
                {
                }
                using (var aes = Aes.Create())
                using (var decryptor = aes.CreateDecryptor(Key, IV))
                {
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
