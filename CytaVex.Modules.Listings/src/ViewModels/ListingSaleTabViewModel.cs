using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Crm;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using CytaVex.Sales;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;

namespace CytaVex.Modules.Listings.ViewModels;

/// <summary>Gère le cycle de vente d'une annonce et affiche les devis du bien.</summary>
public class ListingSaleTabViewModel : LazyLoadedViewModelBase
{
    /// <summary>Service de gestion du cycle de vente d'une annonce.</summary>
    private readonly IListingSaleService _sales;
    /// <summary>Service applicatif de gestion des devis.</summary>
    private readonly IQuoteAppService _quotes;
    /// <summary>Annonce gérée.</summary>
    private readonly ListingDto _listing;
    /// <summary>Évite l'ouverture simultanée de plusieurs éditeurs de devis.</summary>
    private readonly SemaphoreSlim _navigationLock = new(1, 1);

    /// <summary>Initialise l'onglet de vente de l'annonce.</summary>
    /// <param name="sales">Service de gestion du cycle de vente d'une annonce.</param>
    /// <param name="quotes">Service applicatif de gestion des devis.</param>
    /// <param name="listing">Annonce gérée.</param>
    public ListingSaleTabViewModel(IListingSaleService sales, IQuoteAppService quotes, ListingDto listing)
    {
        _sales = sales;
        _quotes = quotes;
        _listing = listing;
        // No command gets a canExecute observable, so each method checks its own preconditions.
        // ReactiveCommand still refuses a new run while the same command is executing.
        NewQuoteCommand = ReactiveCommand.CreateFromTask(NewQuoteAsync);
        SendCommand = ReactiveCommand.CreateFromTask<ListingQuoteRow>(SendAsync);
        AcceptCommand = ReactiveCommand.CreateFromTask<ListingQuoteRow>(AcceptAsync);
        PrintCommand = ReactiveCommand.CreateFromTask<ListingQuoteRow>(PrintAsync);
        ConfirmSaleCommand = ReactiveCommand.CreateFromTask(ConfirmSaleAsync);
        CancelSaleCommand = ReactiveCommand.CreateFromTask(CancelSaleAsync);
        BeginLoading();
    }

    /// <summary>Devis du bien avec leur état d'affichage.</summary>
    [Reactive] public List<ListingQuoteRow> Rows { get; set; } = new();
    /// <summary>Vaut true si un devis existe pour le bien.</summary>
    public bool HasRows => Rows.Count > 0;
    /// <summary>Vaut true si le bien peut encore faire l'objet d'un devis.</summary>
    [Reactive] public bool CanQuote { get; set; }
    /// <summary>Vaut true si un devis accepté permet la vente.</summary>
    [Reactive] public bool CanConfirmSale { get; set; }
    /// <summary>Vaut true si la vente peut être annulée.</summary>
    [Reactive] public bool CanCancelSale { get; set; }
    /// <summary>Texte de l'accord retenu affiché sous la table des devis.</summary>
    [Reactive] public string AgreementText { get; set; } = string.Empty;
    /// <summary>Vaut true lorsqu'un accord est affiché.</summary>
    public bool HasAgreement => !string.IsNullOrEmpty(AgreementText);
    /// <summary>Retour utilisateur d'une action impossible sur un devis.</summary>
    [Reactive] public string InfoMessage { get; set; } = string.Empty;
    /// <summary>Vaut true lorsqu'une information doit être affichée.</summary>
    public bool HasInfo => !string.IsNullOrEmpty(InfoMessage);
    /// <summary>Commande de création d'un devis pour l'annonce.</summary>
    public ReactiveCommand<Unit, Unit> NewQuoteCommand { get; }
    /// <summary>Commande d'envoi d'un devis brouillon.</summary>
    public ReactiveCommand<ListingQuoteRow, Unit> SendCommand { get; }
    /// <summary>Commande d'acceptation d'un devis envoyé.</summary>
    public ReactiveCommand<ListingQuoteRow, Unit> AcceptCommand { get; }
    /// <summary>Commande d'impression d'un devis.</summary>
    public ReactiveCommand<ListingQuoteRow, Unit> PrintCommand { get; }
    /// <summary>Commande de vente de l'annonce après acceptation d'un devis.</summary>
    public ReactiveCommand<Unit, Unit> ConfirmSaleCommand { get; }
    /// <summary>Commande d'annulation de la vente.</summary>
    public ReactiveCommand<Unit, Unit> CancelSaleCommand { get; }

    /// <summary>Charge l'état de vente et les devis.</summary>
    protected override async Task OnLoadAsync()
    {
        // Loaded() is only reached when the refresh completes. If RefreshAsync throws, Loaded() is
        // never called.
        await RefreshAsync();
        Loaded();
    }

    /// <summary>Recharge l'état de vente et les devis.</summary>
    private async Task RefreshAsync()
    {
        var state = await _sales.GetStateAsync(_listing.Id);
        // A new list is assigned because [Reactive] only notifies from the setter. Changing the
        // existing list in place would leave the view stale.
        Rows = state.Quotes.Select(quote => new ListingQuoteRow(quote)).ToList();
        CanQuote = state.CanQuote;
        CanConfirmSale = state.CanConfirmSale;
        CanCancelSale = state.CanCancelSale;
        var accepted = state.AcceptedQuote;
        // With no accepted quote the text is empty, so HasAgreement is false. A Sold listing uses
        // the "sold to" format and any other state uses "agreed with". Both formats take the
        // client name and the exact price.
        AgreementText = accepted is null ? string.Empty : string.Format(
            LanguageLocalizer.Instance[state.Availability == ListingAvailabilityType.Sold ? "ListingSoldToFormat" : "ListingAgreedWithFormat"], accepted.ClientName,
            Money.Exact(accepted.ProposedPrice));
        // HasRows, HasAgreement and HasInfo are computed, not [Reactive], so assigning Rows,
        // AgreementText or InfoMessage does not notify them. Any path that changes those values
        // must end here or raise these names itself.
        this.RaisePropertyChanged(nameof(HasRows));
        this.RaisePropertyChanged(nameof(HasAgreement));
        this.RaisePropertyChanged(nameof(HasInfo));
    }

