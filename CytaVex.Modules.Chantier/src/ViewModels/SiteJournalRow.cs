using CytaVex.Chantier;
using CytaVex.Formatting;
using CytaVex.Apps.MVVM.Services.Localization;
using Plural = CytaVex.Apps.MVVM.Services.Data.Plural;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>
/// Une fiche du journal de chantier, telle qu'affichée dans la liste.
/// </summary>
/// <remarks>
/// Les libellés métier ne viennent pas du serveur : c'est ici que la fiche se présente
/// pour l'équipe — date lisible, compteurs pluriels, drapeau d'état à la couleur du
/// statut.
/// </remarks>
public sealed class SiteJournalRow
{
    public SiteJournalRow(SiteJournalDto dto)
    {
        Dto = dto;
    }

    public SiteJournalDto Dto { get; }

    /// <summary>Date du jour, en clair.</summary>
    public string DateText => Dto.Date.ToString("dd/MM/yyyy");

    /// <summary>Date longue, en toutes lettres.</summary>
    public string DayText => FrenchTypography.LongDate(Dto.Date);

    /// <summary>
    /// HeadCount is a decimal rounded to the nearest int, banker's rounding by default: 2.5 gives 2
    /// and 3.5 gives 4. It is phrased with the TimeDay keys.
    /// </summary>
    public string HeadCountText => CytaVex.Apps.MVVM.Services.Data
        .Plural.Sentence((int)decimal.Round(Dto.HeadCount), "TimeDayOne", "TimeDayMany");

    public string WeatherText
    {
        get
        {
            // Missing weather shows a dash so the column never looks blank.
            return string.IsNullOrWhiteSpace(Dto.Weather) ? "—" : Dto.Weather;
        }
    }

    public string WorksText => Plural.Sentence(Dto.Works.Count(), "JournalWorkOne", "JournalWorkMany");

    public string IncidentsText
    {
        get
        {
            // Zero incidents shows a dash instead of a pluralized zero count, while works always
            // show a count, even zero.
            return Dto.Incidents.Count() == 0
                ? "—"
                : Plural.Sentence(Dto.Incidents.Count(), "JournalIncidentOne", "JournalIncidentMany");
        }
    }

    public bool HasIncidents => Dto.Incidents.Count() > 0;

    /// <summary>
    /// The status label and brush both follow IsClosed, so the text and the colour always agree.
    /// </summary>
    public string StatusText => LanguageLocalizer.Instance[Dto.IsClosed ? "JournalClosed" : "JournalDraft"];

    /// <summary>Clé de drapeau : vert pour une fiche clôturée, or pour une fiche en cours.</summary>
    public string StatusBrushKey => Dto.IsClosed ? "GreenBrush" : "GoldBrush";

    /// <summary>Une fiche non clôturée est encore ouverte à la saisie.</summary>
    public bool IsOpen => !Dto.IsClosed;
}
