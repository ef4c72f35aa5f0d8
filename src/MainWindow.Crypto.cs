/*
 * Turns text into Base64 AES-CBC ciphertext and back, deriving the key from a pass phrase, salt,
 * hash name and iteration count. Encrypt and Decrypt both build their transform through CreateAes,
 * so text decrypts only when every argument, including the IV and key size, matches the ones used
 * to encrypt it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EncryptionTool
{
    public partial class MainWindow
    {
        public static string Encrypt(string plainText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            using (ICryptoTransform encryptor = CreateAes(passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize, true))
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // This stream must be disposed before ToArray is read, because disposing writes
                // the final padded block; reading inside this block would leave that block out.
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                }
                return Convert.ToBase64String(memoryStream.ToArray());
            }
        }

        public static string Decrypt(string cipherText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            // Input that is not valid Base64 throws a FormatException here, before any key is
            // derived.
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

            using (ICryptoTransform decryptor = CreateAes(passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize, false))
            using (MemoryStream memoryStream = new MemoryStream(cipherTextBytes))
            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
            using (StreamReader reader = new StreamReader(cryptoStream, Encoding.UTF8))
            {
                // With the wrong key the padding check at the end usually fails, so this throws a
                // CryptographicException instead of returning text.
                return reader.ReadToEnd();
            }
        }

        private static ICryptoTransform CreateAes(string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize, bool encrypt)
        {
            // ASCII gives one byte per character, so the IV must be 16 characters, the AES block
            // size, or creating the transform throws.
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);

            byte[] keyBytes;
            using (PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations))
            {
                // keySize is in bits: 256 gives 32 key bytes for AES-256, and AES accepts only
                // 128, 192 or 256.
                keyBytes = password.GetBytes(keySize / 8);
            }

            using (Aes symmetricKey = Aes.Create())
            {
                symmetricKey.Mode = CipherMode.CBC;
                return encrypt ? symmetricKey.CreateEncryptor(keyBytes, initVectorBytes) : symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);
            }
        }
    }
}
