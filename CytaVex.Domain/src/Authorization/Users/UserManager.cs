/*
 * Manages users, their role memberships, passwords, reset tokens and lockout over three
 * repositories, saving each change at once through the shared unit of work. One static
 * PasswordHasher hashes both passwords and security stamps: a reset token is the hash of the
 * current stamp, so any stamp change ends it. Role membership lives in UserRole rows and is
 * matched by upper-invariant role names against Role.NormalizedName, which RoleManager keeps in
 * step with Name. Every mutating method returns Success when it completes, except
 * ChangePasswordAsync and ResetPasswordAsync, which can return a failure.
 */
using CytaVex.Domain;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Authorization.Users;

/// <summary>
/// Custom user manager for CytaVex.
/// </summary>
public class UserManager
{
    private readonly IRepository<User, long> _userRepo;
    private readonly IRepository<Roles.Role, long> _roleRepo;
    private readonly IRepository<UserRole> _userRoleRepo;
    private readonly IUnitOfWork _unitOfWork;
    /// <summary>
    /// After this many failed sign-ins in a row, the user is locked out for DefaultLockoutDuration
    /// and the counter starts over.
    /// </summary>
    private const int MaxFailedAccessAttempts = 5;
    private static readonly TimeSpan DefaultLockoutDuration = TimeSpan.FromMinutes(5);
    private static readonly PasswordHasher<User> _hasher = new();

    public UserManager(
        IRepository<User, long> userRepo,
        IRepository<Roles.Role, long> roleRepo,
        IRepository<UserRole> userRoleRepo,
        IUnitOfWork unitOfWork)
    {
        _userRepo = userRepo;
        _roleRepo = roleRepo;
        _userRoleRepo = userRoleRepo;
        _unitOfWork = unitOfWork;
    }

    public bool SupportsUserLockout => true;

    public Task InitializeOptionsAsync(int? tenantId) => Task.CompletedTask;

    /// <summary>
    /// Bypasses the global query filters, as GetUserByIdAsync does, while the name and email
    /// lookups keep them.
    /// </summary>
    public async Task<User?> FindByIdAsync(string id)
    {
        if (long.TryParse(id, out var lid))
            return await _userRepo.GetAll().IgnoreQueryFilters().FirstOrDefaultAsync(u => u.Id == lid);
        return null;
    }

    /// <summary>
    /// Matches either the stored normalized name or the upper-cased UserName, so a row is found
    /// even when NormalizedUserName does not match.
    /// </summary>
    public async Task<User?> FindByNameAsync(string userName)
    {
        var upperUserName = userName.ToUpperInvariant();
        return await _userRepo.GetAll().FirstOrDefaultAsync(u =>
            u.NormalizedUserName == upperUserName || u.UserName.ToUpper() == upperUserName);
    }

    public async Task<User?> FindByEmailAsync(string email) =>
        await _userRepo.GetAll().FirstOrDefaultAsync(u =>
            u.NormalizedEmailAddress == email.ToUpperInvariant());

    public async Task<User> GetUserByIdAsync(long id)
    {
        var user = await _userRepo.GetAll().IgnoreQueryFilters().FirstOrDefaultAsync(u => u.Id == id);
        return user ?? throw new InvalidOperationException($"User {id} not found.");
    }

    /// <summary>
    /// Any result other than Failed counts as a match, including one that asks for a rehash; the
    /// stored hash is not upgraded here.
    /// </summary>
    public Task<bool> CheckPasswordAsync(User user, string password) =>
        Task.FromResult(_hasher.VerifyHashedPassword(user, user.PasswordHash!, password) != PasswordVerificationResult.Failed);

    /// <summary>
    /// The password is hashed and a fresh security stamp is set before the insert, so the row never
    /// holds the plain password and starts with a stamp for reset tokens.
    /// </summary>
    public async Task<IdentityResult> CreateAsync(User user, string password)
    {
        user.PasswordHash = _hasher.HashPassword(user, password);
        user.SecurityStamp = Guid.NewGuid().ToString();
        await _userRepo.InsertAsync(user);
        await _unitOfWork.SaveChangesAsync();
        return IdentityResult.Success;
    }

