/*
 * Encrypts or decrypts a byte buffer with AES by running the same cipher pass several times, each
 * pass keyed from the password and salt. The public Encrypt and Decrypt store the total pass count
 * and the working buffer in instance fields. A recursive helper then replaces that buffer pass by
 * pass, raising a progress event before each pass and logging through MessageOutput. Any failure
 * makes the result null. Because the buffer lives in fields, one instance should run one operation
 * at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DRARILIA.HelperLib;
using DRARILIA.Sierra.Storage;

namespace DRARILIA.CryptoLibrary {
    public class AesHelper {
        private int iterationCountForEncryption;
        private byte[] encryptArray;
        public event EventHandler EncryptionProgress;
        /// <summary>
        /// The clamped percent is passed as the sender, boxed, so handlers read it from sender
        /// rather than from the event args.
        /// </summary>
        private void EncryptionProgressCall(int percent) {
            if (EncryptionProgress != null) {
                percent = MathHelper.Clamp(percent, 0, 100);

                EncryptionProgress(percent, EventArgs.Empty);
            }
        }

        private int iterationCountForDecryption;
        private byte[] decryptionArray;
        public event EventHandler DecryptionProgress;
        private void DecryptionProgressCall(int percent) {
            if (DecryptionProgress != null) {
                percent = MathHelper.Clamp(percent, 0, 100);

                DecryptionProgress(percent, EventArgs.Empty);
            }
        }

        public event EventHandler<MessageOutputEventArgs> MessageOutput;
        private void LogWrapper(LogLevel logLevel, string message) {
            if (MessageOutput != null) {
                MessageOutput.Invoke(this, new MessageOutputEventArgs {
                    LogLevel = logLevel,
                    Message = message
                });
            }
        }

        public AesHelper() {
            // The static flag is set before storage is initialized, so later instances skip that
            // step even if the call throws.
            if (!PieHelper.IsInitialized) {
                PieHelper.IsInitialized = true;
                DRARILIA.Sierra.Storage.File.Initialize(new StorageSettings(string.Empty));
            }
        }

        /// <summary>
        /// Runs the given number of passes over the first length bytes (clamped to the array) and
        /// returns the final ciphertext, or null if any pass failed; a count below 1 still gives
        /// one pass.
        /// </summary>
        public byte[] Encrypt(byte[] dataToEncrypt, int length, string password = null, string salt = null, int iterations = 1) {
            LogWrapper(LogLevel.Normal, string.Format("Encrypting stream {0} time(s)..", iterations));
            iterationCountForEncryption = iterations;
            encryptArray = dataToEncrypt;
            Encrypt_rec(length, password, salt, iterations);
            if (encryptArray != null) {
                LogWrapper(LogLevel.Normal, string.Format("Stream successfully encrypted!"));
            }
            return encryptArray;
        }

        private void Encrypt_rec(int length, string password, string salt, int iterations) {
            AesManaged aes = null;
            MemoryStream memoryStream = null;
            CryptoStream cryptoStream = null;

            try {
                if (string.IsNullOrEmpty(password)) {
                    password = string.Empty;
                }
                // A short or missing password or salt is padded with spaces to eight characters,
                // and Rfc2898DeriveBytes rejects salts under eight bytes; after padding, "abc" and
                // "abc " derive the same key.
                while (password.Length < 8) {
                    password += " ";
                }

                if (string.IsNullOrEmpty(salt)) {
                    salt = string.Empty;
                }
                while (salt.Length < 8) {
                    salt += " ";
                }

                Rfc2898DeriveBytes r = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes(salt));

                aes = new AesManaged();

                // Successive GetBytes calls continue one derived stream, so the key (32 bytes at
                // the default 256-bit size) and the IV (16 bytes) differ, yet every pass and every
                // call with the same password and salt gets the same pair.
                aes.Key = r.GetBytes(aes.KeySize / 8);
                aes.IV = r.GetBytes(aes.BlockSize / 8);

                memoryStream = new MemoryStream();

                cryptoStream = new CryptoStream(memoryStream, aes.CreateEncryptor(), CryptoStreamMode.Write);

                // Progress counts the current pass: with 4 passes, remaining counts of 4, 3, 2 and
                // 1 report 25, 50, 75 and 100.
                EncryptionProgressCall((int)(((float)(iterationCountForEncryption - iterations + 1) / iterationCountForEncryption) * 100f));

                cryptoStream.Write(encryptArray, 0, MathHelper.Clamp(length, 0, encryptArray.Length));
                // FlushFinalBlock writes the padded last block, and reading the stream before it
                // would lose that block. With the default PKCS7 padding each pass grows the data
                // to the next multiple of 16, adding a full block when already aligned: 5 bytes
                // become 16, 32 and then 48 over three passes.
                cryptoStream.FlushFinalBlock();
                encryptArray = memoryStream.ToArray();

                if (iterations > 1) {
                    memoryStream.Flush();
                    // Nulling the disposed stream keeps this call's finally from closing it again;
                    // the next pass takes the whole previous output as its length.
                    memoryStream.Dispose();
                    memoryStream = null;
                    Encrypt_rec(encryptArray.Length, password, salt, iterations - 1);
                }
            }
            catch (Exception ex) {
                // Any exception, including one from a null input array, is logged and sets the
                // result to null; the outer passes then return without touching it.
                LogWrapper(LogLevel.Normal, string.Format("Encrypting stream failed at iteration {0}! Reason: {1}", iterations, ex.Message));
                encryptArray = null;
            }
            finally {
                if (cryptoStream != null) cryptoStream.Close();
                if (memoryStream != null) memoryStream.Close();
                if (aes != null) aes.Clear();
            }
        }

        /// <summary>
        /// Mirrors Encrypt and undoes it only with the same password, salt and pass count, since
        /// each pass strips one layer made with the same key and IV.
        /// </summary>
        public byte[] Decrypt(byte[] dataToDecrypt, int length, string password = null, string salt = null, int iterations = 1) {
            LogWrapper(LogLevel.Normal, string.Format("Decrypting stream {0} time(s)..", iterations));
            iterationCountForDecryption = iterations;
            decryptionArray = dataToDecrypt;
            Decrypt_rec(length, password, salt, iterations);
            if (decryptionArray != null) {
                LogWrapper(LogLevel.Normal, string.Format("Stream successfully decrypted!"));
            }
            return decryptionArray;
        }

        private void Decrypt_rec(int length, string password, string salt, int iterations) {
            AesManaged aes = null;
            MemoryStream memoryStream = null;
            CryptoStream cryptoStream = null;

            try {
                if (string.IsNullOrEmpty(password)) {
                    password = string.Empty;
                }
                while (password.Length < 8) {
                    password += " ";
                }

                if (string.IsNullOrEmpty(salt)) {
                    salt = string.Empty;
                }
                while (salt.Length < 8) {
                    salt += " ";
                }

                Rfc2898DeriveBytes r = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes(salt));

                aes = new AesManaged();

                aes.Key = r.GetBytes(aes.KeySize / 8);
                aes.IV = r.GetBytes(aes.BlockSize / 8);

                memoryStream = new MemoryStream();

                cryptoStream = new CryptoStream(memoryStream, aes.CreateDecryptor(), CryptoStreamMode.Write);

                DecryptionProgressCall((int)(((float)(iterationCountForDecryption - iterations + 1) / iterationCountForDecryption) * 100f));

                cryptoStream.Write(decryptionArray, 0, MathHelper.Clamp(length, 0, decryptionArray.Length));
                // Input whose length is not a multiple of 16, or that was encrypted with other
                // settings, typically throws here and ends up as a null result.
                cryptoStream.FlushFinalBlock();
                decryptionArray = memoryStream.ToArray();

                if (iterations > 1) {
                    memoryStream.Flush();
                    memoryStream.Dispose();
                    memoryStream = null;
                    Decrypt_rec(decryptionArray.Length, password, salt, iterations - 1);
                }
            }
            catch (Exception ex) {
                LogWrapper(LogLevel.Normal, string.Format("Decrypting stream failed at iteration {0}! Reason: {1}", iterations, ex.Message));
                decryptionArray = null;
            }
            finally {
                // A final block that failed to decrypt would throw again on Close.
                if (cryptoStream != null && decryptionArray != null) cryptoStream.Close();
                if (memoryStream != null) memoryStream.Close();
                if (aes != null) aes.Clear();
            }
        }
    }
}
