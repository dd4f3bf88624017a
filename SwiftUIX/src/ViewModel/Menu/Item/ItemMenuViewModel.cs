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

		/// <summary>
		/// The header text, kept in DataView.HeaderItemMenu.
		/// </summary>
		public string Title
		{
			get { return DataView.HeaderItemMenu; }
			set { DataView.HeaderItemMenu = value; }
		}

		/// <summary>
		/// The selected flag, kept in DataView.IsSelectItemMenu.
		/// </summary>
		public bool IsSelected
		{
			get { return DataView.IsSelectItemMenu; }
			set { DataView.IsSelectItemMenu = value; }
		}

		public string IconPath { get; set; }

		/// <summary>
		/// The page shown while this entry is selected.
		/// </summary>
		public UserControl Page { get; set; }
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
