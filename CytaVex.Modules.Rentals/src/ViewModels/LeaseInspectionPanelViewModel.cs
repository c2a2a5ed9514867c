/*
 * The view model edits one entry or exit inspection of a lease, with its date, notes, two
 * signature flags and a list of room rows, and hands it to an inspection service. OnLoadAsync
 * fills it from PrepareAsync. The inspection id and row version from that call are kept in private
 * fields, sent back on every save, and then replaced by the values the save returns. Printing
 * depends on that id being non-empty. Status text goes through Report, which looks up a localizer
 * key.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Rentals;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Rentals.ViewModels;

/// <summary>
/// An editable room line. Its Id is passed through unchanged on save, and rows added in the panel
/// keep the default empty Guid.
/// </summary>
public class InspectionRoomRow : ReactiveObject
{
    public Guid Id { get; init; }
    [Reactive] public string Name { get; set; } = string.Empty;
    [Reactive] public RoomConditionOption? Condition { get; set; }
    [Reactive] public string Note { get; set; } = string.Empty;
    public Guid? PhotoFileId { get; set; }
}

public class LeaseInspectionPanelViewModel : LazyLoadedViewModelBase
{
    private readonly ILeaseInspectionService _inspections;
    /// <summary>
    /// Fixed for the panel's lifetime; it supplies the lease id and kind for loading and for every
    /// save.
    /// </summary>
    private readonly LeaseInspectionContext _context;
    private Guid _inspectionId;
    /// <summary>
    /// Optimistic-concurrency token, replaced after each successful save so the next save carries
    /// the latest version.
    /// </summary>
    private byte[]? _inspectionRowVersion;

    public LeaseInspectionPanelViewModel(ILeaseInspectionService inspections, LeaseInspectionContext context)
    {
        _inspections = inspections;
        _context = context;
        // Picks the entry or exit title format by kind and fills it with the lease number.
        Title = string.Format(LanguageLocalizer.Instance[context.Kind == InspectionKind.Entry ? "InspectionEntryTitleFormat" : "InspectionExitTitleFormat"], context.LeaseNumber);
        // The order matters: index 0 (Good) is the default for new rows, and loading maps stored
        // conditions onto these three entries.
        ConditionOptions = new()
        {
            new RoomConditionOption(RoomCondition.Good, LanguageLocalizer.Instance["RoomConditionGood"]),
            new RoomConditionOption(RoomCondition.Fair, LanguageLocalizer.Instance["RoomConditionFair"]),
            new RoomConditionOption(RoomCondition.Degraded, LanguageLocalizer.Instance["RoomConditionDegraded"])
        };

        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        PrintCommand = ReactiveCommand.CreateFromTask(PrintAsync);
        AddRoomCommand = ReactiveCommand.Create(() => Rooms.Add(new InspectionRoomRow { Condition = ConditionOptions[0] }));
        RemoveRoomCommand = ReactiveCommand.Create<InspectionRoomRow>(row => { if (row != null) Rooms.Remove(row); });
        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<LeaseInspectionPanelViewModel>(null));
        BeginLoading();
    }

    public string Title { get; }
    public System.Collections.Generic.List<RoomConditionOption> ConditionOptions { get; }
    [Reactive] public ObservableCollection<InspectionRoomRow> Rooms { get; set; } = new();
    [Reactive] public DateTime? Date { get; set; } = DateTime.Today;
    [Reactive] public string Notes { get; set; } = string.Empty;
    [Reactive] public bool TenantSigned { get; set; }
    [Reactive] public bool LandlordSigned { get; set; }
    [Reactive] public string Message { get; set; } = string.Empty;
    public bool HasMessage => !string.IsNullOrEmpty(Message);
    [Reactive] public bool CanPrint { get; set; }

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> PrintCommand { get; }
    public ReactiveCommand<Unit, Unit> AddRoomCommand { get; }
    public ReactiveCommand<InspectionRoomRow, Unit> RemoveRoomCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    protected override async Task OnLoadAsync()
    {
        var inspection = await _inspections.PrepareAsync(_context.LeaseId, _context.Kind);
        _inspectionId = inspection.Id;
        _inspectionRowVersion = inspection.RowVersion;
        CanPrint = inspection.Id != Guid.Empty;
        // A default (unset) date falls back to today.
        Date = inspection.Date == default ? DateTime.Today : inspection.Date;
        Notes = inspection.Notes ?? string.Empty;
        TenantSigned = inspection.TenantSigned;
        LandlordSigned = inspection.LandlordSigned;
        // Rooms is replaced with a new collection rather than filled in place, so the reactive
        // setter notifies bindings. First throws if a stored condition is not one of the three
        // options.
        Rooms = new ObservableCollection<InspectionRoomRow>(inspection.Rooms.Select(room => new InspectionRoomRow
        {
            Id = room.Id,
            Name = room.Name,
            Condition = ConditionOptions.First(option => option.Value == room.Condition),
            Note = room.Note ?? string.Empty,
            PhotoFileId = room.PhotoFileId
        }));
        // The grid always starts with at least one editable row.
        if (Rooms.Count == 0)
            Rooms.Add(new InspectionRoomRow { Condition = ConditionOptions[0] });
        Loaded(true);
    }

    private async Task SaveAsync()
    {
        try
        {
            // A null date is saved as today, and a row with no condition is saved as Good.
            var saved = await _inspections.SaveAsync(new SaveLeaseInspectionDto
            {
                Id = _inspectionId,
                RowVersion = _inspectionRowVersion,
                LeaseId = _context.LeaseId,
                Kind = _context.Kind,
                Date = Date ?? DateTime.Today,
                Notes = Notes,
                TenantSigned = TenantSigned,
                LandlordSigned = LandlordSigned,
                Rooms = Rooms.Select(row => new InspectionRoomDto
                {
                    Id = row.Id,
                    Name = row.Name,
                    Condition = row.Condition?.Value ?? RoomCondition.Good,
                    Note = row.Note,
                    PhotoFileId = row.PhotoFileId
                }).ToList()
            });
            _inspectionId = saved.Id;
            _inspectionRowVersion = saved.RowVersion;
            // After any successful save an id exists, so printing is allowed even if loading
            // returned an empty id.
            CanPrint = true;
            Report("InspectionSaved");
        }
        catch (Exception exception)
        {
            Report(exception.Message);
        }
    }

    private async Task PrintAsync()
    {
        // Nothing has been saved yet, so there is nothing to open.
        if (_inspectionId == Guid.Empty) return;
        try
        {
            await _inspections.OpenAsync(_inspectionId);
        }
        catch (Exception exception)
        {
            Report(exception.Message);
        }
    }

    /// <summary>
    /// HasMessage is computed from Message, so its change must be raised by hand after Message is
    /// set.
    /// </summary>
    private void Report(string key)
    {
        Message = LanguageLocalizer.Instance[key];
        this.RaisePropertyChanged(nameof(HasMessage));
    }
}
