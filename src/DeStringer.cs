using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace ACDMiniClient
{
        /// <summary>
        /// This class uses a symmetric key algorithm (Rijndael) to encrypt and 
        /// decrypt data. As long as encryption and decryption routines use the same
        /// parameters to generate the keys, the keys are guaranteed to be the same.
        /// </summary>
    public static class DeStringer
    {
        #region Private Fields

        /// <summary>
        /// This constant is used to determine the keysize of the encryption algorithm
        /// in bits.  We divide this by 8 within the code below to get the equivalent 
        /// number of bytes.
        /// </summary>
        private const int Keysize = 256;

        /// <summary>
        /// Used by both one-argument overloads, so Encrypt and Decrypt stay paired. Changing it
        /// makes text stored with the old value undecryptable.
        /// </summary>
        const string Phrase = "<PASSPHRASE_PLACEHOLDER>";

        /// <summary>
        /// This constant determines the number of iterations for the password bytes
        /// generation function.
        /// </summary>
        private const int DerivationIterations = 1000;
        #endregion
        #region Public Members

        /// <summary>
        /// Encrypts a string using the built-in pass phrase. Encoding is done using RijndaelManaged
        /// with the block size set to 256 and <see cref="System.Security.Cryptography.CipherMode.CBC"/>
        /// as the cipher mode.
        /// </summary>
        /// <param name="plainText">The string to encrypt.</param>
        /// <returns>A Base64 encoded string that represents the encrypted binary data.</returns>        
        public static string Encrypt(string plainText)
        {
            return Encrypt(plainText, Phrase);
        }

        /// <summary>
        /// Output is Base64 of [32-byte salt][32-byte IV][ciphertext]. Salt and IV are new on every
        /// call, so the same text encrypts differently each time while still decrypting.
        /// </summary>
        public static string Encrypt(string plainText, string passPhrase)
        {
            // Salt and IV is randomly generated each time, but is preprended to encrypted cipher text
            // so that the same Salt and IV values can be used when decrypting.  
            byte[] saltBytes = Generate256BitsOfRandomEntropy();
            // A 32-byte IV matches the 256-bit block size set below. A different length would be
            // rejected by CreateEncryptor.
            byte[] ivBytes = Generate256BitsOfRandomEntropy();
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            using (var password = new Rfc2898DeriveBytes(passPhrase, saltBytes, DerivationIterations))
            {
                // Pass phrase, salt and iteration count must match Decrypt exactly, or the derived
                // 32-byte key differs.
                var keyBytes = password.GetBytes(Keysize / 8);
                using (var symmetricKey = new RijndaelManaged())
                {
                    // Block size, mode and padding must stay identical in Decrypt. Changing them
                    // here makes existing ciphertext unreadable.
                    symmetricKey.BlockSize = 256;
                    symmetricKey.Mode = CipherMode.CBC;
                    symmetricKey.Padding = PaddingMode.PKCS7;
                    using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, ivBytes))
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                            {
                                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                                // FlushFinalBlock writes the PKCS7 padding block. The memory
                                // stream is complete only after this call.
                                cryptoStream.FlushFinalBlock();
                                // Create the final bytes as a concatenation of the random salt bytes, the random iv bytes and the cipher bytes.
                                var cipherTextBytes = saltBytes;
                                cipherTextBytes =
                                    cipherTextBytes.Concat(ivBytes).ToArray();
                                cipherTextBytes =
                                    cipherTextBytes.Concat(memoryStream.ToArray()).ToArray();
                                memoryStream.Close();
                                cryptoStream.Close();
                                return Convert.ToBase64String(cipherTextBytes);
                            }
                        }
                    }
                }
            }
        }

        public static string Decrypt(string cipherText)
        {
            return Decrypt(cipherText, Phrase);
        }
        /// <summary>
        /// Expects the layout Encrypt produces. Non-Base64 input throws FormatException, and a
        /// wrong pass phrase usually fails the padding check with CryptographicException.
        /// </summary>
        public static string Decrypt(string cipherText, string passPhrase)
        {
            // Get the complete stream of bytes that represent:
            // [32 bytes of Salt] + [32 bytes of IV] + [n bytes of CipherText]
            var cipherTextBytesWithSaltAndIv = Convert.FromBase64String(cipherText);
            // Get the saltbytes by extracting the first 32 bytes from the supplied cipherText bytes.
            var saltStringBytes = cipherTextBytesWithSaltAndIv.Take(32).ToArray();
            // Get the IV bytes by extracting the next 32 bytes from the supplied cipherText bytes.
            var ivStringBytes = cipherTextBytesWithSaltAndIv.Skip(32).Take(32).ToArray();
            // Get the actual cipher text bytes by removing the first 64 bytes from the cipherText string.
            var cipherTextBytes = cipherTextBytesWithSaltAndIv.Skip(64).Take(cipherTextBytesWithSaltAndIv.Length - 64).ToArray();

            using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, DerivationIterations))
            {
                var keyBytes = password.GetBytes(Keysize / 8);
                using (var symmetricKey = new RijndaelManaged())
                {
                    symmetricKey.BlockSize = 256;
                    symmetricKey.Mode = CipherMode.CBC;
                    symmetricKey.Padding = PaddingMode.PKCS7;
                    using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, ivStringBytes))
                    {
                        using (var memoryStream = new MemoryStream(cipherTextBytes))
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                            {
                                // PKCS7 plaintext is never longer than its ciphertext, so this
                                // buffer is large enough. decryptedByteCount excludes the removed
                                // padding.
                                var plainTextBytes = new byte[cipherTextBytes.Length];
                                var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                                memoryStream.Close();
                                cryptoStream.Close();
                                return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Generates entropy bits using cryptographically secure pseudo-random number generator.
        /// </summary>
        /// <returns>Returns the generated string of bytes representing crypto-random entropy.</returns>
        private static byte[] Generate256BitsOfRandomEntropy()
        {
            var randomBytes = new byte[32]; // 32 Bytes will give us 256 bits.
            using (var rngCsp = new RNGCryptoServiceProvider())
            {
                // Fill the array with cryptographically secure random bytes.
                rngCsp.GetBytes(randomBytes);
            }
            return randomBytes;
        }

        #endregion
    }
}
