/*
 * Wraps AesHelper for text: Encrypt turns UTF-8 bytes into Base64 ciphertext, and Decrypt reverses
 * those steps with the same password, salt and iterations.
 */
using System;
using System.Text;

namespace DRARILIA.CryptoLibrary {
    public static class StringEncryption {
        public static string Encrypt(string dataToEncrypt, string password, string salt, int iterations = 1) {
            byte[] bytes = Encoding.UTF8.GetBytes(dataToEncrypt);

            AesHelper aesHelper = new AesHelper();

            byte[] encrypted = aesHelper.Encrypt(bytes, bytes.Length, password, salt, iterations);

            // A failed encryption yields null, which Convert.ToBase64String rejects by throwing.
            return Convert.ToBase64String(encrypted);
        }

        public static string Decrypt(string dataToDecrypt, string password, string salt, int iterations = 1) {
            byte[] bytes = Convert.FromBase64String(dataToDecrypt);

            AesHelper aesHelper = new AesHelper();

            byte[] decrypted = aesHelper.Decrypt(bytes, bytes.Length, password, salt, iterations);

            // A failed decryption returns null, so reading its Length throws.
            return Encoding.UTF8.GetString(decrypted, 0, decrypted.Length);
        }
    }
}
