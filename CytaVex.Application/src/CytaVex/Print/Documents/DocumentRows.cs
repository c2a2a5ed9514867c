namespace CytaVex.Print.Documents;

/// <summary>One sentence of the monthly treasury report, with the key of its source's label.</summary>
public sealed record TreasuryFact(string Text, string SourceLabelKey);

/// <summary>One cheque on a deposit slip.</summary>
public sealed record DepositedCheque(string Date, string Label, string Amount);

/// <summary>One cleared reserve of the clearance report.</summary>
public sealed record ClearedReserve(
    string Number,
    string Property,
    string Description,
    string Location,
    string ReportedOn,
    string ClearedOn,
    string Resolution);

/// <summary>One night of a stay note, with the season that priced it.</summary>
public sealed record StayNight(string Night, string Season, string Rate);
