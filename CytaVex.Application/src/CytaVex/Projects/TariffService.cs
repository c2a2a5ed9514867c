using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Projects;

/// <summary>A <b>tariff</b> (grille tarifaire): the retailer sets a €/m² for a group of flats (all of a
///  project, a bloc, a floor or a facade) and every available flat in it gets that price. Only the Available
///  flats are repriced — a sold or booked price is never touched.</summary>
public class TariffService : AppServiceBase, ITariffService
{
    private readonly IRepository<Apartment, Guid> _apartments;
    private readonly IUnitOfWork _unitOfWork;

    public TariffService(
        IRepository<Apartment, Guid> apartments,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _apartments = apartments;
        _unitOfWork = unitOfWork;
    }

    public async Task<TariffRunDto> ApplyPriceAsync(
        Guid projectId,
        decimal pricePerM2,
        string? blocName = null,
        string? floorName = null,
        string? facadeName = null)
    {
        // Zero is refused along with negatives, so a run can never set a price of zero.
        if (pricePerM2 <= 0m) throw new AppException("Le prix au m² doit être positif.");

        // Name filters combine with AND; a blank or null name leaves that level unfiltered, so
        // with no filters the whole project is repriced.
        var apartments = _apartments.GetAll().Where(a => a.Floor.Bloc.ProjectId == projectId);
        if (!string.IsNullOrWhiteSpace(blocName)) apartments = apartments.Where(a => a.Floor.Bloc.Name == blocName);

        // the optional floor narrows the grid to one building floor's apartments.
        if (!string.IsNullOrWhiteSpace(floorName)) apartments = apartments.Where(a => a.Floor.Name == floorName);

        // The facade narrows it further, by the facade's name.
        if (!string.IsNullOrWhiteSpace(facadeName)) apartments = apartments.Where(a => a.ApartmentFacade != null && a.ApartmentFacade.Name == facadeName);

        // Applied plus SkippedNotAvailable equals the number of flats matched, so the caller can
        // show how many were left alone.
        var run = new TariffRunDto();
        var units = await apartments.ToListAsync();
        foreach (var unit in units)
        {
            // Booked and sold flats keep their price, because a deal already fixed it.
            if (unit.Status != Status.Available) { run.SkippedNotAvailable++; continue; }
            // The stored value is the €/m² rate itself; it is not multiplied by the size here.
            unit.Price = pricePerM2;
            await _apartments.UpdateAsync(unit);
            run.Applied++;
        }
        // Nothing is saved when no flat was available, so a run that changes nothing does not
        // touch the database.
        if (run.Applied > 0) await _unitOfWork.SaveChangesAsync();
        return run;
    }
}
