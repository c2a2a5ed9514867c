using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Formatting;
using CytaVex.Modularity;
using CytaVex.Rentals;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Rentals.ViewModels;

/// <summary>
/// Navigation context for the lease detail page.
/// </summary>
public sealed record LeaseDetailContext(Guid LeaseId);

/// <summary>
/// Read-only record of a lease, its rents grid and the edit action.
/// </summary>
public class LeaseDetailViewModel :
	LazyLoadedViewModelBase, IEntityPage
{
	#region Components

	private readonly ILeaseAppService _leases;
	private readonly IEntityUi _entityUi;
	/// <summary>
	/// Fixed from the navigation context for the page's lifetime. EntityRef instead uses Lease.Id,
	/// so it carries Guid.Empty until the lease loads or when it is not found.
	/// </summary>
	private readonly Guid _id;

	#endregion

	/// <inheritdoc />
	public EntityRef EntityRef =>
		new("lease", Lease?.Id ?? Guid.Empty);

	/// <inheritdoc />
	public string EntityDisplayName => Lease?.Number ?? string.Empty;

	#region Constants

	/// <summary>
	/// Entity type keys passed to IEntityUi. A key it cannot open makes the matching command do
	/// nothing.
	/// </summary>
	private const string ClientEntityType = "client";
	private const string ListingEntityType = "listing";

	#endregion

	/// <summary>
	/// Initializes a new instance of the <see cref="LeaseDetailViewModel"/> class.
	/// </summary>
	/// <param name="leases">Lease application service.</param>
	/// <param name="entityUi">Linked entity opener.</param>
	/// <param name="context">Navigation context.</param>
	public LeaseDetailViewModel(
		ILeaseAppService leases,
		IEntityUi entityUi,
		LeaseDetailContext context)
	{
		_leases = leases;
		_entityUi = entityUi;
		_id = context.LeaseId;

		// Lease is read when the command runs, not at construction, so it uses the lease loaded at
		// that moment.
		OpenTenantCommand = ReactiveCommand.CreateFromTask(
			() => OpenAsync(ClientEntityType, Lease?.TenantId));
		OpenListingCommand = ReactiveCommand.CreateFromTask(
			() => OpenAsync(ListingEntityType, Lease?.ListingId));
		// No can-execute condition is attached; EditAsync checks CanEdit itself.
		EditCommand = ReactiveCommand.CreateFromTask(EditAsync);
		// Closes this page's sliding panel, passing no result back.
		CloseCommand = ReactiveCommand.Create(
			() => SlidingContentService.Instance
				.CloseSlidingContent<LeaseDetailViewModel>(null));

		// Loading starts only after every command is assigned, so the commands exist by the time
		// the record arrives.
		BeginLoading();
	}

	#region Observable Properties

	/// <summary>
	/// Only OnLoadAsync assigns this, so it changes only on load or reload.
	/// </summary>
	[Reactive]
	public LeaseDto? Lease { get; private set; }

	/// <summary>
	/// Refilled in place and never reassigned, so the grid keeps its binding to the same instance
	/// across reloads.
	/// </summary>
	public ObservableCollection<LeaseRentRow> Rents { get; } = [];

	/// <summary>
	/// Whether the lease was resolved — drives the record/unavailable split.
	/// </summary>
	public bool HasLease => Lease is not null;

	/// <summary>
	/// Record header wording.
	/// </summary>
	public string Title => Lease?.Number ?? string.Empty;

	/// <summary>
	/// Record header subtitle (property label).
	/// </summary>
	public string Subtitle => Lease?.PropertyLabel ?? string.Empty;

	/// <summary>
	/// Tenant name.
	/// </summary>
	public string TenantName => Lease?.TenantName ?? string.Empty;

	/// <summary>
	/// Leased property label.
	/// </summary>
	public string PropertyLabel => Lease?.PropertyLabel ?? string.Empty;

	/// <summary>
	/// Whether the leased property is a listing, which the property link opens.
	/// </summary>
	public bool HasListing => Lease?.ListingId.HasValue == true;

	/// <summary>
	/// Localised lease status.
	/// </summary>
	public string StatusLabel => Lease is null
		? string.Empty
		: Apps.MVVM.Services.Localization.LanguageLocalizer.Instance[
			$"LeaseStatus_{Lease.Status}"];

	/// <summary>
	/// Base colour token of the lease status: gray (proposed), green
	/// (active), red (terminated), gold (amended).
	/// </summary>
	public string StatusBrushKey => Lease?.Status switch
	{
		LeaseStatus.Proposed => "GrayBrush",
		LeaseStatus.Active => "GreenBrush",
		LeaseStatus.Terminated => "RedBrush",
		LeaseStatus.Amended => "GoldBrush",
		_ => "GrayBrush"
	};

	/// <summary>
	/// Soft background token paired with <see cref="StatusBrushKey" />.
	/// </summary>
	public string StatusBgKey => ChipPalette.Soft(StatusBrushKey);

	/// <summary>
	/// Foreground (strong pair) token paired with <see cref="StatusBrushKey" />.
	/// </summary>
	public string StatusFgKey => ChipPalette.Strong(StatusBrushKey);

	/// <summary>
	/// Lease term, displayed as date range.
	/// </summary>
	public string PeriodText =>
		Lease is not null
			? $"{Lease.StartDate:dd/MM/yyyy} → {Lease.EndDate:dd/MM/yyyy}"
			: string.Empty;

	/// <summary>
	/// Term duration in months.
	/// </summary>
	public string DurationText => Lease is not null
		? $"{Lease.DurationMonths} {Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["Months"]}"
		: string.Empty;

	/// <summary>Contractual rent, CCP-formatted.</summary>
	public string RentText => Money.Format(Lease?.MonthlyRent ?? 0m);

	/// <summary>Charge provision, CCP-formatted.</summary>
	public string ChargesText => Money.Format(Lease?.MonthlyCharges ?? 0m);

	/// <summary>
	/// Total periodic rent (rent + charges), CCP-formatted.
	/// </summary>
	public string TotalRentText => Money.Format(
		(Lease?.MonthlyRent ?? 0m) + (Lease?.MonthlyCharges ?? 0m));

	/// <summary>
	/// Localised rent periodicity.
	/// </summary>
	public string PeriodicityLabel => Lease?.Periodicity switch
	{
		RentPeriodicity.Quarterly =>
			Apps.MVVM.Services.Localization.LanguageLocalizer.Instance[
				"RentPeriodicityQuarterly"],
		RentPeriodicity.Annual =>
			Apps.MVVM.Services.Localization.LanguageLocalizer.Instance[
				"RentPeriodicityAnnual"],
		RentPeriodicity.Monthly =>
			Apps.MVVM.Services.Localization.LanguageLocalizer.Instance[
				"RentPeriodicityMonthly"],
		_ => string.Empty
	};

	/// <summary>
	/// Day of month the rent falls due — the day chosen for this lease.
	/// </summary>
	public string DueDayText => Lease is not null
		? Lease.DueDayOfMonth.ToString(
			Apps.MVVM.Services.Localization.LanguageLocalizer.Instance.Culture)
		: string.Empty;

	/// <summary>
	/// Security deposit, CCP-formatted.
	/// </summary>
	public string DepositText => Money.Format(
		Lease?.DepositAmount ?? 0m);

	/// <summary>
	/// Whether the lease declares an indexation clause.
	/// </summary>
	public bool HasIndexation =>
		(Lease?.AnnualIndexationPercent ?? 0m) > 0m;

	/// <summary>
	/// Indexation clause rate, compact localised percent
	/// (e.g. "2,5 %" in French, "2.5%" in English).
	/// </summary>
	public string IndexationText =>
		Lease?.AnnualIndexationPercent is { } percent
			? FrenchTypography.PercentCompact(percent)
			: string.Empty;

	/// <summary>
	/// Whether the exit month is owed in full.
	/// </summary>
	public bool HasExitMonthInFull => Lease?.ExitMonthInFull ?? false;

	/// <summary>
	/// Whether rent publications are overdue (unpaid and past lateness).
	/// </summary>
	public bool HasOverdue => (Lease?.OverdueTotal ?? 0m) > 0m;

	/// <summary>
	/// Overdue amount sentence, CCP-formatted.
	/// </summary>
	public string OverdueText => string.Format(
		Apps.MVVM.Services.Localization.LanguageLocalizer.Instance[
			"LeaseOverdueFormat"],
		Money.Format(Lease?.OverdueTotal ?? 0m));

	/// <summary>
	/// Termination notice dates sentence, shown once a notice was recorded.
	/// </summary>
	public string NoticeText =>
		Lease?.NoticeReceivedAt is { } received
			&& Lease.NoticeEffectiveAt is { } effective
			? string.Format(
				Apps.MVVM.Services.Localization.LanguageLocalizer.Instance[
					"LeaseNoticeFormat"],
				FrenchTypography.ShortDate(received),
				FrenchTypography.ShortDate(effective))
			: string.Empty;

	/// <summary>
	/// Whether the lease is terminated — the termination block is shown.
	/// </summary>
	public bool IsTerminated =>
		Lease?.Status == LeaseStatus.Terminated;

	/// <summary>
	/// Termination sentence (date and reason), shown once terminated.
	/// </summary>
	public string TerminationText => Lease is not null
		? FrenchTypography.ShortDate(Lease.TerminatedAt, "—")
			+ (string.IsNullOrWhiteSpace(Lease.TerminationReason)
				? string.Empty
				: " — " + Lease.TerminationReason)
		: string.Empty;

	/// <summary>
	/// Deposit restitution sentence, shown once the lease is terminated.
	/// </summary>
	public string DepositOutcomeText => Lease?.DepositOutcome switch
	{
		DepositOutcome.Refunded when Lease.DepositSettledAt is { } settled =>
			string.Format(
				Apps.MVVM.Services.Localization.LanguageLocalizer.Instance[
					"LeaseDepositRefundedFormat"],
				FrenchTypography.ShortDate(settled)),
		DepositOutcome.Refunded => string.Empty,
		DepositOutcome.Withheld =>
			string.Format(
				Apps.MVVM.Services.Localization.LanguageLocalizer.Instance[
					"LeaseDepositWithheldFormat"],
				Lease.DepositNote),
		_ => Lease is { DepositAmount: > 0m, Status: LeaseStatus.Terminated or LeaseStatus.Amended }
			? Apps.MVVM.Services.Localization.LanguageLocalizer.Instance[
				"LeaseDepositPending"]
			: string.Empty
	};

	/// <summary>
	/// Whether the lease is linked to at least one rent publication.
	/// An Active lease is always linked to rents (generation fails
	/// otherwise), so an empty list flags a referential anomality.
	/// </summary>
	public bool HasRents => Rents.Count > 0;

	/// <summary>
	/// Empty-state sentence shown above the rents grid when no rent
	/// is linked. Differentiates expected (Proposed) from unexpected
	/// (any other status) absence.
	/// </summary>
	public string NoRentsText
	{
		get
		{
			// Returns nothing when there is no lease, since the unavailable state is shown
			// instead, or when at least one rent is linked.
			if (Lease is null || HasRents)
			{
				return string.Empty;
			}

			// A Proposed lease has no rents yet as expected. For any other status, an empty list
			// is reported as unexpected.
			return Lease.Status == LeaseStatus.Proposed
				? Apps.MVVM.Services.Localization.LanguageLocalizer.Instance[
					"LeaseNoRentsYet"]
				: Apps.MVVM.Services.Localization.LanguageLocalizer.Instance[
					"LeaseNoRentsUnexpected"];
		}
	}

	/// <summary>
	/// Whether the lease is still editable (Proposed only).
	/// </summary>
	public bool CanEdit => Lease?.Status == LeaseStatus.Proposed;

	/// <summary>
	/// Last operation error, shown as a banner.
	/// </summary>
	[Reactive]
	public string Error { get; set; } = string.Empty;

	#endregion

	#region Commands

	/// <summary>
	/// Opens the tenant client's record.
	/// </summary>
	public ReactiveCommand<Unit, Unit> OpenTenantCommand { get; }

	/// <summary>
	/// Opens the linked listing's record.
	/// </summary>
	public ReactiveCommand<Unit, Unit> OpenListingCommand { get; }

	/// <summary>
	/// Opens the lease edit panel (Proposed leases only).
	/// </summary>
	public ReactiveCommand<Unit, Unit> EditCommand { get; }

	/// <summary>
	/// Closes the detail page.
	/// </summary>
	public ReactiveCommand<Unit, Unit> CloseCommand { get; }

	#endregion
	/// <inheritdoc />
	protected override async Task OnLoadAsync()
	{
		// Setting Lease raises only Lease itself. The derived record properties are raised in
		// RaiseRecord, after the rents are loaded.
		Lease = await _leases.GetAsync(_id);

		// Cleared on every load, even when the lease is not found. A reload after editing must not
		// duplicate rows, and rows from an earlier load must not survive.
		Rents.Clear();

		// Rents are fetched only for a resolved lease. An unknown id leaves the grid empty and the
		// page in its unavailable state.
		if (Lease is not null)
		{
			foreach (LeaseRentDto dto in
				await _leases.GetRentsAsync(_id))
			{
				Rents.Add(new LeaseRentRow(dto));
			}
		}

		// Must come after Rents is filled, because HasRents and NoRentsText read Rents.Count.
		// Raising earlier would show the empty-state sentence for a lease that has rents.
		RaiseRecord();
	}

	/// <summary>
	/// Opens the record of a linked entity in the list-detail shell.
	/// </summary>
	/// <param name="entityType">Seed entity type.</param>
	/// <param name="id">Linked identifier.</param>
	private async Task OpenAsync(string entityType, Guid? id)
	{
		// A missing or empty id means there is nothing to open. This also covers a command run
		// before the lease is loaded, when Lease is null.
		if (!id.HasValue || id.Value == Guid.Empty)
		{
			return;
		}

		// Entity types the shell cannot open are ignored without an error banner.
		if (!_entityUi.CanOpen(entityType))
		{
			return;
		}

		try
		{
			await _entityUi.OpenDetailAsync(new EntityRef(entityType, id.Value));
		}
		catch (Exception exception)
		{
			Apps.MVVM.Services.Logging.AppLog.Error(
				exception,
				"Ouverture de {EntityType} {Id}",
				entityType, id.Value);
			// The exception message is used as a localisation key for the banner text.
			Error = Apps.MVVM.Services.Localization.LanguageLocalizer.Instance[
				exception.Message];
		}
	}

	/// <summary>
	/// Opens the lease edit panel (Proposed leases only).
	/// </summary>
	private async Task EditAsync()
	{
		// Reads Lease once into a local, so the guard and the editor context use the same instance
		// even if a reload replaces Lease meanwhile.
		LeaseDto? lease = Lease;

		// EditCommand has no can-execute condition, so this guard alone keeps non-Proposed leases
		// out of the editor.
		if (lease is null || !CanEdit)
		{
			return;
		}

		var vm = (AddEditLeaseViewModel)ApplicationServiceProvider.CreateInstance(
			typeof(AddEditLeaseViewModel),
			new LeaseEditorContext(lease));
		// The record is reloaded only once this call completes.
		await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditLeaseViewModel>(vm);
		// Re-runs initialisation so the record and rents reflect any change saved in the editor.
		await InitializeAsync();
	}

	/// <summary>
	/// Raises the record properties for the freshly loaded lease.
	/// </summary>
	private void RaiseRecord()
	{
		// The derived properties read Lease and Rents without change tracking, so each one the
		// view binds must be raised here. A new derived property needs its own line here.
		this.RaisePropertyChanged(nameof(HasLease));
		this.RaisePropertyChanged(nameof(Title));
		this.RaisePropertyChanged(nameof(Subtitle));
		this.RaisePropertyChanged(nameof(TenantName));
		this.RaisePropertyChanged(nameof(PropertyLabel));
		this.RaisePropertyChanged(nameof(HasListing));
		this.RaisePropertyChanged(nameof(StatusLabel));
		this.RaisePropertyChanged(nameof(StatusBgKey));
		this.RaisePropertyChanged(nameof(StatusFgKey));
		this.RaisePropertyChanged(nameof(PeriodText));
		this.RaisePropertyChanged(nameof(DurationText));
		this.RaisePropertyChanged(nameof(RentText));
		this.RaisePropertyChanged(nameof(ChargesText));
		this.RaisePropertyChanged(nameof(TotalRentText));
		this.RaisePropertyChanged(nameof(PeriodicityLabel));
		this.RaisePropertyChanged(nameof(DueDayText));
		this.RaisePropertyChanged(nameof(DepositText));
		this.RaisePropertyChanged(nameof(HasIndexation));
		this.RaisePropertyChanged(nameof(IndexationText));
		this.RaisePropertyChanged(nameof(HasExitMonthInFull));
		this.RaisePropertyChanged(nameof(HasOverdue));
		this.RaisePropertyChanged(nameof(OverdueText));
		this.RaisePropertyChanged(nameof(NoticeText));
		this.RaisePropertyChanged(nameof(IsTerminated));
		this.RaisePropertyChanged(nameof(TerminationText));
		this.RaisePropertyChanged(nameof(DepositOutcomeText));
		this.RaisePropertyChanged(nameof(HasRents));
		this.RaisePropertyChanged(nameof(NoRentsText));
		this.RaisePropertyChanged(nameof(CanEdit));
	}
}
