/*
 * Declares four built-in role templates, each built by passing a name and a list of permission
 * strings to the RoleTemplate constructor, plus two standalone string lists and the ordered All
 * list. Every string follows a Permissions.<Module>.<Feature> path, either bare or with a .View,
 * .Create, .Update, .Delete or .HardDelete suffix, and each form a template should carry is
 * written out as its own entry. Static readonly fields initialize in textual order, so All must
 * stay below the four templates it references; moved above them it would capture nulls. The two
 * const strings are compiled into their use sites, so their position does not matter.
 */
using System.Collections.Generic;

namespace CytaVex.Modules.Settings.Editors
{
    /// <summary>
    /// Default permission sets seeded into new and existing enterprise roles.
    /// </summary>
    public static class RoleTemplates
    {
        /// <summary>
        /// Shared by Comptable and Gerant, so both carry the identical bare ledger string. Only the
        /// bare form comes from this constant: the matching Permissions.Accounting.Ledger.View
        /// entry in each of those templates is a separate literal. Renaming the value here
        /// therefore changes the bare entry in both templates but leaves both .View entries on the
        /// old prefix unless they are edited by hand as well.
        /// </summary>
        private const string Ledger    = "Permissions.Accounting.Ledger";
        private const string Approvals = "Permissions.Approvals";

        /// <summary>
        /// Sales-facing template of 44 strings. Agendas get the full View/Create/Update/Delete set,
        /// while client records stop at Update and client documents stop at Create. Projects,
        /// listings and quotes (Ventes.Devis) are bare plus View only. It holds no cashier, ledger,
        /// supplier, purchasing, HR or accounting entry, and no Settings.Settings or
        /// CompanySettings. It is the only template besides Gerant with
        /// Permissions.Crm.Duplicates.View, Ventes.PriceLists.View and Ventes.Commissions.View, and
        /// besides Gerant it alone gets the listings dashboard, bookings and credit-file views. The
        /// trailing comma after the last string is legal in a collection expression, so new lines
        /// can be appended without editing the one before.
        /// </summary>
        public static readonly RoleTemplate Commercial = new("Commercial",
        [
            "Permissions.Clients.Clients", "Permissions.Clients.Clients.View", "Permissions.Clients.Clients.Create", "Permissions.Clients.Clients.Update",
            "Permissions.Clients.Documents", "Permissions.Clients.Documents.View", "Permissions.Clients.Documents.Create",
            "Permissions.Agendas.Agendas", "Permissions.Agendas.Agendas.View", "Permissions.Agendas.Agendas.Create", "Permissions.Agendas.Agendas.Update", "Permissions.Agendas.Agendas.Delete",
            "Permissions.Projects.Projects", "Permissions.Projects.Projects.View",
            "Permissions.Listings.Listings", "Permissions.Listings.Listings.View",
            "Permissions.Ventes.Devis", "Permissions.Ventes.Devis.View",
            "Permissions.Documents.Documents.Create",
            "Permissions.Settings.Printing", "Permissions.Settings.Printing.View",
            "Permissions.Settings.Realtime", "Permissions.Settings.Ai", "Permissions.Settings.AiLocal",
            "Permissions.Settings.EmailTemplates", "Permissions.Settings.Email",
            "Permissions.Listings.NightlyDashboard.View", "Permissions.Listings.Bookings.View",
            "Permissions.Financing.CreditFiles.View",
            "Permissions.Crm.Deals.View", "Permissions.Crm.CrmReports.View", "Permissions.Crm.FollowUpsDue.View",
            "Permissions.Crm.ClientSegments.View", "Permissions.Crm.Campaigns.View", "Permissions.Crm.Duplicates.View",
            "Permissions.Projects.Search.View",
            "Permissions.Ventes.PriceLists.View", "Permissions.Ventes.Commissions.View",
            "Permissions.Rentals.Leases.View", "Permissions.Rentals.Rents.View", "Permissions.Rentals.RentArrears.View", "Permissions.Rentals.OwnerPayouts.View",
            "Permissions.Documents.Documents.View", "Permissions.Documents.Warranties.View",
        ]);

