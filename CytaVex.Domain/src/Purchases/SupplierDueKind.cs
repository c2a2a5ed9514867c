namespace CytaVex.Purchases;

public enum SupplierDueKind
{
    /// <summary>
    /// Zero value, so an unset SupplierDueKind reads as SituationNet.
    /// </summary>
    SituationNet = 0,
    RetentionRelease = 1,
    AdHoc = 2,

    // Name the supplier dues give the retention release.
    RetentionSalary = RetentionRelease,
    Retention = RetentionRelease,
    GuaranteeRetention = RetentionRelease,
}
