/*
 * Keeps one system-generated open CRM task per in-progress credit file that has overdue pending
 * documents, and pairs tasks with files by reading the file number back out of the task subject.
 * GenerateAsync runs inside one transaction. It first completes open reminder tasks whose file has
 * nothing pending or is no longer in progress, then updates or creates tasks that list the late
 * documents, counting each outcome in the run result. CloseIfSettledAsync completes one file's
 * task once nothing is pending, and OpenReminderLetterAsync passes a letter body listing the
 * pending documents to the letter service.
 */
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Financing;

/// <summary>
/// Re-chase missing credit-file documents through a system-generated open task per file
/// that closes itself when the file is complete. The task's note lists what is still missing.
/// The dispatch itself goes through the clients module — it never sends, it opens the letter for a human.
/// </summary>
public class CreditReminderService : AppServiceBase, ICreditReminderService
{
    /// <summary>Subject prefix of the reminder tasks — it is how the generator finds its own.</summary>
    public const string SubjectPrefix = "Pièces dossier crédit";

    private readonly IRepository<CreditFile, Guid> _files;
    private readonly IRepository<PartyInteraction, Guid> _interactions;
    private readonly IPartyInteractionAppService _interactionService;
    private readonly IRepository<Bank, Guid> _banks;
    private readonly Clients.IDunningLetterService _letters;
    private readonly IUnitOfWork _unitOfWork;

    /// <summary>
    /// Initializes the reminder service over the files, the CRM tasks and the letter opener.
    /// </summary>
    public CreditReminderService(
        IRepository<CreditFile, Guid> files,
        IRepository<PartyInteraction, Guid> interactions,
        IPartyInteractionAppService interactionService,
        IRepository<Bank, Guid> banks,
        Clients.IDunningLetterService letters,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _files = files;
        _interactions = interactions;
        _interactionService = interactionService;
        _banks = banks;
        _letters = letters;
        _unitOfWork = unitOfWork;
    }

    /// <inheritdoc />
    public async Task<CreditReminderRunDto> GenerateAsync()
    {
        // Both passes below run before CommitAsync, so their saves are committed together at the
        // end.
        await using IUnitOfWorkTransaction transaction = await _unitOfWork.BeginTransactionAsync();

        var run = new CreditReminderRunDto();

        // First the open reminders: once every piece is in, or the file is no longer open,
        // the task that nagged about them is completed.
        List<PartyInteraction> open = await OpenTasksAsync();
        // Files are only read here, while the tasks from OpenTasksAsync are tracked, so edits to
        // them are what SaveChangesAsync persists.
        List<CreditFile> openFiles = await _files.GetAll()
            .AsNoTracking()
            .Include(file => file.Documents)
            .Where(file => file.Status == CreditFileStatus.EnCours)
            .ToListAsync();
        // ToDictionary throws if two in-progress files share a number.
        Dictionary<string, CreditFile> byNumber = openFiles.ToDictionary(file => file.Number);

        foreach (PartyInteraction task in open)
        {
            string? number = NumberOf(task.Subject);
            CreditFile? file = number is null ? null : byNumber.GetValueOrDefault(number);
            // A task whose subject does not parse, or whose file is not among the in-progress
            // files, counts as complete and is closed with the "déposé ou clos" wording.
            bool complete = file is null || !file.Documents.Any(document => document.IsPending);
            if (!complete)
            {
                continue;
            }

            task.IsFollowUpCompleted = true;
            // The closing line is appended after a blank line to the trimmed existing notes, so
            // earlier notes are kept.
            task.Notes = (task.Notes ?? string.Empty).TrimEnd()
                         + "\n\n" + (file is null ? "Dossier déposé ou clos" : "Dossier complet — prêt à déposer")
                         + ", le " + Formatting.FrenchTypography.LongDate(DateTime.Today) + ".";
            run.Closed++;
        }

        // The first save runs only when at least one task was closed in this pass.
        if (run.Closed > 0)
        {
            await _unitOfWork.SaveChangesAsync();
        }

        // The date is captured once, so every file in the loop is measured against the same day.
        DateTime today = DateTime.Today;
        Dictionary<Guid, string> bankNames = await _banks.GetAll()
            .AsNoTracking()
            .ToDictionaryAsync(bank => bank.Id, bank => bank.ShortName ?? bank.Name);

        foreach (CreditFile file in openFiles)
        {
            // Age is counted in whole days from the creation date. For example, a file created 10
            // days ago has a document due in 7 days, and 10 > 7 makes that document late. At
            // exactly 7 days it is not yet late.
            List<CreditFileDocument> late = file.Documents
                .Where(document =>
                    document.IsPending &&
                    (today - file.CreationTime.Date).TotalDays > document.DueDays)
                .OrderBy(document => document.Name)
                .ToList();

            if (late.Count == 0)
            {
                continue;
            }

            var notes = new System.Text.StringBuilder();
            foreach (CreditFileDocument document in late)
            {
                notes.AppendLine($"— {document.Name} (attendue sous {document.DueDays} j)");
            }

            // An open task for the same file is updated instead of piling up.
            PartyInteraction? existing = open.FirstOrDefault(task =>
                NumberOf(task.Subject) == file.Number && !task.IsFollowUpCompleted);

            if (existing is not null)
            {
                // The notes are replaced with the current late list, not appended to.
                existing.Notes = notes.ToString().TrimEnd();
                run.Updated++;
                continue;
            }

            // The subject is the prefix, the file number, then " — " and the bank's short name (or
            // its full name if there is none, or empty if the bank is unknown). NumberOf relies on
            // that separator to recover the number.
            await _interactionService.LogAsync(new CreatePartyInteractionDto
            {
                Party = PartyRef.Client(file.ClientId),
                Type = InteractionType.Activity,
                Subject = $"{SubjectPrefix} {file.Number} — {bankNames.GetValueOrDefault(file.BankId, string.Empty)}",
                Notes = notes.ToString().TrimEnd(),
                OccurredAt = DateTime.Now,
                FollowUpDate = DateTime.Today.AddDays(3),
                FollowUpNote = "Réclamer les pièces manquantes du dossier de crédit",
                IsSystemGenerated = true
            });
            run.Created++;
        }

        // This save covers the in-place edits to existing tasks and runs only when at least one
        // task was updated.
        if (run.Updated > 0)
        {
            await _unitOfWork.SaveChangesAsync();
        }

        await transaction.CommitAsync();
        return run;
    }

