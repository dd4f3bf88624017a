/*
 * Turns any string into a 16-byte key by hashing its UTF-8 bytes with SHA-256 and keeping the
 * first half of the digest, so equal strings always give equal keys.
 */
namespace SwiftEncryption.Converters
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    public static class ConverterBits
    {
        public static byte[] ConvertTo16ByteKey(this string serialNumber)
        {
            // A null string throws ArgumentNullException here.
            byte[] inputBytes = Encoding.UTF8.GetBytes(serialNumber);

            // Use SHA-256 to generate a consistent hash
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hash = sha256.ComputeHash(inputBytes);

                // Take first 16 bytes for AES-128
                byte[] key = new byte[16];
                // The digest is 32 bytes; bytes 0 to 15 are kept and 16 to 31 dropped.
                Array.Copy(hash, key, 16);
                return key;
            }
        }
    }
}
