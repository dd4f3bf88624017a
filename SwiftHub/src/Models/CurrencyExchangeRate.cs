using Newtonsoft.Json;

namespace SwiftHub.Models;

/// <summary>
/// Rouble exchange rates as the rates URL serves them.
/// </summary>
public class CurrencyExchangeRate
{
    [JsonProperty("conversion_rates")]
    public ConversionRates ConversionRates { get; set; }
}

/// <summary>
/// One rate per ECurrency member other than RUB: the value of one rouble in that currency.
/// </summary>
public class ConversionRates
{
    public double USD { get; set; }
    public double EUR { get; set; }
    public double CNY { get; set; }
}
