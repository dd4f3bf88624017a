/*
 * One entry of a navigation menu that reports itself to its parent MenuNavViewModel when selected,
 * so the parent can track the current item and clear the others.
 */
using System.Windows.Controls;

namespace SwiftHub.ViewModel.Menu;

public class MenuNavItemViewModel: BaseViewModel
{
    private MenuNavViewModel _parent;
    
    private string _title;
    private string _iconPath;
    private bool _isSelected;
    private UserControl _page;

    public string Title
    {
        get => _title;
        set{
            _title = value;
            Update(nameof(Title));
        }
    }
    
    public string IconPath
    {
        get => _iconPath;
        set{
            _iconPath = value;
            Update(nameof(IconPath));
        }
    }
    
    public bool IsSelected
    {
        get => _isSelected;
        set{
            _isSelected = value;
            // This runs before the item's own notification, so the parent's Item and the other
            // entries change first; setting false leaves the parent untouched.
            UpdateItem();
            Update(nameof(IsSelected));
        }
    }
    
    public UserControl Page
    {
        get => _page;
        set{
            _page = value;
            Update(nameof(Page));
        }
    }
    
    /// <summary>
    /// The parent must not be null if IsSelected is ever set to true, because UpdateItem writes to
    /// it.
    /// </summary>
    public MenuNavItemViewModel(MenuNavViewModel parent)
    {
        _parent = parent;
    }
    
    public void UpdateItem()
    {
        if (IsSelected) 
            _parent.Item = this;        
    }
}
