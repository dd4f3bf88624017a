/*
 * Wraps one detailed application response from the shop and splits it into the header, system
 * requirement, metadata and function tool view models that the item's sections bind to. Assigning
 * AppItem rebuilds all four children from the new response and then calls Update. Reassigning it,
 * as ShopViewModel does when an application changes, therefore refreshes every section.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Swiftly.Api.Contracts.Applications.Models;
using Swiftly.Api.Contracts.Applications.Models.ApplicationDetails;
using SwiftHub.Models.Shop.ItemDetails;
using SwiftHub.ViewModel.Pages.Shop.ItemDetails;

namespace SwiftHub.ViewModel.Pages.Shop;

public class ShopItemViewModel : BaseViewModel
{
    /// <summary>
    /// Back reference to the shop list that creates this item.
    /// </summary>
    private ShopViewModel _parent;
    private ApplicationDetailedResponse<string> _appItem;
    private ItemDetails.ItemHeaderViewModel _itemHeader;
    private ItemDetails.ItemSystemRequirementsViewModel _itemSystemRequirements;
    private ItemDetails.ItemMetadataViewModel _itemMetadata;
    private ItemDetails.ItemFunctionToolsViewModel _itemFunctionTools;

    public ShopViewModel Parent
    {
        get
        {
            return _parent;
        }
        set
        {
            _parent = value;
            Update();
        }
    }
    public ApplicationDetailedResponse<string> AppItem
    {
        get
        {
            return _appItem;
        }
        set
        {
            // The setter reads SystemRequirements, Metadata, Tags and FunctionTools without
            // checks, so the response and those members must be non-null.
            _appItem = value;
            // Button text: an item with IsHased set gets the in-library text and a disabled
            // button, whatever its price. Otherwise a Price of 0 gives the get text, and any other
            // price gives the buy text.
            ItemHeader = new ItemDetails.ItemHeaderViewModel()
            {
                Title = _appItem.Name,
                ImagePath = _appItem.Icon,
                PosterImagePath = _appItem.Poster,
                Price = (decimal)_appItem.Price,
                GettingButtonText = _appItem.IsHased ? "В библиотеке" : _appItem.Price == 0 ? "Получить" : "Купить",
                IsEnableGetting = !_appItem.IsHased
            };

            ItemSystemRequirements = new ItemDetails.ItemSystemRequirementsViewModel()
            {
                Minimal = _appItem.SystemRequirements.Minimum,
                Recommended = _appItem.SystemRequirements.Recommended
            };

            // The tags are copied into a new collection, so later edits to it leave the response's
            // list unchanged.
            ItemMetadata = new ItemDetails.ItemMetadataViewModel()
            {
                Developer = _appItem.Metadata.Developer,
                Version = _appItem.Metadata.Version,
                Compatibility = _appItem.Metadata.Compatibility,
                Size = _appItem.Metadata.Size,
                Tags = new ObservableCollection<string>(_appItem.Tags),
                UpdateAt = _appItem.Metadata.UpdatedAt
            };

            // Each tool response is wrapped in an ItemFunctionTool through ToolDetails.
            ItemFunctionTools = new ItemDetails.ItemFunctionToolsViewModel()
            {
                FunctionToolResponses = new ObservableCollection<ItemFunctionTool>(
                    _appItem.FunctionTools.Select(p => new ItemFunctionTool() { ToolDetails = p }))
            };

            Update();
        }
    }

    public ItemHeaderViewModel ItemHeader
    {
        get => _itemHeader; set
        {
            _itemHeader = value;
            Update();
        }
    }
    public ItemSystemRequirementsViewModel ItemSystemRequirements
    {
        get => _itemSystemRequirements; set
        {
            _itemSystemRequirements = value;
            Update();
        }
    }
    public ItemMetadataViewModel ItemMetadata
    {
        get => _itemMetadata; set
        {
            _itemMetadata = value;
            Update();
        }
    }
    public ItemFunctionToolsViewModel ItemFunctionTools
    {
        get => _itemFunctionTools; set
        {
            _itemFunctionTools = value;
            Update();
        }
    }
}
