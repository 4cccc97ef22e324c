/*
 * Round-trip tests for the crypto library. AesHelper works on byte arrays with repeated passes,
 * StringEncryption on Base64 text, MD5Managed is checked against the framework MD5, and PieHelper
 * files have their header read back byte by byte. xUnit builds a fresh instance for each test, so
 * the folder and the three lists start empty every time. In the PIE tests, NewPie must run first,
 * because it writes the plain input, attaches the handlers that fill the lists and produces the
 * encrypted file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DRARILIA.CryptoLibrary;
using DRARILIA.HelperLib;
using Xunit;

namespace DRARILIABackupManager.Tests
{
    public class CryptoTests
    {
        /// <summary>
        /// Unique temporary folder per test instance, so plain.bin, restored.bin and out/plain.pie
        /// never clash between tests.
        /// </summary>
        private readonly string folder = TestSupport.NewFolder();
        /// <summary>
        /// Filled by event handlers: message texts here, and in the next two lists the percent
        /// values that arrive as the sender of encryption and decryption progress events.
        /// </summary>
        private readonly List<string> messages = new List<string>();
        private readonly List<int> encryption = new List<int>();
        private readonly List<int> decryption = new List<int>();

        /// <summary>
        /// Uppercase two-digit hex per byte, the same form the PIE header stores its checksum in,
        /// so the strings compare directly.
        /// </summary>
        private static string Hex(byte[] hash)
        {
            return string.Concat(hash.Select(b => b.ToString("X2")));
        }

        [Fact]
        public void AesHelperEncryptsSeveralTimesAndDecryptsBack()
        {
            byte[] data = Encoding.UTF8.GetBytes("the data to keep");
            AesHelper aes = new AesHelper();
            List<int> progress = new List<int>();
            aes.EncryptionProgress += (sender, e) => progress.Add((int)sender);
            aes.MessageOutput += (sender, e) => messages.Add(e.Message);

            // The last argument is the pass count; decryption must use the same password, salt and
            // count to reverse it.
            byte[] encrypted = aes.Encrypt(data, data.Length, "password", "salt", 3);
            byte[] decrypted = aes.Decrypt(encrypted, encrypted.Length, "password", "salt", 3);

            // Only the first data.Length bytes are compared, since the ciphertext can be longer
            // than the input.
            Assert.NotEqual(data, encrypted.Take(data.Length));
            Assert.Equal(data, decrypted);
            // Three passes give one report each, expected as 33, 66 and 100, the truncated
            // percentages of passes done.
            Assert.Equal(new[] { 33, 66, 100 }, progress);
            Assert.Contains("Stream successfully encrypted!", messages);
            // A wrong password is expected to yield null rather than wrong bytes or an exception.
            Assert.Null(aes.Decrypt(encrypted, encrypted.Length, "wrong", "salt", 3));
        }

        [Fact]
        public void StringEncryptionGoesThroughBase64()
        {
            string encrypted = StringEncryption.Encrypt("some text", "password", "salt", 2);

            Assert.NotEqual("some text", encrypted);
            // Decoding and re-encoding gives back the same text only when the result is
            // well-formed Base64.
            Assert.Equal(encrypted, Convert.ToBase64String(Convert.FromBase64String(encrypted)));
            Assert.Equal("some text", StringEncryption.Decrypt(encrypted, "password", "salt", 2));
        }

        [Fact]
        public void MD5ManagedGivesTheFrameworksHash()
        {
            using (MD5 framework = MD5.Create())
            {
                // Lengths 55 and 56 sit on each side of the point where MD5 padding needs an extra
                // 64-byte block, and 64 fills one block exactly. Lengths 0 and 1000 cover empty
                // and multi-block input.
                foreach (int length in new[] { 0, 3, 55, 56, 64, 1000 })
                {
                    byte[] data = Enumerable.Range(0, length).Select(i => (byte)(i * 7)).ToArray();
                    Assert.Equal(framework.ComputeHash(data), new MD5Managed().ComputeHash(new MemoryStream(data)));
                }
            }
            // Also pins the empty-input digest to a fixed string, so this check does not rest on
            // the framework alone.
            Assert.Equal("D41D8CD98F00B204E9800998ECF8427E", Hex(new MD5Managed().ComputeHash(new byte[0])));
        }

        private string NewPie(out string plain, out PieHelper helper)
        {
            plain = Path.Combine(folder, "plain.bin");
            // The byte cast wraps, so the 5000 values run from 0 to 255 and repeat.
            File.WriteAllBytes(plain, Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray());
            helper = new PieHelper();
            helper.MessageOutput += (sender, e) => messages.Add(e.Message);
            helper.EncryptionProgress += (sender, e) => encryption.Add((int)sender);
            helper.DecryptionProgress += (sender, e) => decryption.Add((int)sender);
            // The out subfolder does not exist yet, so Encrypt must create it for the assert to
            // pass.
            string pie = Path.Combine(folder, "out", "plain.pie");
            Assert.True(helper.Encrypt(new NullLogger(), plain, pie, "password", "salt", 2));
            return pie;
        }

        [Fact]
        public void PieFileHoldsVersionAndMD5ThenLengthPrefixedBlocks()
        {
            string plain;
            PieHelper helper;
            string pie = NewPie(out plain, out helper);

            byte[] bytes = File.ReadAllBytes(pie);
            // Header layout as asserted: a four-byte version equal to 1 at offset 0, then 32 hex
            // characters of the plain file's MD5 at offset 4, then a four-byte block length at
            // offset 36.
            Assert.Equal(1, BitConverter.ToInt32(bytes, 0));
            using (MD5 md5 = MD5.Create())
            {
                Assert.Equal(Hex(md5.ComputeHash(File.ReadAllBytes(plain))), Encoding.UTF8.GetString(bytes, 4, 32));
            }
            // For this input, the first length prefix covers everything after the 40-byte header,
            // so the file holds a single block.
            Assert.Equal(bytes.Length - 40, BitConverter.ToInt32(bytes, 36));

            string restored = Path.Combine(folder, "restored.bin");
            Assert.True(helper.Decrypt(new NullLogger(), pie, restored, "password", "salt", 2));
            Assert.Equal(File.ReadAllBytes(plain), File.ReadAllBytes(restored));
            Assert.Equal(100, encryption.Last());
            Assert.Equal(100, decryption.Last());
            Assert.Contains(string.Format("Encrypted file saved to '{0}'.", pie), messages);
        }

        [Fact]
        public void PieFileWithDamagedHeaderOrWrongPasswordIsRefused()
        {
            string plain;
            PieHelper helper;
            string pie = NewPie(out plain, out helper);
            string restored = Path.Combine(folder, "restored.bin");

            // A wrong password must fail and must leave no restored file behind.
            Assert.False(helper.Decrypt(new NullLogger(), pie, restored, "wrong", "salt", 2));
            Assert.Contains(string.Format("Unable to decrypt file '{0}'.", pie), messages);
            Assert.False(File.Exists(restored));

            byte[] bytes = File.ReadAllBytes(pie);
            // Changes the first stored checksum character: '0' becomes '1' and anything else
            // becomes '0'. The checksum then no longer matches, while the data blocks stay intact.
            bytes[4] = (byte)(bytes[4] == '0' ? '1' : '0');
            File.WriteAllBytes(pie, bytes);
            Assert.False(helper.Decrypt(new NullLogger(), pie, restored, "password", "salt", 2));
            Assert.Contains("Checksum invalid! File may be corrupt or decrypted wrongly!", messages);

            // Twenty bytes is shorter than the 40-byte header, which is reported as an unreadable
            // header rather than a bad checksum.
            File.WriteAllBytes(pie, bytes.Take(20).ToArray());
            Assert.False(helper.Decrypt(new NullLogger(), pie, restored, "password", "salt", 2));
            Assert.Contains("Unable to retrieve header. Cannot process file..", messages);
        }
    }
}
