/*
 * Registers the purchases feature with the host: its AI domain, tools and quick actions, a
 * singleton UI host, menu entries, and a listener for validation decisions. The listener is
 * subscribed in OnAppStartedAsync and disposed in OnAppShutdownAsync. It sends the decision for
 * each of four act types to the matching application service on a background task. The three
 * entity UI providers map entity type strings to detail views. The supplier-payment and
 * work-situation providers look up the owning due or order and hand off again through IEntityUi,
 * so they reuse the due and order details.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Ai;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Files;
using CytaVex.Modules.Purchases.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using CytaVex.Modularity;
using CytaVex.Purchases;
using CytaVex.Validations;
using Microsoft.Extensions.Configuration;

namespace CytaVex.Modules.Purchases;

/// <summary>
/// Module des achats : demandes de prix, contrats-cadres, bons de
/// commande, échéancier fournisseurs, rapprochement et retenues.
/// </summary>
public class PurchasesModule : FeatureModuleBase
{
    /// <summary>
    /// Being expression-bodied, this builds a new domain object on each read.
    /// </summary>
    public override AiToolDomain? AiDomain =>
        new("achats", "échéances fournisseurs à payer et balance âgée : à qui l'on doit, et depuis quand");

    /// <summary>Abonnement aux décisions de validation.</summary>
    private IDisposable? _decisionSubscription;

    /// <summary>
    /// Outils dont l'IA dispose quand ce module est chargé.
    /// </summary>
    public override IEnumerable<IAiTool> GetAiTools() =>
        PurchasesAiTools.Build(() => ApplicationServiceProvider.CreatePerCallService<ISupplierDueAppService>())
            .Append(new PurchaseOrderAttachmentAiTool(
                () => ApplicationServiceProvider.CreatePerCallService<IFilesService>(),
                () => ApplicationServiceProvider.CreatePerCallService<IDocumentUnderstanding>()!));

    /// <summary>
    /// Actions prêtes d'un clic pour le copilote hors-ligne.
    /// </summary>
    public override IEnumerable<IAiQuickAction> GetAiQuickActions() =>
        PurchasesAiActions.Build(() => ApplicationServiceProvider.CreatePerCallService<ISupplierDueAppService>());

    public override void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        // The base registrations run first, and this module's own service is added after them.
        base.ConfigureServices(services, configuration);
        // There is one host instance for the whole application lifetime.
        services.AddSingleton<IPurchaseOrderUiHost, PurchaseOrderUiHost>();
    }

    /// <summary>
    /// Entrées de menu du module.
    /// </summary>
    public override IEnumerable<MenuContribution> GetMenuContributions() =>
    [
        new MenuContribution { PageViewModelType = typeof(PriceRequestsViewModel), Text = "PriceRequests", IconResourceKey = "DocumentFileIcon", RequiredPermission = "Permissions.Achats.PriceRequests.View", Order = 47, Category = "Purchases" },
        new MenuContribution { PageViewModelType = typeof(FrameworkContractsViewModel), Text = "FrameworkContracts", IconResourceKey = "SuitCaseIcon", RequiredPermission = "Permissions.Achats.FrameworkContracts.View", Order = 51, Category = "Purchases" },
        new MenuContribution { PageViewModelType = typeof(PurchaseOrdersViewModel), Text = "PurchaseOrders", IconResourceKey = "SuitCaseIcon", RequiredPermission = "Permissions.Achats.BonCommande.View", Order = 48, Category = "Purchases" },
        new MenuContribution { PageViewModelType = typeof(SupplierDuesViewModel), Text = "SupplierSchedule", IconResourceKey = "CashierIcon", RequiredPermission = "Permissions.Achats.SupplierSchedule.View", Order = 49, Category = "Purchases" },
        new MenuContribution { PageViewModelType = typeof(ReconciliationViewModel), Text = "ReconUnattachedTitle", IconResourceKey = "DocumentFileIcon", RequiredPermission = "Permissions.Achats.ReconUnattachedTitle.View", Order = 49, Category = "Purchases" },
        new MenuContribution { PageViewModelType = typeof(RetentionsHeldViewModel), Text = "RetentionsHeld", IconResourceKey = "CashierIcon", RequiredPermission = "Permissions.Achats.RetentionsHeld.View", Order = 50, Category = "Purchases" },
    ];

    /// <summary>
    /// Écoute les décisions qui concernent nos actes — approbation d'une
    /// commande, départ d'un paiement fournisseur, situation de travaux,
    /// litige facture — pour appliquer l'effet prévu par les règles.
    /// </summary>
    public override Task OnAppStartedAsync(IServiceProvider services)
    {
        // This assumes the event bus is registered; with a null result, the call to Subscribe
        // below would throw.
        var bus = (IModuleEventBus)services.GetService(typeof(IModuleEventBus))!;
        // The subscription is kept in a field so that shutdown can dispose it, and the handler
        // runs for every validation decision published.
        _decisionSubscription = bus.Subscribe<ValidationDecidedEvent>(evt =>
        {
            // Requests without an entity id are ignored, and the pattern binds the id so the
            // background task can capture it.
            if (evt.Request.EntityId is not { } entityId) return;

            var act = evt.Request.ActType;
            // Any other act type returns at once and starts no task.
            if (act is not (ValidationActType.PurchaseOrderSend
                    or ValidationActType.WorkSituation
                    or ValidationActType.SupplierInvoiceIssue
                    or ValidationActType.SupplierPaymentDeparture))
            {
                return;
            }

            // The handler does not await this task, so the bus is not held up by database work.
            // This is why any failure must be caught inside the task.
            _ = Task.Run(async () =>
            {
                try
                {
                    // Thanks to the filter above, the default branch can only be
                    // SupplierPaymentDeparture.
                    switch (act)
                    {
                        case ValidationActType.PurchaseOrderSend:
                            // Both approval and rejection are passed on through evt.Approved, so
                            // the service applies either outcome.
                            await ApplicationServiceProvider
                                .CreatePerCallService<IPurchaseOrderAppService>()
                                .ApplySendDecisionAsync(entityId, evt.Approved);
                            break;
                        case ValidationActType.WorkSituation:
                            await ApplicationServiceProvider
                                .CreatePerCallService<IWorkSituationAppService>()
                                .ApplyValidationDecisionAsync(entityId, evt.Approved);
                            break;
                        case ValidationActType.SupplierInvoiceIssue:
                            await ApplicationServiceProvider
                                .CreatePerCallService<IInvoiceReconciliationAppService>()
                                .ApplyIssueDecisionAsync(entityId, evt.Approved);
                            break;
                        default:
                            await ApplicationServiceProvider
                                .CreatePerCallService<ISupplierDueAppService>()
                                .ApplyPaymentDecisionAsync(entityId, evt.Approved);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged with the act type and entity id and is not rethrown, so
                    // one failed decision does not affect later ones.
                    AppLog.Error(ex,
                        "Application d'une décision de validation ({Act}) à l'entité {EntityId}",
                        act, entityId);
                }
            });
        });
        // Startup completes at once, and decisions are handled later as they arrive.
        return Task.CompletedTask;
    }

    public override Task OnAppShutdownAsync()
    {
        // The null-conditional call covers a shutdown that happens without a prior start.
        _decisionSubscription?.Dispose();
        return Task.CompletedTask;
    }
}

/// <summary>
/// Aperçu et ouverture du détail d'une échéance fournisseur à partir
/// d'un type d'entité.
/// </summary>
public class SupplierDueUiProvider(ISupplierDueAppService dues) : IEntityUiProvider
{
    /// <summary>
    /// The supplier-payment provider reuses this type string to send its requests here, and the
    /// weekly tool's link tokens use it too.
    /// </summary>
    public const string SupplierDue = "supplier-due";

    public IReadOnlyCollection<string> EntityTypes { get; } = [SupplierDue];

    public string? JournalEntityNameOf(string entityType) => null;

    /// <summary>
    /// Ouvre le détail d'une échéance : son montant, son restant dû et
    /// l'ajout de paiements fournisseur, en volet latéral.
    /// </summary>
    public async Task<object?> OpenDetailAsync(EntityRef entity, object? context = null)
    {
        var due = await dues.GetDueAsync(entity.Id);
        // No detail opens for a missing due, or for one with nothing remaining and nothing paid. A
        // due with 0 remaining and 500 paid still opens, so settled dues stay viewable.
        if (due is null || (due.Remaining <= 0 && due.PaidAmount <= 0))
        {
            return null;
        }

        // The due is passed as a constructor argument to the view model built by the service
        // provider.
        var sliding = (PayDueViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(PayDueViewModel), due);
        // Opens the panel and waits until it closes before checking how it ended.
        var result = await SlidingContentService.Instance.OpenSlidingContentAsync<PayDueViewModel>(
            sliding, false, false,
            true, true);
        if (result is { WasSuspended: true })
        {
            // Décaissement soumis : il partira à l'approbation.
            var mainWindow = (Application.Current?.ApplicationLifetime
                as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            // Without a desktop main window, the alert is skipped, but the result is still
            // returned.
            if (mainWindow is not null)
            {
                var alert = new AlertWindow();
                alert.DataContext = new AlertWindowViewModel(LanguageLocalizer.Instance["PaySuspended"]);
                // Waits for the alert to be dismissed before returning to the caller.
                await alert.ShowDialog<AlertWindowViewModel>(mainWindow);
            }
        }

        // The panel result is returned whether or not the payment was suspended.
        return result;
    }
}

/// <summary>
/// Passerelle d'interface pour les paiements fournisseurs : le journal des
/// décaissements cite une <c>supplier-payment</c> ; on bascule sur
/// l'échéance qui la porte afin d'offrir le même détail
/// (ajout de paiements, montants, résumé fournisseur).
/// </summary>
public class SupplierPaymentUiProvider(ISupplierDueAppService dues) : IEntityUiProvider
{
    public const string SupplierPayment = "supplier-payment";

    public IReadOnlyCollection<string> EntityTypes { get; } = [SupplierPayment];

    public string? JournalEntityNameOf(string entityType) => null;

    public async Task<object?> OpenDetailAsync(EntityRef entity, object? context = null)
    {
        // A payment with no known due yields no detail.
        if (await dues.GetPaymentDueIdAsync(entity.Id) is not { } dueId)
        {
            return null;
        }

        // Hands off through IEntityUi with the supplier-due type, so the caller gets whatever the
        // due's detail returns, including null.
        return await ApplicationServiceProvider.ResolveService<IEntityUi>()
            .OpenDetailAsync(new EntityRef(SupplierDueUiProvider.SupplierDue, dueId));
    }
}

/// <summary>
/// Passerelle : une <c>work-situation</c> de la timeline ou du journal
/// ramène à la commande liée pour offrir le même détail.
/// </summary>
public class WorkSituationUiProvider(IWorkSituationAppService situations) : IEntityUiProvider
{
    public const string WorkSituation = "work-situation";

    public IReadOnlyCollection<string> EntityTypes { get; } = [WorkSituation];

    /// <summary>
    /// The same name is returned for any entity type passed in.
    /// </summary>
    public string? JournalEntityNameOf(string entityType) => "WorkSituation";

    public async Task<object?> OpenDetailAsync(EntityRef entity, object? context = null)
    {
        // A situation with no linked order yields no detail.
        if (await situations.GetOrderIdAsync(entity.Id) is not { } orderId)
        {
            return null;
        }

        // The order is opened through IEntityUi under the "purchase-order" type, and its result is
        // returned unchanged.
        return await ApplicationServiceProvider.ResolveService<IEntityUi>()
            .OpenDetailAsync(new EntityRef("purchase-order", orderId));
    }
}
