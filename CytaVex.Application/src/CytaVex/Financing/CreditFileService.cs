/*
 * Keeps a list of banks, each with an ordered checklist of document templates, and the mortgage
 * credit files that tie an apartment, a client and a bank together. Banks are seeded on the first
 * listing of an empty table, and a new bank or a new file takes its document list from templates.
 * A file moves from InConstitution to Deposited to Approved, or to Rejected from either of the
 * first two. Each write commits through the shared unit of work before posting an event on the
 * apartment. Every returned file passes through MapFileAsync, which works out the overdue, stale
 * and ready flags against today's date.
 */
using CytaVex;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Financing;

/// <summary>
/// The mortgage dossier. Constitution then a state machine, every step logged on
/// the apartment. Each document says what is needed and by when.
/// </summary>
public class CreditFileService : AppServiceBase, ICreditFileService
{
    /// <summary>
    /// Full name and short name for each bank seeded into an empty table, inserted in this order.
    /// </summary>
    private static readonly System.ValueTuple<string, string>[] DefaultBanks =
    [
        ("CNEP Banque", "CNEP"), ("Crédit Populaire d'Algérie", "CPA"),
        ("Banque Nationale d'Algérie", "BNA"), ("Banque de Développement Local", "BDL"),
        ("Banque Extérieure d'Algérie", "BEA")
    ];

    /// <summary>
    /// Template name and due days. Used both by the seed and by SaveBankAsync when it creates a
    /// bank; a template's position in this array becomes its Order.
    /// </summary>
    private static readonly System.ValueTuple<string, int>[] DefaultTemplates =
    [
        ("Fiches de paie (3 derniers mois)", 7), ("Attestation de travail", 7),
        ("Relevés de compte (6 mois)", 10), ("Pièce d'identité", 3),
        ("Acte de réservation", 3), ("Fiche familiale", 10)
    ];

    private readonly IRepository<Bank, System.Guid> _banks;
    private readonly IRepository<BankDocumentTemplate, System.Guid> _templates;
    private readonly IRepository<CreditFile, System.Guid> _files;
    private readonly IRepository<CreditFileDocument, System.Guid> _documents;
    private readonly IRepository<Projects.Apartment, System.Guid> _apartments;
    private readonly IRepository<Clients.Client, System.Guid> _clients;
    private readonly Infrastructure.INumberSequenceService _numbers;
    private readonly ICreditReminderService _reminders;
    private readonly Crm.IPartyInteractionAppService _interactions;
    private readonly IUnitOfWork _unitOfWork;
    /// <summary>
    /// Static, so it holds across every instance in the process. With a count of 1, only one caller
    /// can run the seed at a time.
    /// </summary>
    private static readonly System.Threading.SemaphoreSlim BankSeedGate = new(1, 1);

    public CreditFileService(IRepository<Bank, System.Guid> banks,
        IRepository<BankDocumentTemplate, System.Guid> templates,
        IRepository<CreditFile, System.Guid> files,
        IRepository<CreditFileDocument, System.Guid> documents,
        IRepository<Projects.Apartment, System.Guid> apartments,
        IRepository<Clients.Client, System.Guid> clients,
        Infrastructure.INumberSequenceService numbers,
        ICreditReminderService reminders,
        Crm.IPartyInteractionAppService interactions,
        IUnitOfWork unitOfWork, ICurrentUser currentUser, ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _banks = banks;
        _templates = templates;
        _files = files;
        _documents = documents;
        _apartments = apartments;
        _clients = clients;
        _numbers = numbers;
        _reminders = reminders;
        _interactions = interactions;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Seeds first, so the first call against an empty table already returns the default banks.
    /// Sorting runs in the query, and MapBank runs in memory after ToListAsync.
    /// </summary>
    public async System.Threading.Tasks.Task<System.Collections.Generic.List<BankDto>> GetBanksAsync(bool includeInactive = false)
    {
        await EnsureBanksAsync();

        return (await _banks.GetAll().AsNoTracking()
                .Include(bank => bank.DocumentTemplates)
                .Where(bank => includeInactive || bank.IsActive)
                .OrderBy(bank => bank.Name).ToListAsync())
            .Select(MapBank).ToList();
    }

    /// <summary>
    /// Guid.Empty means create. Any other id must match an existing bank or the call throws, so an
    /// unknown id never creates a bank.
    /// </summary>
    public async System.Threading.Tasks.Task<BankDto> SaveBankAsync(System.Guid id, string name, string? shortName, bool isActive)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new AppException("BankNeedsName");
        }

