/*
 * Drives the detail sheet of one reserve and, through ReserveRow, each line of the reserve list.
 * The constructor keeps the services and the reserve id, builds the commands and starts loading.
 * Loading and every reload go through Apply, which fills Reserve, the cost field and both
 * collections, then raises change notifications for the computed properties that read them. Saving
 * a cost, attaching the before photo and printing each call a service and then reload the detail,
 * so the sheet shows the stored values. Their errors are logged and shown, with the exception
 * message used as a localization key.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Modularity;
using CytaVex.Files;
using CytaVex.Files.Dtos;
using CytaVex.Formatting;
using CytaVex.Sav;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using FilesService = CytaVex.Files.IFilesService;

namespace CytaVex.Modules.Sav.ViewModels;

/// <summary>
/// Fiche d'une <i>réserve</i> : photo « avant », coût réel, chiffrage,
/// pilotage de la résolution et documents
/// sortants (ordre de service, lettre de refus).
/// </summary>
public partial class ReserveDetailViewModel : LazyLoadedViewModelBase, IEntityPage
{
    private readonly IReserveAppService _reserves;
    private readonly FilesService _files;
    private readonly IInterventionOrderService _orders;
    private readonly IReserveRejectionLetterService _letters;
    /// <summary>
    /// Fixed at construction from the context; every load, save, attach and print call uses this
    /// id.
    /// </summary>
    private readonly Guid _id;

    /// <summary>
    /// Only this setter and ActualCostText notify on their own; the getters below read Reserve, so
    /// Apply has to raise their names itself.
    /// </summary>
    [Reactive] public ReserveDto? Reserve { get; private set; }

    public EntityRef EntityRef => new("reserve", Reserve?.Id ?? Guid.Empty);

    public string EntityDisplayName => Reserve?.Number ?? string.Empty;

    public bool HasReserve => Reserve is not null;

    /// <summary>
    /// Joins number and property label, e.g. "R-12" and "Lot 3" give "R-12 — Lot 3"; empty until
    /// loaded.
    /// </summary>
    public string Title => Reserve is { } r ? r.Number + " — " + r.PropertyLabel : string.Empty;

    /// <summary>
    /// The localization key is the prefix plus the enum member name, e.g. Resolved looks up
    /// "ReserveStatus_Resolved"; SeverityLabel builds its key the same way.
    /// </summary>
    public string StatusLabel => Reserve is { } r
        ? LanguageLocalizer.Instance["ReserveStatus_" + r.Status] : string.Empty;

    public string SeverityLabel => Reserve is { } r
        ? LanguageLocalizer.Instance["ReserveSeverity_" + r.Severity] : string.Empty;

    public string Description => Reserve?.Description ?? string.Empty;

    public string Location => Reserve?.Location ?? "—";

    /// <summary>
    /// Shows "—" for null, empty or whitespace names; the null-forgiving operator holds because the
    /// check has already ruled out null.
    /// </summary>
    public string ClientName => string.IsNullOrWhiteSpace(Reserve?.ClientName) ? "—" : Reserve.ClientName!;

    public bool IsOutOfWarranty => Reserve?.IsOutOfWarranty ?? false;

    /// <summary>
    /// Formats the localized "ReserveReported" text with the short creation date, then adds " · "
    /// and the age in days, with the singular or plural key picked from AgeDays.
    /// </summary>
    public string ReportedText => Reserve is not null
        ? string.Format(LanguageLocalizer.Instance["ReserveReported"], FrenchTypography.ShortDate(Reserve.CreationTime)) + " · "
          + Plural.Sentence(Reserve.AgeDays, "ReserveAgeOne", "ReserveAgeMany")
        : string.Empty;

    public bool HasAssignee => Reserve?.HasAssignee ?? false;

    /// <summary>Affecté à : le prestataire, l'équipe sinon.</summary>
    public string AssigneeText => Reserve?.AssignedSupplierName ?? Reserve?.AssignedTeam ?? "—";

    public string PlannedText => FrenchTypography.ShortDate(Reserve?.PlannedDate, "—");

    /// <summary>Historique des replanifications, rempli par <see cref="Apply"/>.</summary>
    public ObservableCollection<string> Replans { get; } = [];

    public bool HasReplans => Replans.Count > 0;

    /// <summary>
    /// Before the load the count is taken as 0.
    /// </summary>
    public string ReplanCountText => Plural.Sentence(Reserve?.ReplanCount ?? 0, "ReserveReplanOne", "ReserveReplanMany");

    public string ProvisionalText => Reserve?.ProvisionalCost is { } p ? Money.Exact(p) : "—";

    /// <summary>
    /// Needs HasOrder as well as a loaded reserve; a missing order number is shown as "BC" and a
    /// missing order cost as "—".
    /// </summary>
    public string OrderText => Reserve is { } r && HasOrder
        ? (r.OrderNumber ?? "BC") + " · " + (r.OrderCost is { } c ? Money.Exact(c) : "—")
        : "—";

    public string EffectiveCostText => Reserve?.EffectiveActualCost is { } p ? Money.Exact(p) : "—";

    /// <summary>
    /// Any loaded reserve except a rejected one can have its actual cost edited.
    /// </summary>
    public bool CanEditCost => Reserve is not null && Reserve.Status != ReserveStatus.Rejected;

    /// <summary>
    /// Raw text of the cost field: Apply seeds it from ActualCost in the current culture, and
    /// SaveCostAsync parses it back.
    /// </summary>
    [Reactive] public string ActualCostText { get; set; } = string.Empty;

    public bool CanAttachBeforePhoto => Reserve?.IsOpen ?? false;

    public bool IsResolved => Reserve?.Status == ReserveStatus.Resolved;

    public bool IsRejected => Reserve?.Status == ReserveStatus.Rejected;

    public string ResolvedText => FrenchTypography.ShortDate(Reserve?.ResolvedDate, "—");

    public string ResolutionNote => Reserve?.ResolutionNote ?? string.Empty;

    public string RejectionReason => Reserve?.RejectionReason ?? string.Empty;

    /// <summary>Documents rattachés à la réserve — lettre de refus, ordre de service.</summary>
    public ObservableCollection<ReserveLetterRow> Letters { get; } = [];

    public bool HasLetters => Letters.Count > 0;

    /// <summary>
    /// The intervention order can be printed only while the reserve is Working and someone is
    /// assigned to it.
    /// </summary>
    public bool CanPrintOrder => Reserve is { Status: ReserveStatus.Working } && HasAssignee;

    public bool CanPrintLetter => IsRejected;

    public ReactiveCommand<Unit, Unit> SaveCostCommand { get; }
    public ReactiveCommand<Unit, Unit> AttachBeforePhotoCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenBeforePhotoCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenAfterPhotoCommand { get; }
    public ReactiveCommand<ReserveLetterRow, Unit> OpenLetterCommand { get; }
    public ReactiveCommand<Unit, Unit> PrintOrderCommand { get; }
    public ReactiveCommand<Unit, Unit> PrintLetterCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    public ReserveDetailViewModel(IReserveAppService reserves, FilesService files,
        IInterventionOrderService orders, IReserveRejectionLetterService letters,
        ReserveDetailContext context)
    {
        _reserves = reserves;
        _files = files;
        _orders = orders;
        _letters = letters;
        _id = context.ReserveId;

        SaveCostCommand = ReactiveCommand.CreateFromTask(SaveCostAsync);
        AttachBeforePhotoCommand = ReactiveCommand.CreateFromTask(AttachBeforePhotoAsync);
        // Both photo commands read Reserve when they run, not when they are built, so they open
        // the photo currently loaded; a null id does nothing.
        OpenBeforePhotoCommand = ReactiveCommand.CreateFromTask(() => OpenFileAsync(Reserve?.BeforePhotoId));
        OpenAfterPhotoCommand = ReactiveCommand.CreateFromTask(() => OpenFileAsync(Reserve?.ResolutionPhotoId));
        OpenLetterCommand =
            ReactiveCommand.CreateFromTask<ReserveLetterRow>((row) => OpenFileAsync(row.Dto.Id));
        // Both print commands pass the reserve id to their document service and then reload
        // through PrintAsync.
        PrintOrderCommand = ReactiveCommand.CreateFromTask(() => PrintAsync(() => _orders.OpenAsync(_id)));
        PrintLetterCommand = ReactiveCommand.CreateFromTask(() => PrintAsync(() => _letters.OpenAsync(_id)));
        CloseCommand = ReactiveCommand.Create(() =>
            SlidingContentService.Instance.CloseSlidingContent<ReserveDetailViewModel>(null));

        // Comes last, so the fields and commands are all set before loading begins.
        BeginLoading();
    }

    protected override async Task OnLoadAsync()
    {
        Apply(await _reserves.GetDetailAsync(_id));
    }

    private void Apply(ReserveDetailDto detail)
    {
        Reserve = detail.Reserve;
        // Each Apply overwrites the field, which drops any unsaved typing; formatting in the
        // current culture lets SaveCostAsync's first parse accept it.
        ActualCostText = detail.Reserve.ActualCost?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
        // Clearing before refilling keeps reloads from duplicating entries in either collection.
        Replans.Clear();
        foreach (var entry in detail.Replans)
            Replans.Add(entry.Text);
        Letters.Clear();
        foreach (var letter in detail.Letters)
            Letters.Add(new ReserveLetterRow { Dto = letter });
        // Every name here is a getter with no notification of its own; a new property that reads
        // Reserve, Replans or Letters must be added here or the view keeps its old value.
        foreach (var property in new[]
        {
            nameof(HasReserve), nameof(Title), nameof(StatusLabel), nameof(SeverityLabel),
            nameof(Description), nameof(Location), nameof(ClientName), nameof(IsOutOfWarranty),
            nameof(ReportedText), nameof(HasAssignee), nameof(AssigneeText),
            nameof(PlannedText), nameof(HasReplans), nameof(ReplanCountText),
            nameof(ProvisionalText), nameof(HasOrder), nameof(OrderText),
            nameof(EffectiveCostText), nameof(CanEditCost), nameof(HasBeforePhoto),
            nameof(HasAfterPhoto), nameof(CanAttachBeforePhoto), nameof(IsResolved),
            nameof(IsRejected), nameof(ResolvedText), nameof(ResolutionNote),
            nameof(RejectionReason), nameof(HasLetters), nameof(CanPrintOrder),
            nameof(CanPrintLetter),
        })
            this.RaisePropertyChanged(property);
    }

    /// <summary>
    /// Called after each successful change so the sheet shows the values the service stored.
    /// </summary>
    private async Task ReloadAsync()
    {
        Apply(await _reserves.GetDetailAsync(_id));
    }

    private async Task SaveCostAsync()
    {
        // An empty or whitespace field stays null, so saving it sends a null cost.
        decimal? cost = null;
        if (!string.IsNullOrWhiteSpace(ActualCostText))
        {
            // Spaces are stripped first, so "1 250,5" becomes "1250,5". When the current culture
            // does not accept a value such as "1250.5", the invariant culture parses it as 1250.5.
            if (!decimal.TryParse(ActualCostText.Replace(" ", ""), NumberStyles.Number, CultureInfo.CurrentCulture, out var value)
                && !decimal.TryParse(ActualCostText.Replace(" ", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out value))
            {
                // Input that is not a number shows an error and returns before any service call.
                DisplayError(LanguageLocalizer.Instance["ReserveCostNotANumber"]);
                return;
            }
            cost = value;
        }
        try
        {
            await _reserves.SetActualCostAsync(_id, cost);
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Coût réel de la réserve {ReserveId}", _id);
            // The exception message is looked up as a localization key before it is shown.
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    private async Task AttachBeforePhotoAsync()
    {
        // Repeats the CanAttachBeforePhoto rule, open reserves only, because the command itself is
        // built without a can-execute condition.
        if (!CanAttachBeforePhoto) return;
        try
        {
            var picked = await ImagePicker.PickAsync();
            // A cancelled picker, or a reserve that has not loaded yet, ends the command without
            // an error.
            if (picked is null || Reserve is null) return;
            var uploaded = await _files.UploadFile(picked.Name, picked.Content);
            // A null upload result also ends quietly, before anything is attached.
            if (uploaded is null) return;
            await _reserves.AttachBeforePhotoAsync(_id, uploaded.Id);
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Photo avant de la réserve {ReserveId}", _id);
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    private async Task OpenFileAsync(Guid? fileId)
    {
        // A null id makes the call a no-op, e.g. a reserve that has no resolution photo.
        if (fileId is not { } id) return;
        try
        {
            await _files.OpenFileById(id);
        }
        catch (Exception ex)
        {
            // Unlike the other handlers, this one shows the message as it stands, with no
            // localization lookup and no log entry.
            DisplayError(ex.Message);
        }
    }

    /// <summary>
    /// Imprime un document rattaché à la réserve, puis recharge la fiche.
    /// </summary>
    private async Task PrintAsync(Func<Task> print)
    {
        try
        {
            // The reload runs only when the print call returns without throwing.
            await print();
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Impression depuis la fiche réserve {ReserveId}", _id);
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
        }
    }
}

/// <summary>Ligne d'une réserve dans la liste.</summary>
public sealed class ReserveRow : ReactiveObject
{
    public ReserveRow(ReserveDto dto)
    {
        // Seeds the inline close form with an empty note, today's date as the resolution date and
        // no photo name.
        Dto = dto;
        NoteInput = string.Empty;
        ResolvedInput = DateTime.Today;
        PhotoName = string.Empty;
    }

    public ReserveDto Dto { get; }

    public string Number => Dto.Number;

    public string PropertyLabel => Dto.PropertyLabel;

    public string Description => Dto.Description;

    public bool HasLocation => !string.IsNullOrWhiteSpace(Dto.Location);

    public string Location => Dto.Location ?? string.Empty;

    public string ClientName => Dto.ClientName;

    public bool HasClient => !string.IsNullOrWhiteSpace(Dto.ClientName);

    public string SeverityLabel => LanguageLocalizer.Instance["ReserveSeverity_" + Dto.Severity];

    /// <summary>Pastille de gravité.</summary>
    public string SeverityBrushKey => Dto.Severity switch
    {
        ReserveSeverity.Blocking => "RedBrush",
        ReserveSeverity.Minor => "GoldBrush",
        _ => "GrayBrush",
    };

    /// <summary>
    /// ChipPalette derives the chip's soft background and strong foreground keys from the same base
    /// brush key.
    /// </summary>
    public string SeverityBgKey => ChipPalette.Soft(SeverityBrushKey);

    public string SeverityFgKey => ChipPalette.Strong(SeverityBrushKey);

    public string StatusLabel => LanguageLocalizer.Instance["ReserveStatus_" + Dto.Status];

    /// <summary>
    /// Resolved maps to green, Rejected to gray and Working to blue; every other status falls back
    /// to gold.
    /// </summary>
    public string StatusBrushKey => Dto.Status switch
    {
        ReserveStatus.Resolved => "GreenBrush",
        ReserveStatus.Rejected => "GrayBrush",
        ReserveStatus.Working => "BlueBrush",
        _ => "GoldBrush",
    };

    public string StatusBgKey => ChipPalette.Soft(StatusBrushKey);

    public string StatusFgKey => ChipPalette.Strong(StatusBrushKey);

    /// <summary>Délai de résolution dépassé.</summary>
    public bool IsOverdue => Dto.IsOverdue;

    public string AgeText => Plural.Sentence(Dto.AgeDays, "ReserveAgeOne", "ReserveAgeMany");

    public bool IsOpen => Dto.IsOpen;

    /// <summary>
    /// Since &amp;&amp; binds tighter than ||, this is true for every Open reserve, and for Working
    /// ones only while nobody is assigned.
    /// </summary>
    public bool CanPlan => Dto.Status == ReserveStatus.Open || Dto.Status == ReserveStatus.Working && !Dto.HasAssignee;

    public bool CanClose => Dto.IsOpen;

    /// <summary>
    /// Rejected reserves are the ones with a letter, matching CanPrintLetter on the detail sheet.
    /// </summary>
    public bool HasLetter => Dto.Status == ReserveStatus.Rejected;

    public bool HasAssignee => Dto.HasAssignee;

    /// <summary>Badge « affecté » : le prestataire d'abord, l'équipe sinon.</summary>
    public string AssigneeText => Dto.AssignedSupplierName ?? Dto.AssignedTeam ?? string.Empty;

    public bool IsReplanFlagged => Dto.IsReplanFlagged;

    /// <summary>Garantie dépassée.</summary>
    public bool IsOutOfWarranty => Dto.IsOutOfWarranty;

    /// <summary>Libellé du compteur de replanifications.</summary>
    public string ReplanText => Plural.Sentence(Dto.ReplanCount, "ReserveReplanOne", "ReserveReplanMany");

    /// <summary>Bouton « bon de commande » — seulement une fois l'affectation faite.</summary>
    public bool HasOrder => Dto.Status == ReserveStatus.Working && Dto.HasAssignee;

    public bool HasResolutionPhoto => Dto.ResolutionPhotoId is not null;

    public string OrderNumber => Dto.OrderNumber;

    /// <summary>
    /// An unplanned reserve gives an empty string here, where the detail sheet shows "—".
    /// </summary>
    public string PlannedText => FrenchTypography.ShortDate(Dto.PlannedDate, "");

    /// <summary>Formulaire de clôture inline.</summary>
    [Reactive] public bool IsClosing { get; set; }

    /// <summary>Formulaire de refus inline (saisie de la raison).</summary>
    [Reactive] public bool IsRejecting { get; set; }

    [Reactive] public string NoteInput { get; set; } = string.Empty;

    /// <summary>
    /// Nullable so the date picker can be cleared; the constructor starts it at today.
    /// </summary>
    [Reactive] public DateTime? ResolvedInput { get; set; }

    /// <summary>
    /// Set from the inline close form; HasPhoto reads it.
    /// </summary>
    [Reactive] public Guid? PhotoId { get; set; }

    [Reactive] public string PhotoName { get; set; } = string.Empty;

    /// <summary>A closing photo has been uploaded for the inline close form.</summary>
    public bool HasPhoto => PhotoId.HasValue;

    /// <summary>Une gravité <b>bloquante</b> se ferme avec une photo du résultat.</summary>
    public bool NeedsPhoto => Dto.Severity == ReserveSeverity.Blocking;

    /// <summary>Seules les réserves <b>ouvertes</b> sont modifiables.</summary>
    public bool CanEdit => Dto.IsOpen;
}
