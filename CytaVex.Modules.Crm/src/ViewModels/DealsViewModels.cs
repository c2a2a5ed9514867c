/*
 * Wraps CRM DTOs in display items for pickers, the deals list and the pipeline board. Each item
 * keeps its DTO and computes its texts on every read, looking labels up in LanguageLocalizer at
 * that moment. Missing or zero values become empty strings or a dash.
 */
using CytaVex.Clients;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>Display item pairing a client with its ready-to-show label.</summary>
public sealed class ClientOption
{
    public ClientOption(Guid id, string name)
    {
        Id = id;
        Name = name;
    }

    public Guid Id { get; }
    public string Name { get; }
}

/// <summary>Display item pairing a property with its ready-to-show label.</summary>
public sealed class PropertyOption
{
    public PropertyOption(PropertyMatchDto dto, bool suitsClient)
    {
        Dto = dto;
        SuitsClient = suitsClient;
    }

    public PropertyMatchDto Dto { get; }
    public string Name => Dto.Name;
    public string ProjectName => Dto.ProjectName ?? string.Empty;
    /// <summary>
    /// When the property suits the client, the localized SuitsClient text is appended after a
    /// middle-dot separator.
    /// </summary>
    public string Label => SuitsClient ? Dto.Label + " · " + LanguageLocalizer.Instance["SuitsClient"] : Dto.Label;
    /// <summary>
    /// A zero price is treated as unknown and shown blank.
    /// </summary>
    public string PriceText => Dto.Price == 0m ? string.Empty : Money.Format(Dto.Price);
    /// <summary>
    /// Sizes of zero or less are blank; other sizes use N0 grouping with no decimals, so 1250 gives
    /// 1,250 m² in a culture that groups with commas.
    /// </summary>
    public string SizeText => Dto.Size <= 0 ? string.Empty : $"{Dto.Size:N0} m²";
    public bool SuitsClient { get; }
}

/// <summary>Display item for a deal pipeline stage.</summary>
public sealed class DealStageOption
{
    /// <summary>
    /// The resource key is stored instead of the text, so Label is looked up again on each read and
    /// follows the current language.
    /// </summary>
    private readonly string _resourceKey;

    public DealStageOption(DealStage value, string resourceKey)
    {
        _resourceKey = resourceKey;
        Value = value;
    }

    public DealStage Value { get; }
    public string Label => LanguageLocalizer.Instance[_resourceKey];
}

/// <summary>Display item for the deals list, pairing a deal with its ready-to-show texts.</summary>
public sealed class DealRow
{
    public DealRow(DealDto dto)
    {
        Dto = dto;
    }

    public DealDto Dto { get; }
    public string Title => Dto.Title;
    public string ClientName => Dto.ClientName;
    public string PropertyName => Dto.PropertyName ?? string.Empty;
    public bool HasProperty => !string.IsNullOrWhiteSpace(Dto.PropertyName);
    public string ProjectName => Dto.ProjectName ?? string.Empty;
    /// <summary>
    /// The key is the stage name after the DealStage prefix, the same scheme the overview page
    /// uses.
    /// </summary>
    public string StageLabel => LanguageLocalizer.Instance["DealStage" + Dto.Stage];
    /// <summary>
    /// Deals without an amount show a dash.
    /// </summary>
    public string AmountText => Dto.Amount is null ? "—" : Money.Format(Dto.Amount.Value);
    public bool IsOpen => Dto.IsOpen;
    public bool IsLost => Dto.Stage == DealStage.Lost;
    /// <summary>
    /// The label is set for any stage that has a reason, while HasLossReason also requires the Lost
    /// stage.
    /// </summary>
    public string LossLabel => Dto.LossReason != CytaVex.Clients.LossReason.None ? LanguageLocalizer.Instance["Loss" + Dto.LossReason] : string.Empty;
    public bool HasLossReason => IsLost && Dto.LossReason != CytaVex.Clients.LossReason.None;

    /// <summary>Accent role per stage — blue open, amber negotiating, green won, red lost.</summary>
    public string AccentBrushKey => Dto.Stage switch
    {
        DealStage.Won => "GreenBrush",
        DealStage.Lost => "RedBrush",
        DealStage.Negotiating => "GoldBrush",
        _ => "BlueBrush",
    };

    /// <summary>
    /// Both chip keys follow the accent role: Won green, Lost red, Negotiating gold, and every
    /// other stage blue.
    /// </summary>
    public string AccentBgKey => ChipPalette.Soft(AccentBrushKey);
    public string AccentFgKey => ChipPalette.Strong(AccentBrushKey);

    /// <summary>
    /// Unlike the overview page, a missing expected date is blank here rather than a dash;
    /// HasExpected reports the same null check.
    /// </summary>
    public string ExpectedText => Dto.ExpectedCloseDate is { } d ? d.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture) : string.Empty;
    public bool HasExpected => Dto.ExpectedCloseDate is not null;

    /// <summary>
    /// Requires both a score and a non-empty explanation, and that explanation is also the tooltip
    /// text.
    /// </summary>
    public bool HasScore => Dto.Score is not null && Dto.ScoreExplanation is { Length: > 0 };

    public string ScoreText => Dto.Score?.ToString() ?? string.Empty;

    public string ScoreTooltip => Dto.ScoreExplanation;

    /// <summary>Colour role by band — green hot, amber warm, grey cool.</summary>
    public string ScoreBrushKey => Dto.Score switch
    {
        >= 70 => "GreenBrush",
        >= 40 => "GoldBrush",
        _ => "GrayBrush",
    };

    /// <summary>
    /// Score bands: 70 and above is green, 40 up to below 70 is gold, and below 40 or no score is
    /// gray.
    /// </summary>
    public string ScoreBgKey => ChipPalette.Soft(ScoreBrushKey);
    public string ScoreFgKey => ChipPalette.Strong(ScoreBrushKey);
}

/// <summary>Display item for the pipeline board, one per stage column.</summary>
public sealed class DealPipelineColumn
{
    public DealPipelineColumn(DealStageCountDto dto)
    {
        Dto = dto;
    }

    public DealStageCountDto Dto { get; }
    public string Label => LanguageLocalizer.Instance["DealStage" + Dto.Stage];
    public int Count => Dto.Count;
    /// <summary>
    /// A stage column with a total value of zero shows no value text, while its count is shown as
    /// is.
    /// </summary>
    public string ValueText => Dto.Value == 0m ? string.Empty : Money.Format(Dto.Value);
}
