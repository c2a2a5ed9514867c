using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Ai;
using CytaVex.Apps.MVVM.Services.Data;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.Ai;

public class AiSettingsTabViewModel : CytaVex.Apps.MVVM.ViewModels.PagedListViewModelBase
{
    private readonly AiGate   _gate;
    private readonly IAiConsentStore      _store;
    private readonly IAiProvider?         _provider;
    private readonly IAiSecretStore?      _secrets;
    private readonly IAiUsageAppService?  _usage;

    private AiUsageBreakdown _breakdown;
    private List<AiUsageRow> _allUsage = new();

    /// <summary>
    /// Optional services may be null; each action that needs one checks it and stops or reports
    /// "AiTestUnavailable", so the tab still opens without a provider, key store or usage service.
    /// </summary>
    public AiSettingsTabViewModel(AiGate gate, IAiConsentStore store, IAiProvider? provider = null, IAiSecretStore? secrets = null, IAiUsageAppService? usage = null)
    {
        UsageBreakdowns = new[]
        {
            new AiUsageBreakdown("AiUsageByMonth",   store => store.ByMonthAsync()),
            new AiUsageBreakdown("AiUsageByPurpose", store => store.ByPurposeAsync()),
            new AiUsageBreakdown("AiUsageByUser",    store => store.ByUserAsync()),
        };
        _gate     = gate;
        _store    = store;
        _provider = provider;
        _secrets  = secrets;
        _usage    = usage;
        RefreshUsageCommand = ReactiveCommand.CreateFromTask(RefreshUsageAsync);
        PurgeUsageCommand   = ReactiveCommand.CreateFromTask(PurgeUsageAsync);
        SaveKeyCommand      = ReactiveCommand.CreateFromTask(SaveKeyAsync);
        ClearKeyCommand     = ReactiveCommand.Create(ClearKey);
        GiveConsentCommand      = ReactiveCommand.Create(GiveConsent);
        WithdrawConsentCommand  = ReactiveCommand.Create(WithdrawConsent);
        TestConnectionCommand   = ReactiveCommand.CreateFromTask(TestConnectionAsync);
        // Runs before the two subscriptions below, so loading IsExtendedSharing and
        // IsLeadScoringEnabled from storage here never writes them straight back.
        Refresh();
        // Ne réagit qu'au changement *effectif* : `WhenAnyValue` émet aussi la valeur courante à l'abonnement.
        this.WhenAnyValue(x => x.IsExtendedSharing).Skip(1).Subscribe(_ => ApplySharingLevel());
        this.WhenAnyValue(x => x.IsLeadScoringEnabled).Skip(1).Subscribe(_ => ApplyLeadScoring());
        // Set last because the setter starts a usage load that reads _usage. This assignment is
        // also the first load of the table.
        UsageBreakdown = UsageBreakdowns[0];
    }

    public string ConsentText => "L'assistant transmet à un fournisseur d'intelligence artificielle situé hors d'Algérie "
        + "les seules données nécessaires à la fonction que vous demandez — et rien d'autre. Chaque fonction indique les "
        + "champs qu'elle envoie.\n\n"
        + "Ne sont jamais transmis : pièces d'identité, coordonnées bancaires, mots de passe, données de santé.\n\n"
        + "Finalité : vous proposer un texte, un résumé ou un classement, que vous restez libre de refuser. Toute "
        + "proposition de l'assistant porte la mention « IA » tant que vous ne l'avez pas validée.\n\n"
        + "Vous pouvez retirer ce consentement à tout moment depuis cet écran : les fonctions d'assistance disparaissent "
        + "alors immédiatement et plus aucune donnée n'est transmise.";

    /// <summary>Regroupements proposés pour l'estimation de la consommation.</summary>
    public IReadOnlyList<AiUsageBreakdown> UsageBreakdowns { get; }

    /// <summary>Regroupement actuellement affiché : le changer relance le calcul.</summary>
    public AiUsageBreakdown UsageBreakdown
    {
        get => _breakdown;
        set
        {
            this.RaiseAndSetIfChanged(ref _breakdown, value);
            // The task is discarded, but RefreshUsageAsync catches every exception into
            // UsageResult, so a failed read shows as text instead of escaping.
            _ = RefreshUsageAsync();
        }
    }

    /// <summary>Lignes de l'estimation pour la page courante (recalculée depuis <see cref="_allUsage"/> à chaque changement de page).</summary>
    [ReactiveAttribute] public ObservableCollection<AiUsageRow> UsageRows { get; private set; } = new();
    /// <summary>Recalcule la page courante depuis la liste complète — pas d'aller-retour base pour changer de page, c'est déjà tout en mémoire.</summary>
    protected override Task LoadPageAsync()
    {
        SliceUsage();
        return Task.CompletedTask;
    }

