using System.Globalization;

namespace CytaVex.Apps.MVVM.Converters;

/// <summary>An amount written with Arabic number formatting.</summary>
public class ArCulturedCurrencyConverter : CurrencyConverter
{
    private static readonly CultureInfo Arabic = CultureInfo.GetCultureInfo("ar");

    protected override CultureInfo Culture => Arabic;
}
