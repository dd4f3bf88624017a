/*
 * Holds a shop item's minimal and recommended system configurations; each setter stores the
 * response and calls the base Update.
 */
using Swiftly.Api.Contracts.Applications.Models;

namespace SwiftHub.ViewModel.Pages.Shop.ItemDetails;

public class ItemSystemRequirementsViewModel : BaseViewModel
{
    private SystemConfigurationResponse _minimal;

    public SystemConfigurationResponse Minimal
    {
        get => _minimal;
        set
        {
            _minimal = value;
            Update();
        }
    }
    private SystemConfigurationResponse _recommended;

    public SystemConfigurationResponse Recommended
    {
        get => _recommended;
        set
        {
            _recommended = value;
            Update();
        }
    }
}