    private void SliceUsage()
    {
        // Page actuellement affichée vide (lignes supprimées entre-temps) : on revient à la première.
        if (CurrentPage > 1 && PageSkipCount >= _allUsage.Count)
            CurrentPage = 1;

        UsageRows = new ObservableCollection<AiUsageRow>(_allUsage.Skip(PageSkipCount).Take(PageSize));
        HasUsage = _allUsage.Count > 0;
        // Receives the full count for the pager and the count actually shown on this page, which
        // is smaller on the last page.
        UpdatePagingTotals(_allUsage.Count, UsageRows.Count);
    }
    /// <summary>Faux tant qu'aucune ligne n'a été comptée : l'écran explique le comportement plutôt que d'afficher un tableau vide.</summary>
    [ReactiveAttribute] public bool HasUsage { get; private set; }
    [ReactiveAttribute] public string UsageResult { get; private set; } = string.Empty;

    public ReactiveCommand<Unit, Unit> RefreshUsageCommand { get; }
    public ReactiveCommand<Unit, Unit> PurgeUsageCommand    { get; }

    private async Task RefreshUsageAsync()
    {
        if (_usage is null)
            return;
        try
        {
            var read = await UsageBreakdown.Read(_usage);
            // The whole result is kept in memory, so later page changes only re-slice this list.
            _allUsage = read.Select(row => new AiUsageRow(row)).ToList();
            // A new grouping or a fresh read can have a different row count, so paging restarts at
            // the first page.
            CurrentPage = 1;
            SliceUsage();
            UsageResult = string.Empty;
        }
        catch (Exception ex) { UsageResult = ex.Message; }
    }

    private async Task PurgeUsageAsync()
    {
        if (_usage is null)
            return;
        try
        {
            // Only the confirmed deletion callback sets this. If the user cancels, AskAsync
            // returns false and the method leaves before any message is written.
            var removed = 0;
            if (!await CytaVex.Apps.MVVM.Services.Data.ConfirmedDeletion.AskAsync(
                    CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["PurgeAiUsageConfirm"],
                    async () => removed = await _usage.PurgeOlderThanAsync(24),
                    CytaVex.Apps.MVVM.Controls.ViewModels.ConfirmationNature.Destructive))
                return;
            // Reloads the table so the purged rows disappear and SliceUsage can pull back a page
            // that is now empty.
            await RefreshUsageAsync();
            UsageResult = CytaVex.Apps.MVVM.Services.Data.Plural.Sentence(removed, "AiUsagePurgedOne", "AiUsagePurgedMany");
        }
        catch (Exception ex) { UsageResult = ex.Message; }
    }

    /// <summary>Nom du fournisseur d'IA actif.</summary>
    public string ProviderName => _provider?.DisplayName ?? CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["AiNoProvider"];

    [ReactiveAttribute] public bool IsEnabled { get; private set; }

    /// <summary>Trace du consentement : qui, quand. Vide s'il n'est pas donné.</summary>
    [ReactiveAttribute] public string ConsentTrace { get; private set; } = string.Empty;

    /// <summary>Vrai quand le consentement ne peut pas être donné.</summary>
    [ReactiveAttribute] public bool IsRefusedToNonAdministrator { get; private set; }

    /// <summary>Niveau de partage : les champs marqués sensibles ne sont envoyés que s'il est coché.</summary>
    [ReactiveAttribute] public bool IsExtendedSharing { get; set; }

    /// <summary>Score des prospects : activable séparément pour chaque poste (sauvegardé en réglages de l’appareil).</summary>
    [ReactiveAttribute] public bool IsLeadScoringEnabled { get; set; }

    /// <summary>Résultat du dernier test, pour confirmer que le fournisseur répond.</summary>
    [ReactiveAttribute] public string TestResult { get; private set; } = string.Empty;

    public ReactiveCommand<Unit, Unit> GiveConsentCommand     { get; }
    public ReactiveCommand<Unit, Unit> WithdrawConsentCommand { get; }
    public ReactiveCommand<Unit, Unit> TestConnectionCommand  { get; }

    public ReactiveCommand<Unit, Unit> SaveKeyCommand  { get; }
    public ReactiveCommand<Unit, Unit> ClearKeyCommand { get; }

    /// <summary>Clé saisie. Jamais affichée : elle ne sert qu'à valider puis à enregistrer.</summary>
    [ReactiveAttribute] public string ApiKeyEntry { get; set; } = string.Empty;

    /// <summary>Une clé personnelle est enregistrée.</summary>
    [ReactiveAttribute] public bool HasOwnKey { get; private set; }

    /// <summary>Issue de la dernière validation.</summary>
    [ReactiveAttribute] public string KeyResult { get; private set; } = string.Empty;

    /// <summary>Quota du fournisseur, affiché s'il en a un — sans jamais inventer une valeur.</summary>
    [ReactiveAttribute] public string QuotaText { get; private set; } = string.Empty;

    /// <summary>Vrai quand le quota est atteint ou tout près : la couleur d'avertissement s'impose.</summary>
    [ReactiveAttribute] public bool IsQuotaWarning { get; private set; }

