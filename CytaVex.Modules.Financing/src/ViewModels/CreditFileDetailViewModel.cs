/*
 * Drives the detail screen of one credit file. OnLoadAsync fetches the file, then the tranche plan
 * and the programme's milestones only for an approved, disbursing or disbursed file, and wraps
 * each DTO in a row object. The row objects fix their display text when built and keep only a few
 * mutable input flags for inline editing. Every command that changes data goes through RunAsync,
 * which reloads after success, so rows are rebuilt and any unfinished inline input (an open
 * disbursement or waiver) is dropped. Service failures are shown by using the exception message as
 * a localization key.
 */
#nullable enable
using System;
using System.Reactive;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Chantier;
using CytaVex.Financing;
using CytaVex.Formatting;

namespace CytaVex.Modules.Financing.ViewModels;

/// <summary>
/// Payload of the Liaison Bancaire detail screen: the id of the file being
/// followed.
/// </summary>
public sealed record CreditFileDetailContext(Guid FileId);

/// <summary>
/// Only IsDisbursing and ReceivedText change after creation. They hold the row's disbursement
/// input.
/// </summary>
public sealed class TrancheRow : ReactiveObject
{
    /// <summary>
    /// DisbursedText exists only once DisbursedAt is set, and it shows the received amount, falling
    /// back to the planned Amount when ReceivedAmount is null. So a 40 000 tranche with no recorded
    /// receipt shows 40 000.
    /// </summary>
    public TrancheRow(CreditTrancheDto dto)
    {
        Dto = dto;
        Label = dto.Label;
        AmountText = Money.Format(dto.Amount);
        IsDisbursed = dto.IsDisbursed;
        DisbursedText = dto.DisbursedAt is { } at
            ? string.Format(LanguageLocalizer.Instance["TrancheDisbursedFormat"], FrenchTypography.ShortDate(at),
                Money.Format(dto.ReceivedAmount ?? dto.Amount))
            : string.Empty;
        // HasExcess needs a strictly positive excess. ExcessText is formatted either way and is
        // meant to be shown only when HasExcess is true.
        HasExcess = dto.ExcessAmount > 0;
        ExcessText = Money.Format(dto.ExcessAmount);
        IsAwaitingMilestone = dto.IsAwaitingMilestone;
        MilestoneName = dto.MilestoneName ?? string.Empty;
        // WasCancelled depends only on LastCancelledAt having a value, whatever the tranche's
        // current disbursed state.
        WasCancelled = dto.LastCancelledAt.HasValue;
    }

    public CreditTrancheDto Dto { get; }
    public string Label { get; }
    public string AmountText { get; }
    public bool IsDisbursed { get; }
    public string DisbursedText { get; }
    public bool HasExcess { get; }
    public string ExcessText { get; }
    public bool IsAwaitingMilestone { get; }
    public string MilestoneName { get; }
    public bool WasCancelled { get; }
    /// <summary>
    /// BeginDisburseAsync sets this and prefills ReceivedText. DismissDisburseCommand clears it but
    /// leaves ReceivedText as typed.
    /// </summary>
    [Reactive] public bool IsDisbursing { get; set; }
    [Reactive] public string ReceivedText { get; set; } = string.Empty;
}

/// <summary>
/// One selectable target of the payment schedule.
/// </summary>
public sealed class ScheduleTargetRow : ReactiveObject
{
    public ScheduleTargetRow(ScheduleTargetDto dto)
    {
        // The percentage is cast to decimal because that is what PercentCompact takes.
        Dto = dto;
        // Text and IsPaid are fixed from the DTO when the row is built. Only IsSelected changes
        // later.
        Text = $"{FrenchTypography.PercentCompact((decimal)dto.Percentage)} — {Money.Format(dto.Amount)}";
        IsPaid = dto.IsPaid;
    }
    public ScheduleTargetDto Dto { get; }
    /// <summary>"10 % — 40 000,00 €".</summary>
    public string Text { get; }
    /// <summary>La banque a déjà versé ce palier.</summary>
    public bool IsPaid { get; }
    /// <summary>
    /// ConfirmDisburseAsync sends the ids of the rows with this flag set as the targets the payment
    /// covers.
    /// </summary>
    [Reactive] public bool IsSelected { get; set; }
}

