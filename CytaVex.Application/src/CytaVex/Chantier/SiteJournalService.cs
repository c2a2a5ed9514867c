/*
 * Keeps one journal entry per site and day. ComposeAsync returns the stored entry for a site and
 * day, or builds an unsaved draft from that day's time entries and the tasks in progress.
 * SaveAsync writes an entry: it finds it by Id, or else by site and day. CloseAsync locks the
 * entry, and after that SaveAsync and DeleteAsync both refuse it. BuildAsync rereads the entry
 * through GetAsync and turns it into the printable SiteJournalDay model, and PrintAsync opens the
 * rendered document. Reads run without tracking, while writes load tracked rows and persist them
 * with one _unitOfWork.SaveChangesAsync call per operation.
 */
using CytaVex.Carriers;
using CytaVex.Formatting;
using CytaVex.Print.Documents;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Chantier;

/// <summary>
/// The site journal: one entry per site and day (weather, head count, works, incidents), filled
/// in from the day's time sheets and open tasks, closed once checked, then printed.
/// </summary>
public class SiteJournalService : AppServiceBase, ISiteJournalService
{
    private readonly IRepository<SiteJournal, Guid> _journals;
    private readonly IRepository<SiteJournalLine, Guid> _lines;
    private readonly IRepository<TimeEntry, Guid> _timeEntries;
    private readonly IRepository<ConstructionTask, Guid> _tasks;
    private readonly ICarrierRegistry _carriers;
    private readonly IDocumentRenderer _renderer;
    private readonly IDocumentOutput _output;
    /// <summary>
    /// Changes made through the repositories are persisted only where SaveChangesAsync is called,
    /// which happens once at the end of each write method.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;

