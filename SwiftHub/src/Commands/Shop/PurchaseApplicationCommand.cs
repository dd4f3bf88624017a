using SwiftHub.Commands.Base;
using SwiftHub.Enums;
using SwiftHub.Models;
using SwiftHub.ViewModel.Pages.Shop;

namespace SwiftHub.Commands.Shop;

/// <summary>
/// Gets the shop card's app passed as the parameter. The store's answer goes to
/// AppDefault.AddNewApplication; a refusal (such as an unpaid app) is shown and changes nothing.
/// </summary>
public class PurchaseApplicationCommand : BaseCommand
{
    public Status Status { get; } = new Status();

    public override async void Execute(object parameter)
    {
        if (parameter is ShopItemViewModel item && !await PurchaseAsync(item))
            Status.ShowMessage();
    }

    public async Task<bool> PurchaseAsync(ShopItemViewModel item)
    {
        string message;
        try
        {
            var response = await AppDefault.AppDefault.PurchaseService.PurchaseApplication(item.AppItem.Guid);
            if (response?.Data != null)
            {
                AppDefault.AppDefault.OnAddNewApplication(response.Data);
                return true;
            }
            message = response?.Message ?? "Не удалось получить приложение";
        }
        catch (Exception ex)
        {
            message = ex.Message;
        }
        Status.State = EStatus.Error;
        Status.Message = message;
        return false;
    }
}
