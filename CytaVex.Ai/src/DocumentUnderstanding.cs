using System.Collections.Generic;
using System.Linq;

namespace CytaVex.Ai;

/// <summary>Les natures qu'un document peut prendre.</summary>
public static class DocumentNatures
{
    /// <summary>Toutes les natures que la réponse peut prendre.</summary>
    public static readonly string[] All =
    {
        "LegalDocument", "Contract", "Invoice", "Receipt", "BankStatement",
        "PurchaseDocument", "SaleDocument", "Other",
    };

    /// <summary>La nature est l'une des propositions imposées.</summary>
    public static bool Holds(string? nature) => nature is not null && All.Contains(nature);
}

/// <summary>Ce qui a été compris d'un document déposé par la régie.</summary>
public sealed class DocumentUnderstanding
{
    /// <summary>Le service n'a pas répondu : montrer la RejectionKey.</summary>
    public bool IsRejected { get; init; }
    public string? RejectionKey { get; init; }

    /// <summary>La nature du document, telle que la réponse la donne.</summary>
    public string? Nature { get; init; }
    /// <summary>Nom du programme lu sur le document.</summary>
    public string? ProgramName { get; init; }
    /// <summary>Numéro de lot lu sur le document.</summary>
    public string? LotNumber { get; init; }
    /// <summary>La date principale du document.</summary>
    public System.DateTime? Date { get; init; }
    /// <summary>La date d'échéance du document.</summary>
    public System.DateTime? ExpiryDate { get; init; }
    /// <summary>Montant principal lu sur le document.</summary>
    public decimal? Amount { get; init; }
    public System.Guid JournalEntryId { get; init; }

    /// <summary>Le kind du justificatif d'achat, ou Unknown quand sa lecture est refusée.</summary>
    public PurchaseDocumentKind Kind => !Purchase.IsRejected ? Purchase.Kind : PurchaseDocumentKind.Unknown;

    /// <summary>
    /// The purchase reading is rejected with the same key and entry, so Kind gives Unknown.
    /// </summary>
    public static DocumentUnderstanding Rejected(string key, System.Guid journalEntryId = default)
        => new()
        {
            IsRejected = true,
            RejectionKey = key,
            JournalEntryId = journalEntryId,
            Purchase = PurchaseDocumentExtraction.Rejected(key, journalEntryId),
        };

    public IReadOnlyList<string> Parties { get; init; } = System.Array.Empty<string>();

    /// <summary>La lecture du document comme justificatif d'achat.</summary>
    public PurchaseDocumentExtraction Purchase { get; init; } = PurchaseDocumentExtraction.Rejected("AiDocEmpty");
}

/// <summary>Les lectures récentes d'un même document, gardées en mémoire.</summary>
public sealed class DocumentReadCache
{
    /// <summary>Au plus ce nombre de lectures gardées.</summary>
    public const int Capacity = 8;
    /// <summary>Au-delà, la lecture est reprise.</summary>
    public static readonly System.TimeSpan Life = System.TimeSpan.FromMinutes(30);

    private readonly System.Func<System.DateTime> _clock;
    private readonly object _gate = new();
    private readonly Dictionary<string, (DocumentUnderstanding Reading, System.DateTime At)> _kept = new(System.StringComparer.Ordinal);
    private readonly List<string> _order = new();

    /// <summary>
    /// The clock can be supplied so expiry can be driven without waiting; default is UTC now.
    /// </summary>
    public DocumentReadCache(System.Func<System.DateTime>? clock = null)
        => _clock = clock ?? (() => System.DateTime.UtcNow);

    /// <summary>Le document est-il déjà lu ? <c>null</c> : non, ou périmé.</summary>
    public DocumentUnderstanding? Find(byte[] content, string mediaType)
    {
        var key = Key(content, mediaType);
        // Key is computed outside the lock: hashing the whole content is the costly step and
        // touches no shared state.
        lock (_gate)
        {
            if (!_kept.TryGetValue(key, out var entry)) return null;
            // An entry exactly Life old (30 minutes) is still served; only strictly older ones are
            // dropped.
            if (_clock() - entry.At <= Life) return entry.Reading;
            // A stale entry is removed on lookup, from both collections, so it never counts
            // against Capacity again.
            _kept.Remove(key);
            _order.Remove(key);
            return null;
        }
    }

    /// <summary>La lecture répondue est retenue — jamais un refus.</summary>
    public void Keep(byte[] content, string mediaType, DocumentUnderstanding reading)
    {
        // Rejections are never kept, so a later call reads the document again.
        if (reading.IsRejected) return;

        var key = Key(content, mediaType);
        lock (_gate)
        {
            // A key is queued only on first insert; re-keeping a known document refreshes its
            // reading and time but keeps its queue position, so eviction follows first insertion,
            // not last use.
            if (!_kept.ContainsKey(key)) _order.Add(key);
            _kept[key] = (reading, _clock());
            // With Capacity 8, a ninth distinct document evicts the oldest queued key, in both the
            // dictionary and the queue so the two stay aligned.
            while (_order.Count > Capacity)
            {
                _kept.Remove(_order[0]);
                _order.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// The media type is part of the key: the same bytes declared under two media types give two
    /// separate readings.
    /// </summary>
    private static string Key(byte[] content, string mediaType)
        => mediaType + ":" + System.Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(content));
}
