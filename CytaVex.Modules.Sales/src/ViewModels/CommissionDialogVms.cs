using CytaVex.Sales;

namespace CytaVex.Modules.Sales.ViewModels;

/// <summary>A seller option in the commission editor. Pure value + the label shown.</summary>
public sealed record CommissionSellerOption(long? Value, string Label);

/// <summary>A status option. Pure value + the label shown.</summary>
public sealed record CommissionStatusOption(CommissionStatus? Value, string Label);
