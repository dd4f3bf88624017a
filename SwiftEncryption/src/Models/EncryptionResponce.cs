/*
 * Carries one operation's result: ciphertext, plaintext or a message in Data, with StatusCode
 * telling which.
 */
namespace SwiftEncryption.Models
{
    using SwiftEncryption.Enums;

    public class EncryptionResponce
    {
        public string Data { get; set; }

        public EncryptionStatus StatusCode { get; set; }
    }
}
