namespace CytaVex.EntityFrameworkCore;

/// <summary>
/// How a field's old/new values are stored in the activity log: enums by name, decimals/doubles listed in
/// <see cref="MonetaryFields"/> as amounts, every other decimal/double as a plain number.
/// </summary>
public static class AuditValueTypes
{
    /// <summary>Decimal/double fields stored as monetary amounts.</summary>
    public static readonly HashSet<string> MonetaryFields =
    [
        "ActualCost", "ActualSellingPrice", "Amount", "ApprovedAmount", "Base", "Budget", "BudgetMax", "BudgetMin",
        "Ceiling", "CollectedAdvance", "Cost", "Counted", "Credit", "CumulativeAmount", "DailyCost", "DailyCostAtDate",
        "Debit", "DepositAmount", "DepositFixed", "DepositRequired", "ExcessAmount", "Expected", "FixedAmount",
        "FixedPrice", "GuaranteedAmount", "InvoicedByBillsAmount", "InvoicedTotal", "JustificationThreshold",
        "ListPrice", "LowBalanceThreshold", "MonthlyCeiling", "MonthlyCharges", "MonthlyRent", "MonthlySalary",
        "NetPayable", "NewRent", "NightlyRate", "PaidAmount", "PaymentByBank", "PaymentByCash", "PaymentByClient",
        "PendingVat", "PaymentByCredit", "PaymentBySupplier", "Payments", "PendingAmount", "PersonalContribution",
        "PreferredSellingPrice", "PreviousRent", "Price", "PricePerSqm", "Principal", "ProposedPrice",
        "ProvisionalCost", "RealShare", "ReceivedAmount", "ReferencePrice", "ReferencePriceByM2",
        "ReferencePriceByParking", "ReferenceSellingPrice", "RefundedAmount", "RentByDayPrice", "RentByMonthPrice",
        "RequestedAmount", "RetainedAmount", "Retention", "SalePrice", "SettlementTolerance", "VatAmount",
        "VatTransferred", "StampDuty", "StampDutyMaximum", "StampDutyMinimum", "Total", "TotalPayment", "TotalPrice",
        "UnitCost", "UnitPrice"
    ];

    /// <summary>Decimal/double fields stored as plain numbers — percentages, coordinates, sizes, indexes.</summary>
    public static readonly HashSet<string> PlainNumberFields =
    [
        "AnnualIndexationPercent", "AnnualRatePercent", "CumulativePercent", "Days", "DepositMonths", "DepositPercent",
        "FeePercent", "Fraction", "HeadCount", "MaxDiscountPercent", "MinSize", "NegociationPercentage", "Percent",
        "Percentage", "PrograssBar", "ProgressPercent", "Quantity", "QuantityReceived", "RefundedDays", "RetentionPercent",
        "SharePercent", "StampDutyRate", "Latitude", "Longitude", "Size", "TotalSize",
        "Threshold", "ThresholdAtSubmission", "Value", "Weight"
    ];

    /// <summary>"enum", "amount", "number", or null when the value is stored as text.</summary>
    public static string? Of(Type clrType, string propertyName)
    {
        // A nullable decimal or enum is classified like its underlying type, so "decimal?" and
        // "decimal" give the same kind.
        var type = Nullable.GetUnderlyingType(clrType) ?? clrType;
        // The enum's kind comes from its type name alone; the property name plays no part for
        // enums.
        if (type.IsEnum) return CytaVex.Domain.AuditValueKind.OfEnum(type.Name);
        // Only the three floating and decimal types get a numeric kind; integers, strings, dates
        // and the rest return null and are stored as text.
        if (type != typeof(decimal) && type != typeof(double) && type != typeof(float)) return null;
        // A field in neither list still comes out as "number", so PlainNumberFields does not
        // change the result here; only MonetaryFields does.
        return MonetaryFields.Contains(propertyName) ? "amount" : "number";
    }
}
