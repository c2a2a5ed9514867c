/*
 * Records, edits, releases and lists mortgages taken on a whole project or on a single apartment,
 * and decides whether an apartment is blocked from delivery by one. Each write loads or inserts
 * the entity through the mortgage repository, changes the tracked instance, and persists it with
 * one SaveChangesAsync on the shared unit of work. Results go through Map, with project and
 * apartment names looked up separately. The delivery check walks apartment, floor, bloc and
 * project so that project-wide mortgages also count.
 */
using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Financing;
using CytaVex.Projects;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Legal;

/// <summary>
/// Service de domaine administration des hypothèques : inscription, libération,
/// consultation. La sûreté immobilière du crédit (plusieurs hypothèques, rangs distincts).
/// </summary>
public class MortgageService : AppServiceBase, IMortgageService
{
    /// <summary>
    /// Floors and blocs are only read by ProjectOfAsync to climb from an apartment to its project.
    /// </summary>
    private readonly IRepository<Mortgage, Guid> _mortgages;
    private readonly IRepository<Apartment, Guid> _apartments;
    private readonly IRepository<Floor, Guid> _floors;
    private readonly IRepository<Bloc, Guid> _blocs;
    private readonly IRepository<Project, Guid> _projects;
    private readonly IRepository<CreditFile, Guid> _creditFiles;
    private readonly IUnitOfWork _unitOfWork;

    public MortgageService(
        IRepository<Mortgage, Guid> mortgages,
        IRepository<Apartment, Guid> apartments,
        IRepository<Floor, Guid> floors,
        IRepository<Bloc, Guid> blocs,
        IRepository<Project, Guid> projects,
        IRepository<CreditFile, Guid> creditFiles,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _mortgages = mortgages;
        _apartments = apartments;
        _floors = floors;
        _blocs = blocs;
        _projects = projects;
        _creditFiles = creditFiles;
        _unitOfWork = unitOfWork;
    }

    public async Task<List<MortgageDto>> GetMortgagesAsync(Guid? projectId = null, bool activeOnly = false)
    {
        var query = _mortgages.GetAll().AsNoTracking();
        // The project filter runs in the database, while activeOnly is applied in memory after
        // loading, so it does not reduce what the query fetches.
        if (projectId is { } project) query = query.Where(mortgage => mortgage.ProjectId == project);

        var mortgages = await query.OrderBy(mortgage => mortgage.ProjectId).ThenBy(mortgage => mortgage.Rank).ToListAsync();
        // Filtering the already ordered list keeps the project-then-rank order.
        if (activeOnly) mortgages = mortgages.Where(mortgage => mortgage.IsActive).ToList();

        // Loads the names of every project the repository returns, not only those referenced by
        // the loaded mortgages.
        var projectNames = await _projects.GetAll().AsNoTracking()
            .ToDictionaryAsync(p => p.Id, p => p.Name);
        // Distinct apartment ids let a single Contains query resolve every apartment name; an
        // empty list simply yields an empty dictionary.
        var apartmentIds = mortgages.Where(m => m.ApartmentId != null).Select(m => m.ApartmentId!.Value).Distinct().ToList();
        var apartmentNames = await _apartments.GetAll().AsNoTracking()
            .Where(a => apartmentIds.Contains(a.Id)).ToDictionaryAsync(a => a.Id, a => a.Name);

        // An unknown project becomes an empty name, while a mortgage without apartment, or with an
        // apartment not found, gets a null apartment name.
        return mortgages.Select(mortgage => Map(mortgage,
            projectNames.GetValueOrDefault(mortgage.ProjectId, string.Empty),
            mortgage.ApartmentId is { } apartment ? apartmentNames.GetValueOrDefault(apartment) : null)).ToList();
    }

