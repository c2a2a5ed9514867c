/*
 * Keeps guarantee certificates and override records for each project, and decides whether a sale
 * may go ahead today. Certificate and override writes go through the repositories and are
 * committed by the shared unit of work. Listing methods read rows untracked, then fill in project
 * and apartment names with one batched dictionary query each. The sale gate walks from apartment
 * to floor, bloc and project. It accepts a certificate whose obtained-to-valid range covers today,
 * and otherwise needs an unrevoked override for the whole project or for that unit.
 */
using CytaVex.Domain;
using CytaVex.Files;
using CytaVex.Projects;
using Microsoft.EntityFrameworkCore;
using File = CytaVex.Files.File;

namespace CytaVex.Legal;

/// <summary>
/// The FGCMPI guarantee certificates of each project, and the authorized
/// overrides that let a sale go ahead without one.
/// </summary>
public class FgcmpiService : CytaVex.AppServiceBase, IFgcmpiService
{
    private readonly IRepository<FgcmpiCertificate, Guid> _certificates;
    private readonly IRepository<FgcmpiOverride, Guid> _overrides;
    private readonly IRepository<Apartment, Guid> _apartments;
    private readonly IRepository<Floor, Guid> _floors;
    private readonly IRepository<Bloc, Guid> _blocs;
    private readonly IRepository<Project, Guid> _projects;
    /// <summary>
    /// File is the CytaVex.Files entity through the alias, not System.IO.File; this repository is
    /// used to set the expiry date of an attached file.
    /// </summary>
    private readonly IRepository<File, Guid> _files;
    /// <summary>
    /// Each write method ends with a single SaveChangesAsync on this unit of work, so its changes
    /// across repositories commit together.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;

