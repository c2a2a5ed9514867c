
/*
 * Two lookup tables of print documents, each a static dictionary built once when its class first
 * initialises and shared by every instance, so the classes hold no state of their own. Each
 * document entry is made by DocumentDefinition.For with a key, a page geometry and a list of field
 * keys, and a with-expression then sets its module and permission, plus a typeface or letterhead
 * override on a few of them. Subjects are built the same way but take only a page and a module.
 * Callers either read All, which returns the dictionary's values, or call Find, which returns null
 * for a null key or an unknown key instead of throwing.
 */
namespace CytaVex.Print.Documents;

/// <summary>
/// The CytaVex document catalogue — the documents offered from the application. This is the one place
/// a document joins to its module and its page.
///
/// <para>Every entry names a <see cref="DocumentDefinition.Module"/> and the
/// <see cref="DocumentDefinition.RequiredPermission"/> that must hold to view it.</para>
/// </summary>
public class CytaVexDocumentCatalog : IDocumentCatalog {

    /// <inheritdoc />
    public IReadOnlyCollection<DocumentDefinition> All => Documents.Values;

    /// <inheritdoc />
    public DocumentDefinition? Find(string? key)
        => key is not null && Documents.TryGetValue(key, out var definition) ? definition : null;

    /// <summary>
    /// Built by keying each definition on its Key with the default string comparer, so lookups are
    /// exact and case-sensitive: Find("receipt") returns the A5 treasury entry, while
    /// Find("Receipt") returns null. A repeated key makes ToDictionary throw while the type
    /// initialises, so a copied entry fails on first use of the class rather than quietly replacing
    /// the earlier one. Entries that don't set Typeface or Letterhead keep whatever For produced.
    /// Only g50 turns Letterhead off. Module and permission are chosen per entry and need not
    /// match, as with reservation-certificate, which sits in sales but is gated on the projects
    /// view permission.
    /// </summary>
    private static readonly Dictionary<string, DocumentDefinition> Documents = new DocumentDefinition[] {
        DocumentDefinition.For<ReceiptDocument>("receipt", PageGeometry.A5, ["company.name", "company.nif", "reference", "total"]) with {
            Module = "treasury", RequiredPermission = "Permissions.Cashiers.Cashiers.View",
        },

        DocumentDefinition.For<ReserveRejectionLetter>("reserve-rejection", PageGeometry.LetterPage, ["number", "reason", "recipient"]) with {
            Module = "sav", RequiredPermission = "Permissions.Sav.Reserves.View",
        },

        DocumentDefinition.For<InterventionOrder>("intervention-order", PageGeometry.A4, ["number", "property_label", "description", "planned_date", "assignee"]) with {
            Module = "sav", RequiredPermission = "Permissions.Sav.Reserves.View",
        },

        DocumentDefinition.For<OwnerStatement>("owner-statement", PageGeometry.A4Landscape, ["owner_name", "opening_balance", "closing_balance"]) with {
            Module = "rentals", RequiredPermission = "Permissions.Rentals.OwnerPayouts.View",
        },

        DocumentDefinition.For<RentReceipt>("rent-receipt", PageGeometry.A5Landscape, ["tenant_name", "period", "rent", "total"]) with {
            Module = "rentals", RequiredPermission = "Permissions.Rentals.Rents.View", Typeface = Typeface.Serif,
        },

        DocumentDefinition.For<ChargeNotice>("charge-notice", PageGeometry.A4, ["tenant_name", "period_start", "period_end", "collected_advance"]) with {
            Module = "rentals", RequiredPermission = "Permissions.Rentals.Leases.View",
        },

        DocumentDefinition.For<DunningLetter>("dunning-letter", PageGeometry.LetterPage, ["recipient", "subject", "body"]) with {
            Module = "clients", RequiredPermission = "Permissions.Clients.Clients.View",
        },

        DocumentDefinition.For<TreasuryReport>("treasury-report", PageGeometry.A4, ["month_name", "generated_on"]) with {
            Module = "treasury", RequiredPermission = "Permissions.Accounting.TreasuryPosition.View",
        },

        DocumentDefinition.For<WorkCertificate>("work-certificate", PageGeometry.LetterPage, ["employee_name", "hired_on", "seniority_key", "issued_on"]) with {
            Module = "hr", RequiredPermission = "Permissions.Hr.Employees.View", Typeface = Typeface.Serif,
        },

        DocumentDefinition.For<ExpenseStatement>("expense-statement", PageGeometry.A4, ["employee_name", "month_name", "total"]) with {
            Module = "hr", RequiredPermission = "Permissions.Hr.Expenses.View",
        },

        DocumentDefinition.For<SitePv>("site-pv", PageGeometry.A4, ["number", "date", "subject"]) with {
            Module = "chantier", RequiredPermission = "Permissions.Chantier.ConstructionSites.View",
        },

        DocumentDefinition.For<SiteStock>("site-stock", PageGeometry.A4, ["site_name", "as_of", "total"]) with {
            Module = "chantier", RequiredPermission = "Permissions.Chantier.SiteStock.View",
        },

        DocumentDefinition.For<PhaseBudget>("phase-budget", PageGeometry.A4Landscape, ["site_name", "budget_total", "committed_total"]) with {
            Module = "chantier", RequiredPermission = "Permissions.Chantier.ConstructionSites.View",
        },

        DocumentDefinition.For<SiteAnalytics>("site-analytics", PageGeometry.A4, ["project_name", "cost_total", "revenue_total", "margin"]) with {
            Module = "chantier", RequiredPermission = "Permissions.Chantier.ConstructionSites.View",
        },

        DocumentDefinition.For<ApartmentFiche>("apartment-fiche", PageGeometry.A4, ["name", "size", "price_per_sqm", "total_price"]) with {
            Module = "projects", RequiredPermission = "Permissions.Projects.Projects.View",
        },

        DocumentDefinition.For<ReservationCertificate>("reservation-certificate", PageGeometry.A4, ["client_name", "unit_name", "price", "option_until"]) with {
            Module = "sales", RequiredPermission = "Permissions.Projects.Projects.View", Typeface = Typeface.Serif,
        },

        DocumentDefinition.For<InvoiceDocument>("invoice", PageGeometry.A4, [
            "company.name", "company.address", "company.nif", "company.nis", "company.rc", "company.article_imposition", "number", "client_name",
        ]) with {
            Module = "accounting", RequiredPermission = "Permissions.Accounting.Invoices.View",
        },

        DocumentDefinition.For<G50Declaration>("g50", PageGeometry.A4, ["period", "company_name", "nif"]) with {
            Module = "accounting", RequiredPermission = "Permissions.Accounting.VatDeclaration.View", Letterhead = false,
        },

        DocumentDefinition.For<CashJournal>("cash-journal", PageGeometry.A4, ["opening", "closing"]) with {
            Module = "treasury", RequiredPermission = "Permissions.Cashiers.Cashiers.View",
        },

        DocumentDefinition.For<ClientStatement>("client-statement", PageGeometry.A4, ["client_name", "total_price", "outstanding"]) with {
            Module = "clients", RequiredPermission = "Permissions.Clients.Clients.View",
        },

        DocumentDefinition.For<StayNote>("stay-note", PageGeometry.A5, ["number", "check_in", "check_out", "total"]) with {
            Module = "listings", RequiredPermission = "Permissions.Listings.Bookings.View", Typeface = Typeface.Serif,
        },

        DocumentDefinition.For<MandateDocument>("mandate", PageGeometry.A4, ["number", "owner_name", "start_date", "last_day", "fee_percent"]) with {
            Module = "listings", RequiredPermission = "Permissions.Listings.Listings.View",
        },

        DocumentDefinition.For<ClearanceReport>("clearance-report", PageGeometry.A4Landscape, ["scope_label", "from", "to"]) with {
            Module = "sav", RequiredPermission = "Permissions.Sav.Reserves.View",
        },

        DocumentDefinition.For<FundCall>("fund-call", PageGeometry.LetterPage, ["client_name", "milestone_name", "reached_on", "amount", "due_on"]) with {
            Module = "sales", RequiredPermission = "Permissions.Projects.Projects.View", Typeface = Typeface.Serif,
        },

        DocumentDefinition.For<BuildingPlan>("building-plan", PageGeometry.A4Landscape, ["project_name", "edited_on"]) with {
            Module = "projects", RequiredPermission = "Permissions.Projects.Projects.View",
        },

        DocumentDefinition.For<SiteJournalDay>("site-journal", PageGeometry.A4, ["site_name", "date"]) with {
            Module = "chantier", RequiredPermission = "Permissions.Chantier.SiteJournal.View", Typeface = Typeface.Serif,
        },

        DocumentDefinition.For<LeaseInspection>("lease-inspection", PageGeometry.A4, ["lease_number", "tenant_name", "date"]) with {
            Module = "rentals", RequiredPermission = "Permissions.Rentals.Leases.View", Typeface = Typeface.Serif,
        },

        DocumentDefinition.For<ChequeDepositSlip>("cheque-deposit", PageGeometry.A4, ["number", "date", "total"]) with {
            Module = "treasury", RequiredPermission = "Permissions.Cashiers.Cashiers.View",
        },

        DocumentDefinition.For<QuoteDocument>("quote", PageGeometry.A4, ["client_name", "property_label", "proposed_price", "valid_until"]) with {
            Module = "sales", RequiredPermission = "Permissions.Ventes.Devis.View",
        },

        DocumentDefinition.For<ListingShowcase>("listing-showcase", PageGeometry.A4, ["name"]) with {
            Module = "listings", RequiredPermission = "Permissions.Listings.Listings.View", Typeface = Typeface.Serif,
        },

        DocumentDefinition.For<ReservationContract>("reservation-contract", PageGeometry.LetterPage, ["unit_name", "price", "signatories"]) with {
            Module = "sales", RequiredPermission = "Permissions.Projects.Projects.View", Typeface = Typeface.Serif,
        },

        DocumentDefinition.For<ReceptionAct>("reception-act", PageGeometry.A4, ["number", "date"]) with {
            Module = "chantier", RequiredPermission = "Permissions.Chantier.ConstructionSites.View",
        },

        DocumentDefinition.For<UnitSheet>("unit-sheet", PageGeometry.A4, ["name", "total_price"]) with {
            Module = "projects", RequiredPermission = "Permissions.Projects.Projects.View",
        },

        DocumentDefinition.For<ClientSheet>("client-sheet", PageGeometry.A4, ["full_name"]) with {
            Module = "clients", RequiredPermission = "Permissions.Clients.Clients.View",
        },

        DocumentDefinition.For<SupplierSheet>("supplier-sheet", PageGeometry.A4, ["company_name"]) with {
            Module = "suppliers", RequiredPermission = "Permissions.Suppliers.Suppliers.View",
        },

        DocumentDefinition.For<PurchaseOrderDocument>("purchase-order", PageGeometry.A4, ["supplier_name", "total_incl_tax"]) with {
            Module = "purchases", RequiredPermission = "Permissions.Achats.BonCommande.View",
        },

        DocumentDefinition.For<DecisionAttestation>("decision-attestation", PageGeometry.LetterPage, ["project_name", "issued_on"]) with {
            Module = "projects", RequiredPermission = "Permissions.Projects.Projects.View", Typeface = Typeface.Serif,
        },
    }.ToDictionary(document => document.Key);
}

