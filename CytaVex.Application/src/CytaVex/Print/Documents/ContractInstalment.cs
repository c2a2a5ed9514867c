namespace CytaVex.Print.Documents;

/// <summary>An instalment of a contract's payment schedule.</summary>
public sealed record ContractInstalment(int Rank, string Due, string Share, string Amount);
