namespace CytaVex.Print.Documents;

/// <summary>One cash-journal line.</summary>
public sealed record CashJournalLine(string Date, string Reference, string Label, string In, string Out, string Balance);

/// <summary>One per-nature line of a periodic charge notice.</summary>
public sealed record ChargeNoticeLine(string NatureKey, string PropertyAmount, string LeaseShare);
