/*
 * Settings tab for the local AI engine. It reads and writes AppSettingsManager settings directly
 * and talks to the engine over one shared HttpClient. On load it decides whether the stored model
 * is a catalogue model or a custom one; when the engine is enabled, it also asks the engine for
 * its installed models and marks each catalogue row installed or missing. Switching, choosing a
 * model, downloading and the custom-model field each save settings at once, and after engine state
 * changes RaiseState re-announces the computed flags. Indexing runs as named background work.
 */
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reactive;
using System.Reactive.Linq;
using CytaVex.Ai;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.Ai;

/// <summary>
/// The local AI engine (an Ollama server at <c>AiLocalBaseUrl</c>): switching it on or off, its
/// state, the catalogue models it holds, choosing the conversation model, downloading a model,
/// and indexing the records for the search by meaning.
/// </summary>
public class LocalEngineTabViewModel : LazyLoadedViewModelBase
{
    /// <summary>
    /// One client serves all instances. The 30-minute timeout leaves room for a non-streamed model
    /// pull, which answers only once the download has finished.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(30) };
    /// <summary>
    /// Finish time of the last index run started from this view, kept in memory only; null shows
    /// the never-indexed text.
    /// </summary>
    private DateTime? _lastIndex;

    public LocalEngineTabViewModel()
    {
        var settings = AppSettingsManager.Instance.Settings;
        IsEnabled = settings.AiLocalEnabled;
        LocalBaseUrl = settings.AiLocalBaseUrl;
        // A blank stored model falls back to the catalogue's default conversation model.
        LocalModel = string.IsNullOrWhiteSpace(settings.AiLocalModel) ? LocalAiCatalog.DefaultConversationModel : settings.AiLocalModel;

        // Catalogue entries are split once into conversation rows and helper rows; MarkSelection
        // only ever marks conversation rows.
        var rows = LocalAiCatalog.Entries.Select(entry => new CatalogModelRow(entry)).ToList();
        ConversationModels = [.. rows.Where(row => row.IsConversation)];
        HelperModels = [.. rows.Where(row => !row.IsConversation)];

        EnableCommand = ReactiveCommand.CreateFromTask(() => SwitchAsync(true));
        DisableCommand = ReactiveCommand.CreateFromTask(() => SwitchAsync(false));
        RefreshEngineCommand = ReactiveCommand.CreateFromTask(RefreshAsync);
        ChooseModelCommand = ReactiveCommand.CreateFromTask<CatalogModelRow>(row => ChooseAsync(row.Name));
        // Entering custom mode clears the mark on every conversation row without changing
        // LocalModel.
        ChooseCustomModelCommand = ReactiveCommand.Create(() => { IsCustomModel = true; MarkSelection(); });
        DownloadModelCommand = ReactiveCommand.CreateFromTask<CatalogModelRow>(DownloadAsync);
        IndexNowCommand = ReactiveCommand.Create(IndexNow);

        // A model typed in the "other" field becomes the conversation model.
        this.WhenAnyValue(x => x.LocalModel)
            .Where(_ => IsCustomModel)
            .Subscribe(model =>
            {
                // Edits to LocalModel are saved, trimmed, only while custom mode is on.
                // ChooseAsync turns custom mode off before it sets LocalModel, so a catalogue
                // choice is not saved a second time here.
                AppSettingsManager.Instance.Settings.AiLocalModel = model?.Trim();
                // The save is started but not awaited.
                _ = AppSettingsManager.Instance.SaveSettings();
            });
        BeginLoading();
    }

    public BackgroundWorkService Work => BackgroundWorkService.Instance;

    [Reactive] public bool IsEnabled { get; private set; }
    [Reactive] public string LocalBaseUrl { get; set; }
    [Reactive] public string LocalModel { get; set; }
    [Reactive] public bool IsCustomModel { get; private set; }
    [Reactive] public bool IsChecking { get; private set; }
    [Reactive] public bool IsReachable { get; private set; }
    [Reactive] public bool IsBusy { get; private set; }
    [Reactive] public string Result { get; private set; } = string.Empty;
    [Reactive] public string PullFailure { get; private set; } = string.Empty;
    [Reactive] public string StatusText { get; private set; } = string.Empty;

