/*
 * Encrypts and decrypts streams with AES, deriving both the key and the IV from a password through
 * Rfc2898DeriveBytes, with the password's UTF-8 bytes as the salt. Both methods derive the same
 * key and IV in the same order, so Decrypt reads what Encrypt wrote only with the same password.
 * Both read input in 10 KB chunks and close the input stream when done.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace UltrasoundFlashcards
{
    public static class EncryptionUtility
    {
        public static void Encrypt(Stream unencryptedStream, string password, Stream encryptedStream)
        {
            // The salt is the password itself, so a given password always yields the same key and
            // IV; Rfc2898DeriveBytes rejects salts under 8 bytes, so a password shorter than 8
            // UTF-8 bytes throws.
            byte[] rgbSalt = Encoding.UTF8.GetBytes(password);

            AesManaged aes = new AesManaged();
            try
            {
                Rfc2898DeriveBytes rfc2898 = new Rfc2898DeriveBytes(password, rgbSalt);

                // Set the size of the AES BLOCK in bits
                aes.BlockSize = aes.LegalBlockSizes[0].MaxSize;
                // Set the size of the AES KEY in bits
                aes.KeySize = aes.LegalKeySizes[0].MaxSize;

                // Key is taken before IV from one derivation stream: with AES's 256-bit key and
                // 128-bit block, that is 32 bytes then the next 16; Decrypt must take them in the
                // same order.
                aes.Key = rfc2898.GetBytes(aes.KeySize / 8);
                aes.IV = rfc2898.GetBytes(aes.BlockSize / 8);

                // Create an encryptor to perform the stream transform.
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    // Create the stream used for encryption.
                    CryptoStream csEncrypt = new CryptoStream(encryptedStream, encryptor, CryptoStreamMode.Write);

                    // Disposing the reader also closes unencryptedStream, so callers cannot reuse
                    // it afterwards.
                    using (BinaryReader srInput = new BinaryReader(unencryptedStream))
                    {
                        // Create a buffer to hold the read bytes.
                        int c = 0;
                        byte[] buffer = new byte[10 * 1024]; // random chunk size;

                        // Read data from unencrypted stream file.
                        while ((c = srInput.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            // Write data to encryption stream.
                            csEncrypt.Write(buffer, 0, c);
                        }
                    }
                    // Confirm that the final block has been written out.
                    csEncrypt.FlushFinalBlock();
                    // encryptedStream is left open and rewound so the caller can read the
                    // ciphertext at once; it must therefore support seeking.
                    encryptedStream.Seek(0, SeekOrigin.Begin);
                }
            }
            finally
            {
                if (aes != null)
                    (aes as IDisposable).Dispose();
            }
        }

        /// <summary>
        /// Decrypts a file using a stream.
        /// </summary>
        /// <param name="encryptedStream">The stream holding the encrypted bytes.</param>
        /// <param name="password">The password used to decrypt the data.</param>
        /// <returns>The stream holding the decrypted bytes.</returns>
        public static Stream Decrypt(Stream encryptedStream, string password)
        {
            byte[] rgbSalt = Encoding.UTF8.GetBytes(password);

            // Set up the AesManaged class
            AesManaged aes = new AesManaged();

            try
            {
                // Generate the keys and initialization vector for the AesManaged instance.
                Rfc2898DeriveBytes rfc2898 = new Rfc2898DeriveBytes(password, rgbSalt);

                // Set the size of the AES BLOCK in bits
                aes.BlockSize = aes.LegalBlockSizes[0].MaxSize;
                // Set the size of the AES KEY in bits
                aes.KeySize = aes.LegalKeySizes[0].MaxSize;


                aes.Key = rfc2898.GetBytes(aes.KeySize / 8);
                aes.IV = rfc2898.GetBytes(aes.BlockSize / 8);

                // Create a decrytor to perform the stream transform.
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    // Create the stream for output bytes.
                    MemoryStream msDecrypt = new MemoryStream();

                    // Write mode pushes ciphertext into the transform and collects plaintext in
                    // msDecrypt.
                    CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Write);

                    int c = 0;
                    byte[] buffer = new byte[10 * 1024]; // random chunk size

                    using (BinaryReader encryptedReader = new BinaryReader(encryptedStream))
                    {
                        // Begin the decryption and copy process.
                        while ((c = encryptedReader.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            // Read chunk of data and decrypt it into stream
                            csDecrypt.Write(buffer, 0, c);
                        }
                    }
                    // FlushFinalBlock strips the padding from the last block; a wrong password
                    // usually surfaces here as a CryptographicException.
                    csDecrypt.FlushFinalBlock();
                    msDecrypt.Seek(0, SeekOrigin.Begin);

                    // The caller owns the returned MemoryStream, already rewound; encryptedStream
                    // has been closed by the reader above.
                    return msDecrypt;
                }
            }
            finally
            {
                if (aes != null)
                    (aes as IDisposable).Dispose();
            }
        }
    }
}
