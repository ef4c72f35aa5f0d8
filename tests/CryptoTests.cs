/*
 * Round-trips accented, multi-line UTF-8 text through Encrypt and Decrypt with SHA1, two
 * iterations and a 256-bit key. It also checks that decrypting with the wrong pass phrase and salt
 * throws.
 */
using System;
using Xunit;

namespace EncryptionTool.Tests
{
    public class CryptoTests
    {
        private const string Text = "Grüße, Ünal!\nÇok güzel şifre.";
        /// <summary>
        /// Sixteen ASCII characters give the 16-byte IV that AES needs.
        /// </summary>
        private const string InitVector = "@1B2c3D4e5F6g7H8";

        [Fact]
        public void Decrypt_GivesBackTheEncryptedText()
        {
            string cipherText = MainWindow.Encrypt(Text, "secret", "secret", "SHA1", 2, InitVector, 256);

            Assert.NotEqual(Text, cipherText);
            Assert.Equal(Text, MainWindow.Decrypt(cipherText, "secret", "secret", "SHA1", 2, InitVector, 256));
        }

        [Fact]
        public void Decrypt_WithAWrongPasswordThrows()
        {
            string cipherText = MainWindow.Encrypt(Text, "secret", "secret", "SHA1", 2, InitVector, 256);

            Assert.ThrowsAny<Exception>(() => MainWindow.Decrypt(cipherText, "wrong", "wrong", "SHA1", 2, InitVector, 256));
        }
    }
}
