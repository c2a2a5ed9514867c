namespace CytaVex.Print.Documents;

/// <summary>One instalment of an apartment's payment schedule.</summary>
/// <param name="Instalment">The instalment label.</param>
/// <param name="Share">The scheduled amount, formatted.</param>
/// <param name="Collected">The portion already collected, formatted.</param>
/// <param name="IsCollected">Whether the instalment is collected.</param>
public sealed record ApartmentScheduleLine(string Instalment, string Share, string Collected, bool IsCollected);
