/*
 * Declares the company operations: reading, paging, creating, updating and deleting companies;
 * managing which users belong to a company and with which role; and reading, setting or advancing
 * the accounting lock date.
 */
using CytaVex.Domain;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Users;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Company
{
    public interface ICompanyService
    {
        Task<CompanyDto> GetAsync(Guid id);

        Task<PagedResultDto<CompanyDto>> GetAllAsync(PagedInputDto input);

        Task<CompanyDto> CreateAsync(CompanyDto input);

        Task UpdateAsync(CompanyDto input);

        Task<List<CompanyDto>> GetAllCompaniesByUserIdAsync(long userId);

        /// <summary>
        /// The lock date is nullable, and these lock methods take no company id, unlike the user
        /// methods below.
        /// </summary>
        Task<DateTime?> GetAccountingLockedUntilAsync();

        Task SetAccountingLockedUntilAsync(DateTime? lockedUntil);

        /// <summary>
        /// Déplace la date de verrouillage comptable, seulement vers l'avant.
        /// </summary>
        Task<DateTime?> MoveAccountingLockForwardAsync(DateTime lockedUntil);

        /// <summary>
        /// Takes the full list of users for one company and reports the outcome only as a bool.
        /// </summary>
        Task<bool> UpdateUsersInCompany(List<CompanyUser> usersInCompany, Guid companyId);

        Task<List<CompanyUser>> GetCompanyUsersByCompanyId(Guid companyId);

        Task<CompanyUser> GetCompanyUsersByCompanyIdAndUserId(Guid companyId, long userId);

        /// <summary>
        /// The role is given by id, for one user in one company.
        /// </summary>
        Task<CompanyUser> AddUserToCompany(Guid companyId, long userId, long roleId);

        /// <summary>
        /// Returns a nullable string holding a reason.
        /// </summary>
        Task<string?> ReasonCountryIsFrozenAsync(Guid companyId);

        Task<bool> DeleteAsync(Guid id);
    }
}
