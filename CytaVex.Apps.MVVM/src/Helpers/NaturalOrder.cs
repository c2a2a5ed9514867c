namespace CytaVex.Apps.MVVM.Helpers;

/// <summary>
/// Orders names as a person reads them: the runs of digits compare as numbers, so "A2" comes
/// before "A10". Letters compare without regard to case.
/// </summary>
public sealed class NaturalOrder : IComparer<string>
{
    public static IComparer<string> Comparer { get; } = new NaturalOrder();

    public int Compare(string x, string y)
    {
        if (ReferenceEquals(x, y)) return 0;
        if (x is null) return -1;
        if (y is null) return 1;

        int i = 0, j = 0;
        while (i < x.Length && j < y.Length)
        {
            if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
            {
                var startX = i;
                var startY = j;
                while (i < x.Length && char.IsDigit(x[i])) i++;
                while (j < y.Length && char.IsDigit(y[j])) j++;
                var digitsX = x[startX..i].TrimStart('0');
                var digitsY = y[startY..j].TrimStart('0');
                // Without leading zeros, the longer run is the larger number.
                var byNumber = digitsX.Length != digitsY.Length
                    ? digitsX.Length.CompareTo(digitsY.Length)
                    : string.CompareOrdinal(digitsX, digitsY);
                if (byNumber != 0) return byNumber;
                continue;
            }

            var byLetter = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
            if (byLetter != 0) return byLetter;
            i++;
            j++;
        }

        return (x.Length - i).CompareTo(y.Length - j);
    }
}
