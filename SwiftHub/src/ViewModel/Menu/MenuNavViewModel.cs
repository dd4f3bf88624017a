/*
 * Keeps a list of navigation entries with a single selected item. Setting Item notifies and then
 * deselects every other entry, and an entry that becomes selected sets itself as Item. The entries
 * are built in the constructor, each with its own page control, and the first one selected.
 */
using System.Collections.ObjectModel;
using SwiftHub.View.Main.Pages;

namespace SwiftHub.ViewModel.Menu;

public class MenuNavViewModel: BaseViewModel
{
    private ObservableCollection<MenuNavItemViewModel> _items;
    
    private MenuNavItemViewModel _item;
    
    public ObservableCollection<MenuNavItemViewModel> Items
    {
        get => _items;
        set{
            _items = value;
            Update(nameof(Items));
        }
    }

    public MenuNavItemViewModel Item
    {
        get => _item;
        set{
            _item = value;
            Update(nameof(Item));
            // The deselection pass runs after the Item notification, so a view bound to Item sees
            // the new page before the old entries clear.
            UpdateSelectedItem();
        }
    }
    
    public MenuNavViewModel()
    {
        // This assigns the field, not Items. While the initializer runs, the first entry sets
        // itself as Item, but UpdateSelectedItem still sees Items as null and returns. Nothing
        // needs clearing anyway, because the other entries start unselected.
        _items = new ObservableCollection<MenuNavItemViewModel>
        {
            new MenuNavItemViewModel(this){Title = "Главная", IconPath = "/Resources/Icons/home_32dp.png", IsSelected = true, Page = new HomeControl()},
            new MenuNavItemViewModel(this){Title = "Магазин", IconPath = "/Resources/Icons/store_32dp.png", IsSelected = false, Page = new ShopControl()},
            new MenuNavItemViewModel(this){Title = "Библиотека", IconPath = "/Resources/Icons/newsstand_32dp.png", IsSelected = false, Page = new LibraryControl()},
            new MenuNavItemViewModel(this){Title = "Профиль", IconPath = "/Resources/Icons/person_32dp.png", IsSelected = false, Page = new ProfileControl()},
            new MenuNavItemViewModel(this){Title = "Настройки", IconPath = "/Resources/Icons/settings_32dp.png", IsSelected = false, Page = new SettingsControl()}
        };
    }
    
    public void UpdateSelectedItem()
    {
        if (Items == null)
            return;
        
        // Setting an entry to false calls UpdateItem, which does nothing for an unselected entry,
        // so this loop does not recurse.
        foreach (var item in Items)
        {
            // Entries are compared by reference, so the current Item keeps its selection.
            if (item != Item)
                item.IsSelected = false;     
        }      
    }
}
