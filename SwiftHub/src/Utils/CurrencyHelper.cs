/*
 * Formats a price for a chosen currency. RUB prints the amount unchanged with the rouble sign, and
 * any other currency multiplies it by a rate. Rates are fetched once and cached in AppDefault,
 * then read by reflection from the property named like the enum member.
 */
using SwiftHub.AppDefault;
using Newtonsoft.Json;
using SwiftHub.Enums;
using SwiftHub.Models;

namespace SwiftHub.Utils;

public static class CurrencyHelper
{
    public static string FormatPrice(decimal price, ECurrency currencyCode)
    {
        if (currencyCode == ECurrency.RUB)
        {
            return price.ToString("F2") + " ₽";
        }
        else
        {
            var currencyRates = AppDefault.AppDefault.CurrencyExchangeRate;

            if (currencyRates == null)
            {
                // Only the first non-RUB call blocks on a synchronous HTTP fetch, and later calls
                // reuse the cached object.
                using var client = new HttpClient();
                var json = client.GetStringAsync(AppDefault.AppDefault.CurrencyRatesUrl).GetAwaiter().GetResult();
                currencyRates = AppDefault.AppDefault.CurrencyExchangeRate = JsonConvert.DeserializeObject<CurrencyExchangeRate>(json);
            }

            // An enum member X reads ConversionRates.X. A member with no matching property makes
            // GetProperty return null, and the call throws.
            var exchangeRate = (double)currencyRates.ConversionRates.GetType().GetProperty(currencyCode.ToString())!.GetValue(currencyRates.ConversionRates);

            // For example, 100 at a rate of 0.011 gives 1.100, printed as 1.10 followed by the
            // currency code.
            var convertedPrice = price * (decimal)exchangeRate;
            return convertedPrice.ToString("F2") + " " + currencyCode;
        }
    }
}