        /// <summary>
        /// Accounting template. Cashiers get View, Create, Update and Delete but not the HardDelete
        /// that Gerant adds. The ledger comes in through the Ledger constant plus a literal .View
        /// entry. Purchasing, supplier, client and project access is bare plus View only. Beyond
        /// Commercial it adds Settings.Printing.Create, bare plus View entries for
        /// Settings.Settings and CompanySettings, VatRates, Treasury, the three HR views and every
        /// Permissions.Accounting.*.View entry. Its CRM access is five views: Deals, CrmReports,
        /// FollowUpsDue, ClientSegments and Campaigns, without Duplicates. It has no agenda or
        /// listing entries.
        /// </summary>
        public static readonly RoleTemplate Comptable = new("Comptable",
        [
            "Permissions.Cashiers.Cashiers", "Permissions.Cashiers.Cashiers.View", "Permissions.Cashiers.Cashiers.Create", "Permissions.Cashiers.Cashiers.Update", "Permissions.Cashiers.Cashiers.Delete",
            Ledger, "Permissions.Accounting.Ledger.View",
            "Permissions.Achats.BonCommande", "Permissions.Achats.BonCommande.View",
            "Permissions.Suppliers.Suppliers", "Permissions.Suppliers.Suppliers.View",
            "Permissions.Suppliers.Documents", "Permissions.Suppliers.Documents.View",
            "Permissions.Clients.Clients", "Permissions.Clients.Clients.View",
            "Permissions.Clients.Documents", "Permissions.Clients.Documents.View",
            "Permissions.Projects.Projects", "Permissions.Projects.Projects.View",
            "Permissions.Documents.Documents.Create",
            "Permissions.Settings.Printing", "Permissions.Settings.Printing.View", "Permissions.Settings.Printing.Create",
            "Permissions.Settings.Settings", "Permissions.Settings.Settings.View",
            "Permissions.Settings.CompanySettings", "Permissions.Settings.CompanySettings.View",
            "Permissions.Settings.Realtime", "Permissions.Settings.Ai", "Permissions.Settings.AiLocal",
            "Permissions.Settings.VatRates", "Permissions.Settings.Treasury",
            "Permissions.Settings.EmailTemplates", "Permissions.Settings.Email",
            "Permissions.Achats.PriceRequests.View", "Permissions.Achats.FrameworkContracts.View", "Permissions.Achats.SupplierSchedule.View",
            "Permissions.Achats.ReconUnattachedTitle.View", "Permissions.Achats.RetentionsHeld.View",
            "Permissions.Crm.Deals.View", "Permissions.Crm.CrmReports.View", "Permissions.Crm.FollowUpsDue.View",
            "Permissions.Crm.ClientSegments.View", "Permissions.Crm.Campaigns.View",
            "Permissions.Projects.Search.View",
            "Permissions.Hr.Employees.View", "Permissions.Hr.Leaves.View", "Permissions.Hr.Expenses.View",
            "Permissions.Rentals.Leases.View", "Permissions.Rentals.Rents.View", "Permissions.Rentals.RentArrears.View", "Permissions.Rentals.OwnerPayouts.View",
            "Permissions.Accounting.TreasuryPosition.View", "Permissions.Accounting.Loans.View", "Permissions.Accounting.FixedAssets.View",
            "Permissions.Accounting.ChartOfAccounts.View", "Permissions.Accounting.FinancialStatements.View", "Permissions.Accounting.Journal.View",
            "Permissions.Accounting.Invoices.View", "Permissions.Accounting.VatDeclaration.View", "Permissions.Accounting.FiscalYearClose.View",
            "Permissions.Accounting.CashFlowForecast.View", "Permissions.Accounting.LedgerReview.View",
            "Permissions.Documents.Documents.View", "Permissions.Documents.Warranties.View",
        ]);

