/*
 * Holds one menu item's display state: its icon, header, selected flag, and hover and open states.
 * The hover and open states are typed as Object, so they can hold strings or values such as
 * Visibility.
 */
using SwiftUIX.Enums;
using System;

namespace SwiftUIX.ViewModel.Menu.Item
{
	public class ItemMenuView
	{
		public IconsEnum IconItemMenu { get; set; } = IconsEnum.Apps;
		public String HeaderItemMenu { get; set; } = String.Empty;
		public Boolean IsSelectItemMenu { get; set; } = false;

		public Object IsHoverItemMenu { get; set; } = "False";
		public Object IsOpenItemMenuView { get; set; } = "True";
	}
}
