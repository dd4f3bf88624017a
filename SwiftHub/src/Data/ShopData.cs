using System.Windows;
using SwiftHub.View.Main.Pages;
using SwiftHub.ViewModel.Pages.Shop;

namespace SwiftHub.Data;

public static class ShopData
{
    /// <summary>
    /// Reloads the catalogue and gives each card of the shop page's view model its app's fresh
    /// data (price, whether it is in the library).
    /// </summary>
    public static void UpdateShopCards()
    {
        var shop = (ShopViewModel)ShopControl.ShopViewModelProperty.DefaultMetadata.DefaultValue;
        Task.Run(async () =>
        {
            var applications = await AppDefault.AppDefault.ApplicationService.GetApplications("bririlin/shop");
            Application.Current.Dispatcher.Invoke(() =>
            {
                foreach (var card in shop.AppItems)
                {
                    var app = applications.Data.FirstOrDefault(a => a.Guid == card.AppItem.Guid);
                    if (app != null)
                        card.AppItem = app;
                }
            });
        });
    }
}
