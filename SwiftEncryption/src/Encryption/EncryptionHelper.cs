/*
 * Encrypts and decrypts text, files and byte arrays with AES under a key and IV that are never
 * stored but rebuilt on every call: the motherboard serial hashed into the key, the processor ID
 * hashed into the IV. Every method derives the same pair, so output can be read back by any method
 * here on a machine reporting the same two IDs. Text and file methods return results or exception
 * messages in an EncryptionResponce, while the byte methods let exceptions reach the caller.
 */
namespace SwiftEncryption.Encryption
{

    using SwiftEncryption.Converters;

    using SwiftEncryption.Enums;

    using SwiftEncryption.Hardware;

    using SwiftEncryption.Models;

    using System;

    using System.IO;

    using System.Security.Cryptography;


    public class EncryptionHelper
    {

        // -----------------------------
        // ENCRYPT (TEXT → BASE64)
        // -----------------------------
        public static EncryptionResponce Encrypt(string plainText)
        {
            // Derived outside the try, so a failing hardware query, or a null ID that makes
            // hashing throw, reaches the caller instead of becoming an Error response.
            byte[] key = SerialNums.GetMotherboardSerial().ConvertTo16ByteKey();
            byte[] iv = SerialNums.GetProcessorId().ConvertTo16ByteKey();

            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = key;
                    aes.IV = iv;

                    ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                        using (StreamWriter sw = new StreamWriter(cs))
                        {
                            // StreamWriter encodes as UTF-8 without a byte order mark; with PKCS7
                            // padding, the Aes default, "hello" (5 bytes) becomes one 16-byte
                            // block and 24 Base64 characters, and a 16-byte input gains a whole
                            // extra block.
                            sw.Write(plainText);
                        }

                        // The final padded block reaches ms only when the writer closes, because
                        // that closes and flushes the CryptoStream; ToArray still works on the
                        // closed MemoryStream.
                        return new EncryptionResponce
                        {
                            Data = Convert.ToBase64String(ms.ToArray()),
                            StatusCode = EncryptionStatus.Seccess
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                // Data then holds the exception message, so callers must check StatusCode before
                // treating Data as ciphertext.
                return new EncryptionResponce
                {
                    Data = ex.Message,
                    StatusCode = EncryptionStatus.Error
                };
            }
        }

        // -----------------------------
        // DECRYPT (BASE64 → TEXT)
        // -----------------------------
        public static EncryptionResponce Decrypt(string cipherText)
        {
            byte[] key = SerialNums.GetMotherboardSerial().ConvertTo16ByteKey();
            byte[] iv = SerialNums.GetProcessorId().ConvertTo16ByteKey();

            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = key;
                    aes.IV = iv;

                    ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                    // Invalid Base64 throws FormatException here, and a wrong key or damaged
                    // cipher throws CryptographicException while reading; the catch turns both
                    // into an Error response.
                    using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(cipherText)))
                    using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    using (StreamReader sr = new StreamReader(cs))
                    {
                        // ReadToEnd decodes the whole plaintext before the using blocks dispose
                        // the streams.
                        return new EncryptionResponce
                        {
                            Data = sr.ReadToEnd(),
                            StatusCode = EncryptionStatus.Seccess
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                return new EncryptionResponce
                {
                    Data = ex.Message,
                    StatusCode = EncryptionStatus.Error
                };
            }
        }

        // -----------------------------
        // ENCRYPT TO FILE
        // -----------------------------
        public static EncryptionResponce EncryptToFile(string plainText, string filePath)
        {
            byte[] key = SerialNums.GetMotherboardSerial().ConvertTo16ByteKey();
            byte[] iv = SerialNums.GetProcessorId().ConvertTo16ByteKey();

            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = key;
                    aes.IV = iv;

                    ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                    using (MemoryStream ms = new MemoryStream())
                    {
                        // A file hidden by an earlier save cannot be opened with Create on Windows,
                        // so its attributes are cleared first.
                        if (File.Exists(filePath))
                            File.SetAttributes(filePath, FileAttributes.Normal);

                        // FileMode.Create replaces any existing contents; the file is complete
                        // once the writer, CryptoStream and FileStream close at the end of this
                        // block.
                        using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                        using (CryptoStream cs = new CryptoStream(fileStream, encryptor, CryptoStreamMode.Write))
                        using (StreamWriter sw = new StreamWriter(cs))
                        {
                            sw.Write(plainText);
                        }

                        // Hide file immediately after writing
                        File.SetAttributes(filePath, FileAttributes.Hidden);

                        return new EncryptionResponce
                        {
                            Data = "Success saved data",
                            StatusCode = EncryptionStatus.Seccess
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                return new EncryptionResponce
                {
                    Data = ex.Message,
                    StatusCode = EncryptionStatus.Error
                };
            }
        }

        // -----------------------------
        // DECRYPT FROM FILE
        // -----------------------------
        public static EncryptionResponce DecryptFromFile(string filePath)
        {
            byte[] key = SerialNums.GetMotherboardSerial().ConvertTo16ByteKey();
            byte[] iv = SerialNums.GetProcessorId().ConvertTo16ByteKey();

            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = key;
                    aes.IV = iv;

                    ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                    // A missing file throws FileNotFoundException, returned as an Error response;
                    // the Hidden attribute does not stop reading.
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    using (CryptoStream cs = new CryptoStream(fileStream, decryptor, CryptoStreamMode.Read))
                    using (StreamReader sr = new StreamReader(cs))
                    {
                        return new EncryptionResponce
                        {
                            Data = sr.ReadToEnd(),
                            StatusCode = EncryptionStatus.Seccess
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                return new EncryptionResponce
                {
                    Data = ex.Message,
                    StatusCode = EncryptionStatus.Error
                };
            }
        }

        // -----------------------------
        // ENCRYPT (BYTES → BYTES)
        // -----------------------------
        public static byte[] EncryptData(byte[] data)
        {
            // Nothing is caught here: hardware, key or transform failures propagate, and a null
            // array throws when its Length is read.
            byte[] key = SerialNums.GetMotherboardSerial().ConvertTo16ByteKey();
            byte[] iv = SerialNums.GetProcessorId().ConvertTo16ByteKey();

            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(key, iv))
            {
                // One call encrypts and pads the whole array with the same key, IV, mode and
                // padding as Encrypt, so the result equals Encrypt's bytes before Base64 for the
                // same UTF-8 input; 20 bytes in gives 32 out.
                return encryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }

        // -----------------------------
        // DECRYPT (BYTES → BYTES); throws CryptographicException on data that is not its cipher
        // -----------------------------
        public static byte[] DecryptData(byte[] data)
        {
            byte[] key = SerialNums.GetMotherboardSerial().ConvertTo16ByteKey();
            byte[] iv = SerialNums.GetProcessorId().ConvertTo16ByteKey();

            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
            {
                // Also accepts Convert.FromBase64String of an Encrypt result; padding is stripped,
                // so 32 bytes from a 20-byte input come back as 20.
                return decryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }
    }
}
