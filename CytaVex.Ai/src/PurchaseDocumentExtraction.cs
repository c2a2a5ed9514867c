using System;
using System.Collections.Generic;
namespace CytaVex.Ai;

/// <summary>
/// Ce que le modèle a su dire d'une facture d'achat, avant que quoi que ce soit ne soit vérifié.
///
/// <para><see cref="FromDocument"/> liste les champs effectivement lus sur la page.</para>
/// </summary>
public sealed class PurchaseDocumentExtraction{
    public bool IsRejected { get; init; }
    public string? RejectionKey { get; init; }

    public Guid JournalEntryId { get; init; }

    public PurchaseDocumentKind Kind { get; init; }

    /// <summary>Ce qui sert à trouver le fournisseur — généralement le texte qu'il a imprimé sur la facture, pas un nif inventé.</summary>
    public string? SupplierSearchTerm { get; init; }

    /// <summary>
    /// Nif nommé par le document.
    /// </summary>
    public string? SupplierTaxId { get; init; }

    public ExtractedSupplier? Supplier { get; init; }

    public string? DocumentNumber { get; init; }

    public DateTime? DocumentDate { get; init; }

    public DateTime? DueDate { get; init; }

    /// <summary>L'intitulé du contrat ou du projet, tel qu'il est écrit sur la facture.</summary>
    public string? Subject { get; init; }

    /// <summary>
    /// Monnaie des montants lus, telle qu'elle est écrite sur la facture, pas ramenée au dinar.
    /// </summary>
    public string? Currency { get; init; }

    public decimal? TotalExclTax { get; init; }

    public decimal? TotalVat { get; init; }

    public decimal? TotalInclTax { get; init; }

    public decimal? RetentionPercent { get; init; }

    /// <summary>Délai d'exécution tel qu'il est écrit sur la facture (« 60 jours », « 30 jours ouvrés »).</summary>
    public string? ExecutionDelay { get; init; }

    /// <summary>
    /// Noms canoniques des champs effectivement lus sur la page.
    /// </summary>
    public IReadOnlySet<string> FromDocument
    {
        get
        {
            // Ordinal comparison: names must match the PurchaseDocumentFields constants exactly,
            // including case.
            var read = new HashSet<string>(StringComparer.Ordinal);
            // Each name here must equal its PurchaseDocumentFields constant. A mismatch makes
            // WasRead silently return false for that field.
            Note("fournisseur", SupplierSearchTerm);
            Note("nif", SupplierTaxId);
            Note("numero", DocumentNumber);
            Note("date", DocumentDate);
            Note("echeance", DueDate);
            Note("objet", Subject);
            Note("devise", Currency);
            Note("total_ht", TotalExclTax);
            Note("total_tva", TotalVat);
            Note("total_ttc", TotalInclTax);
            Note("retenue", RetentionPercent);
            Note("delai", ExecutionDelay);
            // Supplier detail fields such as nis, rc and address come only from the nested
            // supplier's own FromDocument set.
            if (Supplier is { } supplier)
            {
                read.UnionWith(supplier.FromDocument);
            }
            return read;

            // Only null counts as unread. An empty string or a zero amount still counts as read
            // from the page.
            void Note(string name, object? value)
            {
                if (value is not null)
                {
                    read.Add(name);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the whole set on each call. Cache FromDocument when checking many fields.
    /// </summary>
    public bool WasRead(string field) => FromDocument.Contains(field);

    /// <summary>
    /// A rejection carries no field values, so its FromDocument is empty unless the caller adds
    /// values in an initializer.
    /// </summary>
    public static PurchaseDocumentExtraction Rejected(string key, Guid journalEntryId = default)
        => new() { IsRejected = true, RejectionKey = key, JournalEntryId = journalEntryId };

    public IReadOnlyList<ExtractedPurchaseLine> Lines { get; init; } = Array.Empty<ExtractedPurchaseLine>();

    public IReadOnlyList<string> Warnings { get; init; } = Array.Empty<string>();
}
