/*
 * Serves the user screens: reading, paging, creating, updating and deleting accounts, changing
 * language and passwords, and reading the audit journal and one record's trail. Reads run
 * untracked on the user repository and are mapped to UserDto, with role names looked up in a
 * second query on the role repository. Identity changes go through UserManager, whose results pass
 * through CheckErrors, and some paths then save the unit of work themselves. When a user is
 * deleted, or an update turns an active user inactive, the assignment service's
 * ReleaseEverythingForAsync runs for that user. Journal reads look up actor names in one extra
 * query per page.
 */
using CytaVex.Api;
using CytaVex.Authorization;
using CytaVex.Authorization.Roles;
using CytaVex.Authorization.Users;
using CytaVex.Collaboration;
using CytaVex.Domain;
using CytaVex.Lists;
using CytaVex.Repositories.Authentication;
using CytaVex.Repositories.Authentication.Dto;
using Microsoft.EntityFrameworkCore;
using CytaVex.Users.Dto;

namespace CytaVex.Users
{
    
    public class UserAppService : CytaVexAppServiceBase, IUserAppService
    {
        /// <summary>
        /// Generic user store, used for queries and plain updates; identity changes go through
        /// _userManager instead.
        /// </summary>
        private readonly IRepository<User, long> _repository;
        private readonly UserManager _userManager;

        private readonly RoleManager _roleManager;
        private readonly IRepository<Role, long> _roleRepository;
        /// <summary>
        /// Serves only the permission lookup by role in GetPermissionsByRoleId.
        /// </summary>
        private readonly IUserRepository _userRepository;
        private readonly IUnitOfWork _unitOfWork;
        /// <summary>
        /// Used only in ResetPassword, to confirm the caller's own password through a login.
        /// </summary>
        private readonly LoginService _loginService;
        private readonly IAuditService _auditService;
        /// <summary>
        /// ReleaseEverythingForAsync is called on it when a user is deleted or deactivated.
        /// </summary>
        private readonly IEntityAssignmentService _assignments;
        /// <summary>
        /// The journal and record trails are read from here, while SaveAuditLogs writes through
        /// _auditService.
        /// </summary>
        private readonly IRepository<CytaVex.Domain.AuditLog, long> _auditLogRepository;

        /// <summary>
        /// The current user and company go to the base class, which exposes CurrentUser to the
        /// methods below.
        /// </summary>
        public UserAppService(
            IRepository<User, long> repository,
            UserManager userManager,
            RoleManager roleManager,
            IRepository<Role, long> roleRepository,
            IUserRepository userRepository,
            IUnitOfWork unitOfWork,
            LoginService loginService,
            IAuditService auditService,
            IEntityAssignmentService assignments,
            IRepository<CytaVex.Domain.AuditLog, long> auditLogRepository,
            ICurrentUser currentUser,
            ICurrentCompany currentCompany)
            : base(currentUser, currentCompany)
        {
            _repository = repository;
            _userManager = userManager;
            _roleManager = roleManager;
            _roleRepository = roleRepository;
            _userRepository = userRepository;
            _unitOfWork = unitOfWork;
            _loginService = loginService;
            _auditService = auditService;
            _assignments = assignments;
            _auditLogRepository = auditLogRepository;
        }

        public async Task<UserDto> GetAsync(long id)
        {
            // Roles are included because MapToUserDto reads the role ids from user.Roles; an
            // unknown id ends in AppException.
            var user = await _repository.GetAllIncluding(x => x.Roles).AsNoTracking().FirstOrDefaultAsync(x => x.Id == id);

            if (user == null)
            {
                throw new AppException($"User {id} not found.");
            }

            return MapToUserDto(user);
        }

