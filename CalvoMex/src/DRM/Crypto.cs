/*
 * Both directions build their Aes through CreateAes, so the same secret always yields the same
 * key. Encryption keeps the random IV that Aes.Create generates, and decryption reads it back from
 * the first block of the decoded bytes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CalvoMex.DRM
{
    /// <summary>
    /// AES encryption of the key texts with a shared secret: the AES key is derived from the secret, a fresh IV
    /// goes in front of the cipher text and the whole is written as Base64.
    /// </summary>
    public static class Crypto
    {
        /// <summary>
        /// A fixed salt keeps the key derivation deterministic, so text encrypted in one process
        /// decrypts in another with the same secret.
        /// </summary>
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("CalvoMex.DRM.EzKey");

        public static string EncryptStringAES(string plainText, string sharedSecret)
        {
            // An empty string is rejected too, with ArgumentNullException rather than
            // ArgumentException.
            if (string.IsNullOrEmpty(plainText)) { throw new ArgumentNullException("plainText"); }
            using (Aes aes = CreateAes(sharedSecret))
            using (MemoryStream output = new MemoryStream())
            {
                // The IV is written before the CryptoStream attaches, so the first 16 bytes of the
                // output are the IV.
                output.Write(aes.IV, 0, aes.IV.Length);
                using (CryptoStream cryptoStream = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                    cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                }
                // Disposing the CryptoStream writes the final padded block before this line.
                // MemoryStream.ToArray still works after the stream has been closed.
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string DecryptStringAES(string cipherText, string sharedSecret)
        {
            if (string.IsNullOrEmpty(cipherText)) { throw new ArgumentNullException("cipherText"); }
            // Trim drops surrounding whitespace, such as a trailing newline from a file, before
            // Base64 decoding.
            byte[] cipherBytes = Convert.FromBase64String(cipherText.Trim());
            using (Aes aes = CreateAes(sharedSecret))
            {
                // BlockSize is 128 bits, so the IV is 16 bytes.
                int ivLength = aes.BlockSize / 8;
                // There must be at least one byte after the IV. Wrong secrets or damaged bytes can
                // still fail later, inside TransformFinalBlock, with a CryptographicException from
                // the padding check.
                if (cipherBytes.Length <= ivLength) { throw new CryptographicException("The encrypted text is too short."); }
                byte[] iv = new byte[ivLength];
                Array.Copy(cipherBytes, iv, ivLength);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plainBytes = decryptor.TransformFinalBlock(cipherBytes, ivLength, cipherBytes.Length - ivLength);
                    return Encoding.UTF8.GetString(plainBytes);
                }
            }
        }

        private static Aes CreateAes(string sharedSecret)
        {
            if (string.IsNullOrEmpty(sharedSecret)) { throw new ArgumentNullException("sharedSecret"); }
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes keyBytes = new Rfc2898DeriveBytes(sharedSecret, Salt))
            {
                // Aes.Create defaults to a 256-bit key, so 32 bytes are taken from the PBKDF2
                // stream.
                aes.Key = keyBytes.GetBytes(aes.KeySize / 8);
            }
            return aes;
        }
    }
}
