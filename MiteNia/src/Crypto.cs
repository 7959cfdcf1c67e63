using System;
using System.Security.Cryptography;
using System.Text;

namespace MiteNia
{
    /// <summary>
    /// DES of short strings under the client's own key, as Base64. The session is kept in the
    /// settings this way and decrypted for each request.
    /// </summary>
    public class Crypto
    {
        private static readonly byte[] DEF_DES_KEY = Encoding.ASCII.GetBytes("MiteNia!");
        private static readonly byte[] DEF_DES_IV = Encoding.ASCII.GetBytes("SCSCSESS");

        public static string DESEncrypt(string plainText)
        {
            if (String.IsNullOrEmpty(plainText))
                return "";

            using (DES des = DES.Create())
            using (ICryptoTransform encryptor = des.CreateEncryptor(DEF_DES_KEY, DEF_DES_IV))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        public static string DESDecrypt(string cipherText)
        {
            if (String.IsNullOrEmpty(cipherText))
                return "";

            using (DES des = DES.Create())
            using (ICryptoTransform decryptor = des.CreateDecryptor(DEF_DES_KEY, DEF_DES_IV))
            {
                byte[] bytes = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }
    }
}
