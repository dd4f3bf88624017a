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
        try
        {
            var response = await AppDefault.AppDefault.PurchaseService.PurchaseApplication(item.AppItem.Guid);
            if (response?.Data == null)
            {
                Status.State = EStatus.Error;
                Status.Message = response?.Message ?? "Не удалось получить приложение";
                return false;
            }
            AppDefault.AppDefault.OnAddNewApplication(response.Data);
            return true;
        }
        catch (Exception ex)
        {
            Status.State = EStatus.Error;
            Status.Message = ex.Message;
            return false;
        }
    }
}
