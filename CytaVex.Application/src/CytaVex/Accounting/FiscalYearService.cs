/*
 * Closes a finished fiscal year in double-entry accounts. CloseYearAsync sums each account's
 * debits and credits for the calendar year. It then writes a closing entry that zeroes every
 * income and expense account against the result account "12", and an allocation entry that moves
 * that result to the carry-forward account "11". Both entries, the save and the move of the
 * company's accounting lock happen inside one unit-of-work transaction. IsClosedAsync detects a
 * closed year by the closing entry's fixed reference, which CloseYearAsync checks to refuse a
 * second close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Infrastructure;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Accounting;

public class FiscalYearService : CytaVex.AppServiceBase, IFiscalYearService
{
	public const string ResultAccountCode = "12";
	public const string CarryForwardAccountCode = "11";
	public const string ClosingReferencePrefix = "CLOT";
	private readonly IRepository<JournalEntry, Guid> _entries;
	private readonly IRepository<Account, Guid> _accounts;
	private readonly INumberSequenceService _sequences;
	private readonly ICompanyService _companyService;
	private readonly IUnitOfWork _unitOfWork;
	public FiscalYearService(IRepository<JournalEntry, Guid> entries, IRepository<Account, Guid> accounts, INumberSequenceService sequences, ICompanyService companyService, IUnitOfWork unitOfWork, ICurrentUser currentUser, ICurrentCompany currentCompany) : base(currentUser, currentCompany)
	{
		_entries = entries;
		_accounts = accounts;
		_sequences = sequences;
		_companyService = companyService;
		_unitOfWork = unitOfWork;
	}

	/// <summary>
	/// A year counts as closed when any entry has the reference from ClosingReference, for example
	/// "CLOT-2023".
	/// </summary>
	public async Task<bool> IsClosedAsync(int year)
	{
		return await Microsoft.EntityFrameworkCore.EntityFrameworkQueryableExtensions.AnyAsync<JournalEntry>(Microsoft.EntityFrameworkCore.EntityFrameworkQueryableExtensions.AsNoTracking<JournalEntry>(_entries.GetAll()), e => e.Reference == FiscalYearService.ClosingReference(year), default(System.Threading.CancellationToken));
	}

	public async Task<FiscalYearCloseResult> CloseYearAsync(int year)
	{
		// Only past years pass. If today is in 2024, 2023 is accepted and 2024 throws.
		if (year >= System.DateTime.Today.Year)
		{
			throw new System.InvalidOperationException($"L'exercice {year} n'est pas terminé et ne peut pas être clôturé.");
		}
		if (await IsClosedAsync(year))
		{
			throw new System.InvalidOperationException($"L'exercice {year} est déjà clôturé.");
		}
		// Accounts 12 and 11 are looked up before any totals are read, so a missing account stops
		// the close before anything is written.
		List<Account> chart = await Microsoft.EntityFrameworkCore.EntityFrameworkQueryableExtensions.ToListAsync<Account>(Microsoft.EntityFrameworkCore.EntityFrameworkQueryableExtensions.AsNoTracking<Account>(_accounts.GetAll()), default(System.Threading.CancellationToken));
		Account resultAccount = FiscalYearService.Find(chart, ResultAccountCode, "Résultat de l'exercice");
		Account carryForwardAccount = FiscalYearService.Find(chart, CarryForwardAccountCode, "Report à nouveau");
		DateTime from = new DateTime(year, 1, 1);
		DateTime to = new DateTime(year, 12, 31);
		IQueryable<JournalEntry> queryable = Microsoft.EntityFrameworkCore.EntityFrameworkQueryableExtensions.AsNoTracking<JournalEntry>(_entries.GetAll());
		// The database groups every line of the entries dated in the year by account and returns
		// the debit and credit sums for each one.
		var totals = await queryable.Where((JournalEntry e) => e.Date >= from && e.Date <= to).SelectMany((JournalEntry e) => e.Lines).GroupBy((JournalLine l) => l.AccountId).Select((IGrouping<Guid, JournalLine> g) => new { AccountId = g.Key, Debit = g.Sum((JournalLine l) => l.Debit), Credit = g.Sum((JournalLine l) => l.Credit) }).ToListAsync(default(CancellationToken));
		Dictionary<Guid, Account> accountById = Enumerable.ToDictionary<Account, Guid>(chart, (Account a) => a.Id);
		List<JournalLine> closingLines = new List<JournalLine>();
		decimal totalIncome = 0m;
		decimal totalExpense = 0m;
		foreach (var total in totals)
		{
			// Accounts absent from the chart are skipped, and so are accounts that are neither
			// Income nor Expense.
			if (!accountById.TryGetValue(total.AccountId, out Account account))
			{
				continue;
			}
			// For example, an income account with 1000 credit and 100 debit gives 900, posted as a
			// 900 debit. An expense account with 500 debit and 50 credit gives 450, posted as a
			// 450 credit. Zero balances add no line.
			if (account.Type == AccountType.Income)
			{
				decimal balance = total.Credit - total.Debit;
				if (!(balance == 0m))
				{
					totalIncome += balance;
					closingLines.Add(FiscalYearService.Line(account.Id, balance, 0m));
				}
			}
			else if (account.Type == AccountType.Expense)
			{
				decimal balance = total.Debit - total.Credit;
				if (!(balance == 0m))
				{
					totalExpense += balance;
					closingLines.Add(FiscalYearService.Line(account.Id, 0m, balance));
				}
			}
		}
		// A year with no nonzero income or expense balance is rejected rather than closed with an
		// empty entry.
		if (closingLines.Count == 0)
		{
			throw new System.InvalidOperationException($"Aucun mouvement de charges ou de produits à clôturer pour l'exercice {year}.");
		}
		decimal result = totalIncome - totalExpense;
		// The result line balances the entry. In the example, result = 900 - 450 = 450 is credited
		// to account 12, so debits of 900 equal credits of 450 + 450.
		closingLines.Add((result >= 0m) ? FiscalYearService.Line(resultAccount.Id, 0m, result) : FiscalYearService.Line(resultAccount.Id, -result, 0m));
		// Commit is reached only after both inserts, the save and the lock move succeed. On an
		// exception the transaction is disposed without CommitAsync.
		IUnitOfWorkTransaction unitOfWorkTransaction = await _unitOfWork.BeginTransactionAsync();
		try
		{
			JournalEntry closingEntry = new JournalEntry
			{
				Id = System.Guid.NewGuid(),
				Date = to,
				Reference = FiscalYearService.ClosingReference(year),
				Description = $"Clôture de l'exercice {year}",
				Lines = closingLines
			};
			FiscalYearService.Stamp(closingEntry);
			await _entries.InsertAsync(closingEntry);
			JournalEntry allocationEntry = new JournalEntry
			{
				Id = System.Guid.NewGuid(),
				Date = to
			};
			// This reference comes from the number sequence, not ClosingReference, so
			// IsClosedAsync only ever matches the closing entry.
			allocationEntry.Reference = await _sequences.NextAsync(ClosingReferencePrefix, year);
			allocationEntry.Description = $"Affectation du résultat {year} au report à nouveau";
			// A profit is debited from 12 and credited to 11. A loss reverses the sides using
			// -result, so both amounts stay positive.
			allocationEntry.Lines = ((result >= 0m) ? new List<JournalLine>(2)
			{
				FiscalYearService.Line(resultAccount.Id, result, 0m),
				FiscalYearService.Line(carryForwardAccount.Id, 0m, result)
			} : new List<JournalLine>(2)
			{
				FiscalYearService.Line(carryForwardAccount.Id, -result, 0m),
				FiscalYearService.Line(resultAccount.Id, 0m, -result)
			});
			FiscalYearService.Stamp(allocationEntry);
			await _entries.InsertAsync(allocationEntry);
			// The entries are saved before the lock date moves to 31 December, and both happen
			// within the same transaction.
			await _unitOfWork.SaveChangesAsync();
			await _companyService.MoveAccountingLockForwardAsync(to);
			await unitOfWorkTransaction.CommitAsync();
			return new FiscalYearCloseResult
			{
				Year = year,
				TotalIncome = totalIncome,
				TotalExpense = totalExpense,
				ClosingEntryId = closingEntry.Id,
				AllocationEntryId = allocationEntry.Id
			};
		}
		finally
		{
			if (unitOfWorkTransaction != null)
			{
				await unitOfWorkTransaction.DisposeAsync();
			}
		}
	}

	private static string ClosingReference(int year)
	{
		return $"{ClosingReferencePrefix}-{year}";
	}

	private static JournalLine Line(Guid accountId, decimal debit, decimal credit)
	{
		JournalLine result = new JournalLine();
		result.Id = System.Guid.NewGuid();
		result.AccountId = accountId;
		result.Debit = debit;
		result.Credit = credit;
		return result;
	}

	/// <summary>
	/// Lines get their JournalEntryId only here, so each entry must be stamped before it is
	/// inserted.
	/// </summary>
	private static void Stamp(JournalEntry entry)
	{
		foreach (JournalLine line in entry.Lines)
		{
			line.JournalEntryId = entry.Id;
		}
	}

	/// <summary>
	/// A missing code throws with the account's name and a request to add it to the chart.
	/// </summary>
	private static Account Find(List<Account> chart, string code, string name)
	{
		return Enumerable.FirstOrDefault<Account>(chart, (Account a) => a.Code == code) ?? throw new System.InvalidOperationException(string.Concat($"Le compte {code} « {name} » est absent du plan comptable. ", "Ajoutez-le avant de clôturer l'exercice."));
	}
}