    /// <inheritdoc />
    public async Task CloseIfSettledAsync(Guid fileId)
    {
        // No transaction is opened here; the single save at the end covers the one task edit.
        CreditFile? file = await _files.GetAll()
            .AsNoTracking()
            .Include(candidate => candidate.Documents)
            .FirstOrDefaultAsync(candidate => candidate.Id == fileId);

        // Returns silently for an unknown file or one that still has pending documents.
        if (file is null || file.Documents.Any(document => document.IsPending))
        {
            return;
        }

        // If several open tasks carry this number, only the first one returned is completed.
        PartyInteraction? task = (await OpenTasksAsync())
            .FirstOrDefault(candidate => NumberOf(candidate.Subject) == file.Number);
        if (task is null)
        {
            return;
        }

        task.IsFollowUpCompleted = true;
        task.Notes = (task.Notes ?? string.Empty).TrimEnd()
                     + "\n\nDossier complet — prêt à déposer, le " + Formatting.FrenchTypography.LongDate(DateTime.Today) + ".";
        await _unitOfWork.SaveChangesAsync();
    }

    /// <inheritdoc />
    public async Task OpenReminderLetterAsync(Guid fileId)
    {
        // An unknown file throws here, and a file with no pending document throws below, so the
        // letter is opened only when there is something to ask for.
        CreditFile file = await _files.GetAll()
                              .AsNoTracking()
                              .Include(candidate => candidate.Documents)
                              .FirstOrDefaultAsync(candidate => candidate.Id == fileId)
                          ?? throw new AppException("CreditFileNotFound");

        List<CreditFileDocument> pending = file.Documents
            .Where(document => document.IsPending)
            .OrderBy(document => document.Name)
            .ToList();
        if (pending.Count == 0)
        {
            throw new AppException("CreditFileNothingPending");
        }

        // The full bank name is used here, unlike the short name in task subjects. If the bank is
        // not found, the name is null and the sentence is rendered with a blank.
        string? bankName = await _banks.GetAll()
            .AsNoTracking()
            .Where(candidate => candidate.Id == file.BankId)
            .Select(candidate => candidate.Name)
            .FirstOrDefaultAsync();

        var body = new System.Text.StringBuilder();
        body.AppendLine($"Pour compléter votre dossier de crédit auprès de {bankName}, les pièces suivantes restent attendues :");
        body.AppendLine();
        foreach (CreditFileDocument document in pending)
        {
            body.AppendLine($"— {document.Name}");
        }
        body.AppendLine();
        body.AppendLine("Le dossier sera déposé dès réception de la dernière pièce — chaque jour compte pour la date de votre accord.");

        // The letter subject has no bank suffix, so NumberOf would read the whole remainder as the
        // number.
        await _letters.OpenAsync(file.ClientId, "Pièces dossier crédit " + file.Number, body.ToString());
    }

    /// <summary>
    /// The tasks are tracked so that callers can edit them and save. The match is on flags and
    /// subject prefix only, across every party.
    /// </summary>
    private async Task<List<PartyInteraction>> OpenTasksAsync() =>
        await _interactions.GetAll()
            .Where(interaction =>
                interaction.IsSystemGenerated &&
                !interaction.IsFollowUpCompleted &&
                interaction.Subject.StartsWith(SubjectPrefix))
            .ToListAsync();

    private static string? NumberOf(string? subject)
    {
        if (subject is null || !subject.StartsWith(SubjectPrefix))
        {
            return null;
        }

        // For "Pièces dossier crédit F-0042 — Alpha", the remainder is "F-0042 — Alpha". Cutting
        // at " —" yields "F-0042", and without the separator the whole remainder is returned.
        string rest = subject[SubjectPrefix.Length..].TrimStart();
        int dash = rest.IndexOf(" —", StringComparison.Ordinal);
        return dash < 0 ? rest : rest[..dash];
    }
}