    private void Refresh()
    {
        IsEnabled  = _gate.IsAvailable;
        IsRefusedToNonAdministrator = !_gate.CanGiveConsent;
        IsExtendedSharing = _store.SharingLevel == AiSharingLevel.Extended;
        // Lead scoring is read from the device settings, not from the consent store, so each
        // workstation keeps its own choice.
        IsLeadScoringEnabled = AppSettingsManager.Instance.Settings.AiLeadScoringEnabled;
        this.RaisePropertyChanged(nameof(ProviderName));
        HasOwnKey = _secrets?.ApiKey is not null;
        // A provider with no quota source counts as unlimited. That leaves QuotaText empty and the
        // warning off instead of showing a made-up figure.
        var quota = (_provider as IAiQuotaSource)?.Quota ?? AiQuota.Unlimited;
        IsQuotaWarning = quota.IsNearlyExhausted || quota.IsExhausted;
        QuotaText = quota.IsUnlimited ? string.Empty :
            string.Format(CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["AiQuotaRemaining"], quota.Remaining, quota.Limit);
        // Stored in UTC and shown in local time. Empty when no consent is recorded, including
        // right after a withdrawal.
        ConsentTrace = _store.Consent is { } consent
            ? string.Format(CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["AiConsentTrace"],
                            consent.UserName, consent.GivenAtUtc.ToLocalTime().ToString("dd/MM/yyyy HH:mm"))
            : string.Empty;
    }

    private void GiveConsent()
    {
        // Checked again here, not only through IsRefusedToNonAdministrator, because the command
        // itself is always executable. The refusal goes to TestResult, the message area this
        // screen already shows.
        if (!_gate.CanGiveConsent) { TestResult = CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["AiConsentNeedsAdministrator"]; return; }
        _store.GiveConsent();
        Refresh();
    }

    private void WithdrawConsent()
    {
        _store.WithdrawConsent();
        // Clears an earlier test outcome so a past success is not left on screen once data can no
        // longer be sent.
        TestResult = string.Empty;
        // Re-reads the gate so IsEnabled and the consent trace reflect the withdrawal at once.
        Refresh();
    }

    private async Task TestConnectionAsync()
    {
        if (_provider is null || !_gate.IsAvailable) { TestResult = CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["AiTestUnavailable"]; return; }
        // Shown before the await so the user sees progress while the provider answers.
        TestResult = CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["AiTestRunning"];
        var answer = await _provider.TestAsync();
        TestResult = answer.Succeeded ? CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["AiTestSucceeded"] : string.Format(CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["AiTestFailed"], answer.Failure);
    }

    /// <summary>Teste la clé saisie, et ne l'enregistre que <b>si le fournisseur l'accepte</b>.</summary>
    private async Task SaveKeyAsync()
    {
        if (_secrets is null || _provider is not IAiKeyValidator validator) { KeyResult = CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["AiTestUnavailable"]; return; }
        // Surrounding spaces from a paste are removed before validation, so the stored key is the
        // trimmed one.
        var candidate = ApiKeyEntry?.Trim();
        if (string.IsNullOrEmpty(candidate))
            return;
        KeyResult = CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["AiTestRunning"];
        var answer = await validator.ValidateAsync(candidate);
        if (!answer.Succeeded)
        {
            // Rien n'est conservé : une clé refusée n'a pas à trainer sur le poste.
            KeyResult = string.Format(CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["AiKeyRefused"], answer.Failure);
            return;
        }
        // Reached only after the provider accepted this exact trimmed value.
        _secrets.Save(candidate);
        // The entry is cleared once saved so the key does not stay in the bound field.
        ApiKeyEntry = string.Empty;
        KeyResult = CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["AiKeyAccepted"];
        // Refreshes HasOwnKey and the quota, which can depend on the key just saved.
        Refresh();
    }

    private void ClearKey()
    {
        // With no secret store nothing is cleared, but the entry and message still reset, and
        // Refresh keeps HasOwnKey false.
        _secrets?.Clear();
        ApiKeyEntry = string.Empty;
        KeyResult = CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["AiKeyCleared"];
        Refresh();
    }

    /// <summary>
    /// Called by the subscription on each real toggle. Unchecked maps to Default, so sensitive
    /// fields stop being sent at once.
    /// </summary>
    public void ApplySharingLevel() => _store.SharingLevel = IsExtendedSharing ? AiSharingLevel.Extended : AiSharingLevel.Default;

    public void ApplyLeadScoring()
    {
        var settings = AppSettingsManager.Instance;
        settings.Settings.AiLeadScoringEnabled = IsLeadScoringEnabled;
        // Saved on every toggle, not batched, so the choice survives even if the screen closes
        // without a separate save.
        settings.SaveSettings();
    }
}

/// <summary>Modèle installé : nom et taille lisible seulement.</summary>
public sealed class EngineModelRow
{
    public EngineModelRow(LocalAiModel model)
    {
        Name = model.Name;
        // Uses decimal gigabytes (1e9 bytes) and the interface culture. For example, 4 200 000 000
        // bytes shows as "4.2 Go" or "4,2 Go" depending on culture. A size of zero or less means
        // unknown and shows as a dash.
        SizeText = model.SizeBytes <= 0 ? "—" : (model.SizeBytes / 1e9).ToString("0.0", CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance.Culture) + " Go";
    }

    public string Name { get; }
    public string SizeText { get; }
}