    public async Task<MortgageDto> SaveMortgageAsync(SaveMortgageDto input)
    {
        // All input checks run before any loading, so for example Rank 0 or an amount of 0 is
        // rejected without touching the database.
        if (string.IsNullOrWhiteSpace(input.BeneficiaryName))
            throw new AppException("MortgageNeedsBeneficiary");
        if (input.GuaranteedAmount <= 0)
            throw new AppException("MortgageNeedsAmount");
        if (input.ProjectId == Guid.Empty)
            throw new AppException("MortgageNeedsProject");
        if (input.Rank < 1)
            throw new AppException("MortgageNeedsRank");

        // Guid.Empty means create; a non-empty id that matches nothing throws instead of creating
        // a new record.
        var mortgage = input.Id == Guid.Empty
            ? null
            : await _mortgages.FirstOrDefaultAsync(candidate => candidate.Id == input.Id)
              ?? throw new AppException("MortgageNotFound");
        // Runs before the released check and before any field is changed; for a new record
        // mortgage is still null here.
        ConcurrencyArming.ArmFor(_mortgages, mortgage, input);
        // Only an existing, inactive mortgage matches this pattern, so a released mortgage can
        // never be edited.
        if (mortgage is { IsActive: false })
            throw new AppException("MortgageReleasedIsImmutable");

        if (mortgage is null)
        {
            // Without a current company the record gets Guid.Empty as its company.
            mortgage = new Mortgage { Id = Guid.NewGuid(), CompanyId = CurrentCompany.CompanyId ?? Guid.Empty };
            // Inserted empty, then filled below on the same instance; one save at the end persists
            // both the insert and the values.
            await _mortgages.InsertAsync(mortgage);
        }

        mortgage.ApartmentId = input.ApartmentId;
        mortgage.ProjectId = input.ProjectId;
        mortgage.BeneficiaryName = input.BeneficiaryName.Trim();
        mortgage.CreditFileId = input.CreditFileId;
        mortgage.Rank = input.Rank;
        mortgage.GuaranteedAmount = input.GuaranteedAmount;
        // Time of day is dropped, so 14:30 on a date is stored as midnight of that date.
        mortgage.InscribedAt = input.InscribedAt.Date;
        // A blank registry reference is stored as null rather than as whitespace.
        mortgage.RegistryReference = string.IsNullOrWhiteSpace(input.RegistryReference) ? null : input.RegistryReference.Trim();
        mortgage.AttachmentId = input.AttachmentId;
        await _unitOfWork.SaveChangesAsync();

        // The project name needs its own query; the apartment name is returned as null even when
        // ApartmentId is set.
        var projectName = await _projects.GetAll().AsNoTracking().Where(p => p.Id == mortgage.ProjectId).Select(p => p.Name).FirstOrDefaultAsync();
        return Map(mortgage, projectName ?? string.Empty, null);
    }

    /// <summary>
    /// Release is recorded by setting ReleasedAt, the release document and the reason; the reason
    /// itself is not checked.
    /// </summary>
    public async Task<MortgageDto> ReleaseAsync(Guid id, DateTime date, Guid attachmentId, MortgageReleaseReason reason)
    {
        var mortgage = await _mortgages.FirstOrDefaultAsync(candidate => candidate.Id == id) ?? throw new AppException("MortgageNotFound");
        // A mortgage can be released only once.
        if (!mortgage.IsActive)
            throw new AppException("MortgageAlreadyReleased");
        if (attachmentId == Guid.Empty)
            throw new AppException("MortgageReleaseNeedsDocument");

        mortgage.ReleasedAt = date.Date;
        mortgage.ReleaseAttachmentId = attachmentId;
        mortgage.ReleaseReason = reason;
        await _unitOfWork.SaveChangesAsync();

        // The returned DTO carries an empty project name and no apartment name.
        return Map(mortgage, string.Empty, null);
    }

    // Une seule requête (pas de N+1) : lots du projet libellés "Bloc — Étage — Lot", triés par libellé.
    public async Task<List<MortgageUnitDto>> GetUnitsAsync(Guid projectId)
        => (await _apartments.GetAll().AsNoTracking()
                .Where(a => a.Floor.Bloc.ProjectId == projectId)
                .Select(a => new { a.Id, Bloc = a.Floor.Bloc.Name, Floor = a.Floor.Name, a.Name })
                .ToListAsync())
            .Select(a => new MortgageUnitDto
            {
                Id = a.Id,
                Label = $"{a.Bloc} — {a.Floor} — {a.Name}"
            }).OrderBy(u => u.Label).ToList();

