/*
 * Loads one loan by its id, together with its bank account, amortisation schedule and ledger
 * entries, and exposes them as display strings and flags for a three-tab detail sheet. OnLoadAsync
 * sets Loan, then _bankAccount, then refills Schedule and Movements, and ends with RaiseRecord.
 * RaiseRecord is needed because almost every property is a plain getter over Loan and _bankAccount
 * and raises nothing by itself. The post, repay, edit and bank-account commands reload everything
 * through InitializeAsync once their work or sliding panel finishes. Failures in posting and
 * export are logged and shown using the exception message as a localization key.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Export;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Exports;
using CytaVex.Execution;
using CytaVex.Formatting;
using CytaVex.Modularity;
using CytaVex.Treasury;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Accounting.ViewModels.Treasury;

/// <summary>Détail d'un emprunt – fiche plein pied : identité, capital restant dû, cadre du remboursement, plan d'amortissement, mouvements.</summary>
public partial class LoanDetailViewModel : LazyLoadedViewModelBase, IEntityPage
{
	private readonly ILoanService _loans;
	private readonly ITreasuryService _treasury;
	private readonly IJournalAppService _journal;
	private readonly IExportCatalogue _exports;
	/// <summary>
	/// Fixed for the life of the view model: every service call and the ledger reference prefix use
	/// this id, not Loan.Id.
	/// </summary>
	private readonly Guid _id;
	/// <summary>
	/// Not reactive: set only in OnLoadAsync, so the properties that read it refresh only through
	/// RaiseRecord.
	/// </summary>
	private BankAccountDto? _bankAccount;

	[Reactive]
	public LoanDto? Loan { get; private set; }

	public TabLayoutSet TabStrip { get; } = new TabLayoutSet("LoanSheet",
		new TabOption("Overview", "Overview", true),
		new TabOption("Schedule", "LoanSchedule"),
		new TabOption("Movements", "LoanMovements"));

	public ObservableCollection<LoanScheduleRow> Schedule { get; } = new();
	public ObservableCollection<LoanMovementRow> Movements { get; } = new();

    public LoanDetailViewModel(ILoanService loans, ITreasuryService treasury, IJournalAppService journal, IExportCatalogue exports, LoanDetailContext context)
	{
		_loans = loans;
		_treasury = treasury;
		_journal = journal;
		_exports = exports;
		_id = context.LoanId;

		PostDueCommand = ReactiveCommand.CreateFromTask(PostDueAsync);
		RepayEarlyCommand = ReactiveCommand.CreateFromTask(RepayEarlyAsync);
		EditCommand = ReactiveCommand.CreateFromTask(EditAsync);
		OpenBankAccountCommand = ReactiveCommand.CreateFromTask(OpenBankAccountAsync);
		ExportScheduleCommand = ReactiveCommand.CreateFromTask(ExportScheduleAsync);
		CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<LoanDetailViewModel>());

		// Loading is started only after every command has been assigned.
		BeginLoading();
	}

	/// <summary>
	/// While no loan is loaded, the reference carries Guid.Empty.
	/// </summary>
	public EntityRef EntityRef => new("loan", Loan?.Id ?? Guid.Empty);
	public string EntityDisplayName => Loan?.Label ?? string.Empty;
	public bool HasLoan => Loan is not null;
	public bool HasSchedule => Schedule.Count > 0;
	public bool HasMovements => Movements.Count > 0;

	// ---- En-tête et statut ---------------------------------------------

	public string Title => Loan?.Label ?? string.Empty;

	/// <summary>
	/// Absent parts are skipped rather than left blank. For example, a loan with no bank name and
	/// no linked account yields only principal, rate and term joined by " · ".
	/// </summary>
	public string Subtitle
	{
		get
		{
			LoanDto? loan = Loan;
			if (loan is null)
			{
				return string.Empty;
			}

			List<string> parts = new();
			if (!string.IsNullOrWhiteSpace(loan.BankName))
			{
				parts.Add(loan.BankName);
			}

			if (_bankAccount is not null)
			{
				parts.Add(_bankAccount.Label);
			}

			parts.Add(Money.Format(loan.Principal));
			parts.Add(FrenchTypography.PercentCompact(loan.AnnualRatePercent));
			parts.Add(TermText);
			return string.Join(" · ", parts);
		}
	}

	public string StatusLabel => Loan is null
		? string.Empty
		: LanguageLocalizer.Instance[Loan.Status == LoanStatus.Closed ? "LoanStatus_Closed" : "LoanStatus_Active"];

	/// <summary>
	/// A missing loan falls back to the same green key as an active one.
	/// </summary>
	private string StatusBrushKey =>
		Loan is null ? "GreenBrush" :
		Loan.Status == LoanStatus.Closed ? "GrayBrush" :
		"GreenBrush";

	public string StatusBgKey => ChipPalette.Soft(StatusBrushKey);
	public string StatusFgKey => ChipPalette.Strong(StatusBrushKey);

	/// <summary>Échéances de la date du jour que personne n'a encore comptabilisées – on ne les saute pas en silence.</summary>
	public bool HasUnposted => (Loan?.OverdueInstalments ?? 0) > 0;

	/// <summary>
	/// Reads the same OverdueInstalments count as HasUnposted and passes 0 when no loan is loaded.
	/// </summary>
	public string UnpostedText => Plural.Sentence(Loan?.OverdueInstalments ?? 0, "LoanUnpostedOne", "LoanUnpostedMany");

	// ---- Cellules « pour consulter » ------------------------------------

	public string OutstandingText => Money.Format(Loan?.Outstanding ?? 0m);

	public bool HasNextInstalment => Loan?.NextInstalmentDate is not null;

	/// <summary>
	/// The pattern captures the date, so the amount is appended only when a next instalment exists;
	/// otherwise the cell shows a dash.
	/// </summary>
	public string NextInstalmentText => Loan?.NextInstalmentDate is { } next
		? FrenchTypography.ShortDate(next) + " · " + Money.Format(Loan.NextInstalmentAmount)
		: "—";

	public string PrincipalRepaidText => Money.Format(Loan?.PrincipalRepaid ?? 0m);
	public string InterestPaidText => Money.Format(Loan?.InterestPaid ?? 0m);
	public string TotalInterestText => Money.Format(Loan?.TotalInterest ?? 0m);

	public bool HasEarlyRepayments => (Loan?.EarlyRepaymentsTotal ?? 0m) > 0m;
	public string EarlyRepaymentsTotalText => Money.Format(Loan?.EarlyRepaymentsTotal ?? 0m);
	public string LastInstalmentText => Loan?.LastInstalmentDate is { } last ? FrenchTypography.ShortDate(last) : "—";

	/// <summary>
	/// The format receives the posted count as {0} and the total instalment count as {1}.
	/// </summary>
	public string InstalmentsProgressText => Loan is null
		? string.Empty
		: string.Format(LanguageLocalizer.Instance["LoanInstalmentsProgressFormat"], Loan.InstalmentsPosted, Loan.InstalmentsCount);

	// ---- Cadre du remboursement -----------------------------------------

	public string PrincipalText => Money.Format(Loan?.Principal ?? 0m);
	public string RateText => Loan is null ? string.Empty : FrenchTypography.PercentCompact(Loan.AnnualRatePercent);

	/// <summary>
	/// Only a positive deferral selects the two-argument format. For example, 84 months with 12
	/// deferred passes (84, 12); 84 months with 0 deferred passes just 84.
	/// </summary>
	public string TermText => Loan is null
		? string.Empty
		: Loan.DeferralMonths > 0
			? string.Format(LanguageLocalizer.Instance["LoanTermWithDeferralFormat"], Loan.DurationMonths, Loan.DeferralMonths)
			: string.Format(LanguageLocalizer.Instance["LoanTermFormat"], Loan.DurationMonths);

	/// <summary>
	/// The resource key is built from the enum member name, e.g. "LoanDeferral_" followed by the
	/// DeferralKind name.
	/// </summary>
	public string DeferralKindText => Loan is not null && Loan.DeferralMonths != 0
		? LanguageLocalizer.Instance["LoanDeferral_" + Loan.DeferralKind.ToString()]
		: "—";

	public string StartDateText => Loan is null ? string.Empty : FrenchTypography.ShortDate(Loan.StartDate);
	public string BankNameText => !string.IsNullOrWhiteSpace(Loan?.BankName) ? Loan.BankName! : "—";
	public string BankAccountText => _bankAccount?.Label ?? "—";
	public bool HasBankAccount => _bankAccount is not null;
	public string GuaranteesText => !string.IsNullOrWhiteSpace(Loan?.Guarantees) ? Loan.Guarantees! : "—";
	public string NotesText => Loan?.Notes ?? string.Empty;
	public bool HasNotes => !string.IsNullOrWhiteSpace(Loan?.Notes);

	public bool HasRepaymentEffect => Loan?.EarlyRepaymentEffect is not null;

	/// <summary>
	/// Two lookups: the effect's enum name selects an inner label, which is then inserted into the
	/// outer format.
	/// </summary>
	public string RepaymentEffectText => Loan?.EarlyRepaymentEffect is { } effect
		? string.Format(LanguageLocalizer.Instance["LoanRepaymentEffectSettledFormat"], LanguageLocalizer.Instance["LoanRepaymentEffect_" + effect.ToString()])
		: string.Empty;

	// ---- Activation des boutons -----------------------------------------

	public bool CanPostDue => Loan is { Status: LoanStatus.Active };
	/// <summary>
	/// Early repayment needs an active loan with a positive outstanding amount; a fully repaid but
	/// still active loan disables it.
	/// </summary>
	public bool CanRepayEarly => Loan is { Status: LoanStatus.Active, Outstanding: > 0m };
	public bool CanEdit => HasLoan;

	// ---- Commandes ------------------------------------------------------

	public ReactiveCommand<Unit, Unit> PostDueCommand { get; }
	public ReactiveCommand<Unit, Unit> RepayEarlyCommand { get; }
	public ReactiveCommand<Unit, Unit> EditCommand { get; }
	public ReactiveCommand<Unit, Unit> OpenBankAccountCommand { get; }
	public ReactiveCommand<Unit, Unit> ExportScheduleCommand { get; }
	public ReactiveCommand<Unit, Unit> CloseCommand { get; }

	/// <summary>
	/// Order matters here: the account id comes from Loan, and the collections are cleared before
	/// refilling so a reload does not duplicate rows.
	/// </summary>
	protected override async Task OnLoadAsync()
	{
		Loan = await _loans.GetAsync(_id);

		Guid? accountId = Loan?.BankAccountId;
		// The account list is fetched in full and matched by id; if no account matches,
		// _bankAccount stays null and the account cells show a dash.
		_bankAccount = accountId is { } account
			? (await _treasury.GetAccountsAsync(true)).FirstOrDefault(a => a.Id == account)
			: null;

		// Clearing happens even when the loan is not found, so both tabs end up empty instead of
		// keeping stale rows.
		Schedule.Clear();
		Movements.Clear();
		if (Loan is not null)
		{
			var schedule = await _loans.GetScheduleAsync(_id);
			foreach (var row in schedule)
			{
				Schedule.Add(new LoanScheduleRow(row));
			}

			await BuildMovementsAsync(schedule);
		}

		RaiseRecord();
	}

	/// <summary>Chaque écriture du grand-livre porte la référence qui la désigne : on relit le plan, pas des libellés à reconstruire – le nom de l'échéance, le décaissement, chaque remboursement anticipé y trouvent tous seuls leur place, dans l'ordre du jour.</summary>
	private async Task BuildMovementsAsync(IReadOnlyList<LoanScheduleRowDto> schedule)
	{
		// Only ledger entries whose reference starts with "EMP:{id}:" are read; with none,
		// Movements stays empty and no other lookup is made.
		List<JournalEntry> entries = await _journal.GetEntriesByReferencePrefixAsync($"EMP:{_id}:");
		if (entries.Count == 0)
		{
			return;
		}

		// Maps each exact reference, compared ordinally, to a readable label. Entries whose
		// reference is not in this map keep their own description.
		Dictionary<string, string> named = new(StringComparer.Ordinal)
		{
			[LoanService.DisbursementReference(_id)] = LanguageLocalizer.Instance["LoanMovementDisbursement"]
		};
		foreach (var row in schedule)
		{
			// Each instalment label gets its number and the schedule size, e.g. row 3 of 120
			// formats as (3, 120). Indexer assignment overwrites a repeated reference instead of
			// throwing.
			named[LoanService.InstalmentReference(_id, row.Number)] = string.Format(
				LanguageLocalizer.Instance["LoanMovementInstalmentFormat"], row.Number, schedule.Count);
		}

		foreach (var repayment in await _loans.GetEarlyRepaymentsAsync(_id))
		{
			named[LoanService.RepaymentReference(_id, repayment.Id)] = LanguageLocalizer.Instance["LoanMovementEarlyRepayment"];
		}

		// Rows keep the order in which the journal returns the entries. Each amount is the sum of
		// the Debit values over all of that entry's lines.
		foreach (JournalEntry entry in entries)
		{
			Movements.Add(new LoanMovementRow(
				entry.Date,
				named.TryGetValue(entry.Reference, out var label) ? label : entry.Description,
				entry.Lines.Sum(line => line.Debit)));
		}
	}

	/// <summary>
	/// Posts with today's date. On failure the method returns before InitializeAsync, so the sheet
	/// keeps its current data.
	/// </summary>
	private async Task PostDueAsync()
	{
		if (Loan is null)
		{
			return;
		}

		try
		{
			await _loans.PostDueAsync(DateTime.Today, _id);
		}
		catch (Exception exception)
		{
			AppLog.Error(exception, "Comptabilisation des échéances de l'emprunt {Id}", _id);
			DisplayError(LanguageLocalizer.Instance[exception.Message]);
			return;
		}

		await InitializeAsync();
	}

	/// <summary>
	/// Awaits the sliding panel until it is closed, then reloads whether or not a repayment was
	/// recorded.
	/// </summary>
	private async Task RepayEarlyAsync()
	{
		LoanDto? loan = Loan;
		if (loan is null)
		{
			return;
		}

		var viewModel = (RepayLoanEarlyViewModel)ApplicationServiceProvider.CreateInstance(typeof(RepayLoanEarlyViewModel), new RepayLoanEarlyContext(loan))!;
		await SlidingContentService.Instance.OpenSlidingContentAsync<RepayLoanEarlyViewModel>(viewModel);
		await InitializeAsync();
	}

	private async Task EditAsync()
	{
		LoanDto? loan = Loan;
		if (loan is null)
		{
			return;
		}

		var viewModel = (AddEditLoanViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddEditLoanViewModel), new LoanEditorContext(loan))!;
		await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditLoanViewModel>(viewModel);
		await InitializeAsync();
	}

	/// <summary>
	/// Opens the account editor only when the loan's account was found during loading.
	/// </summary>
	private async Task OpenBankAccountAsync()
	{
		if (_bankAccount is null)
		{
			return;
		}

		var viewModel = (AddEditBankAccountViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddEditBankAccountViewModel), new BankAccountEditorContext(_bankAccount))!;
		await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditBankAccountViewModel>(viewModel);
		await InitializeAsync();
	}

	/// <summary>
	/// Builds the "treasury.loan-schedule" export with a single "loan" argument set to the id
	/// string, and names the file "echeancier-", the slug, "-", and today's date as yyyyMMdd.
	/// </summary>
	private async Task ExportScheduleAsync()
	{
		LoanDto? loan = Loan;
		if (loan is null)
		{
			return;
		}

		try
		{
			await CsvExporter.ExportAsync(await _exports.BuildAsync("treasury.loan-schedule", ExecutionArguments.Of(("loan", _id.ToString()))), $"echeancier-{Slug(loan.Label)}-{DateTime.Now:yyyyMMdd}");
		}
		catch (Exception exception)
		{
			AppLog.Error(exception, "Export de l'échéancier de l'emprunt {Id}", _id);
			DisplayError(LanguageLocalizer.Instance[exception.Message]);
		}
	}

	/// <summary>
	/// Lowercases letters and digits, turns every other character into '-', and trims dashes only
	/// at the ends. For example, "Crédit  n°1" becomes "crédit--n-1", keeping the inner double
	/// dash.
	/// </summary>
	private static string Slug(string label) =>
		new string(label.Select(c => char.IsLetterOrDigit(c) ? char.ToLowerInvariant(c) : '-').ToArray()).Trim('-');

	/// <summary>
	/// Every bound computed property must appear in this list, or it will not refresh after a load.
	/// Loan raises its own change as soon as it is set, but _bankAccount and the collections are
	/// filled after that, so these notifications are sent last.
	/// </summary>
	private void RaiseRecord()
	{
		foreach (var property in new[]
		{
			nameof(HasLoan), nameof(HasSchedule), nameof(HasMovements),
			nameof(Title), nameof(Subtitle), nameof(StatusLabel), nameof(StatusBgKey), nameof(StatusFgKey),
			nameof(HasUnposted), nameof(UnpostedText), nameof(OutstandingText), nameof(HasNextInstalment), nameof(NextInstalmentText),
			nameof(PrincipalRepaidText), nameof(InterestPaidText), nameof(TotalInterestText), nameof(HasEarlyRepayments),
			nameof(EarlyRepaymentsTotalText), nameof(LastInstalmentText), nameof(InstalmentsProgressText),
			nameof(PrincipalText), nameof(RateText), nameof(TermText), nameof(DeferralKindText), nameof(StartDateText),
			nameof(BankNameText), nameof(BankAccountText), nameof(HasBankAccount), nameof(GuaranteesText),
			nameof(NotesText), nameof(HasNotes), nameof(RepaymentEffectText), nameof(HasRepaymentEffect),
			nameof(CanPostDue), nameof(CanRepayEarly), nameof(CanEdit),
			nameof(EntityDisplayName)
		})
		{
			this.RaisePropertyChanged(property);
		}
	}
}
