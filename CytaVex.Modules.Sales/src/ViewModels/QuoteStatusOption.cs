#nullable disable

namespace CytaVex.Modules.Sales.ViewModels;

/// <summary>Display label paired with a quote status value.</summary>
public sealed record QuoteStatusOption(CytaVex.Sales.QuoteStatus? Value, string Label);