/// <summary>
/// The CytaVex subjects a document can be addressed to — the records a letter is written against,
/// each with its page and module.
/// </summary>
public class CytaVexDocumentSubjects : IDocumentSubjects {

    /// <inheritdoc />
    public IReadOnlyCollection<DocumentSubject> All => Subjects.Values;

    /// <inheritdoc />
    public DocumentSubject? Find(string? key)
        => key is not null && Subjects.TryGetValue(key, out var subject) ? subject : null;

    /// <summary>
    /// Keyed by Key like the catalogue, so a repeated key throws when the type initialises. These
    /// subjects carry only a page and a module, with no required fields and no permission set on
    /// any of them, so anything gated on viewing rights has to come from elsewhere. Every subject
    /// currently prints on LetterPage.
    /// </summary>
    private static readonly Dictionary<string, DocumentSubject> Subjects = new DocumentSubject[] {
        DocumentSubject.For<ClientLetter>("client", PageGeometry.LetterPage) with { Module = "clients" },
        DocumentSubject.For<LeaseLetter>("lease", PageGeometry.LetterPage) with { Module = "rentals" },
        DocumentSubject.For<UnitLetter>("unit", PageGeometry.LetterPage) with { Module = "projects" },
        DocumentSubject.For<ProjectLetter>("project", PageGeometry.LetterPage) with { Module = "projects" },
    }.ToDictionary(subject => subject.Key);
}
