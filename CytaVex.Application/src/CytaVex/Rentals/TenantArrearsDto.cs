namespace CytaVex.Rentals;

/// <summary>Un loyer en retard.</summary>
public sealed class ArrearRentDto
{
    public Guid RentId { get; set; }
    public Guid LeaseId { get; set; }

    public string LeaseNumber { get; set; } = string.Empty;
    public string PropertyLabel { get; set; } = string.Empty;

    public DateTime Period { get; set; }
    public DateTime DueDate { get; set; }

    public decimal Remaining { get; set; }
    /// <summary>
    /// Days past DueDate, used to assign the rent to an ageing bucket.
    /// </summary>
    public int DaysLate { get; set; }
}

/// <summary>
/// Tout ce qu'un locataire doit en retard, séparé par ancienneté.
/// </summary>
public sealed class TenantArrearsDto
{
    public Guid TenantId { get; set; }
    public string TenantName { get; set; } = string.Empty;

    /// <summary>
    /// Total of all overdue remaining amounts across the tenant's leases.
    /// </summary>
    public decimal Total { get; set; }

    /// <summary>Encore dans les délais.</summary>
    public decimal Current { get; set; }

    /// <summary>60 jours et plus.</summary>
    public decimal Days60 { get; set; }

    /// <summary>90 jours et plus.</summary>
    public decimal Days90 { get; set; }

    /// <summary>
    /// Amounts beyond the 90-day bucket.
    /// </summary>
    public decimal Older { get; set; }

    /// <summary>
    /// True when a reminder is already open, so a run counts it as already open instead of creating
    /// another.
    /// </summary>
    public bool HasOpenReminder { get; set; }

    /// <summary>Le dossier demande l'attention du gérant.</summary>
    public bool NeedsManagerAttention { get; set; }

    public List<ArrearRentDto> Rents { get; set; } = new();
}

/// <summary>
/// Counters returned by one arrears run: reminders created, closed, escalated, or left because one
/// was already open.
/// </summary>
public sealed class ArrearsRunDto
{
    public int TenantsOverdue { get; set; }
    public int Created { get; set; }
    public int Closed { get; set; }
    public int Escalated { get; set; }
    public int AlreadyOpen { get; set; }
}
