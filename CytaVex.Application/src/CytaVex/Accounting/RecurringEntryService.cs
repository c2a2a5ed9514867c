using CytaVex.Domain;
using CytaVex.Formatting;

namespace CytaVex.Accounting;

using Microsoft.EntityFrameworkCore;

/// <summary>
/// Gabarits d'écritures périodiques : abonnements, loyers simples, cotisations,
/// remboursements d'emprunt.
///
/// La génération passe par le service de journal, comme toute saisie.
///
/// L'idempotence repose sur la référence « ABO:… » des écritures émises.
/// </summary>
public class RecurringEntryService : AppServiceBase, IRecurringEntryService
{
    // Préfixe stable : GenerateAsync s'en sert pour reconnaître les écritures
    // déjà émises. Le modifier ferait générer de nouveau les mois déjà traités.
    private const string ReferencePrefix = "ABO:";

    private readonly IRepository<RecurringEntry, Guid> _templates;
    private readonly IRepository<Account, Guid> _accounts;
    private readonly IRepository<JournalEntry, Guid> _entries;
    private readonly IJournalAppService _journal;
    private readonly IUnitOfWork _unitOfWork;

    public RecurringEntryService(
        IRepository<RecurringEntry, Guid> templates,
        IRepository<Account, Guid> accounts,
        IRepository<JournalEntry, Guid> entries,
        IJournalAppService journal,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany) : base(currentUser, currentCompany)
    {
        _templates = templates;
        _accounts = accounts;
        _entries = entries;
        _journal = journal;
        _unitOfWork = unitOfWork;
    }

    public async Task<List<RecurringEntryDto>> GetAllAsync()
    {
        // The chart map gives display labels; a template whose account is gone gets an empty label
        // rather than failing.
        var chart = await _accounts.GetAll().AsNoTracking()
            .ToDictionaryAsync(a => a.Id, a => a.Code + " " + a.Name);

        var templates = await _templates.GetAll().AsNoTracking()
            .OrderBy(t => t.Label)
            .ToListAsync();

        return templates.Select(t => new RecurringEntryDto
        {
            Id = t.Id,
            Label = t.Label,
            DebitAccountId = t.DebitAccountId,
            CreditAccountId = t.CreditAccountId,
            DebitAccountLabel = chart.GetValueOrDefault(t.DebitAccountId, string.Empty),
            CreditAccountLabel = chart.GetValueOrDefault(t.CreditAccountId, string.Empty),
            Amount = t.Amount,
            DayOfMonth = t.DayOfMonth,
            IsActive = t.IsActive
        }).ToList();
    }

    public async Task<RecurringEntryDto> SaveAsync(RecurringEntryDto input)
    {
        if (string.IsNullOrWhiteSpace(input.Label))
        {
            throw new AppException("Un abonnement doit avoir un libellé.");
        }
        // Zero and negative amounts are refused, so each generated entry has one positive debit
        // and an equal credit.
        if (input.Amount <= 0m)
        {
            throw new AppException("Un abonnement doit avoir un montant positif.");
        }
        if (input.DebitAccountId == Guid.Empty || input.CreditAccountId == Guid.Empty)
        {
            throw new AppException("Un abonnement doit débiter un compte et en créditer un autre.");
        }
        if (input.DebitAccountId == input.CreditAccountId)
        {
            throw new AppException("Le compte débité et le compte crédité doivent différer.");
        }

        // An empty id means a new template; an unknown non-empty id also creates a new template
        // with a fresh id.
        var entity = input.Id == Guid.Empty
            ? null
            : await _templates.GetAll().FirstOrDefaultAsync(t => t.Id == input.Id);

        var isNew = entity == null;
        if (isNew)
        {
            entity = new RecurringEntry { Id = Guid.NewGuid(), CompanyId = CurrentCompany.CompanyId };
        }

        entity.Label = input.Label.Trim();
        entity.DebitAccountId = input.DebitAccountId;
        entity.CreditAccountId = input.CreditAccountId;
        entity.Amount = input.Amount;
        // Days are clamped to 1..31 here; GenerateAsync then shortens them to the length of the
        // month.
        entity.DayOfMonth = Math.Clamp(input.DayOfMonth, 1, 31);
        entity.IsActive = input.IsActive;

        if (isNew) await _templates.InsertAsync(entity);
        else await _templates.UpdateAsync(entity);

        await _unitOfWork.SaveChangesAsync();
        // The caller's dto comes back with the id the template was given.
        input.Id = entity.Id;
        return input;
    }

    public async Task DeleteAsync(Guid id)
    {
        var entity = await _templates.GetAll().FirstOrDefaultAsync(t => t.Id == id);
        if (entity == null) return;

        await _templates.DeleteAsync(entity);
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task<RecurringRunDto> GenerateAsync(int year, int month)
    {
        // Inactive templates generate nothing and are not counted as already done.
        var templates = await _templates.GetAll().AsNoTracking()
            .Where(t => t.IsActive).ToListAsync();

        var result = new RecurringRunDto();
        if (templates.Count == 0) return result;

        // D4/D2 padding keeps the tag fixed-width, e.g. 2024 and 3 give "2024-03", so EndsWith
        // cannot confuse months.
        var monthTag = $"{year:D4}-{month:D2}";

        // On lit les références des écritures déjà émises pour ce mois :
        // générer deux fois le même mois ne crée rien en double.
        var existing = await _entries.GetAll().AsNoTracking()
            .Where(e => e.Reference != null && e.Reference.StartsWith(ReferencePrefix))
            .Select(e => e.Reference!)
            .ToListAsync();

        // Only exact references are matched below, so entries of other templates for the same
        // month do not count.
        var done = existing.Where(r => r.EndsWith(monthTag)).ToHashSet();

        var monthName = FrenchTypography.LongMonth(new DateTime(year, month, 1));

        foreach (var template in templates)
        {
            // The reference ties the entry to the template id and month, e.g. "ABO:<id>:2024-03";
            // changing this shape breaks the duplicate check for earlier runs.
            var reference = $"{ReferencePrefix}{template.Id}:{monthTag}";
            if (done.Contains(reference))
            {
                result.AlreadyDone++;
                continue;
            }

            // Le 31 en février : on ramène au dernier jour réel du mois plutôt
            // que de laisser DateTime lever une exception.
            var day = Math.Min(template.DayOfMonth, DateTime.DaysInMonth(year, month));

            // Each entry is created through the journal service one by one; a failure midway
            // leaves earlier months' entries in place, and a rerun skips them.
            await _journal.CreateEntryAsync(new JournalEntry
            {
                Date = new DateTime(year, month, day),
                JournalCode = JournalCode.OD, // Générées par l'outil, pas saisies.
                Reference = reference,
                Description = $"{template.Label} — {monthName}",
                Lines = new List<JournalLine>
                {
                    new() { AccountId = template.DebitAccountId, Debit = template.Amount },
                    new() { AccountId = template.CreditAccountId, Credit = template.Amount }
                }
            });

            result.Generated++;
        }

        return result;
    }
}
