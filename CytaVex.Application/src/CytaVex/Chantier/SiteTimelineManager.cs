using CytaVex.Formatting;

namespace CytaVex.Chantier;

/// <summary>
/// Une phase sur la barre — le même axe de dates pour toutes les phases,
/// sinon les barres ne sont pas comparables entre elles.
/// </summary>
public sealed class TimelineRowDto
{
    public Guid PhaseId { get; set; }
    public string Name { get; set; } = string.Empty;
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public decimal ProgressPercent { get; set; }
    public bool IsLate { get; set; }

    /// <summary>Position et largeur en % de l'axe total, calculées ici
    /// pour que la vue n'ait qu'à les appliquer.</summary>
    public double LeftPercent { get; set; }
    public double WidthPercent { get; set; }

    /// <summary>« 05/03/2024 → 12/05/2024 ».</summary>
    public string Period { get; set; } = string.Empty;

    /// <summary>
    /// Les jalons de la phase, positionnés sur le même axe que les barres.
    /// </summary>
    public List<TimelineMarkerDto> Markers { get; set; } = [];
}

public sealed class SiteTimelineDto
{
    /// <summary>Bornes de l'axe : premier jour du premier mois, dernier jour du dernier mois.</summary>
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public List<TimelineHeaderDto> Headers { get; set; } = [];
    public List<TimelineRowDto> Rows { get; set; } = [];

    /// <summary>Position du trait « aujourd'hui » en %, null s'il est hors axe.</summary>
    public double? TodayPercent { get; set; }

    /// <summary>
    /// Phases sans aucune date : pas de barre possible.
    /// </summary>
    public int UndatedPhaseCount { get; set; }
    public bool IsEmpty => Rows.Count == 0;
}

