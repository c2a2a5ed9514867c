using CytaVex.Chantier;

namespace CytaVex.Application.AreasA.Tests;

/// <summary>The planning chart of a site.</summary>
public class ChantierTests
{
    [Fact]
    public void Timeline_spans_whole_months_and_skips_undated_phases()
    {
        var structure = new ConstructionPhaseDto { Id = Guid.NewGuid(), Name = "Gros œuvre", Order = 1, PlannedStart = new DateTime(2026, 3, 23), PlannedEnd = new DateTime(2026, 4, 10) };
        // Only an end date: the bar starts and ends on it.
        var finishing = new ConstructionPhaseDto { Id = Guid.NewGuid(), Name = "Finitions", Order = 2, PlannedEnd = new DateTime(2026, 5, 5) };
        var undated = new ConstructionPhaseDto { Id = Guid.NewGuid(), Name = "Réception", Order = 3 };
        var milestone = new ConstructionMilestoneDto { PhaseId = structure.Id, Name = "Dalle", PlannedDate = new DateTime(2026, 6, 2) };

        var chart = SiteTimeline.Build([structure, finishing, undated], [milestone], new DateTime(2026, 4, 1));

        Assert.Equal(1, chart.UndatedPhaseCount);
        Assert.Equal(2, chart.Rows.Count);
        // The milestone pushes the axis to the end of June.
        Assert.Equal((new DateTime(2026, 3, 1), new DateTime(2026, 6, 30)), (chart.Start, chart.End));
        Assert.Equal(4, chart.Headers.Count);
        Assert.Equal(new DateTime(2026, 5, 5), chart.Rows[1].Start);
        Assert.Single(chart.Rows[0].Markers);
        Assert.NotNull(chart.TodayPercent);
    }

}
