using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Crm;

namespace CytaVex.Apps.Module.Crm.ViewModels;

// ---------------------------------------------------------------- viewings

/// <summary>One viewing feedback type with its count and a share-of-total bar width.</summary>
public sealed class ViewingRow
{
    private readonly ViewingFeedbackCountDto _dto;
    private readonly int _total;

    /// <summary>
    /// The total is passed in so every row of one list is measured against the same sum.
    /// </summary>
    public ViewingRow(ViewingFeedbackCountDto dto, int total)
    {
        _dto = dto;
        _total = total;
    }

    /// <summary>
    /// The resource key is "Feedback" joined to the feedback value, so each value needs a matching
    /// localized entry.
    /// </summary>
    public string Label => LanguageLocalizer.Instance["Feedback" + _dto.Feedback];

    public int Count => _dto.Count;

    /// <summary>
    /// A zero total gives an empty label instead of dividing by zero; otherwise the fraction is
    /// shown as a whole percentage, so 5 of 20 reads as 25%.
    /// </summary>
    public string ShareText => _total == 0 ? "" : $"{(double)_dto.Count / _total:P0}";

    /// <summary>
    /// Never narrower than 4 so a zero count still shows a stub; a full share is 220 wide, so 5 of
    /// 20 gives 55, and a zero total gives the 4-wide stub.
    /// </summary>
    public double BarWidth => _total == 0 ? 4 : Math.Max(4, (double)_dto.Count / _total * 220);
}

// ---------------------------------------------------------------- losses

/// <summary>One lost-deal reason as a row with its share-of-total bar.</summary>
public sealed class LossRow
{
    public LossRow(LossReasonDto dto) => Dto = dto;

    public LossReasonDto Dto { get; }

    /// <summary>
    /// The resource key is "Loss" joined to the reason value.
    /// </summary>
    public string Label => LanguageLocalizer.Instance["Loss" + Dto.Reason];

    public int Count => Dto.Count;

    public string ShareText => $"{Dto.Share:P0}";

    /// <summary>
    /// Share is taken as a 0–1 fraction scaled to a 220-wide bar, never narrower than 4; a share of
    /// 0.3 gives 66.
    /// </summary>
    public double BarWidth => Math.Max(4, Dto.Share * 220);
}

// ---------------------------------------------------------------- sources

/// <summary>One acquisition source: how many leads it produced, how many became clients, and the rate that tells the two apart.</summary>
public sealed class SourceRow
{
    private readonly SourcePerformanceDto _dto;

    public SourceRow(SourcePerformanceDto dto) => _dto = dto;

    /// <summary>
    /// The source value's own name is used as the resource key.
    /// </summary>
    public string Label => LanguageLocalizer.Instance[_dto.Source.ToString()];

    public int Total => _dto.Total;

    public int Won => _dto.Won;

    public int Lost => _dto.Lost;

    public int Open => _dto.Open;

    /// <summary>The conversion rate as a rounded percentage, for the column.</summary>
    public string ConversionText => $"{_dto.ConversionRate * 100:0}%";

    /// <summary>The conversion rate as a 0–1 fraction, for the share bar.</summary>
    public double ConversionShare => _dto.ConversionRate;

    /// <summary>A band of the rate, so the reader sees at a glance which channel converts well and which does not.</summary>
    public string BrushKey => _dto.ConversionRate switch
    {
        >= 0.50 => "GreenBrush",
        >= 0.20 => "GoldBrush",
        _ => "RedBrush"
    };
}

// ---------------------------------------------------------------- funnel

/// <summary>One lead stage as a row: how many leads sit in it right now, how many ever reached it, and how many of those went on.</summary>
public sealed class StageRow
{
    private readonly StageConversionDto _dto;

    public StageRow(StageConversionDto dto) => _dto = dto;

    /// <summary>
    /// The stage value's own name is used as the resource key.
    /// </summary>
    public string Label => LanguageLocalizer.Instance[_dto.Status.ToString()];

    /// <summary>How many leads are sitting in this stage right now.</summary>
    public int AtStage => _dto.AtStage;

    /// <summary>How many leads ever reached this stage or got past it.</summary>
    public int Reached => _dto.ReachedOrPassed;

    /// <summary>How many of those who reached it went on to the next stage, as a rounded percentage; a dash when there is no rate.</summary>
    public string PassRateText
        => _dto.PassRate is { } rate ? $"{rate * 100:0}%" : "—";

    /// <summary>The pass-through rate as a 0–1 fraction, for the bar behind the percentage.</summary>
    public double PassShare => _dto.PassRate ?? 0;
}

// ---------------------------------------------------------------- agents

/// <summary>One agent's recorded activity.</summary>
public sealed class AgentRow
{
    private readonly AgentActivityDto _dto;

    public AgentRow(AgentActivityDto dto) => _dto = dto;

    /// <summary>The agent's user name.</summary>
    public string UserName => _dto.UserName;

    public int Interactions => _dto.Interactions;

    public int Calls => _dto.Calls;

    public int Meetings => _dto.Meetings;

    public int FollowUpsCompleted => _dto.FollowUpsCompleted;

    /// <summary>How many clients are assigned to them.</summary>
    public int OwnedClients => _dto.OwnedClients;
}
