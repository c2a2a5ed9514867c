namespace CytaVex.Domain;

/// <summary>
/// Codes of the business rules a service refuses an operation with; the name is the message key.
/// </summary>
public enum CytaVexDomainErrorCodes
{
    LegalChainNotFound,
    LegalChainClosed,
    LegalChainAlreadyStarted,
    LegalStepNotFound,
    LegalStepAlreadyReached,
    LegalStepOutOfOrder,
    LegalStepNotReached,
    LegalStepNotLast,
    LegalDeedNeedsDocument,
    LegalDeliveryNeedsReception,
    LegalDeliveryEncumbered,
    LegalWarnDaysMustBePositive,
    LegalClosureNeedsReason,
    NotaryNeedsName,
    NotaryNotFound,
}