    /// <summary>
    /// An empty base URL counts as not configured; RefreshAsync and DownloadAsync then stop before
    /// sending any request.
    /// </summary>
    public bool IsNotConfigured => string.IsNullOrWhiteSpace(LocalBaseUrl);
    /// <summary>
    /// Active and unreachable never hold together, and both are false while a check runs. None of
    /// these three flags notifies on its own, hence RaiseState.
    /// </summary>
    public bool IsActive => IsEnabled && !IsChecking && IsReachable;
    public bool IsUnreachable => IsEnabled && !IsChecking && !IsReachable && !IsNotConfigured;

    public ObservableCollection<CatalogModelRow> ConversationModels { get; }
    public ObservableCollection<CatalogModelRow> HelperModels { get; }
    [Reactive] public ObservableCollection<EngineModelRow> Models { get; private set; } = [];
    public bool HasModels => Models.Count > 0;

    /// <summary>
    /// Shows the recorded time as day/month/year with hours and minutes.
    /// </summary>
    public string LastIndexText => _lastIndex is { } at
        ? string.Format(LanguageLocalizer.Instance["AiLocalLastIndexFormat"], at.ToString("dd/MM/yyyy HH:mm"))
        : LanguageLocalizer.Instance["AiLocalNeverIndexed"];

    public ReactiveCommand<Unit, Unit> EnableCommand { get; }
    public ReactiveCommand<Unit, Unit> DisableCommand { get; }
    public ReactiveCommand<Unit, Unit> RefreshEngineCommand { get; }
    public ReactiveCommand<CatalogModelRow, Unit> ChooseModelCommand { get; }
    public ReactiveCommand<Unit, Unit> ChooseCustomModelCommand { get; }
    public ReactiveCommand<CatalogModelRow, Unit> DownloadModelCommand { get; }
    public ReactiveCommand<Unit, Unit> IndexNowCommand { get; }

    protected override async Task OnLoadAsync()
    {
        // Loaded(false) and Loaded(true) bracket the whole setup, so the engine check, when
        // enabled, falls inside it.
        Loaded(false);
        // A stored model absent from the catalogue puts the tab in custom mode, so no catalogue
        // row is marked.
        IsCustomModel = !LocalAiCatalog.Holds(LocalModel);
        MarkSelection();
        if (IsEnabled) await RefreshAsync();
        RaiseState();
        Loaded(true);
    }

    private async Task SwitchAsync(bool enabled)
    {
        // The setting is saved before the visible state changes. Enabling triggers an engine check
        // right away; disabling leaves the last model list as it was.
        AppSettingsManager.Instance.Settings.AiLocalEnabled = enabled;
        await AppSettingsManager.Instance.SaveSettings();
        IsEnabled = enabled;
        Result = LanguageLocalizer.Instance[enabled ? "AiLocalEnabledResult" : "AiLocalDisabledResult"];
        if (enabled) await RefreshAsync();
        RaiseState();
    }