    // Dossiers de crédit de l'acquéreur attributaire : eux seuls peuvent être grevés au
    // moment de la livraison (et sûreté constituée auprès de son établissement).
    public async Task<List<MortgageCreditOptionDto>> GetBuyerCreditFilesAsync(Guid apartmentId)
        => (await _creditFiles.GetAll().AsNoTracking().Where(file => file.ApartmentId == apartmentId)
                .Select(file => new { file.Id, file.Number, file.Agency })
                .ToListAsync())
            .Select(file => new MortgageCreditOptionDto
            {
                Id = file.Id,
                Label = string.IsNullOrEmpty(file.Agency) ? file.Number : $"{file.Number} — {file.Agency}"
            })
            .OrderBy(option => option.Label).ToList();

    // Garde « lots grevés non livrables » : le lot a-t-il une hypothèque active dont le
    // crédit grevé n'est PAS le dossier de l'acquéreur attributaire ?
    public async Task<bool> IsEncumberedForDeliveryAsync(Guid apartmentId)
    {
        // Credit files attached to this apartment; a mortgage securing one of them does not block
        // delivery.
        var ownCreditFiles = await _creditFiles.GetAll().AsNoTracking().Where(file => file.ApartmentId == apartmentId)
            .Select(file => file.Id).ToListAsync();
        // Null when the apartment, floor or bloc cannot be found; the project-wide branch below
        // then matches nothing, leaving only mortgages on the apartment itself.
        var projectId = await ProjectOfAsync(apartmentId);
        // Unreleased mortgages either on this apartment or on its whole project with no apartment;
        // this tests ReleasedAt directly rather than IsActive.
        var mortgages = await _mortgages.GetAll().AsNoTracking()
            .Where(mortgage => mortgage.ReleasedAt == null
                               && (mortgage.ApartmentId == apartmentId || (mortgage.ProjectId == projectId
                                   && mortgage.ApartmentId == null)))
            .ToListAsync();
        // A project-wide mortgage with no credit file blocks delivery; one on the apartment whose
        // credit file is among its own does not; no matching mortgage gives false.
        return mortgages.Any(mortgage => mortgage.CreditFileId == null || !ownCreditFiles.Contains(mortgage.CreditFileId.Value));
    }

    /// <summary>
    /// Three sequential single-row queries, stopping at the first missing link.
    /// </summary>
    private async Task<Guid?> ProjectOfAsync(Guid apartmentId)
    {
        var floorId = await _apartments.GetAll().AsNoTracking().Where(a => a.Id == apartmentId).Select(a => (Guid?)a.FloorId).FirstOrDefaultAsync();
        if (floorId is null) return null;
        var blocId = await _floors.GetAll().AsNoTracking().Where(f => f.Id == floorId).Select(f => (Guid?)f.BlocId).FirstOrDefaultAsync();
        if (blocId is null) return null;
        return await _blocs.GetAll().AsNoTracking().Where(b => b.Id == blocId).Select(b => (Guid?)b.ProjectId).FirstOrDefaultAsync();
    }

    // apartmentName : résolu par l'appelant (liste = 1 requête groupée, pas de N+1).
    private static MortgageDto Map(Mortgage mortgage, string projectName, string? apartmentName) => new()
    {
        Id = mortgage.Id,
        ApartmentId = mortgage.ApartmentId,
        ApartmentName = apartmentName,
        ProjectId = mortgage.ProjectId,
        ProjectName = projectName,
        BeneficiaryName = mortgage.BeneficiaryName,
        CreditFileId = mortgage.CreditFileId,
        Rank = mortgage.Rank,
        GuaranteedAmount = mortgage.GuaranteedAmount,
        InscribedAt = mortgage.InscribedAt,
        RegistryReference = mortgage.RegistryReference,
        AttachmentId = mortgage.AttachmentId,
        ReleasedAt = mortgage.ReleasedAt,
        ReleaseReason = mortgage.ReleaseReason,
        IsActive = mortgage.IsActive
    };
}