/// <summary>
/// One disbursement plan row under input: the free label ("Signature", "Dalle
/// 2e", "Finition"…) and the milestone it triggers.
/// </summary>
public sealed class PlanRowInput : ReactiveObject
{
    /// <summary>
    /// SavePlanAsync drops a row only when both Label and AmountText are blank. A row with a label
    /// but no amount stops the whole save.
    /// </summary>
    [Reactive] public string Label { get; set; } = string.Empty;
    [Reactive] public string AmountText { get; set; } = string.Empty;
    /// <summary>
    /// Null means the tranche waits for no milestone, and it is saved as a null MilestoneId.
    /// </summary>
    [Reactive] public ConstructionMilestoneDto? Milestone { get; set; }
}

/// <summary>
/// Only IsWaiving and ReasonInput change after creation. They hold the in-progress waiver input for
/// this document.
/// </summary>
public sealed class CreditDocumentRow : ReactiveObject
{
    public CreditDocumentRow(CreditFileDocumentDto dto)
    {
        Dto = dto;
        Name = dto.Name;
        IsProvided = dto.IsProvided;
        ProvidedText = FrenchTypography.ShortDate(dto.ProvidedAt);
        HasAttachment = dto.AttachmentId.HasValue;
        IsNotApplicable = dto.IsNotApplicable;
        NotApplicableReason = dto.NotApplicableReason ?? string.Empty;
        // Pending documents are what CanRemind looks for in the parent view model.
        IsPending = dto.IsPending;
        IsOverdue = dto.IsOverdue;
    }

    public CreditFileDocumentDto Dto { get; }
    public string Name { get; }
    public bool IsProvided { get; }
    public string ProvidedText { get; }
    public bool HasAttachment { get; }
    public bool IsNotApplicable { get; }
    public string NotApplicableReason { get; }
    public bool IsPending { get; }
    public bool IsOverdue { get; }
    /// <summary>
    /// BeginWaiveCommand sets this. WaiveAsync refuses to send a blank ReasonInput.
    /// </summary>
    [Reactive] public bool IsWaiving { get; set; }
    [Reactive] public string ReasonInput { get; set; } = string.Empty;
}

/// <summary>
/// Liaison bancaire detail of one credit file: its status and amounts, the disbursement plan
/// (tranches, plan input, disbursement against the payment schedule) and the bank documents.
/// </summary>
public class CreditFileDetailViewModel : LazyLoadedViewModelBase, CytaVex.Modularity.IEntityPage
{
    private readonly ICreditFileService _files;
    private readonly ICreditDisbursementService _disbursements;
    private readonly CytaVex.Files.IFilesService _storage;
    private readonly ICreditReminderService _reminders;
    /// <summary>
    /// Used only to get from the file's apartment to its project id for the milestone lookup.
    /// </summary>
    private readonly CytaVex.Projects.Blocs.Floors.Appartments.IApartmentAppService _apartments;
    private readonly IConstructionAppService _construction;
    private readonly CreditFileDetailContext _context;

