using System;

namespace CytaVex.Modules.Legal.ViewModels;

/// <summary>Contexte d'ouverture du détail d'une chaîne.</summary>
public sealed record LegalChainDetailContext(Guid ChainId);
