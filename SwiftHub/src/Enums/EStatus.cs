/*
 * Kinds of state a Status message can carry, including None.
 */
namespace SwiftHub.Enums;

public enum EStatus
{
    None,
    Success,
    Error,
    Warning
}
