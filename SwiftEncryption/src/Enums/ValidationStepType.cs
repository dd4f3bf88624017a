/*
 * Tags which check a ValidationStep stands for, through its ValidationType property.
 */
namespace SwiftEncryption.Enums
{
    public enum ValidationStepType
    {
        CheckValidService,
        CheckValidApp
    }
}
