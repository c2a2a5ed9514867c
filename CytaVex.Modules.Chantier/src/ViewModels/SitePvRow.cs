/*
 * Wraps one recorded-observations PV for display, exposing its number, subject, short date and a
 * tally line built from its points.
 */
using System.Linq;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Chantier;
using CytaVex.Formatting;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>One PV of recorded observations on a site.</summary>
public sealed class SitePvRow
{
    public SitePvRow(SitePvDto dto) => Dto = dto;

    public SitePvDto Dto { get; }

    public string Number => Dto.Number;

    public string Subject => Dto.Subject;

    public string DateText => FrenchTypography.ShortDate(Dto.Date);

    /// <summary>The tally line the list shows under the subject.</summary>
    public string PointsText
    {
        get
        {
            // With 4 points and 1 decision the line reads the points sentence, a dash, then the
            // decision sentence; with no decisions only the points sentence remains.
            int decisions = Dto.Points.Count(point => point.IsDecision);
            string points = Plural.Sentence(Dto.Points.Count, "PvPointsOne", "PvPointsMany");
            return decisions == 0
                ? points
                : $"{points} — {Plural.Sentence(decisions, "PvDecisionsOne", "PvDecisionsMany")}";
        }
    }
}
