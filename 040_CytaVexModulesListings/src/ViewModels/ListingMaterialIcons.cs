namespace CytaVex.Modules.Listings.ViewModels;

/// <summary>Glyphs the listing views draw with the theme's MaterialSymbolsFont.</summary>
public static class ListingMaterialIcons
{
    /// <summary>A stay's dates ("calendar_month").</summary>
    public const string CalendarText = "\uEBCC";
}
