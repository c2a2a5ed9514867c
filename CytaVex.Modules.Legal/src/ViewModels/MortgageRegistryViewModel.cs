using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Files;
using CytaVex.Legal;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Legal.ViewModels;

/// <summary>
/// The mortgage registry: declare and release mortgages registered
/// against projects.
/// </summary>
public partial class MortgageRegistryViewModel : PagedListViewModelBase
{
    private readonly IMortgageService _mortgages;
    private readonly IProjectAppService _projects;
    private readonly IFilesService _files;
    private System.Guid? _releaseAttachmentId;
    private System.Guid? _deedAttachmentId;
    private List<MortgageRow> _all = new();

    public MortgageRegistryViewModel(
        IMortgageService mortgages,
        IProjectAppService projects,
        IFilesService files)
    {
        _mortgages = mortgages;
        _projects = projects;
        _files = files;

        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<MortgageRegistryViewModel>());
        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        BeginReleaseCommand = ReactiveCommand.Create<MortgageRow>(row =>
        {
            // Only active mortgages can enter the release flow. A null or already released row is
            // ignored.
            if (row == null || !row.IsActive) return;
            // A scan attached for an earlier row must not carry over to this one.
            _releaseAttachmentId = null;
            ReleaseFileName = string.Empty;
            // Only one row is in its release flow at a time.
            foreach (var r in Rows) r.IsReleasing = false;
            row.IsReleasing = true;
        });
        AttachReleaseCommand = ReactiveCommand.CreateFromTask(AttachReleaseAsync);
        ConfirmReleaseCommand = ReactiveCommand.CreateFromTask<MortgageRow>(ReleaseAsync);
        AttachDeedCommand = ReactiveCommand.CreateFromTask(AttachDeedAsync);

