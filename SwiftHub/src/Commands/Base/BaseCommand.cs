namespace SwiftHub.Commands.Base;

/// <summary>
/// SwiftHub's name for SwiftUIX's command base.
/// </summary>
public abstract class BaseCommand : SwiftUIX.Commands.Base.BaseCommand
{
}
