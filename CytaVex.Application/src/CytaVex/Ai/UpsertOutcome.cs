namespace CytaVex.Ai;

/// <summary>Résultat d'un upsert (insert/update/remove) sur une collection de prompts.</summary>
public sealed record UpsertOutcome(int Added, int Updated, int Skipped, int Removed);
