using CytaVex.Company;
using CytaVex.Enums;
using CytaVex.Formatting;
using CytaVex.Print.Documents;

namespace CytaVex.Purchases;

/// <summary>
/// Turns a <see cref="PurchaseOrderDto"/> into the printable purchase-order setting and
/// renders it through <see cref="IDocumentRenderer"/>.
/// </summary>
public class PurchaseOrderDocumentService : IPurchaseOrderDocumentService {
	// One culture, not `CultureInfo.CurrentCulture`: the app is in French, and `.ToString("N2")`
	// would write 1,234.50 on an English machine — wrong country, wrong separator.
	private static readonly System.Globalization.CultureInfo Fr = FrenchTypography.French;

	private readonly IDocumentRenderer _renderer;
	private readonly IDocumentOutput _output;

	public PurchaseOrderDocumentService(IDocumentRenderer renderer, IDocumentOutput output) {
		_renderer = renderer;
		_output = output;
	}

	/// <summary>Renders the order and hands it to the document output to open.</summary>
	public async Task OpenAsync(PurchaseOrderDto order) {
		// Building and opening are separate so that BuildAsync can also be used on its own;
		// opening always goes through the built result and never renders twice.
		var document = await BuildAsync(order);

		await _output.OpenAsync(document);
	}

	/// <summary>
	/// Renders the order without opening anything.
	/// </summary>
	public async Task<DocumentResult> BuildAsync(PurchaseOrderDto order) {
		var document = new PurchaseOrderDocument {
			// A blank number is carried as no number at all.
			Number = string.IsNullOrWhiteSpace(order.Number) ? null : order.Number,

			// The date the order was created, not today: a document prints what it says.
			Date = FrenchTypography.LongDate(order.CreationTime),

			SupplierName = order.SupplierName,
			ProjectName = order.ProjectName,
			Subject = order.Subject,
			ExecutionDelay = order.ExecutionDelay,

			Lines = order.Lines.Select(line => new PurchaseOrderDocLine(
				line.Designation,
				line.Quantity.ToString("0.##", Fr),
				line.Unit,
				Money(line.UnitPrice),
				// Percent, French-shaped.
				FrenchTypography.PercentCompact(line.VatRate, Fr),
				Money(line.AmountExclTax))).ToList(),

			TotalExclTax = Money(order.TotalExclTax),
			TotalVat = Money(order.TotalVat),
			TotalInclTax = Money(order.TotalInclTax),

			// The retention rate and what it comes to: the supplier is paid less than "Total
			// TTC", and without this line the back half of this document reads as if that were
			// all that is owed.
			RetentionPercent = FrenchTypography.PercentCompact(order.RetentionPercent, Fr),
			RetentionAmount = Money(order.RetentionAmount),

			HasRetention = order.RetentionPercent > 0
		};

		// The file name falls back to "brouillon" only when Number is null; a blank but non-null
		// number still ends up in the name as an empty suffix, even though the document itself
		// shows no number.
		return await _renderer.RenderAsync("purchase-order", document,
			Language.Fr, $"bon-de-commande-{order.Number ?? "brouillon"}");
	}

	/// <summary>
	/// Every amount on the document goes through the single currency writer with the French
	/// culture, so totals and line amounts always share one shape.
	/// </summary>
	private static string Money(decimal value) {
		return CurrencyFormat.Current.Write(value, Fr);
	}
}
