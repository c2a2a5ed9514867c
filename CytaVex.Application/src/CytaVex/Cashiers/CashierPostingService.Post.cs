using CytaVex.Accounting;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Cashiers;

public partial class CashierPostingService
{
    /// <summary>
    /// Books one cash movement: cash in against 70, cash out against 60, the opening balance
    /// against 10 (the VAT and stamp duty it carries split out on 4457/4456 and 447), a cash↔bank
    /// transfer between 53 and 512. A removed movement or a rejected cheque is unposted instead.
    /// Reposting replaces the movement's live entry.
    /// </summary>
    public async Task<CashierPostingResultDto> PostAsync(Guid cashierId)
    {
        var cashier = await _cashiers.GetAll().AsNoTracking().FirstOrDefaultAsync(c => c.Id == cashierId);
        if (cashier is null)
            return new CashierPostingResultDto { Reason = "The movement does not exist." };

        if (cashier.IsRemoved || cashier.ChequeStatus == ChequeStatus.Rejected)
        {
            await UnpostAsync(cashier.Id);
            return new CashierPostingResultDto { Reason = "A removed movement or a rejected cheque is not posted." };
        }

        var amount = cashier.Amount ?? 0m;
        if (amount <= 0)
            return new CashierPostingResultDto { Reason = "A movement without an amount is not posted." };

        var chart = await _accounts.GetAll().AsNoTracking().ToListAsync();
        var bankAccountingId = await BankAccountingIdAsync(cashier);

        if (TransferCodes(cashier.TransactionType) is { } transfer)
            return await PostTransferAsync(cashier, chart, transfer, amount, bankAccountingId);

        var resultCode = ResultCode(cashier.TransactionType);
        if (resultCode is null)
            return new CashierPostingResultDto { Reason = "This kind of movement has no booking." };

        // The cash desk books on 53 Caisse; a cheque or a transfer on the bank account's own
        // chart account, else the first 512 Banque.
        var isCash = cashier.CashierType == CashierType.Cash;
        Guid? treasuryId = isCash
            ? chart.FirstOrDefault(a => a.Code == CashCode)?.Id
            : bankAccountingId ?? chart.FirstOrDefault(a => a.Code == BankCode)?.Id;
        // A chosen counterpart account wins over the default 70/60/10.
        Guid? resultId = cashier.AccountId ?? chart.FirstOrDefault(a => a.Code == resultCode)?.Id;
        if (treasuryId is null || resultId is null)
            return new CashierPostingResultDto { Reason = $"The chart of accounts is missing {(isCash ? CashCode : BankCode)} or {resultCode}. Seed the default chart first." };

        var isOpening = resultCode == "10";
        var (duty, vat, ht) = isOpening ? (0m, 0m, amount) : Split(amount, cashier.StampDuty, cashier.VatRate);
        var isIn = resultCode != "60";
        Guid? vatId = vat == 0 ? null : chart.FirstOrDefault(a => a.Code == (isIn ? VatCollectedCode : VatDeductibleCode))?.Id;
        Guid? dutyId = duty == 0 ? null : chart.FirstOrDefault(a => a.Code == StampDutyCode)?.Id;
        // Without a VAT or stamp-duty account the amount stays on the result line, so the entry
        // still balances.
        if (vatId is null) { ht += vat; vat = 0; }
        if (dutyId is null) { ht += duty; duty = 0; }

        JournalLine Line(Guid accountId, decimal value, bool debit) => debit
            ? new JournalLine { AccountId = accountId, Debit = value }
            : new JournalLine { AccountId = accountId, Credit = value };

        var lines = new List<JournalLine> { Line(treasuryId.Value, amount, isIn), Line(resultId.Value, ht, !isIn) };
        if (vat != 0) lines.Add(Line(vatId!.Value, vat, !isIn));
        if (duty != 0) lines.Add(Line(dutyId!.Value, duty, !isIn));

        await UnpostAsync(cashier.Id);
        var entry = await _journal.CreateEntryAsync(new JournalEntry
        {
            Date = cashier.Date,
            JournalCode = isCash ? JournalCode.Cash : JournalCode.Bank,
            Reference = ReferencePrefix + cashier.Id,
            Description = DescriptionFor(cashier),
            Lines = lines,
        });
        return new CashierPostingResultDto { Posted = true, JournalEntryId = entry.Id };
    }
}