    public FgcmpiService(
        IRepository<FgcmpiCertificate, Guid> certificates,
        IRepository<FgcmpiOverride, Guid> overrides,
        IRepository<Apartment, Guid> apartments,
        IRepository<Floor, Guid> floors,
        IRepository<Bloc, Guid> blocs,
        IRepository<Project, Guid> projects,
        IRepository<File, Guid> files,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _certificates = certificates;
        _overrides = overrides;
        _apartments = apartments;
        _floors = floors;
        _blocs = blocs;
        _projects = projects;
        _files = files;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Sorted by latest expiry first. Names come from a second query over the distinct project ids,
    /// and a certificate whose project isn't found gets an empty name instead of failing.
    /// </summary>
    public async Task<List<FgcmpiCertificateDto>> GetCertificatesAsync()
    {
        var certificates = await _certificates.GetAll().AsNoTracking()
            .OrderByDescending(certificate => certificate.ValidUntil).ToListAsync();

        var projectIds = certificates.Select(certificate => certificate.ProjectId).Distinct().ToList();
        var names = await _projects.GetAll().AsNoTracking()
            .Where(project => projectIds.Contains(project.Id))
            .ToDictionaryAsync(project => project.Id, project => project.Name);

        return certificates.Select(certificate => Map(certificate,
            names.GetValueOrDefault(certificate.ProjectId, string.Empty))).ToList();
    }

    public async Task<FgcmpiCertificateDto> SaveCertificateAsync(SaveFgcmpiCertificateDto input)
    {
        if (string.IsNullOrWhiteSpace(input.Number))
            throw new AppException("FgcmpiNeedsNumber");
        // This compares full DateTime values before they are cut to dates. For example, ObtainedAt
        // 1 Mar 09:00 with ValidUntil 1 Mar 17:00 passes, and both are then stored as 1 Mar.
        if (input.ValidUntil <= input.ObtainedAt)
            throw new AppException("FgcmpiNeedsValidity");
        if (input.ProjectId == Guid.Empty)
            throw new AppException("FgcmpiNeedsProject");

        // An empty Id means create. A non-empty Id that matches nothing throws rather than quietly
        // creating a new row.
        var certificate = input.Id == Guid.Empty
            ? null
            : await _certificates.FirstOrDefaultAsync(candidate => candidate.Id == input.Id)
              ?? throw new AppException("FgcmpiNotFound");

        ConcurrencyArming.ArmFor(_certificates, certificate, input);

        if (certificate == null)
        {
            // When there is no current company, CompanyId falls back to Guid.Empty.
            certificate = new FgcmpiCertificate { Id = Guid.NewGuid(), CompanyId = CurrentCompany.CompanyId ?? Guid.Empty };
            await _certificates.InsertAsync(certificate);
        }

        certificate.ProjectId = input.ProjectId;
        certificate.Scope = Trimmed(input.Scope);
        certificate.Number = input.Number.Trim();
        // Only the date part is stored, so the inclusive range checks in CheckAsync and Map
        // compare whole days.
        certificate.ObtainedAt = input.ObtainedAt.Date;
        certificate.ValidUntil = input.ValidUntil.Date;
        certificate.AttachmentId = input.AttachmentId;
        certificate.Notes = Trimmed(input.Notes);

        // The attached file expires with the certificate.
        if (input.AttachmentId is { } attachment)
        {
            // The file is loaded with tracking, so the new ExpiryDate is saved by the same
            // SaveChangesAsync as the certificate. An attachment id with no matching file is
            // ignored.
            var file = await _files.GetAll()
                .FirstOrDefaultAsync(candidate => candidate.Id == attachment);
            if (file != null)
                file.ExpiryDate = certificate.ValidUntil;
        }

        await _unitOfWork.SaveChangesAsync();
        // The project name is read after the commit, only to fill in the returned DTO.
        var projectName = await _projects.GetAll().AsNoTracking()
            .Where(candidate => candidate.Id == certificate.ProjectId)
            .Select(candidate => candidate.Name).FirstOrDefaultAsync();

        return Map(certificate, projectName ?? string.Empty);
    }

    /// <summary>
    /// An unknown id returns without error, so deleting twice does nothing the second time.
    /// </summary>
    public async Task DeleteCertificateAsync(Guid id)
    {
        var certificate = await _certificates.FirstOrDefaultAsync(candidate => candidate.Id == id);
        if (certificate == null)
            return;

        await _certificates.DeleteAsync(certificate);
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task<FgcmpiCheckDto> CheckAsync(Guid projectId, DateTime date)
    {
        // Both ends of the range are inclusive. If certificates valid to 30 Jun and to 31 Dec both
        // cover 1 May, the 31 Dec one is reported.
        var day = date.Date;

        // A certificate in force covers the date.
        var covering = await _certificates.GetAll().AsNoTracking()
            .Where(certificate => certificate.ProjectId == projectId
                                  && certificate.ObtainedAt <= day && certificate.ValidUntil >= day)
            .OrderByDescending(certificate => certificate.ValidUntil)
            .FirstOrDefaultAsync();

        // This query runs only when no certificate covers the day, and it counts only project-wide
        // overrides (ApartmentId null). Unit overrides never set IsOverridden, and IsOverridden is
        // false whenever IsCovered is true.
        var isOverridden = covering == null
            && await _overrides.GetAll().AsNoTracking()
                .AnyAsync(over => over.ProjectId == projectId && over.ApartmentId == null
                                  && over.RevokedAt == null);

        return new FgcmpiCheckDto
        {
            IsCovered = covering != null,
            CertificateNumber = covering?.Number,
            ValidUntil = covering?.ValidUntil,
            IsOverridden = isOverridden
        };
    }

    /// <summary>
    /// The project and apartment ids are stored without checking that they exist. A null
    /// apartmentId makes the override apply to the whole project, and AuthorizedAt uses local time.
    /// </summary>
    public async Task<FgcmpiOverrideDto> AuthorizeAsync(Guid projectId, Guid? apartmentId, string reason)
    {
        if (string.IsNullOrWhiteSpace(reason))
            throw new AppException("FgcmpiOverrideNeedsReason");

        var over = new FgcmpiOverride
        {
            Id = Guid.NewGuid(),
            CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
            ProjectId = projectId,
            ApartmentId = apartmentId,
            Reason = reason.Trim(),
            AuthorizedBy = CurrentUser.UserName ?? string.Empty,
            AuthorizedAt = DateTime.Now
        };

        await _overrides.InsertAsync(over);
        await _unitOfWork.SaveChangesAsync();
        return MapOverride(over);
    }

    /// <summary>
    /// Revoked overrides are included, newest authorization first, optionally filtered to one
    /// project.
    /// </summary>
    public async Task<List<FgcmpiOverrideDto>> GetOverridesAsync(Guid? projectId = null)
    {
        var query = _overrides.GetAll().AsNoTracking();
        if (projectId is { } project)
            query = query.Where(over => over.ProjectId == project);

        var overrides = await query.OrderByDescending(over => over.AuthorizedAt).ToListAsync();

        var projectIds = overrides.Select(over => over.ProjectId).Distinct().ToList();
        var projectNames = await _projects.GetAll().AsNoTracking()
            .Where(candidate => projectIds.Contains(candidate.Id))
            .ToDictionaryAsync(candidate => candidate.Id, candidate => candidate.Name);

        var apartmentIds = overrides.Where(over => over.ApartmentId != null)
            .Select(over => over.ApartmentId!.Value).Distinct().ToList();
        var apartmentNames = await _apartments.GetAll().AsNoTracking()
            .Where(apartment => apartmentIds.Contains(apartment.Id))
            .ToDictionaryAsync(apartment => apartment.Id, apartment => apartment.Name);

        return overrides.Select(over =>
        {
            var item = MapOverride(over);
            item.ProjectName = projectNames.GetValueOrDefault(over.ProjectId, string.Empty);
            // A project-wide override gets a null ApartmentName. A unit override whose apartment
            // isn't found also gets null, because GetValueOrDefault returns the default for a
            // missing key.
            item.ApartmentName = over.ApartmentId is { } unit
                ? apartmentNames.GetValueOrDefault(unit)
                : null;
            return item;
        }).ToList();
    }

    /// <summary>
    /// Revoking sets the revocation fields and keeps the row, so GetOverridesAsync still lists it.
    /// </summary>
    public async Task<FgcmpiOverrideDto> RevokeOverrideAsync(Guid overrideId, string reason)
    {
        if (string.IsNullOrWhiteSpace(reason))
            throw new AppException("FgcmpiRevokeNeedsReason");

        var over = await _overrides.FirstOrDefaultAsync(candidate => candidate.Id == overrideId)
                   ?? throw new AppException("FgcmpiOverrideNotFound");

        // Revoking twice throws instead of overwriting the first revocation's time, user and
        // reason.
        if (over.RevokedAt != null)
            throw new AppException("FgcmpiOverrideAlreadyRevoked");

        over.RevokedAt = DateTime.Now;
        over.RevokedBy = CurrentUser.UserName ?? string.Empty;
        over.RevokeReason = reason.Trim();

        await _unitOfWork.SaveChangesAsync();
        return MapOverride(over);
    }

    public async Task EnsureSaleAllowedAsync(Guid apartmentId)
    {
        // If the apartment, its floor or its bloc can't be resolved, the method returns without
        // any check, and the sale is not blocked.
        var projectId = await ProjectOfAsync(apartmentId);
        if (projectId == null)
            return;

        await EnsureSaleAllowedForProjectAsync(projectId.Value, apartmentId);
    }

    // The project-level path; the apartment overload first resolves the project through floor and bloc.
    public async Task EnsureSaleAllowedForProjectAsync(Guid projectId, Guid? unitId = null)
    {
        var check = await CheckAsync(projectId, DateTime.Today);
        // A covering certificate ends the check. Otherwise the overrides are queried again, this
        // time with unit scope, because CheckAsync counts only project-wide overrides. With unitId
        // null, only project-wide overrides can match.
        if (check.IsCovered)
            return;

        // An override at project or unit scope; a revoked one does not count.
        var authorized = await _overrides.GetAll().AsNoTracking().AnyAsync(over =>
            over.ProjectId == projectId && over.RevokedAt == null
            && (over.ApartmentId == null || over.ApartmentId == unitId));

        // Reaching this point means neither a certificate nor an active override applies, so the
        // sale is refused with this error.
        if (!authorized)
            throw new AppException("FgcmpiSaleBlocked");
    }

    /// <summary>
    /// Three single-column queries, one per level. A missing apartment or floor, or a null FloorId
    /// or BlocId, ends the walk with null.
    /// </summary>
    private async Task<Guid?> ProjectOfAsync(Guid apartmentId)
    {
        var floorId = await _apartments.GetAll().AsNoTracking()
            .Where(apartment => apartment.Id == apartmentId)
            .Select(apartment => apartment.FloorId).FirstOrDefaultAsync();
        if (floorId == null)
            return null;

        var blocId = await _floors.GetAll().AsNoTracking()
            .Where(floor => floor.Id == floorId)
            .Select(floor => floor.BlocId).FirstOrDefaultAsync();
        if (blocId == null)
            return null;

        return await _blocs.GetAll().AsNoTracking()
            .Where(bloc => bloc.Id == blocId)
            .Select(bloc => bloc.ProjectId).FirstOrDefaultAsync();
    }

    /// <summary>
    /// Both flags are computed against today at mapping time, not stored. With today 1 Mar,
    /// anything valid until 1 Mar through 30 Apr counts as expiring soon. A certificate ending
    /// today is both valid and expiring soon; an expired one is neither.
    /// </summary>
    private static FgcmpiCertificateDto Map(FgcmpiCertificate certificate, string projectName)
    {
        var today = DateTime.Today;
        return new FgcmpiCertificateDto
        {
            Id = certificate.Id,
            ProjectId = certificate.ProjectId,
            ProjectName = projectName,
            Scope = certificate.Scope,
            Number = certificate.Number,
            ObtainedAt = certificate.ObtainedAt,
            ValidUntil = certificate.ValidUntil,
            AttachmentId = certificate.AttachmentId,
            Notes = certificate.Notes,
            IsValidToday = certificate.ObtainedAt <= today && certificate.ValidUntil >= today,
            IsExpiringSoon = certificate.ValidUntil >= today && certificate.ValidUntil <= today.AddDays(60)
        };
    }

    /// <summary>
    /// Project and apartment names are left unset here; GetOverridesAsync fills them in after
    /// mapping.
    /// </summary>
    private static FgcmpiOverrideDto MapOverride(FgcmpiOverride over) => new()
    {
        Id = over.Id,
        ProjectId = over.ProjectId,
        ApartmentId = over.ApartmentId,
        Reason = over.Reason,
        AuthorizedBy = over.AuthorizedBy,
        AuthorizedAt = over.AuthorizedAt,
        RevokedAt = over.RevokedAt,
        RevokedBy = over.RevokedBy,
        RevokeReason = over.RevokeReason
    };

    /// <summary>
    /// Null, empty or whitespace-only text becomes null, so optional fields are never stored as
    /// blanks.
    /// </summary>
    private static string? Trimmed(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
