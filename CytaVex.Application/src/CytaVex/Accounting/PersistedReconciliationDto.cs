namespace CytaVex.Accounting;

using CytaVex.Domain;

/// <summary>Résultat d’un rapprochement persisté, avec le nombre de mouvements déjà rapprochés lors des imports précédents.</summary>
public sealed class PersistedReconciliationDto
{
   /// <summary>
   /// Defaults to an empty result, so the property is never null.
   /// </summary>
   public ReconciliationResult Result { get; init; } = new();

   /// <summary>Le nombre des mouvements déjà rapprochés au titre d’un import précédent.</summary>
   public int AlreadyReconciled { get; init; }
}

/// <summary>Un mouvement d’un relevé bancaire déjà rapproché : le compte bancaire, la date, le libellé, le montant, la ligne d’écriture et le jour du rapprochement.</summary>
public sealed class ReconciledMatchDto
{
   public Guid Id { get; set; }
   public Guid BankAccountId { get; set; }
   public DateTime StatementDate { get; set; }
   public string StatementLabel { get; set; } = string.Empty;
   public decimal Amount { get; set; }
   /// <summary>
   /// Refers to the matched journal-entry line.
   /// </summary>
   public Guid BookLineId { get; set; }
   /// <summary>
   /// The day of the matching, not the statement date.
   /// </summary>
   public DateTime MatchedAt { get; set; }
}