        /// <summary>
        /// Site-supervision template. Purchase orders (Achats.BonCommande) and suppliers get View,
        /// Create and Update but no Delete. Supplier documents stop at Create, and agendas lack
        /// Delete. It is the only template besides Gerant holding the five
        /// Permissions.Chantier.*.View entries, Settings.ChantierSettings,
        /// Projects.GenericProjects.View and Sav.Reserves.View. It carries no client, CRM, rental,
        /// HR or accounting entry. Unlike the other three templates, it has neither
        /// Settings.EmailTemplates nor Settings.Email.
        /// </summary>
        public static readonly RoleTemplate ConducteurTravaux = new("ConducteurTravaux",
        [
            "Permissions.Achats.BonCommande", "Permissions.Achats.BonCommande.View", "Permissions.Achats.BonCommande.Create", "Permissions.Achats.BonCommande.Update",
            "Permissions.Suppliers.Suppliers", "Permissions.Suppliers.Suppliers.View", "Permissions.Suppliers.Suppliers.Create", "Permissions.Suppliers.Suppliers.Update",
            "Permissions.Suppliers.Documents", "Permissions.Suppliers.Documents.View", "Permissions.Suppliers.Documents.Create",
            "Permissions.Projects.Projects", "Permissions.Projects.Projects.View",
            "Permissions.Agendas.Agendas", "Permissions.Agendas.Agendas.View", "Permissions.Agendas.Agendas.Create", "Permissions.Agendas.Agendas.Update",
            "Permissions.Documents.Documents.Create",
            "Permissions.Settings.Printing", "Permissions.Settings.Printing.View",
            "Permissions.Settings.Realtime", "Permissions.Settings.Ai", "Permissions.Settings.AiLocal",
            "Permissions.Projects.GenericProjects.View",
            "Permissions.Sav.Reserves.View",
            "Permissions.Achats.PriceRequests.View", "Permissions.Achats.FrameworkContracts.View", "Permissions.Achats.SupplierSchedule.View",
            "Permissions.Achats.ReconUnattachedTitle.View", "Permissions.Achats.RetentionsHeld.View",
            "Permissions.Projects.Search.View",
            "Permissions.Chantier.ConstructionSites.View", "Permissions.Chantier.ConstructionTasks.View", "Permissions.Chantier.SiteStock.View",
            "Permissions.Chantier.SiteJournal.View", "Permissions.Chantier.TimeSheet.View",
            "Permissions.Documents.Documents.View", "Permissions.Documents.Warranties.View",
            "Permissions.Settings.ChantierSettings",
        ]);

