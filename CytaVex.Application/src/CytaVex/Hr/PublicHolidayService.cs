/*
 * Stores and queries public holidays through a repository, with writes committed by a separate
 * unit of work. Reads use untracked queries filtered by date. SaveAsync checks the name and
 * rejects a second holiday on the same day, then inserts or updates. SaveAsync and DeleteAsync
 * commit through SaveChangesAsync after the repository call.
 */
using Microsoft.EntityFrameworkCore;
using CytaVex.Domain;
namespace CytaVex.Hr;

public class PublicHolidayService : AppServiceBase, IPublicHolidayService
{
    private readonly IRepository<PublicHoliday, Guid> _holidays;
    private readonly IUnitOfWork _unitOfWork;

    public PublicHolidayService(
        IRepository<PublicHoliday, Guid> holidays,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _holidays = holidays;
        _unitOfWork = unitOfWork;
    }

    public async Task<List<PublicHolidayDto>> GetAsync(int year)
    {
        // Both bounds are midnight and inclusive, so 2024 covers 2024-01-01 to 2024-12-31;
        // SaveAsync stores dates without a time part, so December 31 holidays still match.
        var from = new DateTime(year, 1, 1);
        var to = new DateTime(year, 12, 31);

        var holidays = await _holidays.GetAll()
            .AsNoTracking()
            .Where(holiday => holiday.Date >= from && holiday.Date <= to)
            .OrderBy(holiday => holiday.Date)
            .ToListAsync();

        return holidays.Select(Map).ToList();
    }

    public async Task<List<DateTime>> GetDatesAsync(DateTime from, DateTime to)
    {
        // Only the date parts of the bounds are used, so times passed by the caller are ignored.
        return await _holidays.GetAll()
            .AsNoTracking()
            .Where(holiday => holiday.Date >= from.Date && holiday.Date <= to.Date)
            .Select(holiday => holiday.Date)
            .ToListAsync();
    }

    public async Task<PublicHolidayDto> SaveAsync(Guid id, DateTime date, string name, bool isMovable)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new AppException("HolidayNeedsName");
        }

        var day = date.Date;
        // The holiday being edited is excluded, so saving it again on its own date passes; with
        // Guid.Empty, any holiday on that day counts.
        var duplicate = await _holidays.GetAll().AsNoTracking()
            .AnyAsync(holiday => holiday.Date == day && holiday.Id != id);
        if (duplicate)
        {
            throw new AppException("HolidayAlreadyExists");
        }

        // Guid.Empty means create, and an id that is not found also leads to an insert under a new
        // id.
        PublicHoliday? holiday = id == Guid.Empty
            ? null
            : await _holidays.GetAll().FirstOrDefaultAsync(candidate => candidate.Id == id);

        if (holiday is null)
        {
            holiday = new PublicHoliday
            {
                Id = Guid.NewGuid(),
                CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
                Date = day,
                Name = name.Trim(),
                IsMovable = isMovable,
            };
            await _holidays.InsertAsync(holiday);
        }
        else
        {
            holiday.Date = day;
            holiday.Name = name.Trim();
            holiday.IsMovable = isMovable;
            await _holidays.UpdateAsync(holiday);
        }

        // Neither branch is persisted until this commit.
        await _unitOfWork.SaveChangesAsync();
        return Map(holiday);
    }

    public async Task DeleteAsync(Guid id)
    {
        await _holidays.DeleteAsync(id);
        await _unitOfWork.SaveChangesAsync();
    }

    public Task<bool> IsHolidayAsync(DateTime date)
    {
        return _holidays.GetAll().AsNoTracking().AnyAsync(holiday => holiday.Date == date.Date);
    }

    private static PublicHolidayDto Map(PublicHoliday holiday) => new()
    {
        Id = holiday.Id,
        Date = holiday.Date,
        Name = holiday.Name,
        IsMovable = holiday.IsMovable,
    };
}
