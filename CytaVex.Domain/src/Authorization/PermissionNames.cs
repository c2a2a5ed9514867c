/*
 * Holds every permission node name as a compile-time string constant, each a dotted path. A group
 * reads Permissions.<area>.<feature>, and a leaf adds one action segment: View, Create, Update,
 * Delete, or in one case HardDelete. The constants must be const because C# allows only constant
 * expressions as attribute arguments. C# also copies a const value into each assembly that
 * references it, so a changed value reaches another assembly only when that assembly is rebuilt.
 * Only the string value reaches a consumer. The identifier is just a label, and the string is the
 * key.
 */
namespace CytaVex.Authorization;

/// <summary>
/// Node-name constants mirroring <c>PermissionDefinitionProvider</c>. Used by
/// <c>[Authorize(PermissionNames.X)]</c> attributes and by the permission seeder
/// to resolve persisted Permission rows at application start.
/// </summary>
public static class PermissionNames
{
    /// <summary>
    /// The Listings group takes the five-constant shape used by many groups here: a parent node
    /// plus four leaves. Each leaf is the parent string plus "." plus the action. For example,
    /// Permissions_Listings_View is "Permissions.Listings.Listings" + ".View". The area and feature
    /// segments repeat ("Listings.Listings") because the feature has the same name as its area. A
    /// new main group for an area follows that repetition.
    /// </summary>
    public const string Permissions_Listings = "Permissions.Listings.Listings";
    public const string Permissions_Listings_View = "Permissions.Listings.Listings.View";
    public const string Permissions_Listings_Create = "Permissions.Listings.Listings.Create";
    public const string Permissions_Listings_Update = "Permissions.Listings.Listings.Update";
    public const string Permissions_Listings_Delete = "Permissions.Listings.Listings.Delete";
    /// <summary>
    /// Agendas repeats the five-constant shape. Keep the parent string exactly equal to the prefix
    /// of its four leaves, so each leaf stays one dotted segment below its parent.
    /// </summary>
    public const string Permissions_Agendas = "Permissions.Agendas.Agendas";
    public const string Permissions_Agendas_View = "Permissions.Agendas.Agendas.View";
    public const string Permissions_Agendas_Create = "Permissions.Agendas.Agendas.Create";
    public const string Permissions_Agendas_Update = "Permissions.Agendas.Agendas.Update";
    public const string Permissions_Agendas_Delete = "Permissions.Agendas.Agendas.Delete";
    /// <summary>
    /// Users is placed under the Settings area in the string, but the identifier has no Settings
    /// segment. The path cannot be read from the identifier here: Permissions_Users_View is
    /// "Permissions.Settings.Users.View", not "Permissions.Users.Users.View".
    /// </summary>
    public const string Permissions_Users = "Permissions.Settings.Users";
    public const string Permissions_Users_View = "Permissions.Settings.Users.View";
    public const string Permissions_Users_Create = "Permissions.Settings.Users.Create";
    public const string Permissions_Users_Update = "Permissions.Settings.Users.Update";
    public const string Permissions_Users_Delete = "Permissions.Settings.Users.Delete";
    /// <summary>
    /// Roles follows the same pattern as Users. It is a Settings-area node whose identifier leaves
    /// out Settings, so Permissions_Roles_Delete is "Permissions.Settings.Roles.Delete".
    /// </summary>
    public const string Permissions_Roles = "Permissions.Settings.Roles";
    public const string Permissions_Roles_View = "Permissions.Settings.Roles.View";
    public const string Permissions_Roles_Create = "Permissions.Settings.Roles.Create";
    public const string Permissions_Roles_Update = "Permissions.Settings.Roles.Update";
    public const string Permissions_Roles_Delete = "Permissions.Settings.Roles.Delete";
    /// <summary>
    /// This is the main Projects group. The GenericProjects and Search nodes further down share the
    /// "Permissions.Projects." area. They sit beside "Permissions.Projects.Projects" in the path,
    /// not beneath it.
    /// </summary>
    public const string Permissions_Projects = "Permissions.Projects.Projects";
    public const string Permissions_Projects_View = "Permissions.Projects.Projects.View";
    public const string Permissions_Projects_Create = "Permissions.Projects.Projects.Create";
    public const string Permissions_Projects_Update = "Permissions.Projects.Projects.Update";
    public const string Permissions_Projects_Delete = "Permissions.Projects.Projects.Delete";
    /// <summary>
    /// Clients is the main group of the Clients area, with the repeated area/feature segment.
    /// Client documents follow as a separate feature of the same area.
    /// </summary>
    public const string Permissions_Clients = "Permissions.Clients.Clients";
    public const string Permissions_Clients_View = "Permissions.Clients.Clients.View";
    public const string Permissions_Clients_Create = "Permissions.Clients.Clients.Create";
    public const string Permissions_Clients_Update = "Permissions.Clients.Clients.Update";
    public const string Permissions_Clients_Delete = "Permissions.Clients.Clients.Delete";
    /// <summary>
    /// The identifier says ClientDocuments, but the string is "Permissions.Clients.Documents". That
    /// makes it a sibling of "Permissions.Clients.Clients" under the Clients area, not a child of
    /// it.
    /// </summary>
    public const string Permissions_ClientDocuments = "Permissions.Clients.Documents";
    public const string Permissions_ClientDocuments_View = "Permissions.Clients.Documents.View";
    public const string Permissions_ClientDocuments_Create = "Permissions.Clients.Documents.Create";
    public const string Permissions_ClientDocuments_Update = "Permissions.Clients.Documents.Update";
    public const string Permissions_ClientDocuments_Delete = "Permissions.Clients.Documents.Delete";
    /// <summary>
    /// Suppliers is the main group of the Suppliers area, and its shape matches Clients.
    /// SupplierDocuments below mirrors ClientDocuments.
    /// </summary>
    public const string Permissions_Suppliers = "Permissions.Suppliers.Suppliers";
    public const string Permissions_Suppliers_View = "Permissions.Suppliers.Suppliers.View";
    public const string Permissions_Suppliers_Create = "Permissions.Suppliers.Suppliers.Create";
    public const string Permissions_Suppliers_Update = "Permissions.Suppliers.Suppliers.Update";
    public const string Permissions_Suppliers_Delete = "Permissions.Suppliers.Suppliers.Delete";
    /// <summary>
    /// Here the identifier segments match the string one for one: Permissions_Ventes_Devis_Create
    /// is "Permissions.Ventes.Devis.Create". The feature name differs from the area name, so no
    /// segment repeats.
    /// </summary>
    public const string Permissions_Ventes_Devis = "Permissions.Ventes.Devis";
    public const string Permissions_Ventes_Devis_View = "Permissions.Ventes.Devis.View";
    public const string Permissions_Ventes_Devis_Create = "Permissions.Ventes.Devis.Create";
    public const string Permissions_Ventes_Devis_Update = "Permissions.Ventes.Devis.Update";
    public const string Permissions_Ventes_Devis_Delete = "Permissions.Ventes.Devis.Delete";
    /// <summary>
    /// This Achats group maps identifier segments to string segments directly, as Ventes_Devis
    /// does. The other Achats features appear later and have leaves only.
    /// </summary>
    public const string Permissions_Achats_BonCommande = "Permissions.Achats.BonCommande";
    public const string Permissions_Achats_BonCommande_View = "Permissions.Achats.BonCommande.View";
    public const string Permissions_Achats_BonCommande_Create = "Permissions.Achats.BonCommande.Create";
    public const string Permissions_Achats_BonCommande_Update = "Permissions.Achats.BonCommande.Update";
    public const string Permissions_Achats_BonCommande_Delete = "Permissions.Achats.BonCommande.Delete";
    /// <summary>
    /// These five strings differ from the ClientDocuments ones only in the area segment (Suppliers
    /// instead of Clients). When copying one block to make the other, change the area in all five
    /// values.
    /// </summary>
    public const string Permissions_SupplierDocuments = "Permissions.Suppliers.Documents";
    public const string Permissions_SupplierDocuments_View = "Permissions.Suppliers.Documents.View";
    public const string Permissions_SupplierDocuments_Create = "Permissions.Suppliers.Documents.Create";
    public const string Permissions_SupplierDocuments_Update = "Permissions.Suppliers.Documents.Update";
    public const string Permissions_SupplierDocuments_Delete = "Permissions.Suppliers.Documents.Delete";
    /// <summary>
    /// Cashiers has six constants. HardDelete is the only action segment in this class besides
    /// View, Create, Update and Delete. Its string is separate from the Delete leaf, so the two are
    /// distinct nodes.
    /// </summary>
    public const string Permissions_Cashiers = "Permissions.Cashiers.Cashiers";
    public const string Permissions_Cashiers_View = "Permissions.Cashiers.Cashiers.View";
    public const string Permissions_Cashiers_Create = "Permissions.Cashiers.Cashiers.Create";
    public const string Permissions_Cashiers_Update = "Permissions.Cashiers.Cashiers.Update";
    public const string Permissions_Cashiers_Delete = "Permissions.Cashiers.Cashiers.Delete";
    public const string Permissions_Cashiers_HardDelete = "Permissions.Cashiers.Cashiers.HardDelete";
    /// <summary>
    /// This is the generic Settings group, "Permissions.Settings.Settings". The many other
    /// Settings-area nodes (Users, Roles, CompanySettings, Printing and more) are its siblings in
    /// the path. None of them starts with "Permissions.Settings.Settings.".
    /// </summary>
    public const string Permissions_Settings = "Permissions.Settings.Settings";
    public const string Permissions_Settings_View = "Permissions.Settings.Settings.View";
    public const string Permissions_Settings_Create = "Permissions.Settings.Settings.Create";
    public const string Permissions_Settings_Update = "Permissions.Settings.Settings.Update";
    public const string Permissions_Settings_Delete = "Permissions.Settings.Settings.Delete";
    /// <summary>
    /// CompanySettings, UserSettings and PropertiesSettings below are three five-constant groups in
    /// the Settings area. Their feature segment ends in "Settings", so for example the View leaf is
    /// "Permissions.Settings.CompanySettings.View".
    /// </summary>
    public const string Permissions_CompanySettings = "Permissions.Settings.CompanySettings";
    public const string Permissions_CompanySettings_View = "Permissions.Settings.CompanySettings.View";
    public const string Permissions_CompanySettings_Create = "Permissions.Settings.CompanySettings.Create";
    public const string Permissions_CompanySettings_Update = "Permissions.Settings.CompanySettings.Update";
    public const string Permissions_CompanySettings_Delete = "Permissions.Settings.CompanySettings.Delete";
    public const string Permissions_UserSettings = "Permissions.Settings.UserSettings";
    public const string Permissions_UserSettings_View = "Permissions.Settings.UserSettings.View";
    public const string Permissions_UserSettings_Create = "Permissions.Settings.UserSettings.Create";
    public const string Permissions_UserSettings_Update = "Permissions.Settings.UserSettings.Update";
    public const string Permissions_UserSettings_Delete = "Permissions.Settings.UserSettings.Delete";
    public const string Permissions_PropertiesSettings = "Permissions.Settings.PropertiesSettings";
    public const string Permissions_PropertiesSettings_View = "Permissions.Settings.PropertiesSettings.View";
    public const string Permissions_PropertiesSettings_Create = "Permissions.Settings.PropertiesSettings.Create";
    public const string Permissions_PropertiesSettings_Update = "Permissions.Settings.PropertiesSettings.Update";
    public const string Permissions_PropertiesSettings_Delete = "Permissions.Settings.PropertiesSettings.Delete";
    /// <summary>
    /// Only the Logs group node is declared here. Its four leaves come much later, next to
    /// CompaniesManager, so the group is split in the source. Check both places when renaming or
    /// moving it.
    /// </summary>
    public const string Permissions_Logs = "Permissions.Settings.Logs";
    /// <summary>
    /// From here through Documents_Warranties, each feature has only its four leaves and no parent
    /// constant. The identifier Permissions_&lt;Area&gt;_&lt;Feature&gt;_&lt;Action&gt; becomes the
    /// string by turning underscores into dots. For example, Permissions_Projects_Search_View
    /// becomes "Permissions.Projects.Search.View". A group node such as
    /// "Permissions.Projects.GenericProjects" has no constant in this class.
    /// </summary>
    public const string Permissions_Projects_GenericProjects_View = "Permissions.Projects.GenericProjects.View";
    public const string Permissions_Projects_GenericProjects_Create = "Permissions.Projects.GenericProjects.Create";
    public const string Permissions_Projects_GenericProjects_Update = "Permissions.Projects.GenericProjects.Update";
    public const string Permissions_Projects_GenericProjects_Delete = "Permissions.Projects.GenericProjects.Delete";
    public const string Permissions_Projects_Search_View = "Permissions.Projects.Search.View";
    public const string Permissions_Projects_Search_Create = "Permissions.Projects.Search.Create";
    public const string Permissions_Projects_Search_Update = "Permissions.Projects.Search.Update";
    public const string Permissions_Projects_Search_Delete = "Permissions.Projects.Search.Delete";
    /// <summary>
    /// NightlyDashboard and Bookings are features of the Listings area and siblings of
    /// "Permissions.Listings.Listings". They have leaves only, unlike that main group.
    /// </summary>
    public const string Permissions_Listings_NightlyDashboard_View = "Permissions.Listings.NightlyDashboard.View";
    public const string Permissions_Listings_NightlyDashboard_Create = "Permissions.Listings.NightlyDashboard.Create";
    public const string Permissions_Listings_NightlyDashboard_Update = "Permissions.Listings.NightlyDashboard.Update";
    public const string Permissions_Listings_NightlyDashboard_Delete = "Permissions.Listings.NightlyDashboard.Delete";
    public const string Permissions_Listings_Bookings_View = "Permissions.Listings.Bookings.View";
    public const string Permissions_Listings_Bookings_Create = "Permissions.Listings.Bookings.Create";
    public const string Permissions_Listings_Bookings_Update = "Permissions.Listings.Bookings.Update";
    public const string Permissions_Listings_Bookings_Delete = "Permissions.Listings.Bookings.Delete";
    /// <summary>
    /// Financing_CreditFiles and Sav_Reserves each open an area that has one four-leaf feature in
    /// this class.
    /// </summary>
    public const string Permissions_Financing_CreditFiles_View = "Permissions.Financing.CreditFiles.View";
    public const string Permissions_Financing_CreditFiles_Create = "Permissions.Financing.CreditFiles.Create";
    public const string Permissions_Financing_CreditFiles_Update = "Permissions.Financing.CreditFiles.Update";
    public const string Permissions_Financing_CreditFiles_Delete = "Permissions.Financing.CreditFiles.Delete";
    public const string Permissions_Sav_Reserves_View = "Permissions.Sav.Reserves.View";
    public const string Permissions_Sav_Reserves_Create = "Permissions.Sav.Reserves.Create";
    public const string Permissions_Sav_Reserves_Update = "Permissions.Sav.Reserves.Update";
    public const string Permissions_Sav_Reserves_Delete = "Permissions.Sav.Reserves.Delete";
    /// <summary>
    /// Five more Achats features follow (PriceRequests, FrameworkContracts, SupplierSchedule,
    /// ReconUnattachedTitle, RetentionsHeld). They are siblings of Achats.BonCommande. Unlike
    /// BonCommande, none of them has a parent constant.
    /// </summary>
    public const string Permissions_Achats_PriceRequests_View = "Permissions.Achats.PriceRequests.View";
    public const string Permissions_Achats_PriceRequests_Create = "Permissions.Achats.PriceRequests.Create";
    public const string Permissions_Achats_PriceRequests_Update = "Permissions.Achats.PriceRequests.Update";
    public const string Permissions_Achats_PriceRequests_Delete = "Permissions.Achats.PriceRequests.Delete";
    public const string Permissions_Achats_FrameworkContracts_View = "Permissions.Achats.FrameworkContracts.View";
    public const string Permissions_Achats_FrameworkContracts_Create = "Permissions.Achats.FrameworkContracts.Create";
    public const string Permissions_Achats_FrameworkContracts_Update = "Permissions.Achats.FrameworkContracts.Update";
    public const string Permissions_Achats_FrameworkContracts_Delete = "Permissions.Achats.FrameworkContracts.Delete";
    public const string Permissions_Achats_SupplierSchedule_View = "Permissions.Achats.SupplierSchedule.View";
    public const string Permissions_Achats_SupplierSchedule_Create = "Permissions.Achats.SupplierSchedule.Create";
    public const string Permissions_Achats_SupplierSchedule_Update = "Permissions.Achats.SupplierSchedule.Update";
    public const string Permissions_Achats_SupplierSchedule_Delete = "Permissions.Achats.SupplierSchedule.Delete";
    public const string Permissions_Achats_ReconUnattachedTitle_View = "Permissions.Achats.ReconUnattachedTitle.View";
    public const string Permissions_Achats_ReconUnattachedTitle_Create = "Permissions.Achats.ReconUnattachedTitle.Create";
    public const string Permissions_Achats_ReconUnattachedTitle_Update = "Permissions.Achats.ReconUnattachedTitle.Update";
    public const string Permissions_Achats_ReconUnattachedTitle_Delete = "Permissions.Achats.ReconUnattachedTitle.Delete";
    public const string Permissions_Achats_RetentionsHeld_View = "Permissions.Achats.RetentionsHeld.View";
    public const string Permissions_Achats_RetentionsHeld_Create = "Permissions.Achats.RetentionsHeld.Create";
    public const string Permissions_Achats_RetentionsHeld_Update = "Permissions.Achats.RetentionsHeld.Update";
    public const string Permissions_Achats_RetentionsHeld_Delete = "Permissions.Achats.RetentionsHeld.Delete";
    /// <summary>
    /// The Crm area has six four-leaf features, 24 constants in all. CrmReports repeats the area
    /// name inside its feature segment, giving "Permissions.Crm.CrmReports.View". Keep the string
    /// as written when referring to it.
    /// </summary>
    public const string Permissions_Crm_Deals_View = "Permissions.Crm.Deals.View";
    public const string Permissions_Crm_Deals_Create = "Permissions.Crm.Deals.Create";
    public const string Permissions_Crm_Deals_Update = "Permissions.Crm.Deals.Update";
    public const string Permissions_Crm_Deals_Delete = "Permissions.Crm.Deals.Delete";
    public const string Permissions_Crm_CrmReports_View = "Permissions.Crm.CrmReports.View";
    public const string Permissions_Crm_CrmReports_Create = "Permissions.Crm.CrmReports.Create";
    public const string Permissions_Crm_CrmReports_Update = "Permissions.Crm.CrmReports.Update";
    public const string Permissions_Crm_CrmReports_Delete = "Permissions.Crm.CrmReports.Delete";
    public const string Permissions_Crm_FollowUpsDue_View = "Permissions.Crm.FollowUpsDue.View";
    public const string Permissions_Crm_FollowUpsDue_Create = "Permissions.Crm.FollowUpsDue.Create";
    public const string Permissions_Crm_FollowUpsDue_Update = "Permissions.Crm.FollowUpsDue.Update";
    public const string Permissions_Crm_FollowUpsDue_Delete = "Permissions.Crm.FollowUpsDue.Delete";
    public const string Permissions_Crm_ClientSegments_View = "Permissions.Crm.ClientSegments.View";
    public const string Permissions_Crm_ClientSegments_Create = "Permissions.Crm.ClientSegments.Create";
    public const string Permissions_Crm_ClientSegments_Update = "Permissions.Crm.ClientSegments.Update";
    public const string Permissions_Crm_ClientSegments_Delete = "Permissions.Crm.ClientSegments.Delete";
    public const string Permissions_Crm_Campaigns_View = "Permissions.Crm.Campaigns.View";
    public const string Permissions_Crm_Campaigns_Create = "Permissions.Crm.Campaigns.Create";
    public const string Permissions_Crm_Campaigns_Update = "Permissions.Crm.Campaigns.Update";
    public const string Permissions_Crm_Campaigns_Delete = "Permissions.Crm.Campaigns.Delete";
    public const string Permissions_Crm_Duplicates_View = "Permissions.Crm.Duplicates.View";
    public const string Permissions_Crm_Duplicates_Create = "Permissions.Crm.Duplicates.Create";
    public const string Permissions_Crm_Duplicates_Update = "Permissions.Crm.Duplicates.Update";
    public const string Permissions_Crm_Duplicates_Delete = "Permissions.Crm.Duplicates.Delete";
    /// <summary>
    /// This Settings-area feature uses an underscore between Settings and the feature in its
    /// identifier. The single Settings nodes near the end instead fuse the two words, as in
    /// Permissions_SettingsBanks.
    /// </summary>
    public const string Permissions_Settings_ApprovalsTitle_View = "Permissions.Settings.ApprovalsTitle.View";
    public const string Permissions_Settings_ApprovalsTitle_Create = "Permissions.Settings.ApprovalsTitle.Create";
    public const string Permissions_Settings_ApprovalsTitle_Update = "Permissions.Settings.ApprovalsTitle.Update";
    public const string Permissions_Settings_ApprovalsTitle_Delete = "Permissions.Settings.ApprovalsTitle.Delete";
    /// <summary>
    /// PriceLists and Commissions are further Ventes features, siblings of
    /// "Permissions.Ventes.Devis". They are declared with leaves only.
    /// </summary>
    public const string Permissions_Ventes_PriceLists_View = "Permissions.Ventes.PriceLists.View";
    public const string Permissions_Ventes_PriceLists_Create = "Permissions.Ventes.PriceLists.Create";
    public const string Permissions_Ventes_PriceLists_Update = "Permissions.Ventes.PriceLists.Update";
    public const string Permissions_Ventes_PriceLists_Delete = "Permissions.Ventes.PriceLists.Delete";
    public const string Permissions_Ventes_Commissions_View = "Permissions.Ventes.Commissions.View";
    public const string Permissions_Ventes_Commissions_Create = "Permissions.Ventes.Commissions.Create";
    public const string Permissions_Ventes_Commissions_Update = "Permissions.Ventes.Commissions.Update";
    public const string Permissions_Ventes_Commissions_Delete = "Permissions.Ventes.Commissions.Delete";
    /// <summary>
    /// LegalChains is the only feature of the Legal area here, and it has the four standard leaves.
    /// </summary>
    public const string Permissions_Legal_LegalChains_View = "Permissions.Legal.LegalChains.View";
    public const string Permissions_Legal_LegalChains_Create = "Permissions.Legal.LegalChains.Create";
    public const string Permissions_Legal_LegalChains_Update = "Permissions.Legal.LegalChains.Update";
    public const string Permissions_Legal_LegalChains_Delete = "Permissions.Legal.LegalChains.Delete";
    /// <summary>
    /// The Chantier area has five four-leaf features: ConstructionSites, ConstructionTasks,
    /// SiteStock, SiteJournal and TimeSheet. They are separate from
    /// "Permissions.Settings.ChantierSettings", which lives under the Settings area.
    /// </summary>
    public const string Permissions_Chantier_ConstructionSites_View = "Permissions.Chantier.ConstructionSites.View";
    public const string Permissions_Chantier_ConstructionSites_Create = "Permissions.Chantier.ConstructionSites.Create";
    public const string Permissions_Chantier_ConstructionSites_Update = "Permissions.Chantier.ConstructionSites.Update";
    public const string Permissions_Chantier_ConstructionSites_Delete = "Permissions.Chantier.ConstructionSites.Delete";
    public const string Permissions_Chantier_ConstructionTasks_View = "Permissions.Chantier.ConstructionTasks.View";
    public const string Permissions_Chantier_ConstructionTasks_Create = "Permissions.Chantier.ConstructionTasks.Create";
    public const string Permissions_Chantier_ConstructionTasks_Update = "Permissions.Chantier.ConstructionTasks.Update";
    public const string Permissions_Chantier_ConstructionTasks_Delete = "Permissions.Chantier.ConstructionTasks.Delete";
    public const string Permissions_Chantier_SiteStock_View = "Permissions.Chantier.SiteStock.View";
    public const string Permissions_Chantier_SiteStock_Create = "Permissions.Chantier.SiteStock.Create";
    public const string Permissions_Chantier_SiteStock_Update = "Permissions.Chantier.SiteStock.Update";
    public const string Permissions_Chantier_SiteStock_Delete = "Permissions.Chantier.SiteStock.Delete";
    public const string Permissions_Chantier_SiteJournal_View = "Permissions.Chantier.SiteJournal.View";
    public const string Permissions_Chantier_SiteJournal_Create = "Permissions.Chantier.SiteJournal.Create";
    public const string Permissions_Chantier_SiteJournal_Update = "Permissions.Chantier.SiteJournal.Update";
    public const string Permissions_Chantier_SiteJournal_Delete = "Permissions.Chantier.SiteJournal.Delete";
    public const string Permissions_Chantier_TimeSheet_View = "Permissions.Chantier.TimeSheet.View";
    public const string Permissions_Chantier_TimeSheet_Create = "Permissions.Chantier.TimeSheet.Create";
    public const string Permissions_Chantier_TimeSheet_Update = "Permissions.Chantier.TimeSheet.Update";
    public const string Permissions_Chantier_TimeSheet_Delete = "Permissions.Chantier.TimeSheet.Delete";
    /// <summary>
    /// The Hr area has Employees, Leaves and Expenses, each with four leaves. The Hr settings node
    /// is a different path under Settings.
    /// </summary>
    public const string Permissions_Hr_Employees_View = "Permissions.Hr.Employees.View";
    public const string Permissions_Hr_Employees_Create = "Permissions.Hr.Employees.Create";
    public const string Permissions_Hr_Employees_Update = "Permissions.Hr.Employees.Update";
    public const string Permissions_Hr_Employees_Delete = "Permissions.Hr.Employees.Delete";
    public const string Permissions_Hr_Leaves_View = "Permissions.Hr.Leaves.View";
    public const string Permissions_Hr_Leaves_Create = "Permissions.Hr.Leaves.Create";
    public const string Permissions_Hr_Leaves_Update = "Permissions.Hr.Leaves.Update";
    public const string Permissions_Hr_Leaves_Delete = "Permissions.Hr.Leaves.Delete";
    public const string Permissions_Hr_Expenses_View = "Permissions.Hr.Expenses.View";
    public const string Permissions_Hr_Expenses_Create = "Permissions.Hr.Expenses.Create";
    public const string Permissions_Hr_Expenses_Update = "Permissions.Hr.Expenses.Update";
    public const string Permissions_Hr_Expenses_Delete = "Permissions.Hr.Expenses.Delete";
    /// <summary>
    /// The Rentals area has four features (Leases, Rents, RentArrears, OwnerPayouts), which makes
    /// 16 leaf constants.
    /// </summary>
    public const string Permissions_Rentals_Leases_View = "Permissions.Rentals.Leases.View";
    public const string Permissions_Rentals_Leases_Create = "Permissions.Rentals.Leases.Create";
    public const string Permissions_Rentals_Leases_Update = "Permissions.Rentals.Leases.Update";
    public const string Permissions_Rentals_Leases_Delete = "Permissions.Rentals.Leases.Delete";
    public const string Permissions_Rentals_Rents_View = "Permissions.Rentals.Rents.View";
    public const string Permissions_Rentals_Rents_Create = "Permissions.Rentals.Rents.Create";
    public const string Permissions_Rentals_Rents_Update = "Permissions.Rentals.Rents.Update";
    public const string Permissions_Rentals_Rents_Delete = "Permissions.Rentals.Rents.Delete";
    public const string Permissions_Rentals_RentArrears_View = "Permissions.Rentals.RentArrears.View";
    public const string Permissions_Rentals_RentArrears_Create = "Permissions.Rentals.RentArrears.Create";
    public const string Permissions_Rentals_RentArrears_Update = "Permissions.Rentals.RentArrears.Update";
    public const string Permissions_Rentals_RentArrears_Delete = "Permissions.Rentals.RentArrears.Delete";
    public const string Permissions_Rentals_OwnerPayouts_View = "Permissions.Rentals.OwnerPayouts.View";
    public const string Permissions_Rentals_OwnerPayouts_Create = "Permissions.Rentals.OwnerPayouts.Create";
    public const string Permissions_Rentals_OwnerPayouts_Update = "Permissions.Rentals.OwnerPayouts.Update";
    public const string Permissions_Rentals_OwnerPayouts_Delete = "Permissions.Rentals.OwnerPayouts.Delete";
    /// <summary>
    /// The Accounting area has eleven four-leaf features, from TreasuryPosition through
    /// LedgerReview, 44 constants in all. Its TreasuryPosition leaves are distinct from the single
    /// "Permissions.Settings.Treasury" node.
    /// </summary>
    public const string Permissions_Accounting_TreasuryPosition_View = "Permissions.Accounting.TreasuryPosition.View";
    public const string Permissions_Accounting_TreasuryPosition_Create = "Permissions.Accounting.TreasuryPosition.Create";
    public const string Permissions_Accounting_TreasuryPosition_Update = "Permissions.Accounting.TreasuryPosition.Update";
    public const string Permissions_Accounting_TreasuryPosition_Delete = "Permissions.Accounting.TreasuryPosition.Delete";
    public const string Permissions_Accounting_Loans_View = "Permissions.Accounting.Loans.View";
    public const string Permissions_Accounting_Loans_Create = "Permissions.Accounting.Loans.Create";
    public const string Permissions_Accounting_Loans_Update = "Permissions.Accounting.Loans.Update";
    public const string Permissions_Accounting_Loans_Delete = "Permissions.Accounting.Loans.Delete";
    public const string Permissions_Accounting_FixedAssets_View = "Permissions.Accounting.FixedAssets.View";
    public const string Permissions_Accounting_FixedAssets_Create = "Permissions.Accounting.FixedAssets.Create";
    public const string Permissions_Accounting_FixedAssets_Update = "Permissions.Accounting.FixedAssets.Update";
    public const string Permissions_Accounting_FixedAssets_Delete = "Permissions.Accounting.FixedAssets.Delete";
    public const string Permissions_Accounting_ChartOfAccounts_View = "Permissions.Accounting.ChartOfAccounts.View";
    public const string Permissions_Accounting_ChartOfAccounts_Create = "Permissions.Accounting.ChartOfAccounts.Create";
    public const string Permissions_Accounting_ChartOfAccounts_Update = "Permissions.Accounting.ChartOfAccounts.Update";
    public const string Permissions_Accounting_ChartOfAccounts_Delete = "Permissions.Accounting.ChartOfAccounts.Delete";
    public const string Permissions_Accounting_FinancialStatements_View = "Permissions.Accounting.FinancialStatements.View";
    public const string Permissions_Accounting_FinancialStatements_Create = "Permissions.Accounting.FinancialStatements.Create";
    public const string Permissions_Accounting_FinancialStatements_Update = "Permissions.Accounting.FinancialStatements.Update";
    public const string Permissions_Accounting_FinancialStatements_Delete = "Permissions.Accounting.FinancialStatements.Delete";
    public const string Permissions_Accounting_Journal_View = "Permissions.Accounting.Journal.View";
    public const string Permissions_Accounting_Journal_Create = "Permissions.Accounting.Journal.Create";
    public const string Permissions_Accounting_Journal_Update = "Permissions.Accounting.Journal.Update";
    public const string Permissions_Accounting_Journal_Delete = "Permissions.Accounting.Journal.Delete";
    public const string Permissions_Accounting_Invoices_View = "Permissions.Accounting.Invoices.View";
    public const string Permissions_Accounting_Invoices_Create = "Permissions.Accounting.Invoices.Create";
    public const string Permissions_Accounting_Invoices_Update = "Permissions.Accounting.Invoices.Update";
    public const string Permissions_Accounting_Invoices_Delete = "Permissions.Accounting.Invoices.Delete";
    public const string Permissions_Accounting_VatDeclaration_View = "Permissions.Accounting.VatDeclaration.View";
    public const string Permissions_Accounting_VatDeclaration_Create = "Permissions.Accounting.VatDeclaration.Create";
    public const string Permissions_Accounting_VatDeclaration_Update = "Permissions.Accounting.VatDeclaration.Update";
    public const string Permissions_Accounting_VatDeclaration_Delete = "Permissions.Accounting.VatDeclaration.Delete";
    public const string Permissions_Accounting_FiscalYearClose_View = "Permissions.Accounting.FiscalYearClose.View";
    public const string Permissions_Accounting_FiscalYearClose_Create = "Permissions.Accounting.FiscalYearClose.Create";
    public const string Permissions_Accounting_FiscalYearClose_Update = "Permissions.Accounting.FiscalYearClose.Update";
    public const string Permissions_Accounting_FiscalYearClose_Delete = "Permissions.Accounting.FiscalYearClose.Delete";
    public const string Permissions_Accounting_CashFlowForecast_View = "Permissions.Accounting.CashFlowForecast.View";
    public const string Permissions_Accounting_CashFlowForecast_Create = "Permissions.Accounting.CashFlowForecast.Create";
    public const string Permissions_Accounting_CashFlowForecast_Update = "Permissions.Accounting.CashFlowForecast.Update";
    public const string Permissions_Accounting_CashFlowForecast_Delete = "Permissions.Accounting.CashFlowForecast.Delete";
    public const string Permissions_Accounting_LedgerReview_View = "Permissions.Accounting.LedgerReview.View";
    public const string Permissions_Accounting_LedgerReview_Create = "Permissions.Accounting.LedgerReview.Create";
    public const string Permissions_Accounting_LedgerReview_Update = "Permissions.Accounting.LedgerReview.Update";
    public const string Permissions_Accounting_LedgerReview_Delete = "Permissions.Accounting.LedgerReview.Delete";
    /// <summary>
    /// "Permissions.Documents.Documents.View" differs from "Permissions.Settings.Documents.View"
    /// (SettingsDocuments below) only in the area segment. The two are separate nodes.
    /// </summary>
    public const string Permissions_Documents_Documents_View = "Permissions.Documents.Documents.View";
    public const string Permissions_Documents_Documents_Create = "Permissions.Documents.Documents.Create";
    public const string Permissions_Documents_Documents_Update = "Permissions.Documents.Documents.Update";
    public const string Permissions_Documents_Documents_Delete = "Permissions.Documents.Documents.Delete";
    public const string Permissions_Documents_Warranties_View = "Permissions.Documents.Warranties.View";
    public const string Permissions_Documents_Warranties_Create = "Permissions.Documents.Warranties.Create";
    public const string Permissions_Documents_Warranties_Update = "Permissions.Documents.Warranties.Update";
    public const string Permissions_Documents_Warranties_Delete = "Permissions.Documents.Warranties.Delete";
    /// <summary>
    /// These ten Settings-area constants are single nodes with no leaves. Their identifiers fuse
    /// Settings with the feature. Two of them reverse the word order in the string:
    /// SettingsChantier is "ChantierSettings" and SettingsHr is "HrSettings". The rest use the
    /// trailing word as is.
    /// </summary>
    public const string Permissions_SettingsRealtime = "Permissions.Settings.Realtime";
    public const string Permissions_SettingsChantier = "Permissions.Settings.ChantierSettings";
    public const string Permissions_SettingsHr = "Permissions.Settings.HrSettings";
    public const string Permissions_SettingsBanks = "Permissions.Settings.Banks";
    /// <summary>
    /// Ai and AiLocal are separate nodes, and so are Email and EmailTemplates. Each shorter string
    /// is a character prefix of the longer one but not a dotted-segment prefix.
    /// </summary>
    public const string Permissions_SettingsAi = "Permissions.Settings.Ai";
    public const string Permissions_SettingsAiLocal = "Permissions.Settings.AiLocal";
    public const string Permissions_SettingsVatRates = "Permissions.Settings.VatRates";
    public const string Permissions_SettingsTreasury = "Permissions.Settings.Treasury";
    public const string Permissions_SettingsEmailTemplates = "Permissions.Settings.EmailTemplates";
    public const string Permissions_SettingsEmail = "Permissions.Settings.Email";
    /// <summary>
    /// These are the leaves of the Logs group declared earlier. Their prefix must stay identical to
    /// Permissions_Logs so that they remain one segment below it.
    /// </summary>
    public const string Permissions_Logs_View = "Permissions.Settings.Logs.View";
    public const string Permissions_Logs_Create = "Permissions.Settings.Logs.Create";
    public const string Permissions_Logs_Update = "Permissions.Settings.Logs.Update";
    public const string Permissions_Logs_Delete = "Permissions.Settings.Logs.Delete";
    /// <summary>
    /// CompaniesManager is a five-constant Settings-area group. Its identifier omits Settings, like
    /// Users and Roles do.
    /// </summary>
    public const string Permissions_CompaniesManager = "Permissions.Settings.CompaniesManager";
    public const string Permissions_CompaniesManager_View = "Permissions.Settings.CompaniesManager.View";
    public const string Permissions_CompaniesManager_Create = "Permissions.Settings.CompaniesManager.Create";
    public const string Permissions_CompaniesManager_Update = "Permissions.Settings.CompaniesManager.Update";
    public const string Permissions_CompaniesManager_Delete = "Permissions.Settings.CompaniesManager.Delete";
    /// <summary>
    /// The identifier fuses Settings with the feature, like the single nodes above, yet this group
    /// does have a parent and four leaves, all under "Permissions.Settings.Documents".
    /// </summary>
    public const string Permissions_SettingsDocuments = "Permissions.Settings.Documents";
    public const string Permissions_SettingsDocuments_View = "Permissions.Settings.Documents.View";
    public const string Permissions_SettingsDocuments_Create = "Permissions.Settings.Documents.Create";
    public const string Permissions_SettingsDocuments_Update = "Permissions.Settings.Documents.Update";
    public const string Permissions_SettingsDocuments_Delete = "Permissions.Settings.Documents.Delete";
    /// <summary>
    /// Printing is the last five-constant Settings-area group. As with Users, the string places it
    /// under Settings even though the identifier has no Settings segment.
    /// </summary>
    public const string Permissions_Printing = "Permissions.Settings.Printing";
    public const string Permissions_Printing_View = "Permissions.Settings.Printing.View";
    public const string Permissions_Printing_Create = "Permissions.Settings.Printing.Create";
    public const string Permissions_Printing_Update = "Permissions.Settings.Printing.Update";
    public const string Permissions_Printing_Delete = "Permissions.Settings.Printing.Delete";
}
