/*
 * Supplies the home screen's navigation menu as a fixed list of six items. Each item pairs a
 * title, an icon from the Icons set and the page control it opens, and the first item starts
 * selected.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using SwiftHub.View.Main.Pages;
using SwiftUIX.Model;
using SwiftUIX.Enums;
using SwiftUIX.ViewModel.Menu.Item;

namespace SwiftHub.ViewModel.Home;

public class HomeViewModel: BaseViewModel
{
    /// <summary>
    /// Every page control is created once, with the view model, and kept for the list's lifetime.
    /// Only the home item uses the active variant of its icon.
    /// </summary>
    public ObservableCollection<ItemMenuViewModel> MyMenuItems { get; set; } = new ObservableCollection<ItemMenuViewModel>
    {
        new ItemMenuViewModel{ Title = "Главная", IconPath = Icons.Get(IconsEnum.HomeActive), Page = new HomeControl(), IsSelected = true},
        new ItemMenuViewModel{ Title = "Магазин", IconPath = Icons.Get(IconsEnum.Store), Page = new ShopControl()},
        new ItemMenuViewModel{ Title = "Библиотека", IconPath = Icons.Get(IconsEnum.Library), Page = new LibraryControl()},
        new ItemMenuViewModel{ Title = "Чат", IconPath = Icons.Get(IconsEnum.Chat), Page = new ChatControl()},
        new ItemMenuViewModel{ Title = "Профиль", IconPath = Icons.Get(IconsEnum.Profile), Page = new ProfileControl()},
        new ItemMenuViewModel{ Title = "Настройки", IconPath = Icons.Get(IconsEnum.Settings), Page = new SettingsControl()}
    };
}
