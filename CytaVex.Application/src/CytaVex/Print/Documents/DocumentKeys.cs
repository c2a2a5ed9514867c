/*
 * String keys naming each kind of printable document. Callers pass one of these keys, for example
 * to ICompanyLetterService, to choose which document to open. Every value is a distinct lowercase
 * hyphenated string, so two constants never select the same document.
 */
namespace CytaVex.Print.Documents;

/// <summary>Clés des documents imprimables.</summary>
public static class DocumentKeys
{
    /// <summary>
    /// These are C# const fields, so their values are copied into any assembly that uses them when
    /// it is compiled. After a value is changed, every dependent assembly must be rebuilt, or it
    /// keeps using the old string.
    /// </summary>
    public const string Receipt = "receipt";
    public const string ReserveRejection = "reserve-rejection";
    public const string InterventionOrder = "intervention-order";
    public const string OwnerStatement = "owner-statement";
    public const string RentReceipt = "rent-receipt";
    public const string ChargeNotice = "charge-notice";
    public const string DunningLetter = "dunning-letter";
    public const string TreasuryReport = "treasury-report";
    public const string WorkCertificate = "work-certificate";
    public const string ExpenseStatement = "expense-statement";
    public const string SitePv = "site-pv";
    public const string SiteStock = "site-stock";
    public const string PhaseBudget = "phase-budget";
    public const string SiteAnalytics = "site-analytics";
    public const string ApartmentFiche = "apartment-fiche";
    public const string ReservationCertificate = "reservation-certificate";
    public const string Invoice = "invoice";
    public const string G50 = "g50";
    public const string CashJournal = "cash-journal";
    public const string ClientStatement = "client-statement";
    public const string StayNote = "stay-note";
    public const string Mandate = "mandate";
    public const string ClearanceReport = "clearance-report";
    public const string FundCall = "fund-call";
    public const string BuildingPlan = "building-plan";
    public const string SiteJournal = "site-journal";
    public const string LeaseInspection = "lease-inspection";
    public const string ChequeDeposit = "cheque-deposit";
    public const string Quote = "quote";
    public const string ListingShowcase = "listing-showcase";
    public const string ReservationContract = "reservation-contract";
    public const string ReceptionAct = "reception-act";
    public const string UnitSheet = "unit-sheet";
    public const string ClientSheet = "client-sheet";
    public const string SupplierSheet = "supplier-sheet";
    public const string PurchaseOrder = "purchase-order";
    /// <summary>
    /// A new document kind needs one more constant whose string value is not already used above.
    /// </summary>
    public const string DecisionAttestation = "decision-attestation";
}
