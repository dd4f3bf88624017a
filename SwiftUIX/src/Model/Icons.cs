/*
 * Maps a menu icon value to the pack path of its 32dp PNG. Store and Shopping_cart share one
 * image, Library and Book share another, and None gives null.
 */
using SwiftUIX.Enums;

namespace SwiftUIX.Model
{
	/// <summary>
	/// Pack paths of the menu icons, under the application's Resources/Icons folder.
	/// </summary>
	public static class Icons
	{
		public static string Get(IconsEnum icon)
		{
			switch (icon)
			{
				case IconsEnum.HomeActive: return "/Resources/Icons/home_32dp.png";
				case IconsEnum.Store:
				case IconsEnum.Shopping_cart: return "/Resources/Icons/store_32dp.png";
				case IconsEnum.Library:
				case IconsEnum.Book: return "/Resources/Icons/newsstand_32dp.png";
				case IconsEnum.Profile: return "/Resources/Icons/person_32dp.png";
				case IconsEnum.None: return null;
				// Every other value uses its lowercased name, so a member named Search would give
				// /Resources/Icons/search_32dp.png.
				default: return $"/Resources/Icons/{icon.ToString().ToLowerInvariant()}_32dp.png";
			}
		}
	}
}
