using CytaVex.Authorization.Roles;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CytaVex.Company;

public class CompanyService : CrudAppServiceBase<Company, CompanyDto, Guid>, ICompanyService
{
    private readonly IRepository<Role, long> _roleRepository;
    // Module cleanup participants (see ICompanyDataPurger).
    private readonly IEnumerable<ICompanyDataPurger> _dataPurgers;
    private readonly IEnumerable<ICompanyCountryLock> _countryLocks;

    public CompanyService(
        IRepository<Company, Guid> repository,
        IRepository<Role, long> roleRepository,
        IEnumerable<ICompanyDataPurger> dataPurgers,
        IEnumerable<ICompanyCountryLock> countryLocks,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(repository, unitOfWork, currentUser, currentCompany)
    {
        _roleRepository = roleRepository;
        _dataPurgers = dataPurgers;
        _countryLocks = countryLocks;
    }

    // First lock reason any contributor reports, or null.
    public async Task<string> ReasonCountryIsFrozenAsync(Guid companyId)
    {
        // Contributors are asked in injection order and the first non-null reason wins; with no
        // contributors the country is never frozen.
        foreach (var lockProvider in _countryLocks)
        {
            var reason = await lockProvider.ReasonCountryIsFrozenAsync(companyId);
            if (reason != null) return reason;
        }
        return null;
    }

    public override async Task UpdateAsync(CompanyDto input)
    {
        // The country test is ordinal and case-insensitive, so a change in letter case alone is
        // not a country change and passes while locked.
        var stored = await Repository.GetAsync(input.Id);
        // A country change is refused while a lock reason is reported; re-saving the same value passes.
        if (!string.Equals(stored.CountryCode, input.CountryCode, StringComparison.OrdinalIgnoreCase)
            && await ReasonCountryIsFrozenAsync(input.Id) != null)
            throw new AppException("Le pays ne peut plus changer : la société a déjà passé des écritures comptables.");

        // VAT on collection is not supported yet: reject an off→on transition; an already-on company
        // stays readable and editable.
        if (input.VatOnCollection && !stored.VatOnCollection)
            throw new AppException("VatOnCollectionNotSupported");

        await base.UpdateAsync(input);
    }

    public override async Task<CompanyDto> CreateAsync(CompanyDto input)
    {
        if (SupportedCountry.Find(input?.CountryCode) == null)
            throw new AppException("Le pays de la société est obligatoire, et doit être un pays pris en charge.");
        // Runs only after Find accepted the value, so " ab " is stored as "AB".
        input.CountryCode = input.CountryCode.Trim().ToUpperInvariant();
        return await base.CreateAsync(input);
    }

    // The current company's AccountingLockedUntil, null when unset or when no company is current.
    public async Task<DateTime?> GetAccountingLockedUntilAsync()
    {
        if (CurrentCompany.CompanyId is not Guid id) return null;
        var company = await Repository.GetAsync(id);
        return company.AccountingLockedUntil;
    }

    // Advance the date-lock; when it is already at or past the given date, keep it unchanged.
    // Returns the resulting value, null when no company is current.
    public async Task<DateTime?> MoveAccountingLockForwardAsync(DateTime lockedUntil)
    {
        if (CurrentCompany.CompanyId is not Guid id) return null;
        var company = await Repository.GetAsync(id);
        // Compared by date only; with 31 March stored, a request for 15 March returns 31 March
        // untouched, while 30 April stores 30 April at midnight.
        if (company.AccountingLockedUntil is DateTime current && current.Date >= lockedUntil.Date)
            return current;
        company.AccountingLockedUntil = lockedUntil.Date;
        await Repository.UpdateAsync(company);
        await CommitAsync();
        return company.AccountingLockedUntil;
    }

    /// <summary>
    /// Unlike MoveAccountingLockForwardAsync, this can move the lock backwards or clear it with
    /// null.
    /// </summary>
    public async Task SetAccountingLockedUntilAsync(DateTime? lockedUntil)
    {
        if (CurrentCompany.CompanyId is not Guid id) return;
        var company = await Repository.GetAsync(id);
        company.AccountingLockedUntil = lockedUntil?.Date;
        await Repository.UpdateAsync(company);
        await CommitAsync();
    }

    public async Task<List<CompanyDto>> GetAllCompaniesByUserIdAsync(long userId)
    {
        // Every company where the user has a CompanyUser row, without paging. Read untracked: the
        // sidebar and the companies tab keep this context for long, and a tracked row would keep
        // the name and address it had before another screen saved them.
        var companiesPageList = await Repository.GetAll().AsNoTracking()
            .Where(c => c.CompanyUsers.Any(cu => cu.UserId == userId)).ToListAsync();
        return companiesPageList.Select(MapToEntityDto).ToList();
    }

    public async Task<bool> UpdateUsersInCompany(List<CompanyUser> usersInCompany, Guid companyId)
    {
        // Lấy thông tin công ty hiện tại
        var company = await Repository.GetAll()
            .Include(c => c.CompanyUsers)
            .FirstOrDefaultAsync(c => c.Id == companyId);

        if (company == null)
            throw new AppException("Company not found");

        // Evaluated lazily inside the loop below, so when the input repeats a UserId only the
        // first entry is added.
        var usersToAdd = usersInCompany.Where(uic => company.CompanyUsers.All(cu => cu.UserId != uic.UserId));
        // Materialised because removing from CompanyUsers while enumerating it would throw.
        var usersToRemove = company.CompanyUsers.Where(cu => usersInCompany.All(uic => uic.UserId != cu.UserId)).ToList();
        // Built before any add, so newly added users are not part of this list.
        var usersToModify = company.CompanyUsers.Where(cu => usersInCompany.Any(uic => uic.UserId == cu.UserId)).ToList();

        // Thêm các user mới vào công ty
        foreach (var user in usersToAdd)
        {
            company.CompanyUsers.Add(user);
        }

        // Xóa các user cần loại bỏ khỏi công ty
        foreach (var user in usersToRemove)
        {
            company.CompanyUsers.Remove(user);
        }

        // Sửa thông tin cho các user cần sửa
        foreach (var user in usersToModify)
        {
            // With a repeated UserId in the input, the first entry's role is applied.
            var updatedUser = usersInCompany.First(uic => uic.UserId == user.UserId);
            user.RoleId = updatedUser.RoleId;
        }


        // Lưu các thay đổi vào cơ sở dữ liệu
        await Repository.UpdateAsync(company);
        await CommitAsync();

        return true;
    }

    public async Task<List<CompanyUser>> GetCompanyUsersByCompanyId(Guid companyId)
    {
        var company = await Repository.GetAll().Include(c => c.CompanyUsers).ThenInclude(cu => cu.User)
            .Include(c => c.CompanyUsers).ThenInclude(cu => cu.UserRole)
            .FirstOrDefaultAsync(c => c.Id == companyId);

        if (company == null)
            throw new AppException("Company not found");

        return company.CompanyUsers.ToList();
    }

    public async Task<CompanyUser> GetCompanyUsersByCompanyIdAndUserId(Guid companyId, long userId)
    {
        var company = await Repository.GetAll().Include(c => c.CompanyUsers).ThenInclude(cu => cu.User)
            .Include(c => c.CompanyUsers).ThenInclude(cu => cu.UserRole)
            .FirstOrDefaultAsync(c => c.Id == companyId);

        if (company == null)
            throw new AppException("Company not found");

        var cu = company.CompanyUsers.FirstOrDefault(cu => cu.UserId == userId);

        if (cu == null)
            throw new AppException("User not found in company");

        return cu;
    }

    public async Task<CompanyUser> AddUserToCompany(Guid companyId, long userId, long roleId)
    {
        var company = await Repository.GetAll().Include(c => c.CompanyUsers)
            .FirstOrDefaultAsync(c => c.Id == companyId);

        if (company == null)
            throw new AppException("Company not found");

        // An existing member is returned with its current role; roleId is ignored and not checked.
        var existingCompanyUser = company.CompanyUsers.Any(cu => cu.UserId == userId);

        if (existingCompanyUser)
            return company.CompanyUsers.First(cu => cu.UserId == userId);

        // The role is checked only when a new membership is created.
        var role = await _roleRepository.FirstOrDefaultAsync(r => r.Id == roleId);

        if (role == null)
            throw new AppException("Role not found");

        var companyUser = new CompanyUser
        {
            CompanyId = companyId,
            UserId = userId,
            RoleId = role.Id
        };

        company.CompanyUsers.Add(companyUser);
        await Repository.UpdateAsync(company);
        await CommitAsync();
        return companyUser;
    }

    public async Task<bool> DeleteAsync(Guid id)
    {
        // Bypasses global query filters so a company hidden by them can still be found and
        // deleted.
        var company = await Repository.GetAll().IgnoreQueryFilters().FirstOrDefaultAsync(c => c.Id == id);

        if (company == null)
            throw new AppException("Company not found");

        // Purge every company-scoped dependent before removing the company, so foreign keys don't veto
        // the delete. Each module's ICompanyDataPurger owns its own tables.
        await using var transaction = await UnitOfWork.BeginTransactionAsync();

        // Purgers run in injection order inside one transaction; if any one throws, the commit
        // below is never reached.
        foreach (var purger in _dataPurgers)
            await purger.PurgeAsync(id);

        // Flush the purgers' batched deletes before deleting the company.
        await UnitOfWork.SaveChangesAsync();

        await Repository.DeleteAsync(company);
        await UnitOfWork.SaveChangesAsync();
        // Commits only after both saves succeed.
        await transaction.CommitAsync();
        return true;
    }
}