        // The user's roles are read by name, as the screens select them.
        private UserDto MapToUserDto(User user)
        {
            var dto = ObjectMapper.Map<UserDto>(user);
            // user.Roles must be loaded here; a user without roles gets an empty RoleNames array.
            var roleIds = user.Roles.Select(userRole => userRole.RoleId).ToList();
            // Runs a synchronous query on each call, so GetAllAsync issues one role query per user
            // on the page.
            dto.RoleNames = _roleRepository.GetAll()
                .Where(role => roleIds.Contains(role.Id))
                .Select(role => role.Name)
                .ToArray();
            return dto;
        }

        // Columns a grid may sort by.
        private static readonly SortKeyMap<User> Order = SortKeyMap<User>.KeyedBy(
            "Username", user => user.Id)
            .Add("Username", user => user.UserName)
            .Add("Email", user => user.EmailAddress)
            .Add("Created", user => user.CreationTime);

        public async Task<PagedResultDto<UserDto>> GetAllAsync(PagedUserResultRequestDto input)
        {
            var query = _repository.GetAllIncluding(x => x.Roles).AsNoTracking();

            // The keyword is matched against user name, first name and email, but not surname.
            if (!string.IsNullOrWhiteSpace(input.Keyword))
            {
                query = query.Where(x => x.UserName.Contains(input.Keyword)
                                         || x.Name.Contains(input.Keyword)
                                         || x.EmailAddress.Contains(input.Keyword));
            }

            // A null IsActive keeps both active and inactive users.
            if (input.IsActive.HasValue)
            {
                query = query.Where(x => x.IsActive == input.IsActive);
            }

            // Counted before paging, so totalCount covers every match and not just the page.
            var totalCount = await query.CountAsync();

            // Order picks the column from the request's sort key, e.g. "Email" orders by
            // EmailAddress, then SkipCount 20 and MaxResultCount 10 return matches 21 to 30.
            var users = await Order.Apply(query, input)
                 .Skip(input.SkipCount)
                 .Take(input.MaxResultCount)
                 .ToListAsync();

            return new PagedResultDto<UserDto>(
                   totalCount,
                      users.ConvertAll(MapToUserDto)
            );
        }

        public async Task<UserDto> CreateAsync(CreateUserDto input)
        {
            var user = ObjectMapper.Map<User>(input);

            // The new user joins the caller's tenant, whatever the DTO holds.
            user.TenantId = CurrentUser.TenantId;
            // The email is marked confirmed at creation, with no confirmation step.
            user.IsEmailConfirmed = true;

            // Normalized names are set before CreateAsync so the stored row carries them.
            user.SetNormalizedNames();

            // A failed creation throws through CheckErrors, so roles are never set for a user that
            // was not created.
            CheckErrors(await _userManager.CreateAsync(user, input.Password));

            // Null RoleNames skips role assignment, while an empty array is still passed on to
            // SetRolesAsync.
            if (input.RoleNames != null)
            {
                CheckErrors(await _userManager.SetRolesAsync(user, input.RoleNames));
            }

            // Commits the unit of work synchronously after both user-manager calls.
            _unitOfWork.SaveChanges();

            return MapToUserDto(user);
        }

        public async Task<UserDto> UpdateAsync(EditUserDto input)
        {
            var user = await _userManager.GetUserByIdAsync(input.Id);

            // Captured before the mapping overwrites IsActive, so the release check can compare
            // old and new values.
            var wasActive = user.IsActive;

            // Maps the edit onto the loaded entity in place rather than creating a new one.
            ObjectMapper.Map(input, user);
            user.SetNormalizedNames();

            CheckErrors(await _userManager.UpdateAsync(user));

            if (input.RoleNames != null)
            {
                CheckErrors(await _userManager.SetRolesAsync(user, input.RoleNames));
            }

            await ReleaseAssignmentsIfLeavingAsync(input.Id, wasActive, user.IsActive);

            // Re-read through GetAsync so the result carries the role names as now stored.
            return await GetAsync(input.Id);
        }

