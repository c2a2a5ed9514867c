using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Projects;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;

namespace CytaVex.Modules.Promotions.Models;

/// <summary>Head of one bloc column of the stacking plan, with its lot counts.</summary>
public sealed class PlanBlocHeader
{
    public string Name { get; init; } = string.Empty;
    public int Available { get; init; }
    public int Booked { get; init; }
    public int Sold { get; init; }

    public string Title => Name;
    public string CountsText => string.Format("{0} {1} · {2} {3} · {4} {5}",
        Available, LanguageLocalizer.Instance["Available"],
        Booked, LanguageLocalizer.Instance["Booked"],
        Sold, LanguageLocalizer.Instance["Sold"]);
}

/// <summary>One floor of the stacking plan: a cell per bloc.</summary>
public sealed class PlanRow
{
    public string Floor { get; init; } = string.Empty;
    public List<PlanCell> Cells { get; init; } = [];
}

/// <summary>The lots of one bloc on one floor.</summary>
public sealed class PlanCell
{
    public string Bloc { get; init; } = string.Empty;
    public List<PlanUnit> Units { get; init; } = [];
}

/// <summary>A lot tile of the plan; the button opens <see cref="Dto"/>.</summary>
public sealed class PlanUnit(GetApartmentDto dto)
{
    public GetApartmentDto Dto { get; } = dto;
    public string Name => Dto.Name;
    public Status Status => Dto.Status;
    /// <summary>The buyer when there is one, else the surface.</summary>
    public string Detail => Dto.ClientId != null ? Dto.ClientName : $"{Dto.Size:0.##} m²";
}

/// <summary>The lots of one bloc, floor by floor, for the "by blocs and floors" view.</summary>
public sealed class UnitBlocGroup
{
    public string Name { get; init; } = string.Empty;
    public int TotalUnits { get; init; }
    public List<UnitFloorGroup> Floors { get; init; } = [];
}

/// <summary>The lots of one floor of a bloc.</summary>
public sealed class UnitFloorGroup
{
    public string Name { get; init; } = string.Empty;
    public List<object> Units { get; init; } = [];
}