    public SiteJournalService(
        IRepository<SiteJournal, Guid> journals,
        IRepository<SiteJournalLine, Guid> lines,
        IRepository<TimeEntry, Guid> timeEntries,
        IRepository<ConstructionTask, Guid> tasks,
        ICarrierRegistry carriers,
        IDocumentRenderer renderer,
        IDocumentOutput output,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _journals = journals;
        _lines = lines;
        _timeEntries = timeEntries;
        _tasks = tasks;
        _carriers = carriers;
        _renderer = renderer;
        _output = output;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Filters on both the carrier kind and the carrier id, returns entries newest first, and looks
    /// the site name up once for all of them.
    /// </summary>
    public async Task<List<SiteJournalDto>> GetForSiteAsync(CarrierRef site, DateTime? from = null, DateTime? to = null)
    {
        var query = _journals.GetAll().AsNoTracking().Include(j => j.Lines)
            .Where(j => j.CarrierType == site.Kind && j.CarrierId == site.Id);
        // Both bounds are inclusive and use only the date part, so a from value with a time of
        // 15:00 still includes that day's entry, whose Date holds no time.
        if (from is { } start) query = query.Where(j => j.Date >= start.Date);
        if (to is { } end) query = query.Where(j => j.Date <= end.Date);
        var journals = await query.OrderByDescending(j => j.Date).ToListAsync();
        var name = await _carriers.NameAsync(site);
        return journals.Select(j => Map(j, name)).ToList();
    }

    public async Task<SiteJournalDto?> GetAsync(Guid id)
    {
        // Returns null for an unknown id; the site name is empty when the entry has no carrier.
        var journal = await _journals.GetAll().AsNoTracking().Include(j => j.Lines).FirstOrDefaultAsync(j => j.Id == id);
        return journal is null ? null : Map(journal, journal.Carrier is { } site ? await _carriers.NameAsync(site) : string.Empty);
    }

    /// <summary>
    /// The day's entry when there is one; else a new entry with the people timed on the site that
    /// day as head count and the site's tasks under way that day as works.
    /// </summary>
    public async Task<SiteJournalDto> ComposeAsync(CarrierRef site, DateTime date)
    {
        // Drops the time so the lookup matches the Date.Date that SaveAsync stores.
        var day = date.Date;
        var existing = await _journals.GetAll().AsNoTracking().Include(j => j.Lines)
            .FirstOrDefaultAsync(j => j.CarrierType == site.Kind && j.CarrierId == site.Id && j.Date == day);
        var name = await _carriers.NameAsync(site);
        // An existing entry is returned as saved, with no recount of head count or works.
        if (existing is not null) return Map(existing, name);

        // Counts distinct employees with a positive fraction that day: one employee with two 0.5
        // entries counts once, and an entry with fraction 0 does not count.
        var headCount = await _timeEntries.GetAll().AsNoTracking()
            .Where(e => e.CarrierType == site.Kind && e.CarrierId == site.Id && e.Date == day && e.Fraction > 0)
            .Select(e => e.EmployeeId).Distinct().CountAsync();
        // Takes tasks in progress whose date window covers the day, where a null start or end
        // leaves that side open, and orders the titles alphabetically.
        var works = await _tasks.GetAll().AsNoTracking()
            .Where(t => t.CarrierType == site.Kind && t.CarrierId == site.Id
                        && t.Status == ConstructionTaskStatus.InProgress
                        && (t.StartDate == null || t.StartDate <= day)
                        && (t.EndDate == null || t.EndDate >= day))
            .OrderBy(t => t.Title).Select(t => t.Title).ToListAsync();
        // The draft keeps an empty Id, so saving it goes through the site-and-day lookup in
        // SaveAsync and updates any entry saved for that day in the meantime.
        return new SiteJournalDto
        {
            Carrier = site,
            SiteName = name,
            Date = day,
            HeadCount = headCount,
            Lines = works.Select(title => new SiteJournalLineDto { Kind = SiteJournalLineKind.Work, Text = title }).ToList(),
        };
    }

    /// <summary>Creates the day's entry or replaces its content; a closed entry no longer changes.</summary>
    public async Task<SiteJournalDto> SaveAsync(SiteJournalDto input)
    {
        var site = input.Carrier;
        var day = input.Date.Date;
        // A non-empty Id wins over site and day; an entry found this way keeps its stored site and
        // Date, because only new entries get them assigned.
        var journal = input.Id != Guid.Empty
            ? await _journals.GetAll().Include(j => j.Lines).FirstOrDefaultAsync(j => j.Id == input.Id)
            : await _journals.GetAll().Include(j => j.Lines)
                .FirstOrDefaultAsync(j => j.CarrierType == site.Kind && j.CarrierId == site.Id && j.Date == day);
        if (journal is null)
        {
            // A new entry takes the company from the current context.
            journal = new SiteJournal { Id = Guid.NewGuid(), CompanyId = CurrentCompany.CompanyId, Date = day };
            journal.SetCarrier(site);
            await _journals.InsertAsync(journal);
        }
        else
        {
            // Closed entries are refused before anything is modified.
            if (journal.IsClosed) throw new AppException("SiteJournalClosed");
            ConcurrencyArming.ArmFor(_journals, journal, input);
            // Old lines are always deleted and recreated rather than matched, so line ids change
            // on every save.
            foreach (var old in journal.Lines.ToList()) await _lines.DeleteAsync(old);
        }

        // Blank weather and notes are stored as null; other values are trimmed.
        journal.Weather = string.IsNullOrWhiteSpace(input.Weather) ? null : input.Weather.Trim();
        journal.Notes = string.IsNullOrWhiteSpace(input.Notes) ? null : input.Notes.Trim();
        // A negative head count is stored as 0.
        journal.HeadCount = Math.Max(0, input.HeadCount);
        // Ranks count only the kept lines: input texts "A", blank, "B" become ranks 0 and 1.
        // Together with the sort in Map, this keeps the input order within each kind.
        var rank = 0;
        journal.Lines = input.Lines.Where(line => !string.IsNullOrWhiteSpace(line.Text))
            .Select(line => new SiteJournalLine
            {
                Id = Guid.NewGuid(), CompanyId = journal.CompanyId, JournalId = journal.Id,
                Kind = line.Kind, Rank = rank++, Text = line.Text.Trim(),
            }).ToList();
        foreach (var line in journal.Lines) await _lines.InsertAsync(line);
        await _unitOfWork.SaveChangesAsync();
        // The site name is copied from the input rather than looked up, and is empty when the
        // input has none.
        return Map(journal, input.SiteName ?? string.Empty);
    }

    /// <summary>
    /// Repeated calls leave the first closer and closing time in place and save only on the first
    /// close; ClosedAt is local time.
    /// </summary>
    public async Task<SiteJournalDto> CloseAsync(Guid id)
    {
        var journal = await _journals.GetAll().Include(j => j.Lines).FirstOrDefaultAsync(j => j.Id == id)
                      ?? throw new AppException("SiteJournalNotFound");
        if (!journal.IsClosed)
        {
            journal.IsClosed = true;
            journal.ClosedBy = CurrentUser.UserName;
            journal.ClosedAt = DateTime.Now;
            await _unitOfWork.SaveChangesAsync();
        }
        return Map(journal, journal.Carrier is { } site ? await _carriers.NameAsync(site) : string.Empty);
    }

    /// <summary>
    /// Closed entries cannot be deleted.
    /// </summary>
    public async Task DeleteAsync(Guid id)
    {
        var journal = await _journals.GetAll().Include(j => j.Lines).FirstOrDefaultAsync(j => j.Id == id)
                      ?? throw new AppException("SiteJournalNotFound");
        if (journal.IsClosed) throw new AppException("SiteJournalClosed");
        await _journals.DeleteAsync(journal);
        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// The DTO comes from GetAsync, so lines are already sorted by kind and rank; a second read of
    /// the stored row supplies ClosedAt for the printed closing date.
    /// </summary>
    public async Task<DocumentResult> BuildAsync(Guid id)
    {
        var journal = await GetAsync(id) ?? throw new AppException("SiteJournalNotFound");
        var stored = await _journals.GetAll().AsNoTracking().FirstAsync(j => j.Id == id);
        // Picks the texts of one kind, in the rank order set by Map.
        string[] Texts(SiteJournalLineKind kind) => journal.Lines.Where(l => l.Kind == kind).Select(l => l.Text).ToArray();
        var model = new SiteJournalDay
        {
            SiteName = journal.SiteName,
            Date = FrenchTypography.LongDate(journal.Date),
            HeadCount = journal.HeadCount.ToString("0", FrenchTypography.French),
            Attendance = Texts(SiteJournalLineKind.Attendance),
            Weather = journal.Weather,
            Works = Texts(SiteJournalLineKind.Work),
            Incidents = Texts(SiteJournalLineKind.Incident),
            Notes = journal.Notes,
            IsClosed = journal.IsClosed,
            ClosedOn = stored.ClosedAt is { } closedAt ? FrenchTypography.ShortDate(closedAt) : null,
            ClosedBy = journal.ClosedBy,
        };
        // Always renders in French, with a file name made of the prefix and the entry date as
        // year-month-day.
        return await _renderer.RenderAsync(DocumentKeys.SiteJournal, model, CytaVex.Enums.Language.Fr,
            $"journal-chantier-{journal.Date:yyyy-MM-dd}");
    }

    /// <summary>
    /// Builds the document on each call, then hands it to the output to open.
    /// </summary>
    public async Task PrintAsync(Guid id) => await _output.OpenAsync(await BuildAsync(id));

    /// <summary>
    /// Maps an entry to its DTO: the carrier becomes the default value when absent, a null site
    /// name becomes empty, and lines sort by kind, then rank.
    /// </summary>
    private static SiteJournalDto Map(SiteJournal journal, string siteName) => new()
    {
        Id = journal.Id,
        RowVersion = journal.RowVersion,
        Carrier = journal.Carrier ?? default,
        SiteName = siteName ?? string.Empty,
        Date = journal.Date,
        Weather = journal.Weather,
        HeadCount = journal.HeadCount,
        Notes = journal.Notes,
        IsClosed = journal.IsClosed,
        ClosedAt = journal.ClosedAt,
        ClosedBy = journal.ClosedBy,
        Lines = journal.Lines.OrderBy(l => l.Kind).ThenBy(l => l.Rank)
            .Select(l => new SiteJournalLineDto { Kind = l.Kind, Text = l.Text }).ToList(),
    };
}
