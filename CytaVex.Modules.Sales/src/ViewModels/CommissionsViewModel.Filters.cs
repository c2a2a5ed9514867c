namespace CytaVex.Modules.Sales.ViewModels;

public partial class CommissionsViewModel
{
    /// <summary>The first option of each list ("All") carries no value and filters nothing.</summary>
    public bool HasSellerFilter => SellerFilter?.Value is not null;

    public bool HasStatusFilter => StatusFilter?.Value is not null;

    public bool HasPeriodFilter => FromDate.HasValue || ToDate.HasValue;
}
