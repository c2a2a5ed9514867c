/*
 * Registers the accounting module's services, AI tools, quick actions, menu pages and permissions
 * with the host application. Its AI tools and quick actions get their application services through
 * factory delegates, so each service is created per call when a tool runs rather than when the
 * module loads. The permission tree is built from the menu list itself: each menu entry's required
 * permission becomes a View leaf under a group node cut from that string. Changing a page's
 * permission in the menu therefore changes the declared permissions with it.
 */
using System.Collections.Generic;
using System.Linq;
using CytaVex.Ai;
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Files;
using CytaVex.Modularity;
using CytaVex.Modules.Accounting.ViewModels;
using CytaVex.Modules.Accounting.ViewModels.Treasury;
using CytaVex.Treasury;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Modules.Accounting;

public class AccountingModule : FeatureModuleBase
{
    /// <summary>
    /// Used only by the Ledger menu entry; every other entry spells its permission inline.
    /// </summary>
    private const string LedgerViewPermission = "Permissions.Accounting.Ledger.View";

    public override void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        // The base registration runs first, and the invoice host is added after it.
        base.ConfigureServices(services, configuration);
        // A singleton is enough because InvoiceUiHost holds no fields and builds a new editor on
        // every call.
        services.AddSingleton<IInvoiceUiHost, InvoiceUiHost>();
    }

    /// <summary>
    /// Expression-bodied, so a new domain object is built on every read: a domain label, a
    /// description of what the tools cover, one tag and three sample questions for the assistant.
    /// </summary>
    public override AiToolDomain AiDomain => new(
        "comptabilité",
        "faits du mois, chiffre d'affaires et totaux de l'exercice — facturé, TVA, reste à encaisser sur les ventes —, factures jointes",
        ["journal-entry"],
        ["Quels sont les faits marquants du mois ?", "Combien ai-je facturé cette année ?", "Où en est le prévisionnel de trésorerie ?"]);

    /// <summary>
    /// The factories are passed unevaluated, so the treasury and invoice services are resolved only
    /// when a tool actually runs; the attachment tool is appended after the tools AccountingAiTools
    /// builds.
    /// </summary>
    public override IEnumerable<IAiTool> GetAiTools() =>
        AccountingAiTools.Build(
            () => ApplicationServiceProvider.CreatePerCallService<CytaVex.Treasury.ITreasuryMonthlyFactsService>(),
            () => ApplicationServiceProvider.CreatePerCallService<CytaVex.Accounting.IInvoiceAppService>())
        // Une facture jointe à la conversation : plutôt que de la refaire à la main,
        // l'assistant en tire le brouillon de facture d'achat — présenté avant d'enregistrer.
        .Append(new InvoiceAttachmentAiTool(
            () => ApplicationServiceProvider.CreatePerCallService<IFilesService>(),
            () => ApplicationServiceProvider.CreatePerCallService<IDocumentUnderstanding>()));

    /// <summary>
    /// As with the tools, the journal and account services are handed over as factories and
    /// resolved per call.
    /// </summary>
    public override IEnumerable<IAiQuickAction> GetAiQuickActions() =>
        AccountingAiActions.Build(
            () => ApplicationServiceProvider.CreatePerCallService<IJournalAppService>(),
            () => ApplicationServiceProvider.CreatePerCallService<IAccountAppService>());

    /// <summary>
    /// GetPermissionContributions calls this method again, so every entry here must carry a
    /// RequiredPermission with at least one dot. Otherwise LastIndexOf returns -1 and the range
    /// [..-1] throws.
    /// </summary>
    public override IEnumerable<MenuContribution> GetMenuContributions()
    {
        // Array order does not follow Order: the values run from 54 (Invoices) to 66 (Loans). The
        // three Treasury entries take 64 to 66 and the nine Accounting entries take 54 to 63.
        return new[]
        {
            new MenuContribution
            {
                // Text and Category hold resource key names produced by nameof, not display text.
                PageViewModelType = typeof(TreasuryViewModel),
                Text = nameof(L.TreasuryPosition),
                IconResourceKey = "CashierIcon",
                Order = 64,
                Category = nameof(L.Treasury),
                RequiredPermission = "Permissions.Accounting.TreasuryPosition.View"
            },
            new MenuContribution
            {
                PageViewModelType = typeof(LoansViewModel),
                Text = nameof(L.Loans),
                IconResourceKey = "CashierIcon",
                Order = 66,
                Category = nameof(L.Treasury),
                RequiredPermission = "Permissions.Accounting.Loans.View"
            },
            new MenuContribution
            {
                PageViewModelType = typeof(CytaVex.Modules.Accounting.ViewModels.FixedAssetsViewModel),
                Text = nameof(L.FixedAssets),
                IconResourceKey = "BuildingIcon",
                Order = 63,
                Category = nameof(L.Accounting),
                RequiredPermission = "Permissions.Accounting.FixedAssets.View"
            },
            new MenuContribution
            {
                PageViewModelType = typeof(LedgerViewModel),
                Text = nameof(L.Ledger),
                IconResourceKey = "BookIcon",
                Order = 55,
                Category = nameof(L.Accounting),
                RequiredPermission = LedgerViewPermission
            },
            new MenuContribution
            {
                PageViewModelType = typeof(ChartOfAccountsViewModel),
                Text = nameof(L.ChartOfAccounts),
                IconResourceKey = "ListTreeIcon",
                Order = 56,
                Category = nameof(L.Accounting),
                RequiredPermission = "Permissions.Accounting.ChartOfAccounts.View"
            },
            new MenuContribution
            {
                PageViewModelType = typeof(FinancialStatementsViewModel),
                Text = nameof(L.FinancialStatements),
                IconResourceKey = "OverviewIcon",
                Order = 57,
                Category = nameof(L.Accounting),
                RequiredPermission = "Permissions.Accounting.FinancialStatements.View"
            },
            new MenuContribution
            {
                PageViewModelType = typeof(JournalViewModel),
                Text = nameof(L.Journal),
                IconResourceKey = "NotebookIcon",
                Order = 58,
                Category = nameof(L.Accounting),
                RequiredPermission = "Permissions.Accounting.Journal.View"
            },
            new MenuContribution
            {
                PageViewModelType = typeof(InvoicesViewModel),
                Text = nameof(L.Invoices),
                IconResourceKey = "ReceiptIcon",
                Order = 54,
                Category = nameof(L.Accounting),
                RequiredPermission = "Permissions.Accounting.Invoices.View"
            },
            new MenuContribution
            {
                PageViewModelType = typeof(VatDeclarationViewModel),
                Text = nameof(L.VatDeclaration),
                IconResourceKey = "ChartIcon",
                Order = 59,
                Category = nameof(L.Accounting),
                RequiredPermission = "Permissions.Accounting.VatDeclaration.View"
            },
            new MenuContribution
            {
                PageViewModelType = typeof(FiscalYearCloseViewModel),
                Text = nameof(L.FiscalYearClose),
                IconResourceKey = "LockClosedIcon",
                Order = 60,
                Category = nameof(L.Accounting),
                RequiredPermission = "Permissions.Accounting.FiscalYearClose.View"
            },
            new MenuContribution
            {
                PageViewModelType = typeof(CashFlowForecastViewModel),
                Text = nameof(L.CashFlowForecast),
                IconResourceKey = "BarChartIcon",
                Order = 65,
                Category = nameof(L.Treasury),
                RequiredPermission = "Permissions.Accounting.CashFlowForecast.View"
            },
            new MenuContribution
            {
                PageViewModelType = typeof(LedgerReviewViewModel),
                Text = nameof(L.LedgerReview),
                IconResourceKey = "AlertIcon",
                Order = 62,
                Category = nameof(L.Accounting),
                RequiredPermission = "Permissions.Accounting.LedgerReview.View"
            }
        };
    }

    /// <summary>
    /// Each page's permission is declared as a group node with its View leaf, taken from the menu
    /// entry that requires it, so the two strings cannot drift apart.
    /// </summary>
    public override IEnumerable<PermissionContribution> GetPermissionContributions()
    {
        // The leaf's ParentName must match the group's Name exactly, or the View leaf is not
        // nested under its group.
        return GetMenuContributions().SelectMany(menu =>
        {
            // Menu groupe + feuille View, reliés par ParentName.
            var group = menu.RequiredPermission[..menu.RequiredPermission.LastIndexOf('.')];
            // For "Permissions.Accounting.Ledger.View" the group is
            // "Permissions.Accounting.Ledger" and the leaf keeps the full string. Each of the
            // twelve entries has its own group, so this yields twenty-four contributions with no
            // duplicate group names.
            return new[]
            {
                new PermissionContribution { Name = group, DisplayName = menu.Text },
                new PermissionContribution { Name = menu.RequiredPermission, DisplayName = nameof(L.View), ParentName = group }
            };
        });
    }
}