    public async Task<IdentityResult> UpdateAsync(User user)
    {
        await _userRepo.UpdateAsync(user);
        await _unitOfWork.SaveChangesAsync();
        return IdentityResult.Success;
    }

    public async Task<IdentityResult> DeleteAsync(User user)
    {
        // A screen's context may hold the user as read before another screen saved it (a password
        // reset): the delete goes against the row's stamp as stored now.
        _userRepo.SetOriginalRowVersion(user, await _userRepo.GetAll().IgnoreQueryFilters().Where(u => u.Id == user.Id).Select(u => u.RowVersion).FirstAsync());
        // The delete is soft: the row stays, flagged IsDeleted, and is saved as an update.
        user.IsDeleted = true;
        await _userRepo.UpdateAsync(user);
        await _unitOfWork.SaveChangesAsync();
        return IdentityResult.Success;
    }

    /// <summary>
    /// Uses two queries: the user's role ids first, then those roles' names.
    /// </summary>
    public async Task<IList<string>> GetRolesAsync(User user)
    {
        var roleIds = await _userRoleRepo.GetAll()
            .Where(ur => ur.UserId == user.Id)
            .Select(ur => ur.RoleId)
            .ToListAsync();
        return await _roleRepo.GetAll()
            .Where(r => roleIds.Contains(r.Id))
            .Select(r => r.Name!)
            .ToListAsync();
    }

    /// <summary>
    /// Names that match no role are skipped silently, a pair that already exists is not inserted
    /// again, and all inserts are saved in one call.
    /// </summary>
    public async Task<IdentityResult> AddToRolesAsync(User user, IEnumerable<string> roleNames)
    {
        var names = roleNames.Select(r => r.ToUpperInvariant()).ToList();
        var rolesToAdd = await _roleRepo.GetAll()
            .Where(r => names.Contains(r.NormalizedName!))
            .ToListAsync();

        foreach (var role in rolesToAdd)
        {
            var exists = await _userRoleRepo.GetAll()
                .AnyAsync(ur => ur.UserId == user.Id && ur.RoleId == role.Id);
            if (!exists)
            {
                await _userRoleRepo.InsertAsync(new UserRole
                {
                    UserId = user.Id,
                    RoleId = role.Id,
                });
            }
        }
        await _unitOfWork.SaveChangesAsync();
        return IdentityResult.Success;
    }

    public async Task<IdentityResult> AddToRoleAsync(User user, string roleName) =>
        await AddToRolesAsync(user, new[] { roleName });

    /// <summary>
    /// Roles the user is not in are skipped; the removals are saved together at the end.
    /// </summary>
    public async Task<IdentityResult> RemoveFromRolesAsync(User user, IEnumerable<string> roleNames)
    {
        var names = roleNames.Select(r => r.ToUpperInvariant()).ToList();
        var rolesToRemove = await _roleRepo.GetAll()
            .Where(r => names.Contains(r.NormalizedName!))
            .ToListAsync();

        foreach (var role in rolesToRemove)
        {
            var userRole = await _userRoleRepo.GetAll()
                .FirstOrDefaultAsync(x => x.UserId == user.Id && x.RoleId == role.Id);
            if (userRole != null)
                await _userRoleRepo.DeleteAsync(userRole);
        }
        await _unitOfWork.SaveChangesAsync();
        return IdentityResult.Success;
    }

    public async Task<IdentityResult> RemoveFromRoleAsync(User user, string roleName) =>
        await RemoveFromRolesAsync(user, new[] { roleName });

    /// <summary>
    /// Clears every current role and saves, then adds the requested set and saves again; a null or
    /// empty list leaves the user with no roles. The names from GetRolesAsync match on removal
    /// because they are upper-cased against NormalizedName.
    /// </summary>
    public async Task<IdentityResult> SetRolesAsync(User user, IEnumerable<string> roleNames)
    {
        var current = await GetRolesAsync(user);
        await RemoveFromRolesAsync(user, current);
        if (roleNames?.Any() == true)
            await AddToRolesAsync(user, roleNames);
        return IdentityResult.Success;
    }

