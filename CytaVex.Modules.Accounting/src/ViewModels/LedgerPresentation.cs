using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Formatting;

namespace CytaVex.Modules.Accounting.ViewModels;

/// <summary>
/// Une écriture du grand livre aplatie pour l’affichage : libellé, compte, journal, solde courant, lettrage et état
/// de la ligne.
/// </summary>
public sealed class LedgerLine
{
    public Guid Id { get; init; }
    public string Label { get; init; } = "";

    /// <summary>Libellé lisible du compte.</summary>
    public string AccountLabel { get; init; } = "";
    
    public DateTime Date { get; init; }

    /// <summary>Le compte de l’écriture ; null si aucun compte n’est associé.</summary>
    public Guid? AccountId { get; init; }
    public decimal Debit { get; init; }
    public decimal Credit { get; init; }
    /// <summary>
    /// This is the only settable amount, so the running balance can be filled in after the line is
    /// built.
    /// </summary>
    public decimal Balance { get; set; }

    /// <summary>Lettrage de la ligne : code de lettrage, ou null si la ligne n'est pas lettrée.</summary>
    public string? LetterCode { get; init; }
	
    /// <summary>
    /// Only null means not lettered; an empty code still counts as lettered.
    /// </summary>
    public bool IsLettered => LetterCode is not null;

    /// <summary>Journal de rattachement de l’écriture.</summary>
    public JournalCode Journal { get; init; }

    /// <summary>Code du journal sous forme de texte.</summary>
    public string JournalLabel => Journal.ToString();

    /// <summary>Vrai pour une contrepassation.</summary>
    public bool IsReversal { get; init; }

    /// <summary>Vrai pour l’écriture originale qui a été contrepassée.</summary>
    public bool IsReversed { get; init; }
    
    /// <summary>Vrai pour une écriture non validée (brouillon).</summary>
    public bool IsUnposted { get; init; }

    /// <summary>Vrai pour une contrepassation ou pour l’écriture originale contrepassée.</summary>
    public bool IsCorrection => IsReversal || IsReversed;

    /// <summary>État affiché de la ligne : non validée, contrepassation ou écriture contrepassée, vide sinon.</summary>
    public string StateLabel =>
        IsUnposted ? LanguageLocalizer.Instance["LedgerUnposted"] :
        IsReversal ? LanguageLocalizer.Instance["LedgerReversal"] :
        IsReversed ? LanguageLocalizer.Instance["LedgerReversed"] :
        string.Empty;

    /// <summary>
    /// A line with no state label gets no state, so this follows the priority in StateLabel:
    /// unposted first, then reversal, then reversed.
    /// </summary>
    public bool HasState => !string.IsNullOrEmpty(StateLabel);
}

/// <summary>
/// Une ligne de la balance des comptes : total des débits, total des crédits et solde d’un compte, avec son code et son
/// libellé. Les montants sont formatés avec deux décimales.
/// </summary>
public sealed class TrialBalanceRow
{
    public required string Code { get; init; }
    public required string Name { get; init; }
    public decimal Debit { get; init; }
    public decimal Credit { get; init; }
    /// <summary>
    /// A positive result is a debit balance. For example, debit 150 and credit 200 give -50.
    /// </summary>
    public decimal Balance => Debit - Credit;
    /// <summary>
    /// N2 uses the current culture, so the separators follow the user's locale: 1234.5 shows as
    /// "1,234.50" in English and "1 234,50" in French.
    /// </summary>
    public string DebitText => Debit.ToString("N2");
    public string CreditText => Credit.ToString("N2");
    public string BalanceText => Balance.ToString("N2");
    /// <summary>
    /// A zero balance is not a debtor, so a balanced account and a creditor both give false.
    /// </summary>
    public bool IsDebtor => Balance > 0;
}

/// <summary>Une ligne de l’historique des lettrages bancaires : relevé, dates et montant formatés pour l’affichage.</summary>
public sealed class ReconHistoryRow(ReconciledMatchDto dto)
{
    /// <summary>
    /// The DTO stays exposed so the screen can reach fields that are not formatted here.
    /// </summary>
    public ReconciledMatchDto Dto { get; } = dto;
    public string StatementLabel => Dto.StatementLabel;
    public string StatementDateText => FrenchTypography.ShortDate(Dto.StatementDate);
    public string MatchedAtText => FrenchTypography.ShortDate(Dto.MatchedAt);
    public string AmountText => Money.Exact(Dto.Amount);
}
