using System;
using System.Reactive;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Formatting;
using CytaVex.Rentals;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Rentals.ViewModels;

/// <summary>
/// Navigation context for the indexation panel.
/// </summary>
public sealed record LeaseIndexationContext(
	Guid LeaseId,
	string LeaseNumber,
	string TenantName,
	decimal? AnnualIndexationPercent);

/// <summary>
/// Observable row of a lease amendment, with localised captions.
/// </summary>
public sealed class LeaseAmendmentRow : ReactiveObject
{
	/// <summary>
	/// Initializes a new instance of the <see cref="LeaseAmendmentRow"/> class.
	/// </summary>
	public LeaseAmendmentRow(LeaseAmendmentDto dto)
	{
		// Dto is fixed for the row's lifetime. Every caption is derived from it and raises no
		// change notification, so an amendment whose status or decision changed needs a new row.
		// DecisionText is empty when an applied amendment has no decision date, or when a declined
		// one has no reason. A decline without a decision date shows the effective date instead.
		Dto = dto;
		DeclineReason = string.Empty;
	}

	/// <summary>Underlying DTO.</summary>
	public LeaseAmendmentDto Dto { get; }

	/// <summary>Effective date, short date format.</summary>
	public string EffectiveDateText => FrenchTypography.ShortDate(Dto.EffectiveDate);

	/// <summary>Rent change (before → after), CCP-formatted.</summary>
	public string RentChangeText =>
		Money.Format(Dto.PreviousRent) + " → " + Money.Format(Dto.NewRent);

	/// <summary>Change percent, two decimals.</summary>
	public string PercentText => Percent.Format(Dto.Percent, 2);

	/// <summary>Whether the amendment is awaiting a decision.</summary>
	public bool IsProposed => Dto.Status == LeaseAmendmentStatus.Proposed;

	/// <summary>Localised status label.</summary>
	public string StatusLabel =>
		Apps.MVVM.Services.Localization.LanguageLocalizer.Instance[
			"LeaseAmendment" + Dto.Status];

	/// <summary>Base colour token of the status chip.</summary>
	public string StatusBrushKey => Dto.Status switch
	{
		LeaseAmendmentStatus.Applied => "GreenBrush",
		LeaseAmendmentStatus.Declined => "RedBrush",
		_ => "GoldBrush"
	};

	/// <summary>Decision sentence (date, and reason when declined).</summary>
	public string DecisionText =>
		Dto.Status == LeaseAmendmentStatus.Applied && Dto.DecidedAt is { } d
			? FrenchTypography.ShortDate(d)
			: Dto.Status == LeaseAmendmentStatus.Declined
				&& !string.IsNullOrEmpty(Dto.DeclineReason)
				? FrenchTypography.ShortDate(Dto.DecidedAt ?? Dto.EffectiveDate)
					+ " — " + Dto.DeclineReason
				: string.Empty;

	/// <summary>Whether there is a decision to display.</summary>
	public bool HasDecisionText => !string.IsNullOrEmpty(DecisionText);

	/// <summary>Whether the decline panel is open for this amendment.</summary>
	[Reactive]
	public bool IsDeclining { get; set; }

	/// <summary>Bound to the decline panel.</summary>
	[Reactive]
	public string DeclineReason { get; set; } = string.Empty;
}
