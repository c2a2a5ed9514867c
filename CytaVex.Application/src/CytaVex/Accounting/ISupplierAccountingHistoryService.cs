namespace CytaVex.Accounting;

/// <summary>Compte de charge le plus fréquemment utilisé pour un fournisseur ; <c>null</c> à défaut.</summary>
public interface ISupplierAccountingHistoryService
{
    /// <summary>
    /// Both parameters are ints in the review policy; here null means the supplier has no usable
    /// history.
    /// </summary>
    Task<Guid?> MostFrequentExpenseAccountAsync(Guid supplierId);
}
