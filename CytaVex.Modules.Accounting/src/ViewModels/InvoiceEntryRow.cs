using System;
using System.Collections.Generic;
using System.Linq;
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Modules.Accounting.ViewModels;

/*
 * MODULE ACCOUNTING — INVOICE ENTRY ROW
 * =====================================
 * Résumé : écriture comptable de la facture et une de ses lignes,
 *          affichées dans la sheet de la facture.
 *
 * # DÉVELOPPEURS
 *   Les montants passent par Money.Exact (format HTG). Le libellé de compte est
 *   résolu par le dictionnaire des comptes fourni au constructeur.
 */
public sealed class InvoiceEntryLineRow
{
    /// <summary>
    /// The journal line is kept whole; the account label comes from the caller because the line
    /// carries only an account id.
    /// </summary>
    JournalLine line;

    public InvoiceEntryLineRow(JournalLine line, string accountLabel)
    {
        this.line = line;
        AccountLabel = accountLabel;
    }

    /* Compte mouvementé : "1100 Accounts receivable". */
    public string AccountLabel { get; }

    /* Sens exclusif comme en base : vide à 0.00 quand la ligne n'y figure pas. */
    public string DebitText => line.Debit == 0 ? string.Empty : Money.Exact(line.Debit);

    /// <summary>
    /// A zero credit shows as blank rather than 0.00, so each line shows only the side it moves.
    /// </summary>
    public string CreditText => line.Credit == 0 ? string.Empty : Money.Exact(line.Credit);
}

public sealed class InvoiceEntryRow
{
    /// <summary>
    /// All texts are computed once here, so later changes to the entry or the app culture do not
    /// show in this row.
    /// </summary>
    public InvoiceEntryRow(JournalEntry entry, IReadOnlyDictionary<Guid, string> accounts)
    {
        DateText = entry.Date.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture);
        JournalLabel = entry.JournalCode.ToString();
        Reference = entry.Reference;
        Description = entry.Description;

        // Lines keep the entry's order; an account id missing from the dictionary shows "—"
        // instead of throwing.
        Lines = entry.Lines.Select(line =>
                                       new InvoiceEntryLineRow(line,
                                                               accounts.TryGetValue(line.AccountId, out string? name)
                                                                   ? name
                                                                   : "—")).ToList();
        // Only debits are summed; for a balanced entry this equals total credit. An entry with no
        // lines gives zero.
        TotalText = Money.Exact(entry.Lines.Sum(line => line.Debit));
    }

    public string DateText { get; }

    /* Code du journal. */
    public string JournalLabel { get; }

    public string Reference { get; }

    public string Description { get; }

    public IReadOnlyList<InvoiceEntryLineRow> Lines { get; }

    /* Total débit de l'écriture. */
    public string TotalText { get; }
}
