namespace CytaVex.Files;

/// <summary>
/// Document types whose versions are keys to a person, not to a property — so the
/// assistant's haystack must never contain them.
///
/// <para>Typed categories, not a watchword scan: a document type cannot false-positive.</para>
/// </summary>
public static class DocumentPrivacy
{
    /// <summary>True unless the type is one never indexed.</summary>
    public static bool IsIndexable(string? documentType)
        => documentType == null || (!NeverIndexed.Contains(documentType, StringComparer.Ordinal)
            && !NeverRead.Contains(documentType, StringComparer.Ordinal));

    /// <summary>True unless the type is one whose content is never read.</summary>
    public static bool IsReadable(string? documentType)
        => documentType == null || !NeverRead.Contains(documentType, StringComparer.Ordinal);

    /// <summary>Kept, but never into the haystack.</summary>
    public static readonly string[] NeverIndexed = ["IdCard", "Passport"];

    /// <summary>
    /// Not indexed, and not readable at all. A bank statement is a person's whole
    /// financial life.
    /// </summary>
    public static readonly string[] NeverRead = ["IdCard", "Passport", "BankStatement"];
}