        // CanSave is computed and has no change notification of its own. It is re-raised whenever
        // one of the three inputs it depends on changes.
        this.WhenAnyValue(x => x.SelectedProject, x => x.Beneficiary, x => x.AmountText)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(CanSave)));

        // Skip(1) drops the value WhenAnyValue emits on subscribe, so no unit lookup runs for the
        // initial null project when the view model is built.
        this.WhenAnyValue(x => x.SelectedProject)
            .Skip(1)
            .Subscribe(project => _ = LoadUnitsAsync(project?.Id));

        // This has no Skip. The initial null unit runs LoadCreditFilesAsync(null), which only sets
        // an empty list. Clearing the unit elsewhere re-runs it the same way.
        this.WhenAnyValue(x => x.SelectedUnit)
            .Subscribe(unit => _ = LoadCreditFilesAsync(unit?.Id));

        BeginLoading();
    }

    /// <summary>
    /// `true` when the selected unit has bank-credit files to choose from.
    /// </summary>
    public bool HasCreditFiles => CreditFiles.Count > 0;

    /// <summary>
    /// Loads the given project's building units.
    /// </summary>
    private async Task LoadUnitsAsync(System.Guid? projectId)
    {
        try
        {
            Units = projectId.HasValue
                ? await _mortgages.GetUnitsAsync(projectId.Value)
                : new List<MortgageUnitDto>();
        }
        catch
        {
            // no units
            Units = new List<MortgageUnitDto>();
        }

        // Clearing the unit here fires the SelectedUnit subscription, so the credit files and the
        // selected file are reloaded for the cleared unit too.
        if (SelectedUnit != null && Units.All(unit => unit.Id != SelectedUnit.Id))
        {
            SelectedUnit = null;
        }

        this.RaisePropertyChanged(nameof(HasUnits));
    }

    /// <summary>
    /// Loads the bank-credit files for the selected building unit, dropping
    /// the selected file when it is no longer among them.
    /// </summary>
    private async Task LoadCreditFilesAsync(System.Guid? apartmentId)
    {
        try
        {
            CreditFiles = apartmentId.HasValue
                ? await _mortgages.GetBuyerCreditFilesAsync(apartmentId.Value)
                : new List<MortgageCreditOptionDto>();
        }
        catch
        {
            CreditFiles = new List<MortgageCreditOptionDto>();
        }

        // Keeps a file picked under the previous unit only if the new unit offers the same id.
        if (SelectedCreditFile != null && CreditFiles.All(file => file.Id != SelectedCreditFile.Id))
        {
            SelectedCreditFile = null;
        }

        this.RaisePropertyChanged(nameof(HasCreditFiles));
    }

    /// <summary>
    /// Opens the native file picker and uploads the chosen deed scan, keeping
    /// the resulting attachment's id and name for the declaration.
    /// </summary>
    private async Task AttachDeedAsync()
    {
        var attachment = await PickAndUploadAsync();
        // On cancel, the previously attached deed stays in place.
        if (attachment == null) return;
        _deedAttachmentId = attachment.Value.AttachmentId;
        DeedFileName = attachment.Value.FileName;
    }

    /// <summary>
    /// `true` when at least one mortgage has been declared, used to hide
    /// the empty-state hint.
    /// </summary>
    public bool HasRows => _all.Count > 0;

    /// <summary>
    /// Slices the locally held mortgages to the current page - no server
    /// round trip.
    /// </summary>
    protected override Task LoadPageAsync()
    {
        Slice();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Slices <see cref="_all"/> down to the current page and refreshes the
    /// paging footer's totals and navigation flags.
    /// </summary>
    private void Slice()
    {
        // A page past the end is reset to the first page. For example, with PageSize 10, 20 rows
        // and page 3, the skip is 20, which is at least 20, so page 1 is shown.
        if (CurrentPage > 1 && PageSkipCount >= _all.Count)
        {
            CurrentPage = 1;
        }

        Rows = _all.Skip(PageSkipCount).Take(PageSize).ToList();
        // Passes both the full count and the count on this page so the footer can show totals and
        // enable or disable navigation.
        UpdatePagingTotals(_all.Count, Rows.Count);
        this.RaisePropertyChanged(nameof(HasRows));
    }

    /// <summary>
    /// Projects available to register a mortgage against.
    /// </summary>
    [Reactive]
    public List<GetProjectDto> Projects { get; set; } = new();

    /// <summary>
    /// Project the new mortgage is registered against.
    /// </summary>
    [Reactive]
    public GetProjectDto? SelectedProject { get; set; }

    /// <summary>
    /// The selected project's building units, reloaded whenever the project
    /// changes.
    /// </summary>
    [Reactive]
    public List<MortgageUnitDto> Units { get; set; } = new();

    /// <summary>
    /// The unit this mortgage part is scoped to, or <c>null</c> for
    /// project-wide coverage.
    /// </summary>
    [Reactive]
    public MortgageUnitDto? SelectedUnit { get; set; }

    /// <summary>
    /// `true` when the selected project has units to scope a mortgage to.
    /// </summary>
    public bool HasUnits => Units.Count > 0;

    /// <summary>
    /// A declaration needs its project, its beneficiary and a positive amount.
    /// </summary>
    public override bool CanSave => base.CanSave && SelectedProject != null
                                    && !string.IsNullOrWhiteSpace(Beneficiary) && ParseAmount(AmountText) != null;

    /// <summary>
    /// The selected building unit's bank-credit files, which a mortgage part
    /// can be tied to.
    /// </summary>
    [Reactive]
    public List<MortgageCreditOptionDto> CreditFiles { get; set; } = new();

    /// <summary>
    /// The bank-credit file this mortgage part guarantees, or <c>null</c>
    /// when the part is not tied to a specific file.
    /// </summary>
    [Reactive]
    public MortgageCreditOptionDto? SelectedCreditFile { get; set; }

    /// <summary>
    /// Name of the uploaded deed scan, empty until one is attached. Optional.
    /// </summary>
    [Reactive]
    public string DeedFileName { get; set; } = string.Empty;

    /// <summary>
    /// The mortgages shown in the list, sliced to the current page.
    /// </summary>
    [Reactive]
    public List<MortgageRow> Rows { get; set; } = new();

    /// <summary>
    /// The guaranteed party - a bank's name, or another business.
    /// </summary>
    [Reactive]
    public string Beneficiary { get; set; } = string.Empty;

    /// <summary>
    /// Priority rank, a whole number. Defaults to 1.
    /// </summary>
    [Reactive]
    public string RankText { get; set; } = "1";

    /// <summary>
    /// Maximum guaranteed amount.
    /// </summary>
    [Reactive]
    public string AmountText { get; set; } = string.Empty;

    /// <summary>
    /// Date the mortgage is declared at.
    /// </summary>
    [Reactive]
    public System.DateTime? InscribedAt { get; set; } = System.DateTime.Today;

    /// <summary>
    /// Registry reference of the mortgage.
    /// </summary>
    [Reactive]
    public string RegistryReference { get; set; } = string.Empty;

    /// <summary>
    /// Name of the release acknowledgement's deed scan, empty until attached.
    /// </summary>
    [Reactive]
    public string ReleaseFileName { get; set; } = string.Empty;

    /// <summary>
    /// Why a mortgage is released; the release falls back to repayment when
    /// none is chosen.
    /// </summary>
    [Reactive]
    public ReleaseReasonOption? SelectedReleaseReason { get; set; }

    /// <summary>
    /// The option labels are read from the localizer once, when the view model is built.
    /// </summary>
    public List<ReleaseReasonOption> ReleaseReasons { get; } = new()
    {
        new ReleaseReasonOption(MortgageReleaseReason.Repayment, LanguageLocalizer.Instance["MortgageReasonRepayment"]),
        new ReleaseReasonOption(MortgageReleaseReason.Sale, LanguageLocalizer.Instance["MortgageReasonSale"])
    };

    /// <summary>
    /// A message surfaced by the most recent action, empty until one occurs.
    /// </summary>
    [Reactive]
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// `true` when <see cref="Message"/> is non-empty, used to hide the label.
    /// </summary>
    public bool HasMessage => !string.IsNullOrEmpty(Message);

    /// <summary>
    /// Closes the sliding panel.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    /// <summary>
    /// Declares the mortgage from the form.
    /// </summary>
    public ReactiveCommand<Unit, Unit> SaveCommand { get; }

    /// <summary>
    /// Puts the given active row into its release flow, clearing any
    /// previously attached acknowledgement scan.
    /// </summary>
    public ReactiveCommand<MortgageRow, Unit> BeginReleaseCommand { get; }

    /// <summary>
    /// Opens a native file picker and uploads the chosen release acknowledgement scan.
    /// </summary>
    public ReactiveCommand<Unit, Unit> AttachReleaseCommand { get; }

    /// <summary>
    /// Opens a native file picker and uploads the chosen deed scan.
    /// </summary>
    public ReactiveCommand<Unit, Unit> AttachDeedCommand { get; }

    /// <summary>
    /// Releases the given row's mortgage.
    /// </summary>
    public ReactiveCommand<MortgageRow, Unit> ConfirmReleaseCommand { get; }

    /// <inheritdoc />
    protected override async Task OnLoadAsync()
    {
        // Projects load before the mortgages, and Loaded is called only after both have finished.
        Projects = (await _projects.GetAllProjectsWithNoIncludeAsync())
            .OrderBy(project => project.Name)
            .ToList();

        await ReloadAsync();

        Loaded();
    }

    /// <summary>
    /// Reloads every mortgage, whatever project it is registered against.
    /// </summary>
    private async Task ReloadAsync()
    {
        var mortgages = await _mortgages.GetMortgagesAsync();
        _all = mortgages.Select(dto => new MortgageRow(dto)).ToList();
        // Every reload returns to page 1, so the list always starts from the top after a save or a
        // release.
        CurrentPage = 1;
        Slice();
    }

    /// <summary>
    /// Declares the mortgage from the form.
    /// </summary>
    private async Task SaveAsync()
    {
        if (!CanSave)
        {
            return;
        }

        try
        {
            // SelectedProject is non-null here because CanSave gated the call.
            await _mortgages.SaveMortgageAsync(new SaveMortgageDto
            {
                ProjectId = SelectedProject!.Id,
                ApartmentId = SelectedUnit?.Id,
                CreditFileId = SelectedCreditFile?.Id,
                AttachmentId = _deedAttachmentId,
                BeneficiaryName = Beneficiary.Trim(),
                Rank = int.TryParse(RankText.Trim(), out var rank) ? rank : 1,
                GuaranteedAmount = ParseAmount(AmountText) ?? 0,
                InscribedAt = InscribedAt ?? System.DateTime.Today,
                RegistryReference = RegistryReference
            });

            Beneficiary = string.Empty;
            AmountText = string.Empty;
            RegistryReference = string.Empty;
            // SelectedProject is kept, so several mortgages can be declared against the same
            // project in a row. Clearing the unit also empties the credit files through the
            // SelectedUnit subscription.
            SelectedUnit = null;
            SelectedCreditFile = null;
            // The deed id is cleared with its name, so the next declaration does not reuse this
            // scan.
            _deedAttachmentId = null;
            DeedFileName = string.Empty;
            await ReloadAsync();
            Report(LanguageLocalizer.Instance["MortgageSaved"]);
        }
        catch (System.Exception ex)
        {
            // The exception message is used as a localization key.
            Report(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    /// <summary>
    /// Opens the native file picker and uploads the chosen release
    /// acknowledgement scan, keeping the resulting attachment's id and name
    /// for the release flow.
    /// </summary>
    private async Task AttachReleaseAsync()
    {
        var attachment = await PickAndUploadAsync();
        // On cancel, the previously attached acknowledgement stays in place.
        if (attachment == null) return;
        _releaseAttachmentId = attachment.Value.AttachmentId;
        ReleaseFileName = attachment.Value.FileName;
    }

    /// <summary>
    /// Opens the native file picker and uploads the chosen file, or returns
    /// <c>null</c> when the user cancels the dialog.
    /// </summary>
    private async Task<(System.Guid AttachmentId, string FileName)?> PickAndUploadAsync()
    {
        // Only a classic desktop lifetime with a main window can host the picker. Otherwise the
        // method returns null, the same result as a cancelled dialog.
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime
            {
                MainWindow: { } mainWindow
            } || TopLevel.GetTopLevel(mainWindow) is not { } topLevel)
        {
            return null;
        }

        var picked = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            AllowMultiple = false,
            FileTypeFilter = new[]
            {
                new FilePickerFileType("Documents (*.pdf, *.jpg, *.png)")
                {
                    Patterns = new[] { "*.pdf", "*.jpg", "*.jpeg", "*.png" }
                }
            }
        });

        // An empty selection means the dialog was cancelled.
        if (picked.FirstOrDefault() is not { } file)
        {
            return null;
        }

        // The storage path is a URI; its local path has escaped characters decoded (%20 becomes
        // a space) and no slash before a Windows drive letter.
        try
        {
            var path = file.Path.LocalPath;
            await using var stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            // The upload takes a byte array, so the whole file is buffered in memory first.
            await using var memory = new System.IO.MemoryStream();
            await stream.CopyToAsync(memory);

            var fileName = System.Uri.UnescapeDataString(file.Name);
            var uploaded = await _files.UploadFile(fileName, memory.ToArray());
            // A null upload result, or a failure, is returned as null, so callers treat it like a
            // cancel and keep their previous attachment.
            return uploaded == null ? null : (uploaded.Id, fileName);
        }
        catch (System.Exception ex)
        {
            // The exception message is used as a localization key.
            Report(LanguageLocalizer.Instance[ex.Message]);
            return null;
        }
    }

    /// <summary>
    /// Marks the given mortgage as released today, together with the attached
    /// acknowledgement scan and the chosen reason.
    /// </summary>
    private async Task ReleaseAsync(MortgageRow row)
    {
        if (row == null)
        {
            return;
        }

        try
        {
            // The release date is always today.
            await _mortgages.ReleaseAsync(
                row.Dto.Id,
                System.DateTime.Today,
                _releaseAttachmentId ?? System.Guid.Empty,
                SelectedReleaseReason?.Value ?? MortgageReleaseReason.Repayment);

            // The reload rebuilds the rows, so the released row leaves its release flow.
            await ReloadAsync();
            Report(LanguageLocalizer.Instance["MortgageReleased"]);
        }
        catch (System.Exception ex)
        {
            Report(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    /// <summary>
    /// Records the given message as the latest feedback.
    /// </summary>
    private void Report(string message)
    {
        // HasMessage is computed, so it is raised by hand after Message changes.
        Message = message;
        this.RaisePropertyChanged(nameof(HasMessage));
    }

    /// <summary>
    /// Parses an amount the user typed (allowing a space or comma group
    /// separator), or returns <c>null</c> when it is not a valid positive
    /// number.
    /// </summary>
    private static decimal? ParseAmount(string text)
    {
        // Spaces are removed and commas become decimal points before parsing with the invariant
        // culture. For example, "1 234,5" becomes "1234.5", which parses to 1234.5. Zero and
        // negative values return null.
        var normalized = text.Replace(" ", string.Empty).Trim().Replace(",", ".");
        return decimal.TryParse(normalized,
            System.Globalization.NumberStyles.Number,
            System.Globalization.CultureInfo.InvariantCulture,
            out var value) && value > 0
            ? value
            : null;
    }
}
