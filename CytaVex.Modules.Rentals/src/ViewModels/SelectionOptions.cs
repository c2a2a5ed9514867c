/*
 * Immutable value-and-label pairs for selection lists; two of them allow a null value.
 */
using CytaVex.Rentals;

namespace CytaVex.Modules.Rentals.ViewModels;

public sealed record LeaseStatusOption(LeaseStatus? Value, string Label);

public sealed record DepositOutcomeOption(DepositOutcome Value, string Label);

public sealed record LeaseHorizonOption(int? Value, string Label);
