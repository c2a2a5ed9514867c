using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Chantier;
using CytaVex.Formatting;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>Cellule du cadran : un salarié le temps d'une date, sur un chantier.</summary>
public sealed class TimeCell : ReactiveObject
{
    private TimeElsewhereDto _elsewhere;

    public TimeCell(Guid employeeId, int dayIndex, decimal fraction, TimeElsewhereDto elsewhere)
    {
        _elsewhere = elsewhere;
        EmployeeId = employeeId;
        DayIndex = dayIndex;
        Fraction = fraction;
        ElsewhereFraction = _elsewhere.Fraction;
    }

    /// <summary>Couple (salarié, jour de la semaine) de la cellule.</summary>
    public Guid EmployeeId { get; }
    public int DayIndex { get; }

    /// <summary>0 = vide, 0.5 = ½ pointée/prévue, 1 = pointée/prévue.</summary>
    [Reactive]
    public decimal Fraction { get; set; }

    /// <summary>Texte de la cellule : vide, « ½ » ou « 1 ».</summary>
    public string Text => Fraction switch
    {
        0.5m => "½",
        1m => "1",
        _ => string.Empty,
    };

    /// <summary>Fraction du temps pris sur les autres chantiers ce jour-là.</summary>
    public decimal ElsewhereFraction { get; }
    public bool HasElsewhere => ElsewhereFraction > 0m;

    /// <summary>
    /// Time on other sites can go past one day in total, so values other than 0 and ½ are printed
    /// in French format, for example 1.5 gives "1,5".
    /// </summary>
    public string ElsewhereText => ElsewhereFraction switch
    {
        0m => string.Empty,
        0.5m => "½",
        _ => ElsewhereFraction.ToString("0.#", FrenchTypography.French),
    };

    /// <summary>
    /// The format takes the fraction text as {0} and the other sites as {1}; it is empty when the
    /// employee has no time elsewhere.
    /// </summary>
    public string ElsewhereTip => HasElsewhere
        ? string.Format(LanguageLocalizer.Instance["TimeElsewhereFormat"], ElsewhereText, _elsewhere.Sites)
        : string.Empty;

    /// <summary>Aucun temps disponible : les autres chantiers couvrent déjà le jour entier
    /// et la cellule est vide.</summary>
    public bool IsBlocked => Fraction == 0m && ElsewhereFraction >= 1m;
}

/// <summary>Ligne du cadran : un salarié, sept jours, et son total de la semaine.</summary>
public sealed class TimeRow : ReactiveObject
{
    public TimeRow(TimeWeekRowDto dto)
    {
        EmployeeName = dto.EmployeeName;
        // Assumes dto.Fractions and dto.Elsewhere each hold at least seven entries, indexed 0–6 by
        // day of the week.
        Cells = Enumerable.Range(0, 7)
            .Select(day => new TimeCell(dto.EmployeeId, day, dto.Fractions[day], dto.Elsewhere[day]))
            .ToList();
        // The days total is formatted in French, for example 4.5 becomes "4,5", and the cost goes
        // through Money.Format; the text is built once here from the DTO and does not follow cell
        // edits.
        TotalText = string.Format(LanguageLocalizer.Instance["TimeRowTotalFormat"],
            dto.TotalDays.ToString("0.#", FrenchTypography.French), Money.Format(dto.TotalCost));
    }

    public string EmployeeName { get; }
    public List<TimeCell> Cells { get; }

    /// <summary>Total de la semaine, déjà mis en forme (jours et coût).</summary>
    [Reactive]
    public string TotalText { get; set; } = string.Empty;
}
