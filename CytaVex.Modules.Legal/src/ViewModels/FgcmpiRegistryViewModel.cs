/*
 * Loads the project list and the certificates, wraps each certificate DTO in an FgcmpiRow and each
 * override DTO in an FgcmpiOverrideRow, and pages the certificates in memory with Slice.
 * OnLoadAsync fills Projects, then ReloadAsync rebuilds _all, Rows and Overrides, and only then
 * calls Loaded(true). A file chosen in AttachCertificateAsync is uploaded at once, and its id
 * waits in _certAttachmentId until SaveAsync sends it with the certificate form and clears it.
 * Revocation takes two steps: BeginRevokeCommand sets RevokingOverride and opens the form, and
 * ConfirmRevokeCommand sends it. Each async command catches exceptions and passes the exception
 * message to Report as a localization key.
 */
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Files;
using CytaVex.Formatting;
using CytaVex.Helpers;
using CytaVex.Legal;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.IO;

namespace CytaVex.Modules.Legal.ViewModels;

/// <summary>
/// Une ligne du registre des CMPI — agrège attestation, portée et période de validité.
/// </summary>
public sealed class FgcmpiRow(FgcmpiCertificateDto dto)
{
    /// <summary>
    /// The DTO is kept so that OpenAttachmentAsync can read AttachmentId from the row.
    /// </summary>
    public FgcmpiCertificateDto Dto { get; } = dto;
    public string ProjectName { get; } = dto.ProjectName;
    public string Number { get; } = dto.Number;
    /// <summary>
    /// A null scope becomes an empty string for binding, while HasScope tests for whitespace, so a
    /// scope made only of spaces counts as absent.
    /// </summary>
    public string Scope { get; } = dto.Scope ?? string.Empty;
    public bool HasScope { get; } = !string.IsNullOrWhiteSpace(dto.Scope);
    public string PeriodText { get; } = string.Format(LanguageLocalizer.Instance["FgcmpiPeriodFormat"],
        dto.ObtainedAt.ToString("dd/MM/yyyy"), dto.ValidUntil.ToString("dd/MM/yyyy"));
    /// <summary>
    /// IsValidToday and IsExpiringSoon are copied from the DTO, while IsExpired is computed here.
    /// </summary>
    public bool IsValidToday { get; } = dto.IsValidToday;
    public bool IsExpiringSoon { get; } = dto.IsExpiringSoon;
    /// <summary>
    /// Only dates are compared, so a ValidUntil of today at any hour is not expired, and one of
    /// yesterday is.
    /// </summary>
    public bool IsExpired { get; } = dto.ValidUntil.Date < DateTime.Today;
    public bool HasAttachment { get; } = dto.AttachmentId != null;
}

/// <summary>Une outrepasse autorisée, avec son éventuelle révocation.</summary>
public sealed class FgcmpiOverrideRow : ReactiveObject
{
    public FgcmpiOverrideRow(FgcmpiOverrideDto dto)
    {
        Dto = dto;
        // For ProjectName "A" and ApartmentName "B2" this gives "A — B2"; with no apartment name
        // it is just "A".
        ScopeText = !string.IsNullOrEmpty(dto.ApartmentName)
            ? $"{dto.ProjectName} — {dto.ApartmentName}"
            : dto.ProjectName;
        Reason = dto.Reason;
        AuthorizedText = string.Format(LanguageLocalizer.Instance["FgcmpiAuthorizedByFormat"],
            dto.AuthorizedBy, FrenchTypography.ShortDate(dto.AuthorizedAt));
        IsRevoked = dto.IsRevoked;
        // IsAlive is always the complement of IsRevoked.
        IsAlive = !dto.IsRevoked;
        // RevokedAt is read only when IsRevoked is true, so a revoked DTO must carry a RevokedAt
        // or .Value throws.
        RevokedText = dto.IsRevoked
            ? string.Format(LanguageLocalizer.Instance["FgcmpiRevokedByFormat"],
                dto.RevokedBy, FrenchTypography.ShortDate(dto.RevokedAt!.Value), dto.RevokeReason)
            : string.Empty;
    }

    public FgcmpiOverrideDto    Dto          { get; }
    public string               ScopeText    { get; }
    public string               Reason       { get; }
    public string               AuthorizedText { get; }
    public bool                 IsRevoked    { get; }
    public bool                 IsAlive      { get; }
    public string               RevokedText  { get; }
}

