/*
 * Wraps one library application for display. Assigning AppItem is the single entry point: it
 * checks for the app's install folder, checks the version if the app is installed, and rebuilds
 * the header, system requirements, metadata and function tools sub-view-models from the response.
 * AppItem itself is notified last. The install and update flags come from ApplicationUtils and
 * reflect the disk at the moment of assignment. CheckForUpdates is public, so the update flag can
 * be refreshed later without reassigning AppItem.
 */
using System.Collections.ObjectModel;
using Swiftly.Api.Contracts.Applications.Models.ApplicationDetails;
using SwiftHub.AppDefault;
using SwiftHub.ViewModel.Pages.Shop;
using SwiftHub.ViewModel.Pages.Shop.ItemDetails;


namespace SwiftHub.ViewModel.Pages.Library;

public class LibraryAppViewModel : BaseViewModel
{
    private LibraryViewModel _parent;

    private bool _isInstalled = false;
    private bool _isNewerVersionAvailable = false;

    public LibraryViewModel Parent
    {
        get => _parent;
        set
        {
            _parent = value;
            Update(nameof(Parent));
        }
    }

    private ApplicationDetailedResponse<string> _appItem;

    public ApplicationDetailedResponse<string> AppItem
    {
        get => _appItem;
        set
        {
            // The field is set first because CheckForUpdates reads _appItem rather than the
            // incoming value.
            _appItem = value;
           
            IsInstalled = SwiftHub.Utils.ApplicationUtils.IsInstalledApplication(value);
            
            // The update flag is recomputed only for an installed app; otherwise it keeps its
            // previous value, which is false on a new instance.
            if (IsInstalled)
            {
                CheckForUpdates();
            }
            
           

            // An owned app (IsHased) shows the in-library label and a disabled button. Otherwise a
            // zero price offers getting it for free and any other price offers buying it.
            ItemHeader = new ItemHeaderViewModel()
            {
                Title = _appItem.Name,
                ImagePath = _appItem.Icon,
                PosterImagePath = _appItem.Poster,
                Price = (decimal)_appItem.Price,
                GettingButtonText = (_appItem.IsHased ? "В библиотеке" :
                    _appItem.Price == 0 ? "Получить" : "Купить"),
                IsEnableGetting = !_appItem.IsHased,
            };

            // SystemRequirements, Metadata, Tags and FunctionTools are read here without null
            // checks, so the response must carry all of them.
            ItemSystemRequirements = new ItemSystemRequirementsViewModel()
            {
                Minimal = _appItem.SystemRequirements.Minimum,
                Recommended = _appItem.SystemRequirements.Recommended,
            };

            ItemMetadata = new ItemMetadataViewModel()
            {
                Developer = _appItem.Metadata.Developer,
                Version = _appItem.Metadata.Version,
                Compatibility = _appItem.Metadata.Compatibility,
                Size = _appItem.Metadata.Size,
                Tags = new ObservableCollection<string>(_appItem.Tags),
                UpdateAt = _appItem.Metadata.UpdatedAt,
            };

            // Each tool detail from the response is wrapped in an ItemFunctionTool model for the
            // list.
            ItemFunctionTools = new ItemFunctionToolsViewModel()
            {
                FunctionToolResponses = new ObservableCollection<SwiftHub.Models.Shop.ItemDetails.ItemFunctionTool>(
                    _appItem.FunctionTools.Select(p => new SwiftHub.Models.Shop.ItemDetails.ItemFunctionTool
                    {
                        ToolDetails = p
                    }))
            };

            Update(nameof(AppItem));
        }
    }

    public ItemHeaderViewModel ItemHeader
    {
        get => _itemHeader;
        set
        {
            _itemHeader = value;
            Update(nameof(ItemHeader));
        }
    }

    public ItemSystemRequirementsViewModel ItemSystemRequirements
    {
        get => _itemSystemRequirements;
        set
        {
            _itemSystemRequirements = value;
            Update(nameof(ItemSystemRequirements));
        }
    }

    public ItemMetadataViewModel ItemMetadata
    {
        get => _itemMetadata;
        set
        {
            _itemMetadata = value;
            Update(nameof(ItemMetadata));
        }
    }

    public ItemFunctionToolsViewModel ItemFunctionTools
    {
        get => _itemFunctionTools;
        set
        {
            _itemFunctionTools = value;
            Update(nameof(ItemFunctionTools));
        }
    }

    public bool IsInstalled
    {
        get => _isInstalled;
        set
        {
            _isInstalled = value;
            Update(nameof(IsInstalled));
        }
    }

    public bool IsNewerVersionAvailable
    {
        get => _isNewerVersionAvailable;
        set
        {
            _isNewerVersionAvailable = value;
            Update(nameof(IsNewerVersionAvailable));
        }
    }

    /// <summary>
    /// Compares the installed executable's file version with the version in the app's metadata.
    /// </summary>
    public void CheckForUpdates()
    {
        IsNewerVersionAvailable = Utils.ApplicationUtils.IsNewerVersionAvailable(_appItem);
    }

    private ItemHeaderViewModel _itemHeader;
    private ItemSystemRequirementsViewModel _itemSystemRequirements;
    private ItemMetadataViewModel _itemMetadata;
    private ItemFunctionToolsViewModel _itemFunctionTools;
}
