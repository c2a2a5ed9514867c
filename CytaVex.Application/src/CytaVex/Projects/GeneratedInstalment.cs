
/*
 * Immutable value pairing an instalment's date with its amount and percentage.
 */
namespace CytaVex.Projects;

public readonly record struct GeneratedInstalment(DateTime Date, decimal Amount, double Percentage);
