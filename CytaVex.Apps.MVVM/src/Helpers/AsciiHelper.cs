namespace CytaVex.Apps.MVVM.Helpers;

/// <summary>
/// Letter sequences used as names: A, B, ..., Z, AA, AB, ... like spreadsheet columns.
/// </summary>
public static class AsciiHelper
{
    /// <summary>
    /// The sequence after <paramref name="sequence"/>: "A" gives "B", "Z" gives "AA", "AZ" gives
    /// "BA". A name that is not made of letters A to Z alone gets "A" appended.
    /// </summary>
    public static string IncrementLetterSequence(string sequence)
    {
        if (string.IsNullOrEmpty(sequence) || !sequence.All(c => char.IsAsciiLetter(c)))
            return (sequence ?? string.Empty) + "A";

        var letters = sequence.ToUpperInvariant().ToCharArray();
        for (var i = letters.Length - 1; i >= 0; i--)
        {
            if (letters[i] < 'Z')
            {
                letters[i]++;
                return new string(letters);
            }
            letters[i] = 'A';
        }
        return "A" + new string(letters);
    }
}
