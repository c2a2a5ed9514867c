using CytaVex.Chantier;
using CytaVex.Domain;

namespace CytaVex.Sav;

public sealed class SaveReserveDto : IHasConcurrencyToken
{
    /// <summary>Porté par le chantier où le réserve est levé.</summary>
    public Guid? ProjectId { get; set; }

    public string PropertyLabel { get; set; } = string.Empty;
    public Guid? ClientId { get; set; }
    public string Location { get; set; } = null!;
    public string Description { get; set; } = string.Empty;
    public ReserveSeverity Severity { get; set; }
    /// <summary>
    /// Must be the token last read, for the concurrency check on update.
    /// </summary>
    public byte[] RowVersion { get; set; } = null!;

    public Guid Id { get; set; }

    /// <summary>Le lot du réserve.</summary>
    public Guid PropertyId { get; set; }

    /// <summary>Coché : le lot est hors garantie — rien d'invoqué.</summary>
    public bool Waive { get; set; }

    /// <summary>
    /// Ignored in meaning when Waive is set, since nothing is invoked then.
    /// </summary>
    public WarrantyKind? InvokedWarrantyKind { get; set; }
}
