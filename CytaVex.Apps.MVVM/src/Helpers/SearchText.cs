using System.Globalization;
using System.Text;

namespace CytaVex.Apps.MVVM.Helpers;

/// <summary>
/// The rule of the search boxes: a text matches what was typed when it holds it, without regard
/// to case or accents ("echeance" finds "Échéance"). Nothing typed matches everything.
/// </summary>
public static class SearchText
{
    public static bool Matches(string text, string typed)
    {
        if (string.IsNullOrWhiteSpace(typed)) return true;
        if (string.IsNullOrEmpty(text)) return false;
        return Fold(text).Contains(Fold(typed.Trim()), StringComparison.Ordinal);
    }

    /// <summary>The text in lower case, its letters stripped of their accents.</summary>
    private static string Fold(string value)
    {
        var decomposed = value.Normalize(NormalizationForm.FormD);
        var folded = new StringBuilder(decomposed.Length);
        foreach (var character in decomposed)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(character) != UnicodeCategory.NonSpacingMark)
                folded.Append(char.ToLowerInvariant(character));
        }

        return folded.ToString().Normalize(NormalizationForm.FormC);
    }
}
