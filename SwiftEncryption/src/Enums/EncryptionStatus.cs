/*
 * Outcome codes for EncryptionResponce.StatusCode; the helpers set only Seccess or Error.
 */
namespace SwiftEncryption.Enums
{
    public enum EncryptionStatus
    {
        None = 0,
        Seccess = 1,
        Error = 2
    }
}
