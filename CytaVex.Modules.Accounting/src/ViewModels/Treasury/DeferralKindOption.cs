/*
 * Pairs a loan deferral kind with the name shown for it.
 */
using CytaVex.Treasury;

namespace CytaVex.Modules.Accounting.ViewModels.Treasury;

public sealed record DeferralKindOption(LoanDeferralKind Kind, string Name);
