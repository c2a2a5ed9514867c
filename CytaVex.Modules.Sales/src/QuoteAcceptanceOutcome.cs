/*
 * Holds a quote acceptance result as a success flag, with optional info and error text that
 * default to null.
 */
namespace CytaVex.Modules.Sales
{
    public sealed record QuoteAcceptanceOutcome(
        bool Accepted,
        string? Info = null,
        string? Error = null);
}