    /// <summary>Asks the engine which models it holds, and marks each catalogue row.</summary>
    public async Task RefreshAsync()
    {
        if (IsNotConfigured)
        {
            StatusText = LanguageLocalizer.Instance["AiLocalNotConfigured"];
            RaiseState();
            return;
        }

        // While IsChecking is true, both the active and the unreachable flags read false.
        IsChecking = true;
        RaiseState();
        try
        {
            // A provider is built for each check from the current URL and model, so an edited URL
            // takes effect on the next refresh.
            var provider = new LocalAiProvider(Http, () => new LocalAiSettings(LocalBaseUrl, LocalModel, null, null));
            var installed = await provider.ListModelsAsync();
            Models = new ObservableCollection<EngineModelRow>(installed.Select(model => new EngineModelRow(model)));
            foreach (var row in ConversationModels.Concat(HelperModels))
            {
                // Names are matched with SameModel rather than plain equality; a catalogue row the
                // engine lacks is marked missing with size 0.
                var held = installed.FirstOrDefault(model => LocalAiCatalog.SameModel(model.Name, row.Name));
                row.Apply(held is null ? EngineModelPresence.Missing : EngineModelPresence.Installed, held?.SizeBytes ?? 0);
            }
            IsReachable = true;
            StatusText = LanguageLocalizer.Instance["AiLocalActive"];
        }
        catch (Exception ex)
        {
            // Any failure clears the engine list and shows the URL together with the error
            // message; catalogue rows keep their marks from the last successful check.
            IsReachable = false;
            Models = [];
            StatusText = string.Format(LanguageLocalizer.Instance["AiLocalUnreachableFormat"], LocalBaseUrl, ex.Message);
        }
        // Reset after both outcomes, since the catch does not rethrow.
        IsChecking = false;
        RaiseState();
    }

    private async Task ChooseAsync(string model)
    {
        // Custom mode is turned off first, so the LocalModel subscription does not save the choice
        // a second time.
        IsCustomModel = false;
        LocalModel = model;
        AppSettingsManager.Instance.Settings.AiLocalModel = model;
        await AppSettingsManager.Instance.SaveSettings();
        MarkSelection();
    }

    /// <summary>Has the engine pull the model, then reads its list again.</summary>
    private async Task DownloadAsync(CatalogModelRow row)
    {
        if (IsNotConfigured) return;
        IsBusy = true;
        PullFailure = string.Empty;
        Result = string.Format(LanguageLocalizer.Instance["AiLocalDownloadingFormat"], row.Name);
        try
        {
            // Posts to the engine's pull endpoint, trimming a trailing slash so the path is not
            // doubled; stream false asks for a single reply at the end.
            using var response = await Http.PostAsJsonAsync(LocalBaseUrl.TrimEnd('/') + "/api/pull", new { name = row.Name, stream = false });
            // A non-success status throws here and becomes the failure message below.
            response.EnsureSuccessStatusCode();
            Result = string.Format(LanguageLocalizer.Instance["AiLocalDownloadedFormat"], row.Name);
        }
        catch (Exception ex)
        {
            PullFailure = string.Format(LanguageLocalizer.Instance["AiLocalDownloadFailedFormat"], row.Name, ex.Message);
            Result = string.Empty;
        }
        IsBusy = false;
        // Re-reads the engine after both success and failure, so a downloaded model shows as
        // installed.
        await RefreshAsync();
    }

    /// <summary>Indexes every record in the background; the work banner shows its progress.</summary>
    private void IndexNow()
    {
        // The label and the "semantic-index" key go to TryRun; the indexer is resolved anew inside
        // each run.
        Work.TryRun(LanguageLocalizer.Instance["AiLocalIndexing"], "semantic-index", async (_, token) =>
        {
            var outcome = await ApplicationServiceProvider.CreatePerCallService<ISemanticIndexer>().RunAsync(null, token);
            // The time is recorded whether or not indexing succeeded; a failed run returns the
            // indexer's Unavailable text as the work result.
            _lastIndex = DateTime.Now;
            this.RaisePropertyChanged(nameof(LastIndexText));
            return outcome.Succeeded
                ? string.Format(LanguageLocalizer.Instance["AiLocalIndexedFormat"], outcome.Indexed)
                : outcome.Unavailable;
        });
    }

    private void MarkSelection()
    {
        // In custom mode every row is unmarked; otherwise a row is marked when SameModel matches
        // it to LocalModel.
        foreach (var row in ConversationModels)
            row.IsSelected = !IsCustomModel && LocalAiCatalog.SameModel(LocalModel ?? string.Empty, row.Name);
    }

    private void RaiseState()
    {
        this.RaisePropertyChanged(nameof(IsNotConfigured));
        this.RaisePropertyChanged(nameof(IsActive));
        this.RaisePropertyChanged(nameof(IsUnreachable));
        this.RaisePropertyChanged(nameof(HasModels));
    }
}
