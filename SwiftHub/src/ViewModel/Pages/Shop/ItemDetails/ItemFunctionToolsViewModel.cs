/*
 * Holds a shop item's function tools. Replacing the collection calls the base Update, and
 * IsHasFunctionTools reports whether the current collection has any entries.
 */
using System.Collections.ObjectModel;
using Swiftly.Api.Contracts.Applications.Models;
using SwiftHub.Models.Shop.ItemDetails;

namespace SwiftHub.ViewModel.Pages.Shop.ItemDetails;

public class ItemFunctionToolsViewModel : BaseViewModel
{
    private ObservableCollection<ItemFunctionTool> functionToolResponses = new();
    public ObservableCollection<ItemFunctionTool> FunctionToolResponses
    {
        get
        {
            return functionToolResponses;
        }
        set
        {
            functionToolResponses = value;
            Update();
        }
    }

    public bool IsHasFunctionTools { get => functionToolResponses.Count > 0; }
}
