using CytaVex.Legal;

namespace CytaVex.Modules.Legal.ViewModels;

/// <summary>Motif de mainlevée soumis au choix (valeur métier + libellé localisé).</summary>
public sealed record ReleaseReasonOption(MortgageReleaseReason Value, string Label);
