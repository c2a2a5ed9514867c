using System.Globalization;
using System.Text;
using CytaVex.Domain;

namespace CytaVex.Rentals;

/// <summary>Helpers on the terms of a lease: instalment periods and room labels.</summary>
public static class LeaseTerms
{
    /// <summary>How many months one instalment covers.</summary>
    public static int MonthsPer(RentPeriodicity periodicity) => periodicity switch
    {
        RentPeriodicity.Quarterly => 3,
        RentPeriodicity.Yearly => 12,
        _ => 1,
    };

    /// <summary>The label the way it's compared: no case, no accents, no doubled blanks — so
    /// "Pièce 2" and "piece   2" are the same room, wherever they were typed.</summary>
    public static string NormaliseLabel(string? label)
    {
        if (string.IsNullOrWhiteSpace(label))
        {
            return string.Empty;
        }

        // FormD splits an accented letter into its base letter and a separate mark, and the loop
        // then drops the mark: "É" becomes "e".
        var stripped = label.Trim().ToLowerInvariant().Normalize(NormalizationForm.FormD);
        var builder = new StringBuilder(stripped.Length);
        var lastWasSpace = false;

        foreach (var c in stripped)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
            {
                continue;
            }

            // Every character that is not a letter or digit becomes a single space, so "piece - 2"
            // and "piece 2" give the same label.
            if (char.IsLetterOrDigit(c))
            {
                builder.Append(c);
                lastWasSpace = false;
            }
            else if (!lastWasSpace && builder.Length > 0)
            {
                builder.Append(' ');
                lastWasSpace = true;
            }
        }

        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// Two labels that are the same once normalised: "Chambre 1", "chambre 1" and "CHAMBRÉ 1"
    /// are the same room however they were typed. An empty label matches nothing.
    /// </summary>
    public static bool SameLabel(string? left, string? right)
    {
        // Two blank labels both normalise to empty, and an empty result is never counted as a
        // match.
        var leftNorm = NormaliseLabel(left);
        return leftNorm.Length > 0 && leftNorm == NormaliseLabel(right);
    }
}

/// <summary>What a receipt batch did, per case.</summary>
public sealed class ReceiptBatchResultDto
{
    public int Archived {get;set;}
    public int AlreadyArchived {get;set;}
    public int NotPaid {get;set;}
    public int Emailed {get;set;}
    public int EmailMisses {get;set;}
}
