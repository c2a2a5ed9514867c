using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Files;
using CytaVex.Files.Dtos;
using System;

namespace CytaVex.Modules.Documents.ViewModels;

/// <summary>
/// Display wrapper over <see cref="DocumentItemDto"/> with the derived cells the document table
/// shows — a readable owner, a type label, and the local-only flag.
/// </summary>
public sealed class DocumentRow
{
    /// <summary>
    /// Derived-cell rules: a type stored as "None" shows the same dash as an empty one. Any module
    /// not listed maps to "General". An expiry date of today is "expiring soon" but not "expired".
    /// With no expiry date, both flags are false.
    /// </summary>
    public required DocumentItemDto Dto { get; init; }

    public string FileName => Dto.FileName;

    /// <summary>The document's own date.</summary>
    public DateTime CreationTime => Dto.CreationTime;

    /// <summary>Who the file is for — "—" when the file belongs to no one, so a blank cell never reads as a bug.</summary>
    public string OwnerDisplay =>
        string.IsNullOrWhiteSpace(Dto.OwnerName) ? "—" : Dto.OwnerName;

    /// <summary>
    /// The raw document type (a lookup label) for the table — <c>"—"</c> when none is recorded.
    /// </summary>
    public string DocumentTypeKey =>
        string.IsNullOrWhiteSpace(Dto.DocumentType) || Dto.DocumentType == "None"
            ? "—"
            : Dto.DocumentType!;

    /// <summary>"PDF", "PNG" — derived from the content type.</summary>
    public string TypeDisplay => DocumentMedia.Extension(Dto.ContentType) is { } extension
        ? extension.TrimStart('.').ToUpperInvariant()
        : "—";

    /// <summary>The module key for the label: the filed record's module, else General.</summary>
    public string ModuleKey => Dto.Module switch
    {
        Enums.Module.Projects => "Projects",
        Enums.Module.Clients => "Clients",
        Enums.Module.Suppliers => "Suppliers",
        Enums.Module.Cashier => "Cashier",
        Enums.Module.Settings => "Settings",
        Enums.Module.Employees => "Employees",
        Enums.Module.Invoices => "Invoices",
        Enums.Module.Company => "Company",
        Enums.Module.Leases => "Leases",
        Enums.Module.Units => "Units",
        Enums.Module.Reserves => "Reserves",
        _ => "General",
    };

    /// <summary>Readable file size ("1.5 MB") — never a raw byte count.</summary>
    public string SizeDisplay => FileSize.Format(Dto.Length);

    /// <summary>True when this machine has no local content for the document.</summary>
    public bool IsLocalOnly => Dto.IsLocalOnly;

    /// <summary>Expiry date for the list, or <c>"—"</c> when the document never expires.</summary>
    public string ExpiryDisplay => Dto.ExpiryDate?.ToString("dd/MM/yyyy") ?? "—";

    /// <summary>True once the expiry date has passed.</summary>
    public bool IsExpired => Dto.ExpiryDate?.Date < DateTime.Today;

    /// <summary>True within 30 days before expiry.</summary>
    public bool IsExpiringSoon =>
        Dto.ExpiryDate is { } expiry && expiry.Date >= DateTime.Today && expiry.Date <= DateTime.Today.AddDays(30);
}
