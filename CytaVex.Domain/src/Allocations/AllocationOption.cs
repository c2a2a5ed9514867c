namespace CytaVex.Allocations;

/// <summary>
/// Une ventilation possible pour une origine donnée, prête à être reconnue
/// par l'utilisateur.
/// </summary>
public sealed record AllocationOption(AllocationRef Allocation, string Name);
