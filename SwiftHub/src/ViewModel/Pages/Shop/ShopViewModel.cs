/*
 * Loads the shop's application list in the background on construction and keeps each item current.
 * The constructor starts a Task.Run that fetches the applications through the shared application
 * service. It then adds one ShopItemViewModel per result on the UI dispatcher, so AppItems changes
 * only on that thread. It also handles AppDefault.AddNewApplication by reassigning AppItem on
 * every item with the same Guid, which rebuilds that item's child view models.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Swiftly.Api.Contracts.Applications.Models;
using Swiftly.Api.Contracts.Applications.Models.ApplicationDetails;
using SwiftHub.AppDefault;
using SwiftHub.ViewModel.Pages.Shop.ItemDetails;
using SwiftlyApi.Models;

namespace SwiftHub.ViewModel.Pages.Shop;

public class ShopViewModel : BaseViewModel
{
    private UserControl _openedItem;
    public UserControl OpenedItem
    {
        get
        {
            return _openedItem;
        }
        set
        {
            _openedItem = value;
            Update();
        }
    }
    public ObservableCollection<ShopItemViewModel> AppItems
    {
        get
        {
            return _appItems;
        }
        set
        {
            _appItems = value;
            Update();
        }
    }

    private ObservableCollection<ShopItemViewModel> _appItems = new();

    public ShopViewModel()
    {
        Task.Run(async () =>
        {
            var applications = await AppDefault.AppDefault.ApplicationService.GetApplications("bririlin/shop");

            // Invoke blocks the background task until all items are added.
            Application.Current.Dispatcher.Invoke(() =>
            {
                foreach (var app in applications.Data)
                {
                    AppItems.Add(new ShopItemViewModel { AppItem = app, Parent = this });
                }
            });
        });
        AppDefault.AppDefault.AddNewApplication += (s, app) =>
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                foreach (var item in AppItems)
                {
                    if (item.AppItem.Guid == app.Guid)
                    {
                        item.AppItem = app;
                    }
                }
            });
        };
    }
}
