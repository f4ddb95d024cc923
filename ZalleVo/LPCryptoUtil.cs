using System;
using System.Security.Cryptography;
using System.Text;

namespace ZalleVo
{
    /// <summary>
    /// TripleDES encryption of short texts such as passwords, given to the exchange server as Base64.
    /// </summary>
    public static class LPCryptoUtil
    {
        private static readonly byte[] FKey = Encoding.ASCII.GetBytes("ZalleVo-LPCryptoUtil-3DS");
        private static readonly byte[] FIV = Encoding.ASCII.GetBytes("LPCrypto");

        public static string EncryptTripleDES(string pText)
        {
            using (TripleDES des = TripleDES.Create())
            using (ICryptoTransform encryptor = des.CreateEncryptor(FKey, FIV))
            {
                byte[] data = Encoding.UTF8.GetBytes(pText);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
