using CytaVex.Modules.Rentals.ViewModels;

namespace CytaVex.Modules.Rentals.ViewModels;

/// <summary>
/// Bucket describing how far a contract is overdue on its rent payment.
/// </summary>
public enum ArrearsBucket
{
    /// <summary>
    /// Implicit values 0 to 3 rank buckets; reordering changes comparisons.
    /// </summary>
    Current,

    Days60,

    Days90,

    Older
}
