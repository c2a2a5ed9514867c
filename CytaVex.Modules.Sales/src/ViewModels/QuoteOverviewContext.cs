namespace CytaVex.Modules.Sales.ViewModels;

/// <summary>Kontext der Angebotsübersicht-Seite.</summary>
public sealed record QuoteOverviewContext(Guid QuoteId);
