using CytaVex.Projects;
using CytaVex.Modularity;
using CytaVex.Apps.MVVM.Services.Application;

namespace CytaVex.Modules.Promotions;

/// <summary>
/// L'interface des options de réservation. Une option n'a pas de fiche propre, elle s'ouvre sur la fiche de
/// son bien, portée par un autre contributeur. Une option absente n'ouvre rien.
/// </summary>
public class ReservationOptionUiProvider : IEntityUiProvider
{
    /// <summary>
    /// This type key is the only one this provider claims.
    /// </summary>
    public const string ReservationOption = "reservation-option";

    private readonly IReservationOptionService _options;

    public IReadOnlyCollection<string> EntityTypes { get; } = [ReservationOption];

    public ReservationOptionUiProvider(IReservationOptionService options)
    {
        _options = options;
    }

    public string JournalEntityNameOf(string entityType) => "ReservationOption";

    /// <summary>
    /// The option opens its unit's record; the result is null when the option is missing or no
    /// contributor can open that unit kind.
    /// </summary>
    public async Task<object?> OpenDetailAsync(EntityRef entity, object? context = null)
    {
        var option = await _options.GetAsync(entity.Id);
        if (option is null) return null;

        // The entity UI is resolved at each call rather than injected.
        var ui = ApplicationServiceProvider.ResolveService<IEntityUi>();

        return ui.CanOpen(option.UnitKind)
            ? await ui.OpenDetailAsync(new EntityRef(option.UnitKind, option.UnitId), null)
            : null;
    }
}
