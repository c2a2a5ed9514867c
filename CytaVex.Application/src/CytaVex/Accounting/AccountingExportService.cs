/*
 * Builds the FEC export for one calendar year: it loads that year's journal entries with their
 * lines, plus every account, and emits one 18-cell row per entry line. Entries are numbered per
 * journal in date-then-creation order, and the debit and credit totals build up on the returned
 * DTO.
 */
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Accounting;
/// <summary>Exporte en lecture pure : l’export FEC d’un exercice, au format comptable français (18 colonnes).</summary>
public class AccountingExportService(
   IRepository<JournalEntry, Guid> entries, IRepository<Account, Guid> accounts,
   ICurrentUser currentUser, ICurrentCompany currentCompany) : AppServiceBase(currentUser, currentCompany), IAccountingExportService
{
   /// <summary>Le FEC de l’exercice : une ligne par ligne d’écriture, reprenant le compte et son libellé.</summary>
   public async Task<AccountingExportDto> BuildFecAsync(int year)
   {
      var from = new DateTime(year, 1, 1);
      // The range is half-open, from 1 January up to but not including the next 1 January, so a
      // Dec 31 entry with a time of day is still included.
      var to = from.AddYears(1);
      var list = await entries.GetAll().AsNoTracking().Include(e => e.Lines).Where(e => e.Date >= from && e.Date < to)
         .OrderBy(e => e.Date).ThenBy(e => e.CreationTime).ToListAsync();
      var accountList = await accounts.GetAll().AsNoTracking().ToListAsync();
      var accountById = accountList.ToDictionary(a => a.Id, a => a);
      var dto = new AccountingExportDto
      {
         Year = year, FileName = $"ecritures-{year}-fec", Columns = FecExport.Columns, EntryCount = list.Count
      };
      var numbering = new Dictionary<JournalCode, int>();
      foreach (var entry in list)
      {
         var (code, libelle) = FecExport.Journal(entry.JournalCode);
         // Le numéro d’écriture est unique par journal et par exercice : journal, année, rang.
         numbering[entry.JournalCode] = numbering.GetValueOrDefault(entry.JournalCode) + 1;
         // For example, the third Sales entry of 2024 gives "VE-2024-00003".
         var numero = $"{code}-{year}-{numbering[entry.JournalCode]:00000}";
         // Debit lines come first, and ordering by Id breaks ties so rows stay in the same order
         // from one export to the next.
         foreach (var line in entry.Lines.OrderByDescending(l => l.Debit).ThenBy(l => l.Id))
         {
            // An unknown AccountId leaves account null, so the account cells are left empty rather
            // than failing.
            accountById.TryGetValue(line.AccountId, out var account);
            // Accounts whose code starts with 40 or 41 are repeated in the auxiliary account
            // columns.
            var auxiliaire = account is not null && (account.Code.StartsWith("40", StringComparison.Ordinal) || account.Code.StartsWith("41", StringComparison.Ordinal));
            dto.Rows.Add([
               code, libelle, numero, FecExport.Date(entry.Date),
               account?.Code ?? string.Empty, account?.Name ?? string.Empty,
               auxiliaire ? account!.Code : string.Empty, auxiliaire ? account!.Name : string.Empty,
               entry.Reference ?? string.Empty, FecExport.Date(entry.Date), entry.Description ?? string.Empty,
               FecExport.Amount(line.Debit), FecExport.Amount(line.Credit),
               line.LetterCode ?? string.Empty, FecExport.Date(line.LetteredAt), FecExport.Date(entry.Date),
               string.Empty, string.Empty
            ]);
            // These totals cover every exported line, so the caller can compare debit with credit.
            dto.TotalDebit += line.Debit;
            dto.TotalCredit += line.Credit;
         }
      }
      return dto;
   }
}
