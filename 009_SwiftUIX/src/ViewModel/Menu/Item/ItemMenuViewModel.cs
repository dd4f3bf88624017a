using SwiftUIX.Enums;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace SwiftUIX.ViewModel.Menu.Item
{
	#region Menu
	public class BaseItemMenuViewModel
	{
		public ItemMenuView DataView { get; set; } = new ItemMenuView();
		public IEnumerable ChildItems { get; set; }

		public BaseItemMenuViewModel()
		{
			// The base constructor runs before the derived one, so every item starts Collapsed
			// instead of the view's "True" default.
			DataView.IsOpenItemMenuView = Visibility.Collapsed;
		}
	}
	#endregion

	#region Menu Item
	public class ItemMenuViewModel : BaseItemMenuViewModel
	{
		#region PROPERTIES
		public IEnumerable Items { get; set; } = new ItemMenuViewModel[] { };
		#endregion

		public ItemMenuViewModel()
		{
			// Replaces the view's Apps default, so an item has no icon until the screen sets one.
			DataView.IconItemMenu = IconsEnum.None;
			DataView.HeaderItemMenu = "Spring";
			DataView.IsSelectItemMenu = false;
		}
	}
	#endregion
}
