namespace CytaVex.Ai;

/// <summary>
/// Message keys for the failures and warnings raised while reading a supplier quote,
/// purchase order or supplier invoice into a preview the user must confirm.
/// </summary>
public static class PurchaseDocumentKeys
{
    /// <summary>
    /// Each value here is a message key that gets looked up, not text shown to the user, so
    /// renaming a value breaks the lookup while renaming the constant does not.
    /// </summary>
    public const string Unavailable = "AiDocUnavailable";
    public const string Unreadable = "AiDocUnreadable";
    public const string Empty = "AiDocEmpty";
    public const string TooLarge = "AiDocTooLarge";
    public const string TooManyPages = "AiDocTooManyPages";
    public const string MissingSupplier = "AiDocMissingSupplier";
    public const string MissingNumber = "AiDocMissingNumber";
    public const string MissingDate = "AiDocMissingDate";
    public const string MissingLines = "AiDocMissingLines";
    public const string UnknownKind = "AiDocUnknownKind";
    /// <summary>
    /// The Dropped keys are warnings: the preview still goes ahead, but without the field the key
    /// names.
    /// </summary>
    public const string VatRateDropped = "AiDocVatRateDropped";
    public const string TaxIdDropped = "AiDocTaxIdDropped";
    public const string NisDropped = "AiDocNisDropped";
    public const string RegistrationDropped = "AiDocRcDropped";
    public const string SupplierContactDropped = "AiDocSupplierContactDropped";
    public const string ForeignCurrency = "AiDocForeignCurrency";
    /// <summary>
    /// TotalsMismatch and LinesMismatch flag figures that disagree, leaving the user to check them
    /// when confirming.
    /// </summary>
    public const string TotalsMismatch = "AiDocTotalsMismatch";
    public const string LinesMismatch = "AiDocLinesMismatch";
}

/// <summary>
/// Unknown comes first, so a default or unset value reads as declined rather than as a real
/// document kind.
/// </summary>
public enum PurchaseDocumentKind
{
    /// <summary>Declined or unrecognised.</summary>
    Unknown,
    /// <summary>A commitment ordered for a known supplier.</summary>
    PurchaseOrder,
    /// <summary>An offer from a supplier.</summary>
    Quote,
    /// <summary>A supplier invoice.</summary>
    Invoice,
    /// <summary>Read, but not an order.</summary>
    NotAnOrder,
}
