namespace CytaVex.Validations;

/// <summary>
/// The commercial act that triggers a validation. The meaning of the decimal value
/// (money amount, days off, discount percentage) depends on the type, see
/// <see cref="ValidationRequest.Value"/>.
/// </summary>
public enum ValidationActType
{
    /// <summary>
    /// Values are explicit because they are stored; never renumber.
    /// </summary>
    QuoteDiscount = 0,
    PurchaseOrderSend = 1,
    /// <summary>
    /// A work step validated past its budget.
    /// </summary>
    WorkSituationOverrun = 2,
    /// <summary>
    /// The meaning of the decimal value changes with the act type: an amount here, days for
    /// LeaveRequest, a percentage for QuoteDiscount.
    /// </summary>
    InvoiceCommitmentGap = 3,
    SupplierPayment = 4,
    ReservationCancellation = 5,
    RentIndexation = 6,
    SmsCampaign = 7,

    /// <summary>
    /// A commission past its threshold.
    /// </summary>
    CommissionValidation = 8,
    LeaveRequest = 9,
    Expense = 10,

    // The same acts under the names the modules and screens use (same stored values).
    Quote = QuoteDiscount,
    Discount = QuoteDiscount,
    DiscountDecision = QuoteDiscount,
    QuoteDraft = QuoteDiscount,
    PurchaseOrder = PurchaseOrderSend,
    WorkSituation = WorkSituationOverrun,
    Invoice = InvoiceCommitmentGap,
    InvoiceVariance = InvoiceCommitmentGap,
    SupplierInvoiceIssue = InvoiceCommitmentGap,
    SupplierPaymentDeparture = SupplierPayment,
    SupplierDuePayment = SupplierPayment,
    ReservationOption = ReservationCancellation,
    OptionCancellation = ReservationCancellation,
    Remove = ReservationCancellation,
    Lease = RentIndexation,
    Campaign = SmsCampaign,
    Commission = CommissionValidation,
    Leave = LeaveRequest,
    ExpenseValidation = Expense,
}