        public async Task DeleteAsync(long id)
        {
            try
            {
                var user = await _userManager.GetUserByIdAsync(id);

                // The user is deleted before its assignments are released; an exception from any
                // step is written to the console and rethrown.
                await _userManager.DeleteAsync(user);

                await _assignments.ReleaseEverythingForAsync(id);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        // Deactivating a user counts as leaving too; the same release applies.
        private async Task ReleaseAssignmentsIfLeavingAsync(long userId, bool wasActive, bool isActive)
        {
            // Only a change from active to inactive releases: true then false releases, while
            // reactivating or staying inactive does nothing.
            if (!(wasActive && !isActive))
            {
                return;
            }

            await _assignments.ReleaseEverythingForAsync(userId);
        }

        public async Task<List<UserDto>> GetAllUsers()
        {
            // Roles are not included and MapToUserDto is not used, so role names are not looked up
            // for this list.
            var users = await _repository.GetAll().AsNoTracking().ToListAsync();

            return ObjectMapper.Map<List<UserDto>>(users);
        }

        public async Task ChangeLanguage(int? tenantId, long userId, ChangeUserLanguageDto input)
        {
            var user = await _repository.GetAsync(userId);
            // A null result returns without saving anything.
            if (user == null)
            {
                return;
            }

            // The account's preferred language.
            user.Language = string.Equals(input.LanguageName, "fr", StringComparison.OrdinalIgnoreCase)
                ? CytaVex.Enums.Language.fr
                : CytaVex.Enums.Language.en;

            // Language was chosen above: "fr" in any case gives French, any other value, null
            // included, gives English; the change is saved at once.
            await _repository.UpdateAsync(user);
            await _unitOfWork.SaveChangesAsync();
        }

        public async Task<bool> MustChangePasswordAsync(long userId)
        {
            // Reads only the flag; an unknown id yields false, the default for bool.
            return await _repository.GetAll().AsNoTracking()
                .Where(u => u.Id == userId)
                .Select(u => u.MustChangePassword)
                .FirstOrDefaultAsync();
        }

        public async Task ChangePasswordOnFirstUseAsync(long userId, string currentPassword, string newPassword)
        {
            var user = await _userManager.FindByIdAsync(userId.ToString())
                       ?? throw new AppException("UserNotFound");

            // Confirms the caller is the account holder.
            if (!await _userManager.CheckPasswordAsync(user, currentPassword))
                throw new AppException("CurrentPasswordIncorrect");

            // The third argument tells whether the new password already matches the stored one,
            // the case PasswordVerdict.Unchanged names.
            var verdict = PasswordPolicy.Check(
                newPassword, user.UserName,
                await _userManager.CheckPasswordAsync(user, newPassword));

            // Any verdict other than Ok stops here with the policy's message key, before anything
            // is changed.
            if (verdict != PasswordVerdict.Ok)
                throw new AppException(PasswordPolicy.MessageKey(verdict));

            CheckErrors(await _userManager.ChangePasswordAsync(user, currentPassword, newPassword));

            // The flag is cleared only after the change succeeds, and saved, so
            // MustChangePasswordAsync returns false from then on.
            user.MustChangePassword = false;

            await _repository.UpdateAsync(user);
            await _unitOfWork.SaveChangesAsync();
        }

        public async Task<bool> ResetPasswordByUserId(LoginResult loginResult, long userId, string newPassword)
        {
            // Only an account holding the permission to edit users may reset one.
            if (loginResult.Status != LoginStatus.Success)
                throw new AppException("Please log in before attempting to reset password.");

            // A successful login result without a user is refused too.
            var callerId = loginResult.User?.Id
                ?? throw new AppException("Please log in before attempting to reset password.");

            // The required grant is Permissions.Settings.Users.Update, looked up
            // through each of the caller's roles.
            var roleIds = await _repository.GetAll()
                .Where(u => u.Id == callerId)
                .SelectMany(u => u.Roles.Select(r => r.RoleId))
                .ToListAsync();

            // Set once any role of the caller lists the permission; the loop stops at the first
            // match, so with roles 3 and 7 where only 7 grants it, two lookups run.
            var allowed = false;
            foreach (var roleId in roleIds)
            {
                var permissions = await GetPermissionsByRoleId(new GetUserPermissionsInputDto
                {
                    UserId = callerId,
                    RoleId = roleId,
                });
                // The permission name must match exactly, with case-sensitive string equality.
                if (permissions.Any(s => s.Name == "Permissions.Settings.Users.Update"))
                {
                    allowed = true;
                    break;
                }
            }

            if (!allowed)
                throw new AppException("You do not have permission to reset passwords.");

            var user = await _userManager.GetUserByIdAsync(userId);
            // A reset token is generated and spent at once, so the new password replaces the old
            // one without the old one being known.
            var code = await _userManager.GeneratePasswordResetTokenAsync(user);

            var result = await _userManager.ResetPasswordAsync(user, code, newPassword);

            if (result.Succeeded)
            {
                return true;
            }

            // Only the first error's description is raised; with no errors listed the message is
            // null.
            throw new AppException(result.Errors.FirstOrDefault()?.Description);
        }

        public async Task<UserDto> UpdateUserAsync(EditUserDto input)
        {
            var user = await _userManager.GetUserByIdAsync(input.Id);
            var wasActive = user.IsActive;

            ObjectMapper.Map<EditUserDto, User>(input, user);
            // PhoneNo is copied to PhoneNumber by hand after the mapping, together with the
            // profile picture id.
            user.PhoneNumber = input.PhoneNo;
            user.ProfilePictureId = input.ProfilePictureId;
            user.SetNormalizedNames();
            await _userManager.UpdateAsync(user);

            if (input.RoleNames != null)
            {
                var result = await _userManager.SetRolesAsync(user, input.RoleNames);
                CheckErrors(result);
            }
            // Same release rule as UpdateAsync, using the IsActive captured before mapping.
            await ReleaseAssignmentsIfLeavingAsync(input.Id, wasActive, user.IsActive);

            return await GetAsync(input.Id);
        }

        public async Task<List<GetUserPermissionsDto>> GetPermissionsByRoleId(GetUserPermissionsInputDto input)
        {
            // Returns the permissions the user repository finds for the role given in input.
            return await _userRepository.GetPermissionByRoleId(input);
        }

        public async Task<PagedResultDto<GetAuditLogDto>> GetAllLogsAsync(PagedLogsResultRequestDto input)
        {
            var query = _auditLogRepository.GetAll().AsNoTracking();

            if (!string.IsNullOrWhiteSpace(input.Keyword))
            {
                // Six text columns are searched; the nullable ones are checked for null first, so
                // a null column never matches.
                query = query.Where(l => l.MethodName.Contains(input.Keyword)
                    || l.ServiceName.Contains(input.Keyword)
                    || (l.EntityName != null && l.EntityName.Contains(input.Keyword))
                    || (l.EntityId != null && l.EntityId.Contains(input.Keyword))
                    || (l.ChangesJson != null && l.ChangesJson.Contains(input.Keyword))
                    || (l.Origin != null && l.Origin.Contains(input.Keyword)));
            }

            // An entity filter applies only when both name and id are given; either one alone is
            // ignored.
            if (!string.IsNullOrWhiteSpace(input.EntityName) && !string.IsNullOrWhiteSpace(input.EntityId))
            {
                query = query.Where(l => l.EntityName == input.EntityName && l.EntityId == input.EntityId);
            }

            if (input.From.HasValue)
            {
                // From keeps rows from midnight of its date onward.
                query = query.Where(l => l.ExecutionTime >= input.From.Value.Date);
            }

            if (input.To.HasValue)
            {
                // To covers its whole day: To on the 10th keeps rows before midnight starting the
                // 11th.
                query = query.Where(l => l.ExecutionTime < input.To.Value.Date.AddDays(1));
            }

            // Type selects a slice of the journal; null or an unknown type leaves the query
            // unfiltered.
            switch (input.Type)
            {
                case "entity":
                    query = query.Where(l => l.ServiceName == "EntityChange"
                                          || l.ServiceName == "EntityAccess");
                    break;
                case "action":
                    query = query.Where(l => l.ServiceName != "EntityChange"
                                          && l.ServiceName != "EntityAccess");
                    break;
                case "created":
                    query = query.Where(l => l.ServiceName == "EntityChange"
                                          && l.ChangeKind == "Created");
                    break;
                case "updated":
                    // Rows written by previous builds carry no change kind; they
                    // were written for updates, so they are kept here too.
                    query = query.Where(l => l.ServiceName == "EntityChange"
                                          && (l.ChangeKind == "Updated" || l.ChangeKind == null));
                    break;
                case "deleted":
                    query = query.Where(l => l.ServiceName == "EntityChange"
                                          && l.ChangeKind == "Deleted");
                    break;
                case "read":
                    query = query.Where(l => l.ServiceName == "EntityAccess");
                    break;
            }

            // Counted before paging, over all filters, so totalCount spans every page.
            var totalCount = await query.CountAsync();

            // Only the requested page goes through the actor lookup below.
            var logs = await Journal.Apply(query)
                 .Skip(input.SkipCount)
                 .Take(input.MaxResultCount)
                 .ToListAsync();

            // The page's distinct actor ids share one name query, which is skipped for a page
            // without actors.
            var userIds = logs.Where(l => l.UserId.HasValue).Select(l => l.UserId.Value).Distinct().ToList();
            // The name falls back to UserName when Name is blank.
            var userNames = userIds.Count == 0
                ? new Dictionary<long, string>()
                : await _repository.GetAll().AsNoTracking()
                    .Where(u => userIds.Contains(u.Id))
                    .ToDictionaryAsync(u => u.Id, u => string.IsNullOrWhiteSpace(u.Name) ? u.UserName : u.Name);

            // Rows with no user, or whose user row no longer exists, get UserId 0 and an empty
            // name; times are converted to the server's local time.
            var result = logs.Select(l => new GetAuditLogDto
            {
                Id = l.Id,
                UserId = l.UserId ?? 0,
                ServiceName = l.ServiceName,
                Name = l.MethodName,
                UserName = l.UserId.HasValue && userNames.TryGetValue(l.UserId.Value, out var name) ? name : "",
                Time = l.ExecutionTime.ToLocalTime(),
                EntityName = l.EntityName,
                EntityId = l.EntityId,
                ChangesJson = l.ChangesJson,
                ChangeKind = l.ChangeKind,
                Origin = l.Origin
            }).ToList();

            return new PagedResultDto<GetAuditLogDto>(totalCount, result);
        }

        // Newest first by default; SkipCount indexes down to older entries.
        private static readonly SortKeyMap<CytaVex.Domain.AuditLog> Journal = SortKeyMap<CytaVex.Domain.AuditLog>
            .KeyedBy("Date", log => log.Id).DescendingByDefault()
            .Add("Date", log => log.ExecutionTime);

        public async Task<RecordTrailDto> GetRecordTrailAsync(string entityName, string entityId)
        {
            var trail = new RecordTrailDto();

            // A blank name or id returns an empty trail without querying.
            if (string.IsNullOrWhiteSpace(entityName) || string.IsNullOrWhiteSpace(entityId))
            {
                return trail;
            }

            // Oldest first, so FirstOrDefault finds the earliest creation and LastOrDefault the
            // latest update.
            var rows = await _auditLogRepository.GetAll().AsNoTracking()
                .Where(l => l.EntityName == entityName && l.EntityId == entityId)
                .OrderBy(l => l.ExecutionTime)
                .Select(l => new { l.UserId, l.ExecutionTime, l.ChangeKind })
                .ToListAsync();

            // Counts every journal row for the record, whatever its kind.
            trail.Entries = rows.Count;

            if (rows.Count == 0)
            {
                return trail;
            }

            var created = rows.FirstOrDefault(e => e.ChangeKind == "Created");
            // A null change kind counts as an update, as in the "updated" filter of
            // GetAllLogsAsync.
            var modified = rows.LastOrDefault(e => e.ChangeKind == "Updated" || e.ChangeKind == null);

            // Creator and last modifier share one name lookup; Distinct keeps a single id when one
            // user did both.
            var userIds = new[] { created?.UserId, modified?.UserId }
                .Where(id => id.HasValue)
                .Select(id => id.Value)
                .Distinct()
                .ToList();

            var names = userIds.Count == 0
                ? new Dictionary<long, string>()
                : await _repository.GetAll().AsNoTracking()
                    .Where(u => userIds.Contains(u.Id))
                    .ToDictionaryAsync(u => u.Id, u => string.IsNullOrWhiteSpace(u.Name) ? u.UserName : u.Name);

            if (created != null)
            {
                trail.CreatedAt = created.ExecutionTime.ToLocalTime();
                trail.CreatedBy = ResolveName(created.UserId);
            }

            if (modified != null)
            {
                trail.ModifiedAt = modified.ExecutionTime.ToLocalTime();
                trail.ModifiedBy = ResolveName(modified.UserId);
            }

            return trail;

            // Null when there is no id or no user row for it, so the trail leaves that name empty.
            string? ResolveName(long? id)
            {
                if (!id.HasValue || !names.TryGetValue(id.Value, out var name))
                {
                    return null;
                }

                return name;
            }
        }

        public async Task SaveAuditLogs(string methodName, string serviceName)
        {
            // The entry is attributed to the current user id, which may be null when nobody is
            // signed in.
            await _auditService.SaveAsync(methodName, serviceName, CurrentUser.UserId);
        }

        public async Task<bool> ResetPassword(ResetPasswordDto input)
        {
            if (!CurrentUser.UserId.HasValue)
            {
                throw new AppException("Please log in before attempting to reset password.");
            }

            var currentUser = await _userManager.GetUserByIdAsync(CurrentUser.UserId.Value);
            // The caller's own password is confirmed by a login before the caller's state and
            // roles are checked.
            var loginAsync = await _loginService.LoginAsync(currentUser.UserName, input.AdminPassword, true);

            if (loginAsync.Status != LoginStatus.Success)
            {
                throw new AppException("Your 'Admin Password' did not match the one on record. Please try again.");
            }

            // A deleted or inactive caller gets false rather than an exception.
            if (currentUser.IsDeleted || !currentUser.IsActive)
            {
                return false;
            }

            var roles = await _userManager.GetRolesAsync(currentUser);

            // The role name must be exactly "Admin" among the names GetRolesAsync returns.
            if (!roles.Contains("Admin"))
            {
                throw new AppException("Only administrators may reset passwords.");
            }

            var user = await _userManager.GetUserByIdAsync(input.UserId);
            var code = await _userManager.GeneratePasswordResetTokenAsync(user);

            var result = await _userManager.ResetPasswordAsync(user, code, input.NewPassword);

            if (result.Succeeded)
            {
                return true;
            }

            throw new AppException(result.Errors.FirstOrDefault()?.Description);
        }

        public List<UserShortDto> GetUserNamesByIds(List<long> ids)
        {
            // Only Id and Name are read; ids without a row are left out, and a blank Name gets no
            // UserName fallback here.
            return _repository.GetAll().AsNoTracking().Where(s => ids.Contains(s.Id))
                  .Select(s =>
                  new UserShortDto
                  {
                      Id = s.Id,
                      Name = s.Name
                  })
                  .ToList();
        }

    }

}
