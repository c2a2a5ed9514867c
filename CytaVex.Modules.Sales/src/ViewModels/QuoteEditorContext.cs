using CytaVex.Sales;
using CytaVex.Crm;

namespace CytaVex.Modules.Sales.ViewModels;

/// <summary>By-kind context for the quote editor (new or edit a reservation).</summary>
public sealed record QuoteEditorContext(PropertyKind Kind, Guid PropertyId, QuoteDto? Edit = null);
