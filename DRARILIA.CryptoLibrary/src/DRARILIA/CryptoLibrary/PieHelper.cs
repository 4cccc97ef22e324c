/*
 * Encrypts a file into a chunked container and decrypts such a container back, with AesHelper
 * doing the cipher work on each chunk. Encrypt reads the source in chunks of up to SPLIT_SIZE
 * bytes, encrypts each one and prefixes each ciphertext with its Int32 length. It also writes a
 * 36-byte header, holding a version and the checksum text of the plain file, before the first
 * chunk. Decrypt reads that header, then repeatedly reads a length and that many bytes, decrypts
 * them and appends them, and finally rehashes the output to compare it with the stored checksum.
 * Block counters on the instance feed the progress handlers, and LogWrapper relays messages from
 * this class and from AesHelper through MessageOutput.
 */
using System;
using System.IO;
using DRARILIA.HelperLib;
using DRARILIA.Sierra.Storage;

namespace DRARILIA.CryptoLibrary
{
    public class PieHelper
    {
        /// <summary>
        /// Chunk size in bytes for plaintext reads (50 × 1024 × 1024); it is also the divisor for
        /// the estimated block counts in both directions.
        /// </summary>
        private const int SPLIT_SIZE = 52428800;
        /// <summary>
        /// Header layout: a 4-byte version Int32 followed by 32 bytes of UTF-8 checksum text.
        /// </summary>
        private const int HEADER_INFORMATION_SIZE_IN_BYTES = 36;

        /// <summary>
        /// Static, so only the first instance constructed in the process runs the storage
        /// initialization; later instances see true and skip it.
        /// </summary>
        internal static bool IsInitialized;

        /// <summary>
        /// Block counters live on the instance because the progress handlers read them while
        /// Encrypt or Decrypt runs; two operations running at once on one instance would share
        /// them.
        /// </summary>
        private int currentEncryptedBlock;
        private int totalEncryptedBlockCount;
        private int currentDecryptedBlock;
        private int totalDecryptedBlockCount;

        /// <summary>
        /// Sierra storage must be initialized before the Exists, Delete and WriteAllText calls used
        /// by CanCreateFile, Encrypt and Decrypt.
        /// </summary>
        public PieHelper()
        {
            if (!IsInitialized)
            {
                IsInitialized = true;
                Sierra.Storage.File.Initialize(new StorageSettings(string.Empty));
            }
        }

        /// <summary>
        /// Written into every header; Decrypt verifies the checksum only when the stored version is
        /// greater than zero.
        /// </summary>
        private int GetCurrentVersion()
        {
            return 1;
        }

        /// <summary>
        /// Renders each hash byte as two uppercase hex digits, so a 16-byte MD5 digest becomes the
        /// 32 characters that the header reserves and that ParseHeaderInformation requires.
        /// </summary>
        private string GetCheckSum(FileStream stream)
        {
            MD5Managed md5 = new MD5Managed();
            byte[] hash = md5.ComputeHash(stream);

            string md5Checksum = string.Empty;
            for (int i = 0; i < hash.Length; i++)
            {
                md5Checksum += string.Format("{0:X2}", hash[i]);
            }

            return md5Checksum;
        }

