/*
 * Drives a slide-in editor that creates or edits one reserve. The constructor seeds the fields
 * from an optional existing reserve and starts lazy loading. OnLoadAsync then fetches sorted
 * clients and projects and restores the saved client, project and unit. Picking a project reloads
 * its received units, and picking a unit copies its label into PropertyLabel. SaveAsync builds a
 * SaveReserveDto from the current fields, closes the panel on success and shows a localized error
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Domain;
using CytaVex.Sav;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Sav.ViewModels;

/// <summary>
/// Carries the reserve to edit; a null Edit means a new reserve is being created.
/// </summary>
public sealed record ReserveEditorContext(ReserveDto? Edit);

public class AddEditReserveViewModel : LazyLoadedViewModelBase
{
    private readonly IReserveAppService _reserves;
    private readonly IClientAppService _clients;
    private readonly IProjectAppService _projects;
    private readonly ReserveEditorContext _context;

    public AddEditReserveViewModel(
        IReserveAppService reserves,
        IClientAppService clients,
        IProjectAppService projects,
        ReserveEditorContext context)
    {
        _reserves = reserves;
        _clients = clients;
        _projects = projects;
        _context = context;
        PropertyLabel = string.Empty;
        Description = string.Empty;
        Location = string.Empty;
        Severities = Enum.GetValues<ReserveSeverity>().Distinct();
        // The leading null entry lets the user invoke no warranty at all.
        WarrantyKinds = [null, global::CytaVex.Chantier.WarrantyKind.Decennale, global::CytaVex.Chantier.WarrantyKind.BiennaleFonctionnement, global::CytaVex.Chantier.WarrantyKind.ParfaitAchevement];
        Error = string.Empty;

        // In edit mode the existing values are copied in, and a null Location becomes empty so the
        // text field never holds null.
        if (context.Edit is { } reserve)
        {
            PropertyLabel = reserve.PropertyLabel;
            Description = reserve.Description;
            Location = reserve.Location ?? string.Empty;
            Severity = reserve.Severity;
            InvokedWarranty = reserve.InvokedWarrantyKind;
        }

        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        CancelCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<AddEditReserveViewModel>(null));

        // CanSave is a computed property, so its change must be raised whenever either of its
        // inputs changes.
        this.WhenAnyValue(x => x.PropertyLabel, x => x.Description)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(CanSave)));

        // Skip(1) drops the value emitted on subscription, so no units are fetched before a
        // project is chosen; the load runs without being awaited.
        this.WhenAnyValue(x => x.SelectedProject)
            .Skip(1)
            .Subscribe(project => _ = LoadUnitsAsync(project?.Id));

        // Choosing a unit overwrites any typed label, while clearing the unit leaves the label
        // unchanged.
        this.WhenAnyValue(x => x.SelectedUnit)
            .WhereNotNull()
            .Subscribe(unit => PropertyLabel = unit.Label);

        BeginLoading();
    }

    public string EditorTitle => LanguageLocalizer.Instance[_context.Edit is null ? "ReserveNew" : "ReserveEdit"];

    [Reactive] public List<GetClientDto> Clients { get; set; } = new();
    [Reactive] public GetClientDto? SelectedClient { get; set; }
    [Reactive] public List<GetProjectDto> Projects { get; set; } = new();
    [Reactive] public GetProjectDto? SelectedProject { get; set; }
    [Reactive] public List<ReceivedUnitDto> Units { get; set; } = new();
    [Reactive] public ReceivedUnitDto? SelectedUnit { get; set; }
    /// <summary>
    /// HasUnits is not reactive itself, so LoadUnitsAsync raises its change after replacing Units.
    /// </summary>
    public bool HasUnits => Units.Count > 0;

    [Reactive] public string PropertyLabel { get; set; }
    [Reactive] public string Description { get; set; }
    [Reactive] public string Location { get; set; }
    public IEnumerable<ReserveSeverity> Severities { get; }
    public IEnumerable<global::CytaVex.Chantier.WarrantyKind?> WarrantyKinds { get; }
    [Reactive] public global::CytaVex.Chantier.WarrantyKind? InvokedWarranty { get; set; }
    [Reactive] public ReserveSeverity Severity { get; set; }
    [Reactive] public string Error { get; set; }

    public bool HasError => !string.IsNullOrEmpty(Error);
    public bool CanSave => !string.IsNullOrWhiteSpace(PropertyLabel) && !string.IsNullOrWhiteSpace(Description);

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    protected override async Task OnLoadAsync()
    {
        var clients = await _clients.GetAllClientsWithNoIncludeAsync();
        Clients = clients.OrderBy(client => client.FullName).ToList();

        var projects = await _projects.GetAllProjectsWithNoIncludeAsync();
        Projects = projects.OrderBy(project => project.Name).ToList();

        // Matches by id against the freshly loaded list, and if the saved client is absent the
        // selection stays null.
        if (_context.Edit?.ClientId is { } clientId)
            SelectedClient = Clients.FirstOrDefault(client => client.Id == clientId);

        if (_context.Edit?.ProjectId is { } projectId)
        {
            SelectedProject = Projects.FirstOrDefault(project => project.Id == projectId);
            // Awaited here so Units is filled before the saved unit is looked up.
            await LoadUnitsAsync(projectId);
            SelectedUnit = Units.FirstOrDefault(unit => unit.Id == _context.Edit.PropertyId);
        }

        this.RaisePropertyChanged(nameof(CanSave));
        Loaded(true);
    }

    private async Task LoadUnitsAsync(Guid? projectId)
    {
        try
        {
            // With no project the list is empty, and a failing fetch also falls back to an empty
            // list without reporting an error.
            Units = projectId is not { } project
                ? new List<ReceivedUnitDto>()
                : await _reserves.GetReceivedUnitsAsync(project);
        }
        catch
        {
            Units = new List<ReceivedUnitDto>();
        }

        // Clears a selection that is not among the new units, for example after switching to
        // another project.
        if (SelectedUnit is not null && Units.All(unit => unit.Id != SelectedUnit.Id))
            SelectedUnit = null;

        this.RaisePropertyChanged(nameof(HasUnits));
    }

    private async Task SaveAsync()
    {
        // Returns early when direct invocation bypasses the validation, since the command has no
        // canExecute observable.
        if (!CanSave) return;
        Error = string.Empty;
        try
        {
            // With no reserve being edited, Guid.Empty and a null RowVersion are sent. PropertyId
            // prefers the picked unit, then the edited reserve's unit, and otherwise a new Guid.
            _ = await _reserves.SaveAsync(new SaveReserveDto
            {
                Id = _context.Edit?.Id ?? Guid.Empty,
                RowVersion = _context.Edit?.RowVersion,
                PropertyId = SelectedUnit?.Id ?? _context.Edit?.PropertyId ?? Guid.NewGuid(),
                PropertyLabel = PropertyLabel.Trim(),
                ProjectId = SelectedProject?.Id,
                ClientId = SelectedClient?.Id,
                Description = Description.Trim(),
                Location = string.IsNullOrWhiteSpace(Location) ? null : Location.Trim(),
                Severity = Severity,
                InvokedWarrantyKind = InvokedWarranty
            });
            SlidingContentService.Instance.CloseSlidingContent(this);
        }
        catch (Exception exception)
        {
            // The exception message is used as the localization key.
            Error = LanguageLocalizer.Instance[exception.Message];
            this.RaisePropertyChanged(nameof(HasError));
        }
    }
}
