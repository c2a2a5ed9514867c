using System;
using System.Collections.Generic;

namespace CytaVex.Ai;

/// <summary>
/// Document-format-agnostic shape of the supplier block extracted from a purchase invoice or
/// delivery document, including the NIF / NIS / RC tax identifiers.
/// Each property is <see langword="null"/> when it was not extracted.
/// </summary>
public sealed record ExtractedSupplier
{
    /// <summary>Company name, or <see langword="null"/> if not extracted.</summary>
    public string? CompanyName { get; init; }

    /// <summary>Full address, or <see langword="null"/> if not extracted.</summary>
    public string? CompanyAddress { get; init; }

    /// <summary>City, or <see langword="null"/> if not extracted.</summary>
    public string? CompanyCity { get; init; }

    /// <summary>Country, or <see langword="null"/> if not extracted.</summary>
    public string? Country { get; init; }

    /// <summary>Phone number, or <see langword="null"/> if not extracted.</summary>
    public string? Phone { get; init; }

    /// <summary>Fax number, or <see langword="null"/> if not extracted.</summary>
    public string? Fax { get; init; }

    /// <summary>E-mail address, or <see langword="null"/> if not extracted.</summary>
    public string? Email { get; init; }

    /// <summary>Website, or <see langword="null"/> if not extracted.</summary>
    public string? Website { get; init; }

    /// <summary>Tax identification number (<c>nif</c>), or <see langword="null"/> if not extracted.</summary>
    public string? Tva { get; init; }

    /// <summary>Statistical identification number (<c>nis</c>), or <see langword="null"/> if not extracted.</summary>
    public string? Nis { get; init; }

    /// <summary>Trade register number (<c>rc</c>), or <see langword="null"/> if not extracted.</summary>
    public string? CompantRegistrationNumber { get; init; }

    /// <summary>
    /// The field names (<c>fournisseur</c>, <c>fournisseur_*</c>, <c>nif</c>, <c>nis</c>, <c>rc</c>)
    /// whose value is non-null.
    /// </summary>
    public IReadOnlySet<string> FromDocument
    {
        // The set is rebuilt on every access, so it always reflects the current property values.
        // WasRead and IsEmpty each trigger a fresh build.
        get
        {
            // Ordinal comparison makes WasRead case-sensitive: "NIF" does not match "nif".
            var read = new HashSet<string>(StringComparer.Ordinal);
            // These names are the keys WasRead accepts. A new supplier property needs its own row
            // here, or it never counts toward FromDocument or IsEmpty.
            foreach (var (name, value) in new (string, object?)[]
            {
                ("fournisseur", CompanyName),
                ("fournisseur_adresse", CompanyAddress),
                ("fournisseur_ville", CompanyCity),
                ("fournisseur_pays", Country),
                ("fournisseur_telephone", Phone),
                ("fournisseur_fax", Fax),
                ("fournisseur_email", Email),
                ("fournisseur_site", Website),
                ("nif", Tva),
                ("nis", Nis),
                ("rc", CompantRegistrationNumber),
            })
            {
                // Only null counts as unread, so an empty or whitespace-only string still adds its
                // name and keeps IsEmpty false.
                if (value is not null)
                    read.Add(name);
            }
            // When every field is null this returns an empty set, which is what IsEmpty tests for.
            return read;
        }
    }

    /// <summary>
    /// Whether <paramref name="field"/> has a non-null value, per <see cref="FromDocument"/>.
    /// </summary>
    public bool WasRead(string field) => FromDocument.Contains(field);

    /// <summary>
    /// True when no supplier field could be read at all.
    /// </summary>
    public bool IsEmpty => FromDocument.Count == 0;

    /// <summary>
    /// True when <see cref="CompanyName"/> is non-null, the prerequisite for prefilling a new
    /// supplier.
    /// </summary>
    public bool CanPrefillCreation => CompanyName is not null;
}
