/*
 * Names the icons a menu item can show, with None equal to zero.
 */
namespace SwiftUIX.Enums
{
	public enum IconsEnum
	{
		None = 0,
		Apps,
		Book,
		Chat,
		Home,
		Menu,
		Person,
		Sell,
		Settings,
		Shopping_cart,
		HomeActive,
		Store,
		Library,
		Profile
	}
}
