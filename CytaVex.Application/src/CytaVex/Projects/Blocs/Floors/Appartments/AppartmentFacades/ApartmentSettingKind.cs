using System.Collections.ObjectModel;
using CytaVex.Enums;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes;
using CytaVex.Projects.Blocs.Floors.Appartments.Modes;

namespace CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades;

/// <summary>
/// One list of the apartment settings (facades, modes, types): its rows, read and written
/// through its own service, the text keys of its add and edit dialogs and the service name its
/// changes are audited under.
/// </summary>
public sealed class ApartmentSettingKind
{
    private readonly Func<Task<List<GetAppartmentSettingShortDto>>> _load;
    private readonly Func<GetAppartmentSettingShortDto, Task<bool>> _save;
    private readonly Func<Guid, Task> _delete;

    private ApartmentSettingKind(EnumAppartmentSetting type, string addTitleKey, string editTitleKey, string auditService,
        Func<Task<List<GetAppartmentSettingShortDto>>> load, Func<GetAppartmentSettingShortDto, Task<bool>> save,
        Func<Guid, Task> delete)
    {
        Type = type;
        AddTitleKey = addTitleKey;
        EditTitleKey = editTitleKey;
        AuditService = auditService;
        _load = load;
        _save = save;
        _delete = delete;
    }

    public EnumAppartmentSetting Type { get; }
    public string AddTitleKey { get; }
    public string EditTitleKey { get; }
    public string AuditService { get; }
    public ObservableCollection<GetAppartmentSettingShortDto> Rows { get; } = new();

    /// <summary>The three lists, in the order of the settings tabs: facades, modes, types.</summary>
    public static IReadOnlyList<ApartmentSettingKind> All(IApartmentFacadeAppService facades, IModeAppService modes,
        IApartmentTypeAppService types) =>
    [
        new(EnumAppartmentSetting.Facade, "AddFacade", "EditFacade", nameof(ApartmentFacadeAppService),
            facades.GetAllFacadeShortListAsync, facades.AddOrUpdateAsync, facades.DeleteAsync),
        new(EnumAppartmentSetting.Mode, "AddMode", "EditMode", nameof(ModeAppService),
            modes.GetAlModeShortListAsync, modes.AddOrUpdateAsync, modes.DeleteAsync),
        new(EnumAppartmentSetting.Type, "AddApartmentType", "EditApartmentType", nameof(ApartmentTypeAppService),
            types.GetAllTypeShortListAsync, types.AddOrUpdateAsync, types.DeleteAsync),
    ];

    public async Task RefreshAsync()
    {
        var rows = await _load();
        Rows.Clear();
        foreach (var row in rows) Rows.Add(row);
    }

    public Task SaveAsync(GetAppartmentSettingShortDto row) => _save(row);

    public Task DeleteAsync(Guid id) => _delete(id);
}