    public async Task<IdentityResult> ChangePasswordAsync(User user, string currentPassword, string newPassword)
    {
        if (!(await CheckPasswordAsync(user, currentPassword)))
            return IdentityResult.Failed(new IdentityError { Description = "Incorrect current password." });

        user.PasswordHash = _hasher.HashPassword(user, newPassword);
        await _userRepo.UpdateAsync(user);
        await _unitOfWork.SaveChangesAsync();
        return IdentityResult.Success;
    }

    /// <summary>
    /// A missing stamp is created and saved first, so the token has a value to verify against. The
    /// hasher salts each call, so two tokens for the same stamp differ, yet both verify until the
    /// stamp changes.
    /// </summary>
    public async Task<string> GeneratePasswordResetTokenAsync(User user)
    {
        if (string.IsNullOrEmpty(user.SecurityStamp))
        {
            user.SecurityStamp = Guid.NewGuid().ToString();
            await _userRepo.UpdateAsync(user);
            await _unitOfWork.SaveChangesAsync();
        }
        return _hasher.HashPassword(user, user.SecurityStamp);
    }

    public async Task<IdentityResult> ResetPasswordAsync(User user, string token, string newPassword)
    {
        if (!IsValidResetToken(user, token))
            return IdentityResult.Failed(new IdentityError { Description = "Invalid token." });

        user.PasswordHash = _hasher.HashPassword(user, newPassword);
        // A new stamp makes this token, and every other token issued from the old stamp, fail
        // verification.
        user.SecurityStamp = Guid.NewGuid().ToString();
        await _userRepo.UpdateAsync(user);
        await _unitOfWork.SaveChangesAsync();
        return IdentityResult.Success;
    }

    /// <summary>
    /// The token is treated as the stored hash and the stamp as the password; a token that is not a
    /// well-formed hash string raises FormatException, which counts as invalid.
    /// </summary>
    private static bool IsValidResetToken(User user, string token)
    {
        if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(user.SecurityStamp))
            return false;
        try
        {
            return _hasher.VerifyHashedPassword(user, token, user.SecurityStamp) != PasswordVerificationResult.Failed;
        }
        catch (FormatException)
        {
            return false;
        }
    }

    /// <summary>
    /// A past LockoutEndDateUtc means unlocked; the value is not cleared here.
    /// </summary>
    public Task<bool> IsLockedOutAsync(User user) =>
        Task.FromResult(user.LockoutEndDateUtc.HasValue && user.LockoutEndDateUtc.Value > DateTime.UtcNow);

    /// <summary>
    /// For example, a count of 4 becomes 5 and reaches the limit, so the lockout end is set to now
    /// plus five minutes and the count goes back to 0.
    /// </summary>
    public async Task<IdentityResult> AccessFailedAsync(User user)
    {
        user.AccessFailedCount++;
        if (user.AccessFailedCount >= MaxFailedAccessAttempts)
        {
            user.LockoutEndDateUtc = DateTime.UtcNow.Add(DefaultLockoutDuration);
            user.AccessFailedCount = 0;
        }
        await _userRepo.UpdateAsync(user);
        await _unitOfWork.SaveChangesAsync();
        return IdentityResult.Success;
    }

    public async Task<IdentityResult> ResetAccessFailedCountAsync(User user)
    {
        user.AccessFailedCount = 0;
        user.LockoutEndDateUtc = null;
        await _userRepo.UpdateAsync(user);
        await _unitOfWork.SaveChangesAsync();
        return IdentityResult.Success;
    }

    /// <summary>
    /// An unknown role name gives an empty list; the user query keeps the global filters.
    /// </summary>
    public async Task<IList<User>> GetUsersInRoleAsync(string roleName)
    {
        var normalizedName = roleName.ToUpperInvariant();
        var role = await _roleRepo.GetAll().FirstOrDefaultAsync(r => r.NormalizedName == normalizedName);
        if (role == null)
            return new List<User>();

        var userIds = await _userRoleRepo.GetAll()
            .Where(ur => ur.RoleId == role.Id)
            .Select(ur => ur.UserId)
            .ToListAsync();
        return await _userRepo.GetAll().Where(u => userIds.Contains(u.Id)).ToListAsync();
    }
}
