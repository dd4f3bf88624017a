/*
 * Holds a shop item's metadata: version, size, compatibility, developer, update time and tags.
 * Each setter stores the value and calls the base Update with no equality check.
 */
using System;
using System.Collections.ObjectModel;

namespace SwiftHub.ViewModel.Pages.Shop.ItemDetails;

public class ItemMetadataViewModel : BaseViewModel
{
    private string _version = "0.0.0";
    public string Version
    {
        get => _version;
        set
        {
            _version = value;
            Update();
        }
    }
    private long _size = 0;
    public long Size
    {
        get => _size;
        set
        {
            _size = value;
            Update();
        }
    }
    private string _compatibility = "";
    public string Compatibility
    {
        get => _compatibility;
        set
        {
            _compatibility = value;
            Update();
        }
    }
    private string _developer = "";
    public string Developer
    {
        get => _developer;
        set
        {
            _developer = value;
            Update();
        }
    }
    /// <summary>
    /// Defaults to the local time at construction until a real update time is assigned.
    /// </summary>
    private DateTime _updateAt = DateTime.Now;
    public DateTime UpdateAt
    {
        get => _updateAt;
        set
        {
            _updateAt = value;
            Update();
        }
    }
    private ObservableCollection<string> _tags = new();
    public ObservableCollection<string> Tags
    {
        get => _tags;
        set
        {
            _tags = value;
            Update();
        }
    }
}
