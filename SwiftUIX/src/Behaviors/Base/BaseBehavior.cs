/*
 * Declares an empty public class that has no members or behavior.
 */
namespace SwiftUIX.Behaviors.Base
{
	public class BaseBehavior
	{
	}
}
