using System.Reactive;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Ai;
using CytaVex.Modularity;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Ai.ViewModels;

/// <summary>
/// A quick-access link rendered under an assistant answer, opening the record it designates.
/// </summary>
public sealed class ChatLink
{
    public ChatLink(string label, EntityRef target)
    {
        Label = label;
        Target = target;
        OpenCommand = ReactiveCommand.CreateFromTask(OpenAsync);
    }

    public string Label { get; }

    public EntityRef Target { get; }

    public ReactiveCommand<Unit, Unit> OpenCommand { get; }

    private async Task OpenAsync()
    {
        try
        {
            // Failures while resolving or opening are logged as warnings and never reach the
            // command.
            var ui = CytaVex.Apps.MVVM.Services.Application.ApplicationServiceProvider.ResolveService<IEntityUi>();

            // Entity types the UI cannot open are skipped silently.
            if (ui.CanOpen(Target.EntityType))
                await ui.OpenDetailAsync(Target);
        }
        catch (Exception ex)
        {
            AppLog.Warning(ex, "Ouverture d'une fiche depuis l'assistant");
        }
    }
}

/// <summary>
/// A detected extract, rendered as a small read-only grid under the answer.
/// </summary>
public sealed class ChatTable
{
    public ChatTable(AiTable table)
    {
        Columns = table.Columns;
        // At most MaxRows rows are kept; the footer still reports the full count.
        Rows = [.. table.Rows.Take(MaxRows)];

        // With 10 source rows the footer reads as 6 of 10; with 4 rows it gives the plain count 4.
        Footer = table.Rows.Count > Rows.Count
            ? string.Format(LanguageLocalizer.Instance["AiAnswerRowsCappedFormat"], Rows.Count, table.Rows.Count)
            : string.Format(LanguageLocalizer.Instance["AiAnswerRowsFormat"], table.Rows.Count);
    }

    public const int MaxRows = 6;

    public IReadOnlyList<string> Columns { get; }

    public IReadOnlyList<IReadOnlyList<AiCell>> Rows { get; }

    public string Footer { get; }
}

/// <summary>
/// One step of the step log attached to an answer, with its duration made readable.
/// </summary>
public sealed class ChatStep
{
    public ChatStep(AiStep step)
    {
        Label = step.Label;
        // Steps under 100 ms show no duration; 1250 ms gives " · 1.3 s" with the current culture's
        // decimal separator.
        Duration = step.Duration < TimeSpan.FromMilliseconds(100)
            ? string.Empty
            : $" · {step.Duration.TotalSeconds.ToString("0.0", LanguageLocalizer.Instance.Culture)} s";
    }

    public string Label { get; }

    public string Duration { get; }
}