        var bank = id == System.Guid.Empty
            ? null
            : await _banks.GetAll().Include(candidate => candidate.DocumentTemplates)
                .FirstOrDefaultAsync(candidate => candidate.Id == id)
              ?? throw new AppException("BankNotFound");

        if (bank is null)
        {
            // A new bank starts with the default template list. Each template's Order is read from
            // Count before the Add, so the six templates get Orders 0 through 5.
            bank = new Bank
            {
                Id = System.Guid.NewGuid(),
                CompanyId = CurrentCompany.CompanyId ?? System.Guid.Empty
            };
            foreach (var (templateName, dueDays) in DefaultTemplates)
            {
                bank.DocumentTemplates.Add(new BankDocumentTemplate
                {
                    Id = System.Guid.NewGuid(),
                    CompanyId = bank.CompanyId,
                    Name = templateName,
                    DueDays = dueDays,
                    Order = bank.DocumentTemplates.Count
                });
            }

            // The insert comes before the name and flags are set. Those edits land on the same
            // tracked entity, so the single SaveChangesAsync below writes all of them.
            await _banks.InsertAsync(bank);
        }

        bank.Name = name.Trim();
        // A blank short name is stored as null, and MapFileAsync then shows the full Name.
        bank.ShortName = string.IsNullOrWhiteSpace(shortName) ? null : shortName.Trim();
        bank.IsActive = isActive;
        await _unitOfWork.SaveChangesAsync();