/// <summary>
/// Passe les dates des phases sur une échelle de pourcentages, avec en
/// tête les mois couverts.
/// </summary>
public static class SiteTimeline
{
    public static SiteTimelineDto Build(
        IReadOnlyList<ConstructionPhaseDto> phases,
        IReadOnlyList<ConstructionMilestoneDto> milestones,
        DateTime? today = null)
    {
        // Time of day is dropped so "today" lines up with whole-day positions.
        var now = (today ?? DateTime.Today).Date;
        var output = new SiteTimelineDto();

        var dated = phases
            .Where(phase => phase.PlannedStart != null || phase.PlannedEnd != null)
            .OrderBy(phase => phase.Order)
            .ToList();

        // Counted before the early return so an empty chart still reports how many phases lack
        // dates.
        output.UndatedPhaseCount = phases.Count - dated.Count;
        if (dated.Count == 0)
        {
            return output;
        }

        // Une phase à qui il manque une date se cale sur l'autre — sinon
        // sa barre débuterait en 0001, ce qui écrase l'échelle pour tout le monde.
        var spans = dated.Select(phase =>
        {
            // At least one date is set here, since undated phases were filtered out, so the
            // null-forgiving fallback always has a value.
            var start = (phase.PlannedStart ?? phase.PlannedEnd!.Value).Date;
            var end = (phase.PlannedEnd ?? phase.PlannedStart!.Value).Date;
            // Dates entered backwards are swapped rather than dropped, keeping the phase on the
            // chart.
            if (end < start)
            {
                (start, end) = (end, start);
            }

            return (phase, start, end);
        }).ToList();

        // Seuls les jalons rattachés à une phase datée figurent sur la frise.
        var markers = milestones
            .Where(new Func<ConstructionMilestoneDto, bool>(m =>
                dated.Any(new Func<ConstructionPhaseDto, bool>(p => p.Id == m.PhaseId))))
            .ToList();

        var from = spans.Min(s => s.start);
        var to = spans.Max(s => s.end);
        // Les jalons peuvent déborder l'enveloppe des phases (prévu l'an
        // prochain, atteint il y a deux ans) — l'axe les enferme aussi.
        if (markers.Count > 0)
        {
            // Reached date wins over planned date, the same choice used when placing the marker,
            // so every marker falls inside the axis.
            from = markers.Select(m => (m.ReachedDate ?? m.PlannedDate).Date).Append(from).Min();
            to = markers.Select(m => (m.ReachedDate ?? m.PlannedDate).Date).Append(to).Max();
        }

        // L'axe démarre au premier du mois et finit au dernier — les en-têtes
        // sont des mois entiers, même si le chantier commence au 23.
        var axisStart = new DateTime(from.Year, from.Month, 1);
        // Example: to = 23/05/2024 gives 01/05, then 01/06, then 31/05, the last day of that
        // month.
        var axisEnd = new DateTime(to.Year, to.Month, 1).AddMonths(1).AddDays(-1);

        // Plancher à un jour, pour éviter la division par zéro si tout tombe le même jour.
        var spanDays = Math.Max(1, (axisEnd - axisStart).TotalDays);

        output.Start = axisStart;
        output.End = axisEnd;

        // Each step lands on the first of the next month, so exactly one header is produced per
        // calendar month on the axis.
        for (var month = axisStart; month <= axisEnd; month = month.AddMonths(1))
        {
            var monthEnd = month.AddMonths(1).AddDays(-1);
            if (monthEnd > axisEnd)
            {
                monthEnd = axisEnd;
            }

            output.Headers.Add(new TimelineHeaderDto
            {
                Month = month,
                Label = Capitalise(month.ToString("MMM yy", FrenchTypography.French)),
                WidthPercent = (monthEnd - month).TotalDays + 1 <= 0
                    ? 0
                    : ((monthEnd - month).TotalDays + 1) / spanDays * 100,
            });
        }

        foreach (var span in spans)
        {
            var leftDays = (span.start - axisStart).TotalDays;
            // The end day is inclusive, so a one-day phase has a width of 1.
            var widthDays = (span.end - span.start).TotalDays + 1;

            // Une barre d'un seul jour reste visible — 0,8% de l'axe.
            var width = Math.Max(0.8, widthDays / spanDays * 100);
            // A bar starting near the axis end would spill past 100%, so its width is cut to what
            // remains, still floored at 0.8%.
            if (leftDays / spanDays * 100 + width > 100)
            {
                width = Math.Max(0.8, 100 - leftDays / spanDays * 100);
            }

            var row = new TimelineRowDto
            {
                PhaseId = span.phase.Id,
                Name = span.phase.Name,
                Start = span.start,
                End = span.end,
                ProgressPercent = span.phase.ProgressPercent,
                IsLate = span.phase.IsLate,
                LeftPercent = Math.Round(leftDays / spanDays * 100, 3),
                WidthPercent = Math.Round(width, 3),
                Period = $"{span.start:dd/MM/yyyy} → {span.end:dd/MM/yyyy}",
            };

            // Placés sur le même axe que les barres.
            foreach (var milestone in markers.Where(m => m.PhaseId == span.phase.Id)
                         .OrderBy(m => m.ReachedDate ?? m.PlannedDate))
            {
                var date = (milestone.ReachedDate ?? milestone.PlannedDate).Date;
                row.Markers.Add(new TimelineMarkerDto
                {
                    Id = milestone.Id,
                    Name = milestone.Name,
                    Date = date,
                    IsReached = milestone.IsReached,
                    IsOverdue = milestone.IsOverdue,
                    LeftPercent = Math.Round(Math.Clamp((date - axisStart).TotalDays / spanDays * 100, 0, 100), 3),
                });
            }

            output.Rows.Add(row);
        }

        // Today is only placed when it falls inside the axis; otherwise TodayPercent stays null.
        if (now >= axisStart && now <= axisEnd)
        {
            output.TodayPercent = Math.Round((now - axisStart).TotalDays / spanDays * 100, 3);
        }

        return output;
    }

    /// <summary>
    /// Only the first character is uppercased using French culture; the rest of the abbreviated
    /// month label stays as produced.
    /// </summary>
    private static string Capitalise(string value)
        => value.Length == 0
            ? value
            : char.ToUpper(value[0], FrenchTypography.French) + value[1..];
}
