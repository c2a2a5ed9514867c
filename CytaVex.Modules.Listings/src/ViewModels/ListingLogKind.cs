namespace CytaVex.Modules.Listings.ViewModels;

/// <summary>What is logged on a listing's activity: a visit, or an exchange with its owner.</summary>
public enum ListingLogKind
{
    Visit,
    OwnerExchange,
}