    /// <summary>Crée un devis pour le bien de l'annonce courante.</summary>
    private async Task NewQuoteAsync()
    {
        // WaitAsync(0) does not wait: while an editor is already open, a second click is dropped,
        // not queued. The return comes before the try, so Release in finally only runs after a
        // successful acquire.
        if (!await _navigationLock.WaitAsync(0))
        {
            return;
        }
        try
        {
            var quoteUi = ApplicationServiceProvider.ResolveService<IQuoteUi>();
            await quoteUi.OpenNewQuoteAsync(PropertyKind.Listing, _listing.Id);
            await RefreshAsync();
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Ouverture de l'éditeur de devis d'une annonce");
            DisplayError(exception.Message);
        }
        finally
        {
            _navigationLock.Release();
        }
    }

    /// <summary>Envoie un devis brouillon après confirmation de l'utilisateur.</summary>
    private async Task SendAsync(ListingQuoteRow? row)
    {
        // Only draft quotes can be sent. A null row can arrive from the command parameter.
        if ((row is null) || !row.IsDraft)
        {
            return;
        }
        // Without a classic desktop lifetime there is no owner window, so the action is skipped
        // without any message.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
        {
            return;
        }
        // The send and the refresh are passed to the confirmation dialog instead of running here.
        // Their errors are caught inside the lambda, so they never reach the command.
        var window = new ConfirmationWindow { DataContext = new ConfirmationViewModel(async () =>
        {
            try
            {
                // Clears any message left by an earlier attempt. HasInfo is only raised by the
                // RefreshAsync call below.
                InfoMessage = string.Empty;
                var result = await _quotes.SendAsync(row.Dto.Id);
                // A false Sent means the quote was held back rather than sent. The message is
                // shown and the state is still reloaded.
                if (!result.Sent)
                {
                    InfoMessage = LanguageLocalizer.Instance["QuoteSuspendedByValidation"];
                }
                await RefreshAsync();
            }
            catch (Exception exception) { DisplayError(exception.Message); }
        }, LanguageLocalizer.Instance["QuoteSendConfirm"], ConfirmationNature.Info,
            LanguageLocalizer.Instance["Send"]) };
        // Awaiting the dialog keeps the command executing until the window closes, which blocks
        // repeated clicks on the same command.
        await window.ShowDialog(lifetime.MainWindow!);
    }

    /// <summary>Accepte un devis envoyé.</summary>
    private async Task AcceptAsync(ListingQuoteRow? row)
    {
        // Only sent quotes are accepted, and this happens with no confirmation step.
        if ((row is null) || !row.IsSent)
        {
            return;
        }
        try
        {
            await _quotes.AcceptAsync(row.Dto.Id);
            await RefreshAsync();
        }
        catch (Exception exception) { DisplayError(exception.Message); }
    }

    /// <summary>Ouvre le document du devis pour impression.</summary>
    private async Task PrintAsync(ListingQuoteRow? row)
    {
        if (row is null)
        {
            return;
        }
        try
        {
            // Nothing is refreshed after printing, because opening the document does not change
            // the sale state.
            await _quotes.OpenDocumentAsync(row.Dto.Id);
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Impression du devis {Number}", row.NumberText);
            DisplayError(exception.Message);
        }
    }

    /// <summary>Vend l'annonce après confirmation de l'utilisateur.</summary>
    private async Task ConfirmSaleAsync()
    {
        // CanConfirmSale comes from the last RefreshAsync and may be stale. The service call
        // decides in the end.
        if (!CanConfirmSale)
        {
            return;
        }
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
        {
            return;
        }
        var window = new ConfirmationWindow { DataContext = new ConfirmationViewModel(async () =>
        {
            try
            {
                await _sales.ConfirmSaleAsync(_listing.Id);
                await RefreshAsync();
            }
            catch (Exception exception) { DisplayError(exception.Message); }
        }, LanguageLocalizer.Instance["ListingConfirmSaleConfirm"], ConfirmationNature.Info,
            LanguageLocalizer.Instance["ListingConfirmSale"]) };
        await window.ShowDialog(lifetime.MainWindow!);
    }

    /// <summary>Annule la vente acceptée après confirmation de l'utilisateur.</summary>
    private async Task CancelSaleAsync()
    {
        if (!CanCancelSale)
        {
            return;
        }
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
        {
            return;
        }
        var window = new ConfirmationWindow { DataContext = new ConfirmationViewModel(async () =>
        {
            try
            {
                await _sales.CancelSaleAsync(_listing.Id);
                await RefreshAsync();
            }
            catch (Exception exception) { DisplayError(exception.Message); }
        }, LanguageLocalizer.Instance["ListingCancelSaleConfirm"], ConfirmationNature.Warning,
            LanguageLocalizer.Instance["ListingCancelSale"]) };
        await window.ShowDialog(lifetime.MainWindow!);
    }
}