        return MapBank(bank);
    }

    /// <summary>
    /// Replaced wholesale rather than merged: the templates are the list stamped
    /// onto every new dossier, and it should hold what the bank asks for today,
    /// not yesterday's list with stale rows quietly left standing.
    /// </summary>
    public async System.Threading.Tasks.Task<BankDto> SaveBankTemplateAsync(
        System.Guid bankId, System.Collections.Generic.List<BankDocumentTemplateDto> templates)
    {
        // Loaded without tracking only to confirm the bank exists and to read its CompanyId. The
        // templates themselves are changed through the templates repository.
        var bank = await _banks.GetAll().AsNoTracking()
                       .FirstOrDefaultAsync(candidate => candidate.Id == bankId)
                   ?? throw new AppException("BankNotFound");

        // Tracked query, because each of these rows is passed to DeleteAsync.
        var existing = await _templates.GetAll()
            .Where(template => template.BankId == bank.Id).ToListAsync();
        foreach (var template in existing)
        {
            await _templates.DeleteAsync(template);
        }

        // Blank names are dropped before Select, so the index counts only kept rows: input [A,
        // blank, B] gives A Order 0 and B Order 1. A negative DueDays is clamped to 0.
        var fresh = templates.Where(candidate => !string.IsNullOrWhiteSpace(candidate.Name))
            .Select((candidate, index) => new BankDocumentTemplate
            {
                Id = System.Guid.NewGuid(),
                CompanyId = bank.CompanyId,
                BankId = bank.Id,
                Name = candidate.Name.Trim(),
                DueDays = System.Math.Max(0, candidate.DueDays),
                Order = index
            }).ToList();
        foreach (var template in fresh)
        {
            await _templates.InsertAsync(template);
        }

        // The deletes and inserts are committed by one save.
        await _unitOfWork.SaveChangesAsync();
        // The detached bank gets the new list directly, so MapBank returns it without reloading.
        bank.DocumentTemplates = fresh;

        return MapBank(bank);
    }

    /// <summary>
    /// Fetches every approved file that has a validity date, then filters in memory with the
    /// entity's own IsApprovalRunningOutOn. The result is sorted soonest expiry first.
    /// </summary>
    public async System.Threading.Tasks.Task<System.Collections.Generic.List<CreditFileDto>> GetApprovalsRunningOutAsync(int withinDays = 15)
    {
        var today = System.DateTime.Today;
        var files = await _files.GetAll().AsNoTracking()
            .Include(file => file.Documents)
            .Where(file => file.Status == CreditFileStatus.Approved && file.ApprovalValidUntil != null)
            .ToListAsync();

        var rows = new System.Collections.Generic.List<CreditFileDto>();
        foreach (var file in files.Where(file => file.IsApprovalRunningOutOn(today, withinDays)))
        {
            rows.Add(await MapFileAsync(file));
        }

        return rows.OrderBy(row => row.ApprovalValidUntil).ToList();
    }

    public async System.Threading.Tasks.Task<System.Collections.Generic.List<CreditFileDto>> GetFilesAsync(CreditFileFilterDto? filter = null)
    {
        // A null filter means no filtering. Each filter that is set narrows the query further, so
        // they combine with AND.
        filter ??= new CreditFileFilterDto();
        var query = _files.GetAll().AsNoTracking()
            .Include(file => file.Documents)
            .AsQueryable();

        if (filter.BankId is { } bank)
        {
            query = query.Where(file => file.BankId == bank);
        }

        if (filter.Status is { } status)
        {
            query = query.Where(file => file.Status == status);
        }

        if (filter.ClientId is { } client)
        {
            query = query.Where(file => file.ClientId == client);
        }

        if (filter.ApartmentId is { } apartment)
        {
            query = query.Where(file => file.ApartmentId == apartment);
        }

        var files = await query.ToListAsync();

        var rows = new System.Collections.Generic.List<CreditFileDto>();
        foreach (var file in files)
        {
            rows.Add(await MapFileAsync(file));
        }

        // Applied after mapping because both flags exist only on the DTO that MapFileAsync
        // computes.
        if (filter.StaleOnly)
        {
            rows = rows.Where(row => row.IsConstitutionStale || row.NeedsAdvisorFollowUp).ToList();
        }

        // Flagged files come first, then newest first inside each group.
        return rows.OrderByDescending(row => row.IsConstitutionStale || row.NeedsAdvisorFollowUp)
            .ThenByDescending(row => row.CreationTime).ToList();
    }

    public async System.Threading.Tasks.Task<CreditFileDto> GetFileAsync(System.Guid id)
    {
        var file = await LoadAsync(id);
        return await MapFileAsync(file);
    }

    /// <summary>
    /// Documents are stamped from the bank's templates, but only on a brand-new file. If
    /// the template changes afterwards, open dossiers keep the list they were built from
    /// — rewriting a half-collected document set underneath an advisor mid-constitution
    /// is the wrong kind of convenient. "Add a document" covers the gap.
    /// </summary>
    public async System.Threading.Tasks.Task<CreditFileDto> SaveFileAsync(SaveCreditFileDto input)
    {
        // Checked before any lookup, so a bad amount is reported even when the id is unknown.
        if (input.RequestedAmount <= 0)
        {
            throw new AppException("CreditFileNeedsAmount");
        }

        var file = input.Id == System.Guid.Empty
            ? null
            : await _files.GetAll().Include(candidate => candidate.Documents)
                  .FirstOrDefaultAsync(candidate => candidate.Id == input.Id)
              ?? throw new AppException("CreditFileNotFound");

        ConcurrencyArming.ArmFor(_files, file, input);

        // Once IsOpen is false, the fields below can no longer be edited.
        if (file is not null && !file.IsOpen)
        {
            throw new AppException("CreditFileClosedIsImmutable");
        }

        if (file is null)
        {
            // An apartment can have only one file per bank that is not Rejected. After a
            // rejection, the same apartment and bank pair can open a fresh file.
            if (await _files.GetAll().AsNoTracking().AnyAsync(candidate =>
                    candidate.ApartmentId == input.ApartmentId && candidate.BankId == input.BankId
                    && candidate.Status != CreditFileStatus.Rejected))
            {
                throw new AppException("CreditFileBankAlreadyEngaged");
            }

            var bank = await _banks.GetAll().AsNoTracking()
                           .Include(candidate => candidate.DocumentTemplates)
                           .FirstOrDefaultAsync(candidate => candidate.Id == input.BankId)
                       ?? throw new AppException("BankNotFound");

            // The number is drawn from the sequence only when a file is created, so updates keep
            // it.
            file = new CreditFile
            {
                Id = System.Guid.NewGuid(),
                CompanyId = CurrentCompany.CompanyId ?? System.Guid.Empty,
                Number = await _numbers.NextAsync("CRD"),
                ApartmentId = input.ApartmentId,
                ClientId = input.ClientId,
                BankId = input.BankId,
                PreviousFileId = input.PreviousFileId
            };

            // Documents are copied in template Order and linked through the Documents collection,
            // with no explicit CreditFileId.
            foreach (var template in bank.DocumentTemplates.OrderBy(t => t.Order))
            {
                file.Documents.Add(new CreditFileDocument
                {
                    Id = System.Guid.NewGuid(),
                    CompanyId = file.CompanyId,
                    Name = template.Name,
                    DueDays = template.DueDays
                });
            }

            await _files.InsertAsync(file);
        }

        // Both create and update overwrite these fields. Blank strings become null.
        file.Agency = Trimmed(input.Agency);
        file.AdvisorName = Trimmed(input.AdvisorName);
        file.AdvisorPhone = Trimmed(input.AdvisorPhone);
        file.RequestedAmount = input.RequestedAmount;
        file.PersonalContribution = input.PersonalContribution;
        file.Notes = Trimmed(input.Notes);
        await _unitOfWork.SaveChangesAsync();

        // The test uses input.Id because file is no longer null here. The event is posted only for
        // a new file, and only after the save has succeeded.
        if (input.Id == System.Guid.Empty)
        {
            await PostAsync(file, "CreditFileOpenedEvent");
        }

        return await MapFileAsync(file);
    }

    /// <summary>
    /// Allowed only from InConstitution. The date part alone is stored.
    /// </summary>
    public async System.Threading.Tasks.Task<CreditFileDto> DepositAsync(System.Guid id, System.DateTime date)
    {
        var file = await LoadAsync(id);
        if (file.Status != CreditFileStatus.InConstitution)
        {
            throw new AppException("CreditFileNotInConstitution");
        }

        file.Status = CreditFileStatus.Deposited;
        file.DepositedAt = date.Date;
        await _unitOfWork.SaveChangesAsync();
        await PostAsync(file, "CreditFileDepositedEvent");

        return await MapFileAsync(file);
    }

    /// <summary>
    /// Allowed only from Deposited, with a positive approved amount. A null validity date keeps the
    /// file out of GetApprovalsRunningOutAsync, which filters on ApprovalValidUntil != null.
    /// </summary>
    public async System.Threading.Tasks.Task<CreditFileDto> ApproveAsync(
        System.Guid id, System.DateTime date, decimal approvedAmount,
        System.DateTime? approvalValidUntil = null)
    {
        var file = await LoadAsync(id);
        if (file.Status != CreditFileStatus.Deposited)
        {
            throw new AppException("CreditFileNotDeposited");
        }

        if (approvedAmount <= 0)
        {
            throw new AppException("CreditFileNeedsApprovedAmount");
        }

        file.Status = CreditFileStatus.Approved;
        file.DecidedAt = date.Date;
        file.ApprovedAmount = approvedAmount;
        file.ApprovalValidUntil = approvalValidUntil?.Date;
        await _unitOfWork.SaveChangesAsync();
        await PostAsync(file, "CreditFileApprovedEvent");

        return await MapFileAsync(file);
    }

    /// <summary>
    /// Only InConstitution or Deposited files can be rejected, and a non-blank reason is required.
    /// A rejected file stops blocking a new file for the same apartment and bank.
    /// </summary>
    public async System.Threading.Tasks.Task<CreditFileDto> RejectAsync(System.Guid id, System.DateTime date, string reason)
    {
        var file = await LoadAsync(id);
        if (file.Status is not (CreditFileStatus.InConstitution or CreditFileStatus.Deposited))
        {
            throw new AppException("CreditFileNotRejectable");
        }

        if (string.IsNullOrWhiteSpace(reason))
        {
            throw new AppException("CreditFileRejectionNeedsReason");
        }

        file.Status = CreditFileStatus.Rejected;
        file.DecidedAt = date.Date;
        file.RejectionReason = reason.Trim();
        await _unitOfWork.SaveChangesAsync();
        await PostAsync(file, "CreditFileRejectedEvent");

        return await MapFileAsync(file);
    }

    /// <summary>
    /// Filing the answer is how the reminders stop. Provided, or explicitly declared not
    /// applicable — nothing else counts, and nothing else lets the file move on.
    /// </summary>
    public async System.Threading.Tasks.Task<CreditFileDto> ProvideDocumentAsync(
        System.Guid documentId, System.DateTime date, System.Guid? attachmentId = null)
    {
        // A provided document clears any not-applicable marking, so only one of the two states
        // holds at a time.
        var document = await _documents.FirstOrDefaultAsync(candidate => candidate.Id == documentId)
                       ?? throw new AppException("CreditDocumentNotFound");

        document.IsProvided = true;
        document.ProvidedAt = date.Date;
        document.AttachmentId = attachmentId;
        document.IsNotApplicable = false;
        document.NotApplicableReason = null;
        // The save comes first so the reminder service sees the settled document. The file is then
        // reloaded so the DTO reflects the change.
        await _unitOfWork.SaveChangesAsync();
        await _reminders.CloseIfSettledAsync(document.CreditFileId);

        var file = await LoadAsync(document.CreditFileId);
        return await MapFileAsync(file);
    }

    public async System.Threading.Tasks.Task<CreditFileDto> MarkDocumentNotApplicableAsync(System.Guid documentId, string reason)
    {
        // The existence check runs before the reason check, so a missing document is reported even
        // when the reason is blank.
        var document = await _documents.FirstOrDefaultAsync(candidate => candidate.Id == documentId)
                       ?? throw new AppException("CreditDocumentNotFound");

        if (string.IsNullOrWhiteSpace(reason))
        {
            throw new AppException("CreditDocumentNaNeedsReason");
        }

        // This mirrors ProvideDocumentAsync: the provided date and the attachment are cleared.
        document.IsNotApplicable = true;
        document.NotApplicableReason = reason.Trim();
        document.IsProvided = false;
        document.ProvidedAt = null;
        document.AttachmentId = null;
        await _unitOfWork.SaveChangesAsync();
        await _reminders.CloseIfSettledAsync(document.CreditFileId);

        var file = await LoadAsync(document.CreditFileId);
        return await MapFileAsync(file);
    }

    /// <summary>
    /// For documents the template lacked. Overdue is measured from file creation, so a document
    /// added 20 days in with 7 due days shows overdue at once, since 20 &gt; 7.
    /// </summary>
    public async System.Threading.Tasks.Task<CreditFileDto> AddDocumentAsync(
        System.Guid fileId, string name, int dueDays = 7)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new AppException("CreditDocumentNeedsName");
        }

        var file = await LoadAsync(fileId);
        // Inserted through the documents repository with an explicit CreditFileId. The file is
        // then reloaded so the returned list includes the new document.
        await _documents.InsertAsync(new CreditFileDocument
        {
            Id = System.Guid.NewGuid(),
            CompanyId = file.CompanyId,
            CreditFileId = file.Id,
            Name = name.Trim(),
            DueDays = System.Math.Max(0, dueDays)
        });
        await _unitOfWork.SaveChangesAsync();

        file = await LoadAsync(fileId);
        return await MapFileAsync(file);
    }

    /// <summary>
    /// Seeds the default banks, only while the table is still empty.
    /// </summary>
    private async System.Threading.Tasks.Task EnsureBanksAsync()
    {
        // Fast path that skips the gate once any bank exists.
        if (await _banks.GetAll().AsNoTracking().AnyAsync())
        {
            return;
        }

        // A caller that finds the table still empty checks again inside the gate before seeding.
        await BankSeedGate.WaitAsync();
        try
        {
            // A second caller that waited at the gate finds the rows the first one wrote and
            // returns without seeding again.
            if (await _banks.GetAll().AsNoTracking().AnyAsync())
            {
                return;
            }

            await SeedBanksAsync();
        }
        finally
        {
            // Released in finally, so a failed seed does not leave the gate held for later
            // callers.
            BankSeedGate.Release();
        }
    }

    /// <summary>
    /// Inserts five banks with six templates each and commits them all with one save at the end.
    /// </summary>
    private async System.Threading.Tasks.Task SeedBanksAsync()
    {
        foreach (var (name, shortName) in DefaultBanks)
        {
            var bank = new Bank
            {
                Id = System.Guid.NewGuid(),
                CompanyId = CurrentCompany.CompanyId ?? System.Guid.Empty,
                Name = name,
                ShortName = shortName
            };

            // The index from Select becomes Order, giving 0 to 5 in array order.
            foreach (var (templateName, dueDays, order) in DefaultTemplates.Select((t, i) => (t.Item1, t.Item2, i)))
            {
                bank.DocumentTemplates.Add(new BankDocumentTemplate
                {
                    Id = System.Guid.NewGuid(),
                    CompanyId = bank.CompanyId,
                    Name = templateName,
                    DueDays = dueDays,
                    Order = order
                });
            }

            await _banks.InsertAsync(bank);
        }

        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// Logged after the save; a failure to log never undoes the transition.
    /// </summary>
    private async System.Threading.Tasks.Task PostAsync(CreditFile file, string subjectKey)
    {
        try
        {
            // Runs after the caller's save. A null number is sent as an empty string, and any
            // exception is swallowed so the status change stands.
            await _interactions.LogSubjectEventAsync(
                Crm.ActivitySubjectType.Apartment, file.ApartmentId, subjectKey, file.Number ?? "");
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Tracked and with documents included, so callers can change the file and save it. An unknown
    /// id throws CreditFileNotFound.
    /// </summary>
    private async System.Threading.Tasks.Task<CreditFile> LoadAsync(System.Guid id)
    {
        return await _files.GetAll().Include(file => file.Documents)
                   .FirstOrDefaultAsync(file => file.Id == id)
               ?? throw new AppException("CreditFileNotFound");
    }

    private async System.Threading.Tasks.Task<CreditFileDto> MapFileAsync(CreditFile file)
    {
        // Today is read once, so every flag in one DTO uses the same date. Example: a document due
        // in 7 days on a file created 10 days ago is overdue (10 > 7), but at exactly 7 days it is
        // not, because the test is strictly greater.
        var today = System.DateTime.Today;
        // Each mapped file runs three separate lookups. A missing apartment, client or bank shows
        // as an empty string.
        var apartment = await _apartments.GetAll().AsNoTracking()
            .Where(candidate => candidate.Id == file.ApartmentId)
            .Select(candidate => candidate.Name).FirstOrDefaultAsync();
        // Joined with a space. The later Trim removes the stray space when either name part is
        // empty.
        var client = await _clients.GetAll().AsNoTracking()
            .Where(candidate => candidate.Id == file.ClientId)
            .Select(candidate => candidate.FirstName + " " + candidate.LastName).FirstOrDefaultAsync();
        var bank = await _banks.GetAll().AsNoTracking()
            .Where(candidate => candidate.Id == file.BankId)
            .Select(candidate => candidate.ShortName ?? candidate.Name).FirstOrDefaultAsync();

        // The days are measured from when the document was requested, which is the
        // moment this dossier was built — that is the only clock the file has.
        var documents = file.Documents.OrderBy(document => document.Name).Select(document =>
            new CreditFileDocumentDto
            {
                Id = document.Id,
                Name = document.Name,
                DueDays = document.DueDays,
                IsProvided = document.IsProvided,
                ProvidedAt = document.ProvidedAt,
                AttachmentId = document.AttachmentId,
                IsNotApplicable = document.IsNotApplicable,
                NotApplicableReason = document.NotApplicableReason,
                IsPending = document.IsPending,
                IsOverdue = document.IsPending
                            && (today - file.CreationTime.Date).TotalDays > document.DueDays
            }).ToList();

        // The running-out flag always uses 15 days, whatever withinDays a caller passed. A file
        // with no documents is never ready to deposit, because at least one document is required.
        return new CreditFileDto
        {
            Id = file.Id,
            RowVersion = file.RowVersion,
            Number = file.Number,
            ApartmentId = file.ApartmentId,
            ApartmentName = apartment ?? string.Empty,
            ClientId = file.ClientId,
            ClientName = (client ?? string.Empty).Trim(),
            BankId = file.BankId,
            BankName = bank ?? string.Empty,
            Agency = file.Agency,
            AdvisorName = file.AdvisorName,
            AdvisorPhone = file.AdvisorPhone,
            RequestedAmount = file.RequestedAmount,
            PersonalContribution = file.PersonalContribution,
            ApprovedAmount = file.ApprovedAmount,
            Status = file.Status,
            DepositedAt = file.DepositedAt,
            DecidedAt = file.DecidedAt,
            DisbursedAt = file.DisbursedAt,
            RejectionReason = file.RejectionReason,
            PreviousFileId = file.PreviousFileId,
            Notes = file.Notes,
            CreationTime = file.CreationTime,
            IsOpen = file.IsOpen,
            ApprovalValidUntil = file.ApprovalValidUntil,
            ApprovalDaysLeft = file.ApprovalDaysLeftOn(today),
            IsApprovalRunningOut = file.IsApprovalRunningOutOn(today, 15),
            IsConstitutionStale = file.IsConstitutionStaleOn(today),
            NeedsAdvisorFollowUp = file.NeedsAdvisorFollowUpOn(today),
            IsReadyToDeposit = file.Status == CreditFileStatus.InConstitution && documents.Count > 0
                               && documents.All(document => !document.IsPending),
            PendingDocumentCount = documents.Count(document => document.IsPending),
            Documents = documents
        };
    }

    /// <summary>
    /// Templates are sorted by Order, so the list keeps the sequence that was saved or seeded.
    /// </summary>
    private static BankDto MapBank(Bank bank)
    {
        return new BankDto
        {
            Id = bank.Id,
            Name = bank.Name,
            ShortName = bank.ShortName,
            IsActive = bank.IsActive,
            DocumentTemplates = bank.DocumentTemplates.OrderBy(template => template.Order).Select(template =>
                new BankDocumentTemplateDto
                {
                    Id = template.Id,
                    Name = template.Name,
                    DueDays = template.DueDays,
                    Order = template.Order
                }).ToList()
        };
    }

    private static string? Trimmed(string? value)
    {
        // Null, empty and whitespace-only input all become null; anything else is trimmed.
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
