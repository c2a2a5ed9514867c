namespace CytaVex.Accounting;

/// <summary>Lectures et écritures de la revue du grand livre : comptes du plan, signalements écartés, politique de revue.</summary>
public interface ILedgerReviewStore
{
    /// <summary>Tous les comptes du plan.</summary>
    Task<List<Account>> GetAccountsAsync();

    /// <summary>Signalements écartés (écriture et règle).</summary>
    Task<List<(Guid EntryId, string RuleKey)>> GetDismissalsAsync();

    /// <summary>Commentaire d'un signalement écarté pour une écriture et une règle.</summary>
    Task<string> GetDismissalCommentAsync(Guid entryId, string ruleKey);

    /// <summary>Écarte un signalement pour une écriture et une règle, avec un commentaire.</summary>
    Task AddDismissalAsync(Guid entryId, string ruleKey, string comment);

    /// <summary>Politique de revue : fenêtre des doublons (jours) et seuil des montants atypiques.</summary>
    Task<ReviewPolicy> GetPolicyAsync();

    /// <summary>
    /// The duplicate window is in days; the atypical factor is the threshold for unusual amounts.
    /// </summary>
    Task SavePolicyAsync(int duplicateWindowDays, int atypicalFactor);
}
