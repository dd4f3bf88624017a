namespace SwiftHub.Enums;

/// <summary>
/// Display currencies. Every one but RUB must have a rate of the same name in ConversionRates.
/// </summary>
public enum ECurrency
{
    RUB,
    USD,
    EUR,
    CNY
}