    public CreditFileDetailViewModel(ICreditFileService files, ICreditDisbursementService disbursements,
        CytaVex.Files.IFilesService storage, ICreditReminderService reminders,
        CytaVex.Projects.Blocs.Floors.Appartments.IApartmentAppService apartments, IConstructionAppService construction,
        CreditFileDetailContext context)
    {
        _apartments = apartments;
        _construction = construction;
        _reminders = reminders;
        _files = files;
        _disbursements = disbursements;
        _storage = storage;
        _context = context;

        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<CreditFileDetailViewModel>(this));
        // Edit passes the loaded file as the edited one. Redeposit passes it only as the
        // predecessor, so the editor saves a new file linked to it. Both do nothing before the
        // file is loaded.
        EditCommand = ReactiveCommand.CreateFromTask(() => OpenEditorAsync(new CreditFileEditorContext(File)));
        RedepositCommand = ReactiveCommand.CreateFromTask(() => OpenEditorAsync(new CreditFileEditorContext(null, File)));
        BeginPlanCommand = ReactiveCommand.Create(BeginPlan);
        AddPlanRowCommand = ReactiveCommand.Create(() => PlanRows.Add(new PlanRowInput()));
        // Discards the rows without calling the service.
        CancelPlanCommand = ReactiveCommand.Create(() => { IsEditingPlan = false; PlanRows.Clear(); });
        SavePlanCommand = ReactiveCommand.CreateFromTask(SavePlanAsync);
        BeginDisburseCommand = ReactiveCommand.CreateFromTask<TrancheRow>(BeginDisburseAsync);
        ConfirmDisburseCommand = ReactiveCommand.CreateFromTask<TrancheRow>(ConfirmDisburseAsync);
        // Closes the inline input only. Nothing is sent and ScheduleTargets stays as last loaded.
        DismissDisburseCommand = ReactiveCommand.Create<TrancheRow>(row => { if (row is not null) row.IsDisbursing = false; });
        CancelDisbursementCommand = ReactiveCommand.CreateFromTask<TrancheRow>(row =>
            RunAsync(() => _disbursements.CancelDisbursementAsync(row.Dto.Id)));
        // The document is marked as provided with today's date.
        ProvideCommand = ReactiveCommand.CreateFromTask<CreditDocumentRow>(row =>
            RunAsync(() => _files.ProvideDocumentAsync(row.Dto.Id, DateTime.Today)));
        BeginWaiveCommand = ReactiveCommand.Create<CreditDocumentRow>(row => { if (row is not null) row.IsWaiving = true; });
        ConfirmWaiveCommand = ReactiveCommand.CreateFromTask<CreditDocumentRow>(WaiveAsync);
        OpenScanCommand = ReactiveCommand.CreateFromTask<CreditDocumentRow>(async row =>
        {
            // Rows without an attachment id do nothing.
            if (row?.Dto.AttachmentId is { } id) await _storage.OpenFileById(id);
        });
        AddDocumentCommand = ReactiveCommand.CreateFromTask(AddDocumentAsync);
        ReminderLetterCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            // Not routed through RunAsync, because the letter does not change the file, so a
            // success triggers no reload.
            try { await _reminders.OpenReminderLetterAsync(_context.FileId); }
            catch (Exception ex) { DisplayError(LanguageLocalizer.Instance[ex.Message]); }
        });

        // The panel shows the passing error under the plan while the plan is edited, else at its foot.
        this.WhenAnyValue(x => x.SaveErrorText, x => x.IsEditingPlan).Subscribe(_ =>
        {
            // Both are raised because a change to either SaveErrorText or IsEditingPlan moves the
            // text from one slot to the other.
            this.RaisePropertyChanged(nameof(PlanError));
            this.RaisePropertyChanged(nameof(Error));
        });
        BeginLoading();
    }

    public string? PlanError => IsEditingPlan ? SaveErrorText : null;
    public string? Error => IsEditingPlan ? null : SaveErrorText;

    [Reactive] public CreditFileDto? File { get; private set; }
    [Reactive] public TranchePlanDto? Plan { get; private set; }
    [Reactive] public List<TrancheRow> Tranches { get; private set; } = [];
    [Reactive] public List<CreditDocumentRow> Documents { get; private set; } = [];
    [Reactive] public List<ScheduleTargetRow> ScheduleTargets { get; private set; } = [];
    public System.Collections.ObjectModel.ObservableCollection<PlanRowInput> PlanRows { get; } = [];

    /// <summary>Milestones of the unit's programme a plan row may wait for.</summary>
    [Reactive] public List<ConstructionMilestoneDto> Milestones { get; private set; } = [];

    [Reactive] public bool IsEditingPlan { get; set; }
    [Reactive] public string NewDocumentName { get; set; } = string.Empty;

    /// <summary>
    /// Falls back to the context id so the page can be identified before the file has loaded.
    /// </summary>
    public CytaVex.Modularity.EntityRef EntityRef => new(CreditFileUiProvider.CreditFile, File?.Id ?? _context.FileId);
    public string EntityDisplayName => File?.Number ?? string.Empty;

    public bool HasFile => File is not null;
    public string Title => File is { } f ? f.Number + " — " + f.ClientName : string.Empty;
    /// <summary>
    /// Gives "apartment · bank" and adds " agency" only when an agency is set.
    /// </summary>
    public string SaleText => File is { } f ? f.ApartmentName + " · " + f.BankName + (string.IsNullOrEmpty(f.Agency) ? "" : " " + f.Agency) : string.Empty;
    public string StatusLabel => File is { } f ? LanguageLocalizer.Instance[f.Status.ToString()] : string.Empty;
    public bool HasAdvisor => !string.IsNullOrWhiteSpace(File?.AdvisorName);
    public string AdvisorText => File is { } f ? f.AdvisorName + (string.IsNullOrEmpty(f.AdvisorPhone) ? "" : " · " + f.AdvisorPhone) : string.Empty;
    /// <summary>
    /// The approved amount shows as "—" until the bank has approved an amount.
    /// </summary>
    public string AmountsText => File is { } f
        ? string.Format(LanguageLocalizer.Instance["CreditFileAmountsFormat"], Money.Format(f.RequestedAmount),
            Money.Format(f.PersonalContribution), f.ApprovedAmount is { } a ? Money.Format(a) : "—")
        : string.Empty;
    public bool IsRejected => File?.Status == CreditFileStatus.Rejected;
    public string RejectionText => File?.RejectionReason ?? string.Empty;
    public bool IsReadyToDeposit => File?.IsReadyToDeposit ?? false;
    /// <summary>
    /// Editing is allowed only while the file is being built. Re-submission is allowed only for a
    /// rejected file.
    /// </summary>
    public bool CanEdit => File?.Status == CreditFileStatus.InConstitution;
    public bool CanRedeposit => IsRejected;

    /// <summary>The reminder letter asks the client for the pieces still pending while the file is built.</summary>
    public bool CanRemind => CanEdit && Documents.Any(d => d.IsPending);

    /// <summary>The plan follows the approval: an approved or disbursing file.</summary>
    public bool HasPlanSection => File?.Status is CreditFileStatus.Approved or CreditFileStatus.Disbursing or CreditFileStatus.Disbursed;
    /// <summary>
    /// Not reactive to IsEditingPlan, so BeginPlan raises it by hand and the reload after a saved
    /// plan raises it again.
    /// </summary>
    public bool CanEditPlan => HasPlanSection && File?.Status != CreditFileStatus.Disbursed && !IsEditingPlan;
    public bool HasTranches => Tranches.Count > 0;
    public string PlanSummaryText => Plan is { } p
        ? string.Format(LanguageLocalizer.Instance["CreditPlanSummaryFormat"], Money.Format(p.PlannedTotal), Money.Format(p.ApprovedAmount), Money.Format(p.RemainingToDisburse))
        : string.Empty;

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }
    public ReactiveCommand<Unit, Unit> EditCommand { get; }
    public ReactiveCommand<Unit, Unit> RedepositCommand { get; }
    public ReactiveCommand<Unit, Unit> BeginPlanCommand { get; }
    public ReactiveCommand<Unit, Unit> AddPlanRowCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelPlanCommand { get; }
    public ReactiveCommand<Unit, Unit> SavePlanCommand { get; }
    public ReactiveCommand<TrancheRow, Unit> BeginDisburseCommand { get; }
    public ReactiveCommand<TrancheRow, Unit> ConfirmDisburseCommand { get; }
    public ReactiveCommand<TrancheRow, Unit> DismissDisburseCommand { get; }
    public ReactiveCommand<TrancheRow, Unit> CancelDisbursementCommand { get; }
    public ReactiveCommand<CreditDocumentRow, Unit> ProvideCommand { get; }
    public ReactiveCommand<CreditDocumentRow, Unit> BeginWaiveCommand { get; }
    public ReactiveCommand<CreditDocumentRow, Unit> ConfirmWaiveCommand { get; }
    public ReactiveCommand<CreditDocumentRow, Unit> OpenScanCommand { get; }
    public ReactiveCommand<Unit, Unit> AddDocumentCommand { get; }
    public ReactiveCommand<Unit, Unit> ReminderLetterCommand { get; }

    protected override async Task OnLoadAsync()
    {
        // File must be set first, because HasPlanSection reads its status to decide whether to
        // fetch the plan and the milestones.
        File = await _files.GetFileAsync(_context.FileId);
        Documents = File.Documents.Select(d => new CreditDocumentRow(d)).ToList();
        Plan = HasPlanSection ? await _disbursements.GetPlanAsync(File.Id) : null;
        // Tranches are shown in their Order. Without a plan the list is empty, and HasTranches is
        // false.
        Tranches = Plan?.Tranches.OrderBy(t => t.Order).Select(t => new TrancheRow(t)).ToList() ?? [];
        if (HasPlanSection)
            Milestones = await _construction.GetMilestonesAsync(
                new CytaVex.Carriers.CarrierRef("promotion", (await _apartments.GetAppartmentByIdAsync(File.ApartmentId)).Floor.Bloc.ProjectId));
        // These properties are computed from File, Plan, Tranches and Documents, so nothing raises
        // them except this list. A new computed property must be added here.
        foreach (var name in new[]
                 {
                     nameof(HasFile), nameof(Title), nameof(SaleText), nameof(StatusLabel), nameof(HasAdvisor),
                     nameof(AdvisorText), nameof(AmountsText), nameof(IsRejected), nameof(RejectionText),
                     nameof(IsReadyToDeposit), nameof(CanEdit), nameof(CanRemind), nameof(CanRedeposit), nameof(HasPlanSection),
                     nameof(CanEditPlan), nameof(HasTranches), nameof(PlanSummaryText), nameof(EntityDisplayName)
                 })
            this.RaisePropertyChanged(name);
    }

    private void BeginPlan()
    {
        // Editing starts from the current tranches. A milestone id that is not in Milestones
        // leaves the row with no milestone.
        PlanRows.Clear();
        foreach (var tranche in Tranches)
            PlanRows.Add(new PlanRowInput { Label = tranche.Dto.Label, AmountText = tranche.Dto.Amount.ToString("0.##"),
                Milestone = Milestones.FirstOrDefault(m => m.Id == tranche.Dto.MilestoneId) });
        // An empty plan still opens with one blank row to type into.
        if (PlanRows.Count == 0) PlanRows.Add(new PlanRowInput());
        IsEditingPlan = true;
        this.RaisePropertyChanged(nameof(CanEditPlan));
    }

    private async Task SavePlanAsync()
    {
        var tranches = new List<SaveTrancheDto>();
        // Rows are checked in order, and the first bad amount (unparsable, zero or negative)
        // aborts the save before any service call. If every row is blank, an empty list is sent.
        foreach (var row in PlanRows.Where(r => !string.IsNullOrWhiteSpace(r.Label) || !string.IsNullOrWhiteSpace(r.AmountText)))
        {
            if (!decimal.TryParse(row.AmountText, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out var amount) || amount <= 0)
            {
                DisplayError(LanguageLocalizer.Instance["CreditPlanRowAmountInvalid"]);
                return;
            }
            tranches.Add(new SaveTrancheDto { Label = row.Label.Trim(), Amount = amount, MilestoneId = row.Milestone?.Id });
        }

        // Edit mode ends and the rows are cleared only after the service accepts the plan. On
        // failure the rows stay for correction.
        await RunAsync(async () =>
        {
            await _disbursements.SavePlanAsync(_context.FileId, tranches);
            IsEditingPlan = false;
            PlanRows.Clear();
        });
    }

    /// <summary>
    /// ScheduleTargets is shared by all tranche rows and refetched each time, keeping only unpaid
    /// targets. Opening another tranche replaces the list and loses any selections already made.
    /// </summary>
    private async Task BeginDisburseAsync(TrancheRow? row)
    {
        if (row is null) return;
        try
        {
            ScheduleTargets = (await _disbursements.GetScheduleTargetsAsync(_context.FileId))
                .Where(t => !t.IsPaid).Select(t => new ScheduleTargetRow(t)).ToList();
            // The received amount is prefilled with the planned amount, in the same "0.##"
            // current-culture form that ConfirmDisburseAsync parses.
            row.ReceivedText = row.Dto.Amount.ToString("0.##");
            row.IsDisbursing = true;
        }
        catch (Exception ex)
        {
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    private async Task ConfirmDisburseAsync(TrancheRow? row)
    {
        if (row is null) return;
        // A received amount that is blank, unparsable, zero or negative is refused before any
        // call. For example, "0" shows the hint.
        if (!decimal.TryParse(row.ReceivedText, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out var received) || received <= 0)
        {
            DisplayError(LanguageLocalizer.Instance["TrancheReceivedHint"]);
            return;
        }

        // Selecting no target sends an empty list, and the call still goes ahead.
        var targets = ScheduleTargets.Where(t => t.IsSelected).Select(t => t.Dto.Id).ToList();
        await RunAsync(() => _disbursements.DisburseAsync(row.Dto.Id, DateTime.Today, received, targets));
    }

    private async Task WaiveAsync(CreditDocumentRow? row)
    {
        if (row is null) return;
        if (string.IsNullOrWhiteSpace(row.ReasonInput))
        {
            DisplayError(LanguageLocalizer.Instance["CreditDocWaiveReasonRequired"]);
            return;
        }
        // The reason is trimmed before sending. A reason of only spaces has already been refused
        // above.
        await RunAsync(() => _files.MarkDocumentNotApplicableAsync(row.Dto.Id, row.ReasonInput.Trim()));
    }

    private async Task AddDocumentAsync()
    {
        // A blank name is ignored without any message. The input is cleared only once the add
        // succeeds.
        if (string.IsNullOrWhiteSpace(NewDocumentName)) return;
        await RunAsync(async () =>
        {
            await _files.AddDocumentAsync(_context.FileId, NewDocumentName.Trim());
            NewDocumentName = string.Empty;
        });
    }

    private async Task OpenEditorAsync(CreditFileEditorContext context)
    {
        if (File is null) return;
        var editor = (AddEditCreditFileViewModel)CytaVex.Apps.MVVM.Services.Application.ApplicationServiceProvider.CreateInstance(
            typeof(AddEditCreditFileViewModel), context)!;
        // After the open call returns, the detail reloads so that any save made in the editor
        // shows up.
        await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditCreditFileViewModel>(editor);
        await InitializeAsync();
    }

    /// <summary>Runs one service call; a failure shows its message, a success reloads the file.</summary>
    private async Task RunAsync(Func<Task> action)
    {
        // InitializeAsync sits inside the try, so a failed reload is logged with the file id and
        // shown like a failed service call.
        try
        {
            await action();
            await InitializeAsync();
        }
        catch (Exception ex)
        {
            CytaVex.Apps.MVVM.Services.Logging.AppLog.Error(ex, "Dossier de crédit {FileId}", _context.FileId);
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
        }
    }
}