        /// <summary>
        /// Makes sure the target path exists as a file. When it is missing, this creates its parent
        /// directory (if the path contains a separator) and an empty file, and an existing file is
        /// left as is. Any exception is reported through MessageOutput and turned into false.
        /// </summary>
        private bool CanCreateFile(ILogger logger, string file)
        {
            try
            {
                if (!Sierra.Storage.File.Exists(Location.Local, file))
                {
                    if (file.Contains(Path.DirectorySeparatorChar.ToString()))
                    {
                        Sierra.Storage.Directory.CreateDirectory(Location.Local, file.Substring(0, file.LastIndexOf(Path.DirectorySeparatorChar)));
                    }
                    Sierra.Storage.File.WriteAllText(Location.Local, file, string.Empty);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWrapper(LogLevel.Critical, "Invalid file path: " + ex.ToString());
            }
            return false;
        }

        public bool Encrypt(ILogger logger, string normalFile, string encryptedFile, string password = "", string salt = "", int iterations = 1)
        {
            AesHelper aesHelper = new AesHelper();
            try
            {
                // Only this line goes to the ILogger; the rest of Encrypt reports through
                // LogWrapper and therefore needs a MessageOutput subscriber to be seen.
                logger.AddToLog(LogLevel.Info, "Encrypt..");
                aesHelper.MessageOutput += new EventHandler<MessageOutputEventArgs>(AesHelper_MessageOutput);
                aesHelper.EncryptionProgress += new EventHandler(aesHelper_EncryptionProgress);
                // Both checks go through Sierra storage, while the reading and writing below use
                // System.IO FileStream on the same path strings.
                if (Sierra.Storage.File.Exists(Location.Local, normalFile) && CanCreateFile(logger, encryptedFile))
                {
                    LogWrapper(LogLevel.Info, string.Format("Encrypting file '{0}'..", normalFile));

                    FileInfo fileInfo = new FileInfo(normalFile);
                    if (fileInfo.Length > SPLIT_SIZE)
                    {
                        LogWrapper(LogLevel.Info, string.Format("File '{0}' is larger than {1} bytes, splitting..", normalFile, SPLIT_SIZE));
                    }
                    // Estimated count used only for log lines and progress. Example: a
                    // 60,000,000-byte file gives 60000000 / 52428800 + 1 = 2, matching one full
                    // chunk and one chunk of 7,571,200 bytes.
                    totalEncryptedBlockCount = (int)(fileInfo.Length / SPLIT_SIZE) + 1;
                    currentEncryptedBlock = 0;

                    byte[] data = new byte[SPLIT_SIZE];
                    // FileMode.Create truncates the empty file made by CanCreateFile or any
                    // earlier output at that path.
                    FileStream fout = new FileStream(encryptedFile, FileMode.Create);
                    FileStream reader = null;
                    // Set on a cipher or header failure; checked after the streams close, to
                    // delete the partial output.
                    bool error = false;
                    try
                    {
                        reader = new FileStream(normalFile, FileMode.Open);
                        string md5Checksum = GetCheckSum(reader);
                        // Rewind after the checksum pass so that chunk reading starts at byte 0.
                        reader.Seek(0, SeekOrigin.Begin);
                        while (true)
                        {
                            // The last chunk usually fills only part of the buffer, so just
                            // dataRead bytes are handed to the cipher, not the whole array.
                            int dataRead = reader.Read(data, 0, data.Length);
                            // An empty file still gets its header and one encrypted block.
                            if (dataRead == 0 && currentEncryptedBlock > 0)
                            {
                                // Closing and nulling the streams here lets the finally block skip
                                // them.
                                reader.Close();
                                reader = null;
                                fout.Close();
                                fout = null;
                                break;
                            }
                            currentEncryptedBlock++; 
                            if (totalEncryptedBlockCount > 1)
                            {
                                LogWrapper(LogLevel.Info, string.Format("Encrypting part {0}/{1}", currentEncryptedBlock, totalEncryptedBlockCount));
                            }
                            
                            // A null result marks failure; whatever was already written is deleted
                            // once the streams are closed.
                            byte[] encrypted = aesHelper.Encrypt(data, dataRead, password, salt, iterations);
                            if (encrypted == null)
                            {
                                error = true;
                                LogWrapper(LogLevel.Critical, "Unable to encrypt.");
                                break;
                            }

                            // Apply header information on the first part of the encrypted data.
                            if (currentEncryptedBlock == 1)
                            {
                                LogWrapper(LogLevel.Info, "Adding header to file..");
                                // The header goes in front of the length prefix, so only the first
                                // chunk carries the 36 extra bytes.
                                if (!ApplyHeaderInformation(logger, ref encrypted, md5Checksum))
                                {
                                    LogWrapper(LogLevel.Critical, "Failed adding header!");
                                    error = true;
                                    break;
                                }
                            }
                            else
                            {
                                // Apply blocklength on the encrypted data.
                                ApplyLengthInformation(ref encrypted);
                            }
                            // Each unit written is a 4-byte length followed by the ciphertext,
                            // preceded once by the header; Decrypt reads back exactly this layout.
                            fout.Write(encrypted, 0, encrypted.Length);
                        }
                    }
                    finally
                    {
                        // Explicitly close the streams. 
                        if (fout != null)
                        {
                            fout.Close();
                            fout = null;
                        }
                        if (reader != null)
                        {
                            reader.Close();
                            reader = null;
                        }
                    }

                    // Only the error flag leads to deletion; an exception thrown inside the loop
                    // propagates after the finally blocks run instead of returning false.
                    if (error && Sierra.Storage.File.Exists(Location.Local, encryptedFile))
                    {
                        Sierra.Storage.File.Delete(Location.Local, encryptedFile);
                        LogWrapper(LogLevel.Critical, "Unable to encrypt.");
                        return false;
                    }
                    LogWrapper(LogLevel.Info, string.Format("Encrypted file saved to '{0}'.", encryptedFile));
                    return true;
                }
                LogWrapper(LogLevel.Critical, "Unable to encrypt. Either file to encrypt missing or encrypted file path invalid.");
                return false;
            }
            finally
            {
                // Removing a newly created delegate works because delegate equality compares
                // target and method, so the handlers added above are detached.
                aesHelper.MessageOutput -= new EventHandler<MessageOutputEventArgs>(AesHelper_MessageOutput);
                aesHelper.EncryptionProgress -= new EventHandler(aesHelper_EncryptionProgress);
            }
        }

        /// <summary>
        /// Applies the length of blockSize of the block in front ot the encrypted block.
        /// </summary>
        /// <param name="temp"></param>
        private void ApplyLengthInformation(ref byte[] temp)
        {
            // BitConverter writes the Int32 in the machine's byte order, and Decrypt reads it back
            // with the same converter. Example: a 48-byte ciphertext becomes a 52-byte array whose
            // first 4 bytes encode 48.
            byte[] bufferLength = BitConverter.GetBytes(temp.Length);
            byte[] bufferWithLength = new byte[bufferLength.Length + temp.Length];
            for (int j = 0; j < bufferLength.Length; j++)
            {
                bufferWithLength[j] = bufferLength[j];
            }
            Array.Copy(temp, 0, bufferWithLength, bufferLength.Length, temp.Length);
            // Replaces the caller's array through ref, so the caller continues with the prefixed
            // copy.
            temp = bufferWithLength;

        }

        /// <summary>
        /// Adds an inital blockSize for the first encrypted chunk header information (such as version and checksum)
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool ApplyHeaderInformation(ILogger logger, ref byte[] data, string md5)
        {
            if (data == null)
            {
                logger.AddToLog(LogLevel.Critical, "data is null.");
                return false;
            }

            // Apply blocklength first to prepare it for the header.
            ApplyLengthInformation(ref data);

            // Final layout of data: bytes 0–3 hold the version, 4–35 the checksum text, 36–39 the
            // ciphertext length, then the ciphertext follows.
            byte[] versionSizeBuffer = BitConverter.GetBytes(GetCurrentVersion());
            byte[] md5Bytes = System.Text.Encoding.UTF8.GetBytes(md5);
            // New arrays are zero-filled, so any header bytes past the copied checksum stay zero.
            byte[] headerBuffer = new byte[HEADER_INFORMATION_SIZE_IN_BYTES];

            // Copy version size bytes
            int j;
            for (j = 0; j < versionSizeBuffer.Length; j++)
            {
                headerBuffer[j] = versionSizeBuffer[j];
            }
            // Copy MD5 bytes
            for (j = 0; j < md5Bytes.Length; j++)
            {
                headerBuffer[versionSizeBuffer.Length + j] = md5Bytes[j];
            }

            // Add header to final byte array
            byte[] headerWithData = new byte[headerBuffer.Length + data.Length];
            for (j = 0; j < headerBuffer.Length; j++)
            {
                headerWithData[j] = headerBuffer[j];
            }
            Array.Copy(data, 0, headerWithData, headerBuffer.Length, data.Length);
            data = headerWithData;
            return true;
        }

        /// <summary>
        /// Encryption progress event
        /// </summary>
        public event EventHandler EncryptionProgress;

        /// <summary>
        /// AesHelper reports its percentage for the current chunk as a boxed int sender, and that
        /// is scaled into an overall percentage. Example: chunk 2 of 3 at 50% gives ((2 - 1) + 0.5)
        /// / 3 * 100 = 50, which is raised as the sender of EncryptionProgress.
        /// </summary>
        void aesHelper_EncryptionProgress(object sender, EventArgs e)
        {
            if (sender is int)
            {
                int progress = (int)sender;
                if (EncryptionProgress != null)
                {
                    EncryptionProgress((int)(((this.currentEncryptedBlock - 1) + progress / 100.0f) / this.totalEncryptedBlockCount * 100), e);
                }
            }
        }
        
        /// <summary>
        /// Decrypt a file to a goalLocation
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="encryptedFile"></param>
        /// <param name="goalLocation"></param>
        /// <param name="password"></param>
        /// <param name="salt"></param>
        /// <param name="iterations"></param>
        /// <returns></returns>
        public bool Decrypt(ILogger logger, string encryptedFile, string goalLocation, string password = "", string salt = "", int iterations = 1)
        {
            AesHelper aesHelper = new AesHelper();
            try
            {
                aesHelper.MessageOutput += new EventHandler<MessageOutputEventArgs>(AesHelper_MessageOutput);
                aesHelper.DecryptionProgress += new EventHandler(aesHelper_DecryptionProgress);
                if (Sierra.Storage.File.Exists(Location.Local, encryptedFile) && CanCreateFile(logger, goalLocation))
                {
                    LogWrapper(LogLevel.Info, string.Format("Decrypting file '{0}'..", encryptedFile));
                    FileInfo fileInfo = new FileInfo(encryptedFile);

                    // The header is read straight from the raw stream, because its 36 bytes come
                    // before any length prefix.
                    FileStream reader = new FileStream(encryptedFile, FileMode.Open);
                    FileStream fout = new FileStream(goalLocation, FileMode.Create);

                    // Sized exactly to the header that ApplyHeaderInformation writes.
                    byte[] data = new byte[HEADER_INFORMATION_SIZE_IN_BYTES];
                    int headerRead = reader.Read(data, 0, data.Length);
                    string md5checksum = null;
                    int version = 0;
                    // A short read, such as a file under 36 bytes, or an invalid header stops the
                    // method before any block is decrypted.
                    if (headerRead != HEADER_INFORMATION_SIZE_IN_BYTES || !ParseHeaderInformation(logger, data, out version, out md5checksum))
                    {
                        LogWrapper(LogLevel.Critical, "Unable to retrieve header. Cannot process file..");
                        fout.Close();
                        reader.Close();
                        return false;
                    }

                    // Logged only; the block sizes actually read come from the length prefixes,
                    // not from SPLIT_SIZE.
                    if (fileInfo.Length > SPLIT_SIZE)
                    {
                        LogWrapper(LogLevel.Info, string.Format("File '{0}' is larger than {1} bytes, splitting..", encryptedFile, SPLIT_SIZE));
                    }

                    // Make sure we start counting with header bytes as well.
                    totalDecryptedBlockCount = (int)((fileInfo.Length) / SPLIT_SIZE) + 1;
                    currentDecryptedBlock = 0;
                    fileInfo = null;

                    bool error = false;
                    try
                    {
                        while (true)
                        {
                            // First read the int32 (4 bytes) indicating the blockSize.
                            data = new byte[4];
                            // Zero bytes here is the normal end after the last block; 1 to 3 bytes
                            // means a truncated prefix.
                            int dataRead = reader.Read(data, 0, data.Length);
                            if (dataRead != data.Length)
                            {
                                if (dataRead == 0)
                                {
                                    // EOF.
                                    break;
                                }
                                else
                                {
                                    LogWrapper(LogLevel.Critical, "Unable to retrieve blocksize. Cannot process file..");
                                    error = true;
                                    // Returning from inside try still runs the finally below,
                                    // which sees error set and deletes the partial output.
                                    return false;
                                }
                            }
                            // Zero or negative lengths are rejected as corrupt.
                            int blockSize = BitConverter.ToInt32(data, 0);
                            if (blockSize > 0)
                            {
                                // A block can never hold more bytes than are left in the file.
                                long remaining = Math.Max(0L, reader.Length - reader.Position);
                                // Example: a prefix of 1000 with 600 bytes left allocates 600;
                                // with 0 bytes left the buffer is empty, the read returns 0 and
                                // the loop ends as at end of file.
                                data = new byte[(int)Math.Min(blockSize, remaining)];
                            }
                            else
                            {
                                LogWrapper(LogLevel.Critical, "Unable to retrieve next block size!");
                                error = true;
                                return false;
                            }

                            // Then read blockSize amount of bytes.
                            dataRead = reader.Read(data, 0, data.Length);
                            if (dataRead == 0)
                            {
                                // EOF.
                                break;
                            }

                            currentDecryptedBlock++;
                            // Decrypt the block.
                            if (totalDecryptedBlockCount > 1)
                            {
                                LogWrapper(LogLevel.Info, string.Format("Decrypting part {0}/{1}", currentDecryptedBlock, totalDecryptedBlockCount));
                            }

                            // Only dataRead bytes are decrypted, so a block cut short by the end
                            // of file is passed on at its shortened length.
                            byte[] decrypted = aesHelper.Decrypt(data, dataRead, password, salt, iterations);
                            if (decrypted == null)
                            {
                                error = true;
                                LogWrapper(LogLevel.Critical, string.Format("Unable to decrypt file '{0}'.", encryptedFile));
                                return false;
                            }

                            // Write the block.
                            fout.Write(decrypted, 0, decrypted.Length);
                        }
                    }
                    finally
                    {
                        // Explicitly close the streams.
                        if (fout != null)
                        {
                            fout.Close();
                            fout = null;
                        }
                        if (reader != null)
                        {
                            reader.Close();
                            reader = null;
                        }
                        // Only the error paths remove the output; after a clean loop the file is
                        // kept for the checksum comparison below.
                        if (error && Sierra.Storage.File.Exists(Location.Local, goalLocation))
                        {
                            Sierra.Storage.File.Delete(Location.Local, goalLocation);
                        }
                    }

                    // ParseHeaderInformation already guarantees a 32-character checksum, so
                    // whether this check runs depends on the stored version being positive.
                    if (md5checksum != null && version > 0)
                    {
                        // The output is hashed the same way as the source was in Encrypt, so both
                        // strings share the uppercase hex format and ordinal Equals compares like
                        // with like.
                        FileStream readerChk = new FileStream(goalLocation, FileMode.Open);
                        string md5 = GetCheckSum(readerChk);
                        readerChk.Close();
                        readerChk = null;
                        // On a mismatch the decrypted file stays on disk; only the return value
                        // reports the failure.
                        if (!md5checksum.Equals(md5))
                        {
                            LogWrapper(LogLevel.Critical, "Checksum invalid! File may be corrupt or decrypted wrongly!");
                            return false;
                        }
                    }
                    LogWrapper(LogLevel.Info, string.Format("Decrypted file saved to '{0}'.", goalLocation));
                    return true;
                }
                LogWrapper(LogLevel.Critical, string.Format("Unable to decrypt file '{0}'. Either file to decrypt missing or decrypted file path invalid.", 
                                      encryptedFile));
                return false;
            }
            finally
            {
                aesHelper.MessageOutput -= new EventHandler<MessageOutputEventArgs>(AesHelper_MessageOutput);
                aesHelper.DecryptionProgress -= new EventHandler(aesHelper_DecryptionProgress);
            }
        }


        /// <summary>
        /// Parses header information at the start of an encrypted file.
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="data"></param>
        /// <param name="version"></param>
        /// <param name="md5Checksum"></param>
        /// <returns></returns>
        private bool ParseHeaderInformation(ILogger logger, byte[] data, out int version, out string md5Checksum)
        {
            // Decrypt already passes exactly 36 read bytes, but the array length is checked again
            // here.
            if (data == null || data.Length != HEADER_INFORMATION_SIZE_IN_BYTES)
            {
                logger.AddToLog(LogLevel.Critical, "data is null, or wrong size!");
                md5Checksum = null;
                version = 0;
                return false;
            }
            // The version is read with the same BitConverter byte order that was used when
            // writing.
            version = BitConverter.ToInt32(data, 0);
            // Only the decoded character count is checked, not whether the characters are hex
            // digits.
            md5Checksum = System.Text.Encoding.UTF8.GetString(data, 4, data.Length - 4);
            if (md5Checksum == null || md5Checksum.Length != 32)
            {
                logger.AddToLog(LogLevel.Critical, "Checksum invalid!");
                md5Checksum = null;
                version = 0;
                return false;
            }
            logger.AddToLog(LogLevel.Info, "Header successfully extracted!");
            return true;
        }

        /// <summary>
        /// On decrypt progress event data
        /// </summary>
        public event EventHandler DecryptionProgress;

        /// <summary>
        /// Same scaling as aesHelper_EncryptionProgress, but using the decryption counters, whose
        /// total is estimated from the encrypted file's length.
        /// </summary>
        void aesHelper_DecryptionProgress(object sender, EventArgs e)
        {
            if (sender is int)
            {
                int progress = (int)sender;
                if (DecryptionProgress != null)
                {
                    DecryptionProgress((int)(((this.currentDecryptedBlock - 1) + progress / 100.0f) / this.totalDecryptedBlockCount * 100), e);
                }
            }
        }

        /// <summary>
        /// Message event that is triggered when calling a helper or the external parsing/loading components to output info.
        /// </summary>
        public event EventHandler<MessageOutputEventArgs> MessageOutput;

        /// <summary>
        /// Messages are dropped when nothing subscribes to MessageOutput; lines written directly to
        /// the ILogger do not pass through here.
        /// </summary>
        private void LogWrapper(LogLevel logLevel, string message)
        {
            if (MessageOutput != null)
            {
                MessageOutput(this, new MessageOutputEventArgs() { LogLevel = logLevel, Message = message });
            }
        }

        /// <summary>
        /// Forwards AesHelper's messages with this instance as the sender instead of the helper.
        /// </summary>
        private void AesHelper_MessageOutput(object sender, MessageOutputEventArgs e)
        {
            LogWrapper(e.LogLevel, e.Message);
        }
    }
}
