/*
 * Builds a read-only legal summary for one sold apartment: an encumbrance flag, the current step
 * or status of its legal chain, and chip colour keys. LoadAsync first asks the mortgage service
 * whether the apartment is encumbered for delivery. It then fetches every chain with a null filter
 * and keeps the first one whose ApartmentId matches. The chain's id feeds OpenChainCommand, which
 * opens the chain detail and then reloads. The command does nothing before a load has found a
 * chain.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Legal;
using CytaVex.Modularity;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;

/// <summary>
/// Synthèse juridique d'un bien vendu affichée en lecture seule :
/// l'étape courante de la chaîne + un bandeau « grevée » tant qu'une mainlevée manque.
/// </summary>
public sealed class ApartmentLegalSection : ReactiveObject
{
    private readonly Guid _apartmentId;
    /// <summary>
    /// Filled by LoadAsync when a matching chain is found; Guid.Empty stops OpenChainCommand from
    /// opening anything.
    /// </summary>
    private Guid _chainId;

    public ApartmentLegalSection(Guid apartmentId)
    {
        _apartmentId = apartmentId;
        OpenChainCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            var entityUi = ApplicationServiceProvider.ResolveService<IEntityUi>();
            if (_chainId == Guid.Empty || !entityUi.CanOpen("legalchain"))
            {
                return;
            }

            await entityUi.OpenDetailAsync(new EntityRef("legalchain", _chainId), null);
            await LoadAsync();
        });
    }

    [Reactive] public bool HasLegalChain { get; set; }
    [Reactive] public string StepText { get; set; } = string.Empty;
    /// <summary>
    /// The blue default matches the accent LoadAsync falls back to when no other case applies.
    /// </summary>
    [Reactive] public string ChipBgKey { get; set; } = ChipPalette.Soft("BlueBrush");
    [Reactive] public string ChipFgKey { get; set; } = ChipPalette.Strong("BlueBrush");
    [Reactive] public bool IsEncumbered { get; set; }

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> OpenChainCommand { get; }

    public async Task LoadAsync()
    {
        try
        {
            // This is queried before and apart from the chain lookup, so the encumbrance banner
            // can be set even when no chain matches.
            IsEncumbered = await ApplicationServiceProvider.ResolveService<IMortgageService>()
                .IsEncumberedForDeliveryAsync(_apartmentId);

            var chains = await ApplicationServiceProvider.ResolveService<ILegalChainService>()
                .GetChainsAsync(null);
            // The filtering happens in memory, and only the first matching chain is used.
            var chain = chains.FirstOrDefault(row => row.ApartmentId == _apartmentId);
            if (chain is null)
            {
                HasLegalChain = false;
                return;
            }

            _chainId = chain.Id;
            // An active chain shows its current step kind under the key "LegalStep" plus that
            // kind, and the kind is empty when CurrentStep is null; other statuses use
            // "LegalChain" plus the status name.
            StepText = chain.Status == LegalChainStatus.Active
                ? LanguageLocalizer.Instance[$"LegalStep{chain.CurrentStep?.Kind}"]
                : LanguageLocalizer.Instance[$"LegalChain{chain.Status}"];

            // Status outranks the flags, and critical outranks late: for example, an active chain
            // that is both critical and late gets RedBrush.
            var accent = chain.Status == LegalChainStatus.Completed ? "GreenBrush"
                : chain.Status == LegalChainStatus.Sold ? "GrayBrush"
                : chain.IsCritical ? "RedBrush"
                : chain.IsLate ? "GoldBrush"
                : "BlueBrush";
            ChipBgKey = ChipPalette.Soft(accent);
            ChipFgKey = ChipPalette.Strong(accent);
            HasLegalChain = true;
        }
        catch (Exception ex)
        {
            // Errors are only logged, so values set before the failure, such as IsEncumbered, keep
            // what they were given.
            AppLog.Error(ex, "Situation juridique du bien {ApartmentId}", _apartmentId);
        }
    }
}
