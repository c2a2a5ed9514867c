using System.Reflection;
using System.Text.RegularExpressions;

namespace CytaVex.Ai;

/// <summary>
/// Readable labels of the coded values a semantic card carries: an enum value becomes the words of
/// its first declared name (<c>ClientPartyType.LegalEntity</c> → "Legal entity"), a text stays as
/// written, no value gives no label (and so no field on the card).
/// </summary>
public static partial class CardLabels
{
    public static string? ClientType(object? value) => Label(value);
    public static string? Gender(object? value) => Label(value);
    public static string? DealStage(object? value) => Label(value);
    public static string? LeadSource(object? value) => Label(value);
    public static string? SupplierType(object? value) => Label(value);
    public static string? Grade(object? value) => value is int stars ? $"{stars}/5" : Label(value);
    public static string? Currency(object? value) => Label(value);
    public static string? ProjectStage(object? value) => Label(value);
    public static string? ApartmentStatus(object? value) => Label(value);
    public static string? Finishing(object? value) => Label(value);
    public static string? Lease(object? value) => Label(value);
    public static string? Payment(object? value) => Label(value);
    public static string? ListingStatus(object? value) => Label(value);
    public static string? ListingType(object? value) => Label(value);
    public static string? PropertyKind(object? value) => Label(value);
    public static string? RentalFrequency(object? value) => Label(value);
    public static string? DocumentKind(object? value) => Label(value);
    public static string? FileKind(object? value) => Label(value);

    [GeneratedRegex("(?<=[a-z0-9])(?=[A-Z])|_")]
    private static partial Regex WordBreak();

    private static string? Label(object? value)
    {
        if (value is null)
            return null;
        if (value is not Enum code)
            return value.ToString()?.Trim();
        // An enum can give one value several names: the first declared is the label.
        var name = code.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
            .FirstOrDefault(field => Equals(field.GetValue(null), code))?.Name ?? code.ToString();
        var words = WordBreak().Replace(name, " ").ToLowerInvariant();
        return char.ToUpperInvariant(words[0]) + words[1..];
    }
}