/// <summary>Registre des attestations CMPI et des outrepasses.</summary>
public class FgcmpiRegistryViewModel : PagedListViewModelBase
{
    private readonly IFgcmpiService _fgcmpi;
    private readonly IProjectAppService _projects;
    private readonly IFilesService _files;
    /// <summary>
    /// Set by a successful upload; SaveAsync sends it and then resets it to null.
    /// </summary>
    private Guid? _certAttachmentId;
    /// <summary>
    /// Holds the full certificate list; Rows holds only the current page of it.
    /// </summary>
    private List<FgcmpiRow> _all = [];

    public FgcmpiRegistryViewModel(IFgcmpiService fgcmpi, IProjectAppService projects, IFilesService files)
    {
        _fgcmpi = fgcmpi;
        _projects = projects;
        _files = files;

        CloseCommand = ReactiveCommand.Create(() =>
            SlidingContentService.Instance.CloseSlidingContent<FgcmpiRegistryViewModel>());
        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        AuthorizeCommand = ReactiveCommand.CreateFromTask(AuthorizeAsync);
        AttachCertificateCommand = ReactiveCommand.CreateFromTask(AttachCertificateAsync);
        OpenAttachmentCommand = ReactiveCommand.CreateFromTask<FgcmpiRow?>(OpenAttachmentAsync);
        // Null or already revoked rows are ignored. The reason input is cleared before the form
        // opens, and the computed properties are raised by hand because they don't notify on their
        // own.
        BeginRevokeCommand = ReactiveCommand.Create<FgcmpiOverrideRow?>(row =>
        {
            if (row is null || row.IsRevoked) return;
            RevokeReasonInput = string.Empty;
            RevokingOverride = row;
            this.RaisePropertyChanged(nameof(IsRevoking));
            this.RaisePropertyChanged(nameof(RevokingCaption));
        });
        // Only closes the form; the typed reason stays until the next BeginRevoke clears it.
        DismissRevokeCommand = ReactiveCommand.Create(() =>
        {
            RevokingOverride = null;
            this.RaisePropertyChanged(nameof(IsRevoking));
        });
        ConfirmRevokeCommand = ReactiveCommand.CreateFromTask(RevokeAsync);

        // Validation de l'attestation : canSave piloté par le projet et le n° déclaré.
        this.WhenAnyValue(x => x.SelectedProject, x => x.Number)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(CanSave)));

        BeginLoading();
    }

    /// <summary>
    /// Counts the whole list, not the current page, and is raised from Slice.
    /// </summary>
    public bool HasRows => _all.Count > 0;

    /// <inheritdoc />
    protected override Task LoadPageAsync()
    {
        Slice();
        return Task.CompletedTask;
    }

    /// <summary>Découpe la liste complète sur la page courante (clampée à la dernière page dispo).</summary>
    private void Slice()
    {
        // If the current page starts past the end, for example a skip of 20 with only 10 rows
        // left, paging goes back to page 1; on page 1 with an empty list nothing changes.
        if (CurrentPage > 1 && PageSkipCount >= _all.Count)
        {
            CurrentPage = 1;
        }
        // A new list is assigned, so the [Reactive] setter notifies the view.
        Rows = _all.Skip(PageSkipCount).Take(PageSize).ToList();
        // Passes the total row count and the number of rows on this page.
        UpdatePagingTotals(_all.Count, Rows.Count);
        this.RaisePropertyChanged(nameof(HasRows));
    }

    [Reactive] public List<FgcmpiRow> Rows { get; set; } = [];
    [Reactive] public List<GetProjectDto> Projects { get; set; } = [];
    [Reactive] public GetProjectDto? SelectedProject { get; set; }
    [Reactive] public string Number { get; set; } = string.Empty;
    [Reactive] public string Scope { get; set; } = string.Empty;
    [Reactive] public DateTime? ObtainedAt { get; set; } = DateTime.Today;
    [Reactive] public DateTime? ValidUntil { get; set; } = DateTime.Today.AddYears(1);

    /// <summary>Projet choisi + numéro de l'attestation déclarés (validation d'enregistrement).</summary>
    public bool CanSave => SelectedProject is not null && !string.IsNullOrWhiteSpace(Number);

    [Reactive] public GetProjectDto? OverrideProject { get; set; }
    [Reactive] public string OverrideReason { get; set; } = string.Empty;
    [Reactive] public string Message { get; set; } = string.Empty;
    [Reactive] public bool IsMessageAnError { get; set; }
    /// <summary>
    /// Computed from Message; Report raises it after setting Message.
    /// </summary>
    public bool HasMessage => !string.IsNullOrEmpty(Message);

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> AuthorizeCommand { get; }

    /// <summary>Dépose le justificatif de l'attestation.</summary>
    public ReactiveCommand<Unit, Unit> AttachCertificateCommand { get; }

    /// <summary>Ouvre le justificatif de l'attestation dans le visualiseur.</summary>
    public ReactiveCommand<FgcmpiRow?, Unit> OpenAttachmentCommand { get; }

    /// <summary>Ligne d'outrepasse sélectionnée pour révocation ; non nulle = formulaire Revoke ouvert.</summary>
    [Reactive] public FgcmpiOverrideRow? RevokingOverride { get; set; }
    /// <summary>
    /// IsRevoking and RevokingCaption depend on RevokingOverride, so each place that sets it raises
    /// them explicitly.
    /// </summary>
    public bool IsRevoking => RevokingOverride is not null;
    public string RevokingCaption => RevokingOverride is null
        ? string.Empty
        : string.Format(LanguageLocalizer.Instance["FgcmpiRevokeCaptionFormat"], RevokingOverride.ScopeText);
    [Reactive] public string RevokeReasonInput { get; set; } = string.Empty;
    public ReactiveCommand<FgcmpiOverrideRow?, Unit> BeginRevokeCommand { get; }
    public ReactiveCommand<Unit, Unit> DismissRevokeCommand { get; }
    public ReactiveCommand<Unit, Unit> ConfirmRevokeCommand { get; }

    /// <summary>Nom du fichier associé (vide = aucun), affiché dans le formulaire.</summary>
    [Reactive] public string CertificateFileName { get; set; } = string.Empty;

    /// <summary>Historique des outrepasses (vivantes + révoquées).</summary>
    [Reactive] public List<FgcmpiOverrideRow> Overrides { get; set; } = [];
    /// <summary>
    /// Raised in ReloadAsync after Overrides is replaced.
    /// </summary>
    public bool HasOverrides => Overrides.Count > 0;

    protected override async Task OnLoadAsync()
    {
        var projs = await _projects.GetAllProjectsWithNoIncludeAsync();
        // Projects are sorted by name for the pickers.
        Projects = projs.OrderBy(project => project.Name).ToList();
        await ReloadAsync();
        Loaded(true);
    }

    private async Task ReloadAsync()
    {
        var list = await _fgcmpi.GetCertificatesAsync();
        _all = list.Select(dto => new FgcmpiRow(dto)).ToList();
        // Each reload returns to page 1, so new or changed rows show from the start of the list.
        CurrentPage = 1;
        Slice();
        // Historique complet, sans filtre d'attestation.
        var overrides = await _fgcmpi.GetOverridesAsync(null);
        Overrides = overrides.Select(dto => new FgcmpiOverrideRow(dto)).ToList();
        this.RaisePropertyChanged(nameof(HasOverrides));
    }

    /// <summary>Importe le fichier choisi comme justificatif de l'attestation.</summary>
    private async Task AttachCertificateAsync()
    {
        // The picker needs a classic desktop lifetime and a top level; without either, the method
        // returns without a message.
        if (Avalonia.Application.Current?.ApplicationLifetime is not
            IClassicDesktopStyleApplicationLifetime desktop) return;
        var topLevel = TopLevel.GetTopLevel(desktop.MainWindow);
        if (topLevel is null) return;
        var storage = topLevel.StorageProvider;
        var picked = await storage.OpenFilePickerAsync(new Avalonia.Platform.Storage.FilePickerOpenOptions
        {
            AllowMultiple = false,
            FileTypeFilter = [new FilePickerFileType("Documents (*.pdf, *.jpg, *.png)")
            {
                Patterns = ["*.pdf", "*.jpg", "*.jpeg", "*.png"]
            }]
        });
        // A cancelled picker yields an empty list, so file is null and nothing changes.
        var file = picked.FirstOrDefault();
        if (file is null) return;
        try
        {
            // The whole file is buffered in memory, because UploadFile takes a byte array.
            await using var stream = await file.OpenReadAsync();
            using var memory = new MemoryStream();
            await stream.CopyToAsync(memory);
            // The name is unescaped so that percent escapes such as "%20" show as a space.
            var name = Uri.UnescapeDataString(file.Name);
            var uploaded = await _files.UploadFile(name, memory.ToArray());
            // A null upload result keeps any earlier attachment and reports nothing.
            if (uploaded is null) return;
            _certAttachmentId = uploaded.Id;
            CertificateFileName = name;
        }
        catch (Exception ex)
        {
            // The exception message is used as a localization key, so the shown text comes from
            // LanguageLocalizer.
            Report(LanguageLocalizer.Instance[ex.Message], true);
        }
    }

    /// <summary>Ouvre le justificatif d'une attestation dans le visualiseur de documents.</summary>
    private async Task OpenAttachmentAsync(FgcmpiRow? row)
    {
        // Returns when the row is null or has no attachment; otherwise id is the Guid without its
        // nullable wrapper.
        if (row?.Dto.AttachmentId is not { } id) return;
        try
        {
            var url = (await _files.GetFile(id))?.Url;
            // A missing file or an empty URL opens nothing and reports nothing.
            if (!string.IsNullOrEmpty(url)) UrlUtils.OpenUrl(url);
        }
        catch (Exception ex)
        {
            Report(LanguageLocalizer.Instance[ex.Message], true);
        }
    }

    private async Task RevokeAsync()
    {
        if (RevokingOverride is not { } row) return;
        try
        {
            // The reason is sent as typed and may be empty.
            await _fgcmpi.RevokeOverrideAsync(row.Dto.Id, RevokeReasonInput);
            // The form is closed before the reload, so it stays closed even if the reload fails
            // after the revocation succeeded.
            RevokingOverride = null;
            this.RaisePropertyChanged(nameof(IsRevoking));
            await ReloadAsync();
            Report(LanguageLocalizer.Instance["FgcmpiRevoked"], false);
        }
        catch (Exception ex)
        {
            Report(LanguageLocalizer.Instance[ex.Message], true);
        }
    }

    private async Task SaveAsync()
    {
        // The command was created without a can-execute condition, so this check is what stops a
        // save without a project or number.
        if (!CanSave) return;
        try
        {
            await _fgcmpi.SaveCertificateAsync(new SaveFgcmpiCertificateDto
            {
                ProjectId = SelectedProject!.Id,
                Number = Number.Trim(),
                Scope = string.IsNullOrWhiteSpace(Scope) ? null : Scope.Trim(),
                ObtainedAt = ObtainedAt ?? DateTime.Today,
                ValidUntil = ValidUntil ?? DateTime.Today.AddYears(1),
                AttachmentId = _certAttachmentId
            });
            // Only the number, scope and attachment are cleared; the project and dates stay for
            // the next entry.
            Number = string.Empty;
            Scope = string.Empty;
            _certAttachmentId = null;
            CertificateFileName = string.Empty;
            await ReloadAsync();
            Report(LanguageLocalizer.Instance["FgcmpiSaved"], false);
        }
        catch (Exception ex)
        {
            Report(LanguageLocalizer.Instance[ex.Message], true);
        }
    }

    private async Task AuthorizeAsync()
    {
        // Without a chosen project the command does nothing and reports nothing.
        if (OverrideProject == null) return;
        try
        {
            // The second argument is always null from this form.
            await _fgcmpi.AuthorizeAsync(OverrideProject.Id, null, OverrideReason);
            // Overrides is not reloaded here, so a new override appears only after the next save
            // or revoke triggers ReloadAsync.
            OverrideReason = string.Empty;
            Report(LanguageLocalizer.Instance["FgcmpiAuthorized"], false);
        }
        catch (Exception ex)
        {
            Report(LanguageLocalizer.Instance[ex.Message], true);
        }
    }

    /// <summary>
    /// Sets the text and its error flag together, then raises HasMessage, because that property is
    /// computed.
    /// </summary>
    private void Report(string message, bool isError)
    {
        Message = message;
        IsMessageAnError = isError;
        this.RaisePropertyChanged(nameof(HasMessage));
    }
}