        /// <summary>
        /// Manager template, listed last in All, so it must stay declared above that field. As
        /// written, every entry of Commercial, Comptable and ConducteurTravaux also appears here;
        /// keeping that true means adding any new entry from another template here too. Most core
        /// modules get full View/Create/Update/Delete sets. Several entries appear in no other
        /// template: Cashiers.HardDelete, the Approvals constant, the Settings.Users, Roles,
        /// UserSettings, PropertiesSettings and Settings.Documents families,
        /// Legal.LegalChains.View, HrSettings and Banks. Quotes (Ventes.Devis) still stop at View
        /// here, as in Commercial.
        /// </summary>
        public static readonly RoleTemplate Gerant = new("Gerant",
        [
            "Permissions.Clients.Clients", "Permissions.Clients.Clients.View", "Permissions.Clients.Clients.Create", "Permissions.Clients.Clients.Update", "Permissions.Clients.Clients.Delete",
            "Permissions.Clients.Documents", "Permissions.Clients.Documents.View", "Permissions.Clients.Documents.Create", "Permissions.Clients.Documents.Update", "Permissions.Clients.Documents.Delete",
            "Permissions.Agendas.Agendas", "Permissions.Agendas.Agendas.View", "Permissions.Agendas.Agendas.Create", "Permissions.Agendas.Agendas.Update", "Permissions.Agendas.Agendas.Delete",
            "Permissions.Projects.Projects", "Permissions.Projects.Projects.View", "Permissions.Projects.Projects.Create", "Permissions.Projects.Projects.Update", "Permissions.Projects.Projects.Delete",
            "Permissions.Listings.Listings", "Permissions.Listings.Listings.View", "Permissions.Listings.Listings.Create", "Permissions.Listings.Listings.Update", "Permissions.Listings.Listings.Delete",
            "Permissions.Ventes.Devis", "Permissions.Ventes.Devis.View",
            "Permissions.Achats.BonCommande", "Permissions.Achats.BonCommande.View", "Permissions.Achats.BonCommande.Create", "Permissions.Achats.BonCommande.Update", "Permissions.Achats.BonCommande.Delete",
            "Permissions.Suppliers.Suppliers", "Permissions.Suppliers.Suppliers.View", "Permissions.Suppliers.Suppliers.Create", "Permissions.Suppliers.Suppliers.Update", "Permissions.Suppliers.Suppliers.Delete",
            "Permissions.Suppliers.Documents", "Permissions.Suppliers.Documents.View", "Permissions.Suppliers.Documents.Create", "Permissions.Suppliers.Documents.Update", "Permissions.Suppliers.Documents.Delete",
            "Permissions.Cashiers.Cashiers", "Permissions.Cashiers.Cashiers.View", "Permissions.Cashiers.Cashiers.Create", "Permissions.Cashiers.Cashiers.Update", "Permissions.Cashiers.Cashiers.Delete", "Permissions.Cashiers.Cashiers.HardDelete",
            Ledger, "Permissions.Accounting.Ledger.View",
            "Permissions.Documents.Documents.Create", "Permissions.Documents.Documents.Update", "Permissions.Documents.Documents.Delete",
            Approvals,
            "Permissions.Settings.Users", "Permissions.Settings.Users.View", "Permissions.Settings.Users.Create", "Permissions.Settings.Users.Update", "Permissions.Settings.Users.Delete",
            "Permissions.Settings.Roles", "Permissions.Settings.Roles.View", "Permissions.Settings.Roles.Create", "Permissions.Settings.Roles.Update", "Permissions.Settings.Roles.Delete",
            "Permissions.Settings.Settings", "Permissions.Settings.Settings.View",
            "Permissions.Settings.CompanySettings", "Permissions.Settings.CompanySettings.View",
            "Permissions.Settings.UserSettings", "Permissions.Settings.UserSettings.View",
            "Permissions.Settings.PropertiesSettings", "Permissions.Settings.PropertiesSettings.View",
            "Permissions.Settings.Documents", "Permissions.Settings.Documents.View", "Permissions.Settings.Documents.Create", "Permissions.Settings.Documents.Update", "Permissions.Settings.Documents.Delete",
            "Permissions.Settings.Printing", "Permissions.Settings.Printing.View", "Permissions.Settings.Printing.Create", "Permissions.Settings.Printing.Update", "Permissions.Settings.Printing.Delete",
            "Permissions.Settings.Realtime", "Permissions.Settings.Ai", "Permissions.Settings.AiLocal",
            "Permissions.Settings.VatRates", "Permissions.Settings.Treasury",
            "Permissions.Settings.EmailTemplates", "Permissions.Settings.Email",
            "Permissions.Projects.GenericProjects.View",
            "Permissions.Listings.NightlyDashboard.View", "Permissions.Listings.Bookings.View",
            "Permissions.Financing.CreditFiles.View",
            "Permissions.Sav.Reserves.View",
            "Permissions.Achats.PriceRequests.View", "Permissions.Achats.FrameworkContracts.View", "Permissions.Achats.SupplierSchedule.View",
            "Permissions.Achats.ReconUnattachedTitle.View", "Permissions.Achats.RetentionsHeld.View",
            "Permissions.Crm.Deals.View", "Permissions.Crm.CrmReports.View", "Permissions.Crm.FollowUpsDue.View",
            "Permissions.Crm.ClientSegments.View", "Permissions.Crm.Campaigns.View", "Permissions.Crm.Duplicates.View",
            "Permissions.Settings.ApprovalsTitle.View",
            "Permissions.Projects.Search.View",
            "Permissions.Ventes.PriceLists.View", "Permissions.Ventes.Commissions.View",
            "Permissions.Legal.LegalChains.View",
            "Permissions.Chantier.ConstructionSites.View", "Permissions.Chantier.ConstructionTasks.View", "Permissions.Chantier.SiteStock.View",
            "Permissions.Chantier.SiteJournal.View", "Permissions.Chantier.TimeSheet.View",
            "Permissions.Hr.Employees.View", "Permissions.Hr.Leaves.View", "Permissions.Hr.Expenses.View",
            "Permissions.Rentals.Leases.View", "Permissions.Rentals.Rents.View", "Permissions.Rentals.RentArrears.View", "Permissions.Rentals.OwnerPayouts.View",
            "Permissions.Accounting.TreasuryPosition.View", "Permissions.Accounting.Loans.View", "Permissions.Accounting.FixedAssets.View",
            "Permissions.Accounting.ChartOfAccounts.View", "Permissions.Accounting.FinancialStatements.View", "Permissions.Accounting.Journal.View",
            "Permissions.Accounting.Invoices.View", "Permissions.Accounting.VatDeclaration.View", "Permissions.Accounting.FiscalYearClose.View",
            "Permissions.Accounting.CashFlowForecast.View", "Permissions.Accounting.LedgerReview.View",
            "Permissions.Documents.Documents.View", "Permissions.Documents.Warranties.View",
            "Permissions.Settings.ChantierSettings", "Permissions.Settings.HrSettings", "Permissions.Settings.Banks",
        ]);

