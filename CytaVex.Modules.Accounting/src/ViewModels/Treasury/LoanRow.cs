/*
 * Wraps one LoanDto as a row of the loan list and turns its fields into display strings and flags.
 * Every value is recomputed from Dto on each read, and the row never raises change notifications,
 * so a changed loan needs a new row.
 */
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Treasury;
using ReactiveUI;

namespace CytaVex.Modules.Accounting.ViewModels.Treasury;

/// <summary>Ligne de la liste des emprunts.</summary>
public sealed class LoanRow : ReactiveObject
{
	public LoanRow(LoanDto dto) => Dto = dto;

	public LoanDto Dto { get; }

	public Guid Id => Dto.Id;
	public string Label => Dto.Label;

	public string BankText => !string.IsNullOrWhiteSpace(Dto.BankName) ? Dto.BankName! : "—";

	public string PrincipalText => Money.Format(Dto.Principal);

	public string RateText => Formatting.FrenchTypography.PercentCompact(Dto.AnnualRatePercent);

	public string TermText => Dto.DeferralMonths > 0
		? string.Format(LanguageLocalizer.Instance["LoanTermWithDeferralFormat"], Dto.DurationMonths, Dto.DeferralMonths)
		: string.Format(LanguageLocalizer.Instance["LoanTermFormat"], Dto.DurationMonths);

	public string OutstandingText => Money.Format(Dto.Outstanding);

	/// <summary>
	/// The date is formatted directly as dd/MM/yyyy, followed by the instalment amount; without a
	/// next date the cell shows a dash.
	/// </summary>
	public string NextText => Dto.NextInstalmentDate is { } date
		? $"{date:dd/MM/yyyy} · {Money.Format(Dto.NextInstalmentAmount)}"
		: "—";

	public bool HasOverdue => Dto.OverdueInstalments > 0;

	public string OverdueText => Plural.Sentence(Dto.OverdueInstalments, "LoanOverdueOne", "LoanOverdueMany");

	public bool IsClosed => Dto.Status == LoanStatus.Closed;

	public string StatusText => LanguageLocalizer.Instance[IsClosed ? "LoanStatus_Closed" : "LoanStatus_Active"];

	/// <summary>
	/// Returns the brush key itself, whereas the detail sheet passes the same key through
	/// ChipPalette.
	/// </summary>
	public string StatusBrushKey => IsClosed ? "GrayBrush" : "GreenBrush";
}
