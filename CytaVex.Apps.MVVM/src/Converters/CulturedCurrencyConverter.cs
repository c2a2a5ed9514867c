namespace CytaVex.Apps.MVVM.Converters;

/// <summary>An amount in the current language, as <see cref="CurrencyConverter"/>.</summary>
public class CulturedCurrencyConverter : CurrencyConverter
{
}