        /// <summary>
        /// Permissions that no built-in role pre-checks — the explicit list of
        /// permissions a new custom role starts without.
        /// </summary>
        public static readonly IReadOnlyList<string> DeliberatelyUnassigned =
        [
            "Permissions.Settings.CompaniesManager", "Permissions.Settings.CompaniesManager.View", "Permissions.Settings.CompaniesManager.Create",
            "Permissions.Settings.CompaniesManager.Update", "Permissions.Settings.CompaniesManager.Delete",
            "Permissions.Settings.Logs", "Permissions.Settings.Logs.View",
            "Permissions.Projects.GenericProjects.Create", "Permissions.Projects.GenericProjects.Update", "Permissions.Projects.GenericProjects.Delete",
            "Permissions.Projects.Search.Create", "Permissions.Projects.Search.Update", "Permissions.Projects.Search.Delete",
            "Permissions.Listings.NightlyDashboard.Create", "Permissions.Listings.NightlyDashboard.Update", "Permissions.Listings.NightlyDashboard.Delete",
            "Permissions.Listings.Bookings.Create", "Permissions.Listings.Bookings.Update", "Permissions.Listings.Bookings.Delete",
            "Permissions.Financing.CreditFiles.Create", "Permissions.Financing.CreditFiles.Update", "Permissions.Financing.CreditFiles.Delete",
            "Permissions.Sav.Reserves.Create", "Permissions.Sav.Reserves.Update", "Permissions.Sav.Reserves.Delete",
            "Permissions.Achats.PriceRequests.Create", "Permissions.Achats.PriceRequests.Update", "Permissions.Achats.PriceRequests.Delete",
            "Permissions.Achats.FrameworkContracts.Create", "Permissions.Achats.FrameworkContracts.Update", "Permissions.Achats.FrameworkContracts.Delete",
            "Permissions.Achats.SupplierSchedule.Create", "Permissions.Achats.SupplierSchedule.Update", "Permissions.Achats.SupplierSchedule.Delete",
            "Permissions.Achats.ReconUnattachedTitle.Create", "Permissions.Achats.ReconUnattachedTitle.Update", "Permissions.Achats.ReconUnattachedTitle.Delete",
            "Permissions.Achats.RetentionsHeld.Create", "Permissions.Achats.RetentionsHeld.Update", "Permissions.Achats.RetentionsHeld.Delete",
            "Permissions.Crm.Deals.Create", "Permissions.Crm.Deals.Update", "Permissions.Crm.Deals.Delete",
            "Permissions.Crm.CrmReports.Create", "Permissions.Crm.CrmReports.Update", "Permissions.Crm.CrmReports.Delete",
            "Permissions.Crm.FollowUpsDue.Create", "Permissions.Crm.FollowUpsDue.Update", "Permissions.Crm.FollowUpsDue.Delete",
            "Permissions.Crm.ClientSegments.Create", "Permissions.Crm.ClientSegments.Update", "Permissions.Crm.ClientSegments.Delete",
            "Permissions.Crm.Campaigns.Create", "Permissions.Crm.Campaigns.Update", "Permissions.Crm.Campaigns.Delete",
            "Permissions.Crm.Duplicates.Create", "Permissions.Crm.Duplicates.Update", "Permissions.Crm.Duplicates.Delete",
            "Permissions.Settings.ApprovalsTitle.Create", "Permissions.Settings.ApprovalsTitle.Update", "Permissions.Settings.ApprovalsTitle.Delete",
            "Permissions.Ventes.PriceLists.Create", "Permissions.Ventes.PriceLists.Update", "Permissions.Ventes.PriceLists.Delete",
            "Permissions.Ventes.Commissions.Create", "Permissions.Ventes.Commissions.Update", "Permissions.Ventes.Commissions.Delete",
            "Permissions.Legal.LegalChains.Create", "Permissions.Legal.LegalChains.Update", "Permissions.Legal.LegalChains.Delete",
            "Permissions.Chantier.ConstructionSites.Create", "Permissions.Chantier.ConstructionSites.Update", "Permissions.Chantier.ConstructionSites.Delete",
            "Permissions.Chantier.ConstructionTasks.Create", "Permissions.Chantier.ConstructionTasks.Update", "Permissions.Chantier.ConstructionTasks.Delete",
            "Permissions.Chantier.SiteStock.Create", "Permissions.Chantier.SiteStock.Update", "Permissions.Chantier.SiteStock.Delete",
            "Permissions.Chantier.SiteJournal.Create", "Permissions.Chantier.SiteJournal.Update", "Permissions.Chantier.SiteJournal.Delete",
            "Permissions.Chantier.TimeSheet.Create", "Permissions.Chantier.TimeSheet.Update", "Permissions.Chantier.TimeSheet.Delete",
            "Permissions.Hr.Employees.Create", "Permissions.Hr.Employees.Update", "Permissions.Hr.Employees.Delete",
            "Permissions.Hr.Leaves.Create", "Permissions.Hr.Leaves.Update", "Permissions.Hr.Leaves.Delete",
            "Permissions.Hr.Expenses.Create", "Permissions.Hr.Expenses.Update", "Permissions.Hr.Expenses.Delete",
            "Permissions.Rentals.Leases.Create", "Permissions.Rentals.Leases.Update", "Permissions.Rentals.Leases.Delete",
            "Permissions.Rentals.Rents.Create", "Permissions.Rentals.Rents.Update", "Permissions.Rentals.Rents.Delete",
            "Permissions.Rentals.RentArrears.Create", "Permissions.Rentals.RentArrears.Update", "Permissions.Rentals.RentArrears.Delete",
            "Permissions.Rentals.OwnerPayouts.Create", "Permissions.Rentals.OwnerPayouts.Update", "Permissions.Rentals.OwnerPayouts.Delete",
            "Permissions.Accounting.TreasuryPosition.Create", "Permissions.Accounting.TreasuryPosition.Update", "Permissions.Accounting.TreasuryPosition.Delete",
            "Permissions.Accounting.Loans.Create", "Permissions.Accounting.Loans.Update", "Permissions.Accounting.Loans.Delete",
            "Permissions.Accounting.FixedAssets.Create", "Permissions.Accounting.FixedAssets.Update", "Permissions.Accounting.FixedAssets.Delete",
            "Permissions.Accounting.ChartOfAccounts.Create", "Permissions.Accounting.ChartOfAccounts.Update", "Permissions.Accounting.ChartOfAccounts.Delete",
            "Permissions.Accounting.FinancialStatements.Create", "Permissions.Accounting.FinancialStatements.Update", "Permissions.Accounting.FinancialStatements.Delete",
            "Permissions.Accounting.Journal.Create", "Permissions.Accounting.Journal.Update", "Permissions.Accounting.Journal.Delete",
            "Permissions.Accounting.Invoices.Create", "Permissions.Accounting.Invoices.Update", "Permissions.Accounting.Invoices.Delete",
            "Permissions.Accounting.VatDeclaration.Create", "Permissions.Accounting.VatDeclaration.Update", "Permissions.Accounting.VatDeclaration.Delete",
            "Permissions.Accounting.FiscalYearClose.Create", "Permissions.Accounting.FiscalYearClose.Update", "Permissions.Accounting.FiscalYearClose.Delete",
            "Permissions.Accounting.CashFlowForecast.Create", "Permissions.Accounting.CashFlowForecast.Update", "Permissions.Accounting.CashFlowForecast.Delete",
            "Permissions.Accounting.LedgerReview.Create", "Permissions.Accounting.LedgerReview.Update", "Permissions.Accounting.LedgerReview.Delete",
            "Permissions.Documents.Warranties.Create", "Permissions.Documents.Warranties.Update", "Permissions.Documents.Warranties.Delete",
            "Permissions.Settings.Logs.Create", "Permissions.Settings.Logs.Update", "Permissions.Settings.Logs.Delete",
            "Permissions.Settings.Settings.Create", "Permissions.Settings.Settings.Update", "Permissions.Settings.Settings.Delete",
            "Permissions.Settings.CompanySettings.Create", "Permissions.Settings.CompanySettings.Update", "Permissions.Settings.CompanySettings.Delete",
            "Permissions.Settings.UserSettings.Create", "Permissions.Settings.UserSettings.Update", "Permissions.Settings.UserSettings.Delete",
            "Permissions.Settings.PropertiesSettings.Create", "Permissions.Settings.PropertiesSettings.Update", "Permissions.Settings.PropertiesSettings.Delete",
            "Permissions.Ventes.Devis.Create", "Permissions.Ventes.Devis.Update", "Permissions.Ventes.Devis.Delete",
        ];

        /// <summary>
        /// Permissions a built-in role's template holds that the designer must still
        /// show as a checked toggle although they have no separate reader entry.
        /// </summary>
        public static readonly IReadOnlyList<string> GrantedWithoutAReader =
        [
            "Permissions.Achats.BonCommande", "Permissions.Agendas.Agendas", "Permissions.Cashiers.Cashiers",
            "Permissions.Clients.Clients", "Permissions.Listings.Listings", "Permissions.Projects.Projects",
            "Permissions.Suppliers.Suppliers", "Permissions.Settings.CompanySettings", "Permissions.Settings.PropertiesSettings",
            "Permissions.Settings.Users", "Permissions.Settings.Roles", "Permissions.Settings.UserSettings",
            "Permissions.Settings.Documents", "Permissions.Settings.Printing", "Permissions.Settings.ApprovalsTitle.View",
            "Permissions.Settings.Printing.Create",
        ];

        /// <summary>The templates the designer offers, <see cref="Gerant"/> last.</summary>
        public static readonly IReadOnlyList<RoleTemplate> All = [Commercial, Comptable, ConducteurTravaux, Gerant];
    }
}
