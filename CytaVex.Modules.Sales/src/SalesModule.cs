using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Modularity;
using CytaVex.Modules.Sales.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Sales;
using CytaVex.Validations;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Modules.Sales;

/// <summary>Module Ventes : file des devis en cours, avec l'écran "+ nouveau devis"
/// joignable depuis le menu latéral — plus seulement depuis la fiche d'un bien. Éditeur,
/// surchargeur de prix, suivi ; prix par localité, par type de bien et filiale,
/// priorité des charges, acomptes et calendrier.</summary>
public class SalesModule : FeatureModuleBase
{
    /// <summary>Abonnement aux décisions de remise soumises en RV (type
    /// <see cref="ValidationActType.DiscountDecision"/>) — la remise approuvée est appliquée au
    /// devis de son demandeur.</summary>
    private IDisposable? _decisionSubscription;

    public override void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        // Keeps the base registrations before the module adds its own.
        base.ConfigureServices(services, configuration);
        // Consommé par Property pour son menu contextuel — celui de Sales importe Property.
        services.AddSingleton<IQuoteUi, QuoteUi>();
    }

    public override AiToolDomain AiDomain => new("devis", "devis en cours et leur suivi");

    public override IEnumerable<IAiTool> GetAiTools()
        => SalesAiTools.Build(() => ApplicationServiceProvider.CreatePerCallService<IQuoteAppService>());

    public override IEnumerable<MenuContribution> GetMenuContributions()
    {
        // Adaptation agence : les clés de traduction des libellés de cette tuile passent
        // par IStringLocalizer<Sales> aux consommateurs (MainWindowViewModel).
        return
        [
            new MenuContribution { PageViewModelType = typeof(QuotesViewModel), Text = "Quotes", IconResourceKey = "DocumentFileIcon", RequiredPermission = "Permissions.Ventes.Devis.View", Order = 45, Category = "Sales" },
            // Grilles de prix (touchent aux montants) et Commissions (versements aux
            // partenaires) : leurs propres permissions segmentées, aux rôles concernés.
            new MenuContribution { PageViewModelType = typeof(PriceListsViewModel), Text = "PriceLists", IconResourceKey = "SettingsIcon", RequiredPermission = "Permissions.Ventes.PriceLists.View", Order = 46, Category = "Sales" },
            new MenuContribution { PageViewModelType = typeof(CommissionsViewModel), Text = "Commissions", IconResourceKey = "CashierIcon", RequiredPermission = "Permissions.Ventes.Commissions.View", Order = 47, Category = "Sales" },
        ];
    }

    public override Task OnAppStartedAsync(IServiceProvider services)
    {
        // The null-forgiving cast throws NullReferenceException at Subscribe if no IModuleEventBus
        // is registered.
        var bus = (IModuleEventBus)services.GetService(typeof(IModuleEventBus))!;
        // Application de la décision différée : la remise demandée approuvée est
        // appliquée sur le devis concerné.
        _decisionSubscription = bus.Subscribe<ValidationDecidedEvent>(evt =>
        {
            // Only approved discount decisions that carry an entity id reach the quote.
            // Rejections, other act types and requests with no EntityId are dropped without a log.
            if (evt.Request.ActType != ValidationActType.DiscountDecision) return;
            if (!evt.Approved) return;
            if (evt.Request.EntityId is not { } entityId) return;
            // Runs off the publishing thread so the bus is not blocked by database work. Nothing
            // awaits this task, so every exception must be caught inside it or it goes unobserved.
            _ = Task.Run(async () =>
            {
                try
                {
                    // The cast needs the registered IQuoteAppService to be QuoteAppService. Any
                    // other implementation throws InvalidCastException, which the catch below only
                    // logs.
                    var quotes = (QuoteAppService)ApplicationServiceProvider.CreatePerCallService<IQuoteAppService>();
                    await quotes.MarkSentAsync(entityId);
                }
                catch (Exception ex)
                {
                    AppLog.Error(ex, "Application d'une décision de remise au devis {EntityId}", entityId);
                }
            });
        });

        // Relance automatique et expiration au démarrage,
        // après l'initialisation des modules.
        _ = Task.Run(async () =>
        {
            var quotes = ApplicationServiceProvider.CreatePerCallService<IQuoteAppService>();
            // Each step has its own try, so a failed reminder pass still lets overdue quotes
            // expire.
            try { await quotes.RemindExpiringAsync(); }
            catch (Exception ex) { AppLog.Error(ex, "Relance des devis proches de l'expiration (AB#1144)"); }
            try { await quotes.ExpireOverdueAsync(); }
            catch (Exception ex) { AppLog.Error(ex, "Expiration des devis au démarrage (RG-5)"); }
        });
        // Returns before the background pass ends, so startup never waits on reminders or expiry.
        return Task.CompletedTask;
    }

    public override Task OnAppShutdownAsync()
    {
        // Stays null if OnAppStartedAsync never ran. Disposing stops later decisions from reaching
        // quotes.
        _decisionSubscription?.Dispose();
        return Task.CompletedTask;
    }
}
