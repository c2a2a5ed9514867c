using System.Globalization;

namespace CytaVex.Apps.MVVM.Helpers;

/// <summary>
/// The match rule of the sidebar's search field: what is typed is found anywhere in the text,
/// whatever its case and accents ("societe" finds "Société"); nothing typed matches everything.
/// </summary>
public static class SearchText
{
    public static bool Matches(string text, string typed) =>
        string.IsNullOrWhiteSpace(typed)
        || CultureInfo.InvariantCulture.CompareInfo.IndexOf(text ?? string.Empty, typed.Trim(),
            CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0;
}
