/*
 * Moves a SQL Server schema off the Abp or AspNet identity tables and onto native tables by
 * running a fixed series of raw SQL batches through MigrationBuilder.Sql. Up first drops the
 * foreign keys and side tables that would block the work. It then renames the user table and
 * builds Roles, UserRoles and Tenants, copying the legacy rows into them with their ids kept.
 * After that it widens the RoleId columns to bigint and adds foreign keys to the new tables.
 * Nearly every batch checks the catalog first and skips its work when the object it acts on is
 * absent or already in the target shape, and the batches depend on running in the order written.
 * Down only drops UserRoles and reverses the user and role table renames.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <summary>
    /// Native entity renames:
    /// 1. AbpUsers               → Users
    /// 2. AspNetUsers            → Users (rename)
    /// 3. AbpRoles/AspNetRoles   → Roles
    /// 4. AbpSettings, AbpBackgroundJobs, AbpFeatures… → dropped
    /// 5. Native Tenants created, AbpTenants rows copied into it, AbpTenants dropped
    /// 6. CompanyUsers.RoleId, CompanyRole.RoleId       → int → long
    /// 7. RolePermissions.RoleId int → long
    /// 8. UserRoles (new join table)
    /// 9. Drop AbpUserRoles, AbpUserClaims, …
    /// </summary>
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Migration("20260413172935_NativeEntities")]
    public partial class NativeEntities : Migration
    {
        /// <summary>
        /// Later batches depend on earlier ones. The user-role copy needs Users and Roles to exist
        /// and to hold the referenced ids, because UserRoles declares foreign keys to both. The
        /// bigint widening needs the foreign keys on RoleId removed first. The foreign keys added
        /// at the end need the renames and copies already done. Legacy tables whose rows are still
        /// needed, the user-role links and the tenants, are dropped only inside the batch that
        /// copies them.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // ======================================================
            // STEP 1 — Drop FKs that reference soon-to-be-deleted tables
            //           or will block column-type changes
            // ======================================================
            migrationBuilder.Sql(@"
                IF EXISTS (SELECT 1 FROM sys.foreign_keys WHERE name = 'FK_CompanyUsers_AbpUsers_UserId')
                    ALTER TABLE CompanyUsers DROP CONSTRAINT FK_CompanyUsers_AbpUsers_UserId;");

            // Both the Abp and the AspNet form of each constraint name are checked, and each drop
            // runs only when sys.foreign_keys holds that exact name, so a database with one form,
            // or neither, passes through without error.
            migrationBuilder.Sql(@"
                IF EXISTS (SELECT 1 FROM sys.foreign_keys WHERE name = 'FK_CompanyUsers_AspNetUsers_UserId')
                    ALTER TABLE CompanyUsers DROP CONSTRAINT FK_CompanyUsers_AspNetUsers_UserId;");

            // RoleId must be free of foreign keys before STEP 5 changes its type, because SQL
            // Server rejects ALTER COLUMN on a column that a foreign key uses; removing this key
            // also stops it from blocking the drop of AbpRoles in 3d.
            migrationBuilder.Sql(@"
                IF EXISTS (SELECT 1 FROM sys.foreign_keys WHERE name = 'FK_CompanyUsers_AbpRoles_RoleId')
                    ALTER TABLE CompanyUsers DROP CONSTRAINT FK_CompanyUsers_AbpRoles_RoleId;");

            // This is the AspNet form of the role key above; only a constraint with exactly this
            // name is dropped, and one under any other name stays in place.
            migrationBuilder.Sql(@"
                IF EXISTS (SELECT 1 FROM sys.foreign_keys WHERE name = 'FK_CompanyUsers_AspNetRoles_RoleId')
                    ALTER TABLE CompanyUsers DROP CONSTRAINT FK_CompanyUsers_AspNetRoles_RoleId;");

            // CompanyRole.RoleId is part of PK_CompanyRole and is widened in 5b, so its key to the
            // old role table has to go first; the replacement key to Roles is added at the end of
            // Up.
            migrationBuilder.Sql(@"
                IF EXISTS (SELECT 1 FROM sys.foreign_keys WHERE name = 'FK_CompanyRole_AbpRoles_RoleId')
                    ALTER TABLE CompanyRole DROP CONSTRAINT FK_CompanyRole_AbpRoles_RoleId;");

            // This is the AspNet form of the CompanyRole key. The RolePermissions batch that
            // follows works differently: it finds a constraint by its parent table rather than by
            // name, and takes whichever single row TOP 1 returns.
            migrationBuilder.Sql(@"
                IF EXISTS (SELECT 1 FROM sys.foreign_keys WHERE name = 'FK_CompanyRole_AspNetRoles_RoleId')
                    ALTER TABLE CompanyRole DROP CONSTRAINT FK_CompanyRole_AspNetRoles_RoleId;");

            // Drop existing FK on RolePermissions.RoleId (will be recreated after type change)
            migrationBuilder.Sql(@"
                IF OBJECT_ID('RolePermissions','U') IS NOT NULL
                BEGIN
                    DECLARE @fkRPName NVARCHAR(256);
                    SELECT TOP 1 @fkRPName = name FROM sys.foreign_keys
                    WHERE parent_object_id = OBJECT_ID('RolePermissions');
                    IF @fkRPName IS NOT NULL
                        EXEC('ALTER TABLE RolePermissions DROP CONSTRAINT [' + @fkRPName + ']');
                END");

            // Drop Abp/AspNet legacy intermediate tables
            // The legacy user-role tables are kept until UserRoles exists and their rows are copied.
            // Their foreign keys are removed here so they do not block the role table drops in 3d.
            migrationBuilder.Sql(@"
                DECLARE @dropURFKs NVARCHAR(MAX) = N'';
                SELECT @dropURFKs += N'ALTER TABLE ' + QUOTENAME(OBJECT_NAME(fk.parent_object_id)) + N' DROP CONSTRAINT ' + QUOTENAME(fk.name) + N'; '
                FROM sys.foreign_keys fk
                WHERE fk.parent_object_id IN (OBJECT_ID('AbpUserRoles'), OBJECT_ID('AspNetUserRoles'));
                IF @dropURFKs <> N'' EXEC(@dropURFKs);");
            // Claims, logins and tokens are dropped with their rows, and Up creates no native
            // table for them; dropping a table also removes the foreign keys it declares, so these
            // drops need no constraint cleanup of their own.
            migrationBuilder.Sql("IF OBJECT_ID('AbpUserClaims','U')  IS NOT NULL DROP TABLE AbpUserClaims;");
            // Removing role claims now means no constraint declared on this table is left pointing
            // at AbpRoles when 3d drops it.
            migrationBuilder.Sql("IF OBJECT_ID('AbpRoleClaims','U')  IS NOT NULL DROP TABLE AbpRoleClaims;");
            // Each drop sits behind an OBJECT_ID check with type 'U', so a missing table, or an
            // object of that name that is not a user table, makes the statement do nothing.
            migrationBuilder.Sql("IF OBJECT_ID('AbpUserLogins','U')  IS NOT NULL DROP TABLE AbpUserLogins;");
            // Token rows are discarded with the table.
            migrationBuilder.Sql("IF OBJECT_ID('AbpUserTokens','U')  IS NOT NULL DROP TABLE AbpUserTokens;");

            // User-role rows from AspNetUserRoles are copied into UserRoles once it is created later
            // in Up, and the table is dropped then.
            // This is the AspNet counterpart of AbpUserClaims. Its rows are discarded.
            migrationBuilder.Sql("IF OBJECT_ID('AspNetUserClaims','U') IS NOT NULL DROP TABLE AspNetUserClaims;");
            // Role claims for AspNet roles go before AspNetRoles is dropped in 3d, so nothing
            // declared on this table still references it then.
            migrationBuilder.Sql("IF OBJECT_ID('AspNetRoleClaims','U') IS NOT NULL DROP TABLE AspNetRoleClaims;");
            // External login rows are discarded with the table.
            migrationBuilder.Sql("IF OBJECT_ID('AspNetUserLogins','U') IS NOT NULL DROP TABLE AspNetUserLogins;");
            // Token rows are discarded with the table, the same as for the Abp form.
            migrationBuilder.Sql("IF OBJECT_ID('AspNetUserTokens','U') IS NOT NULL DROP TABLE AspNetUserTokens;");

            // ======================================================
            // STEP 2 — Rename AbpUsers → Users + column renames,
            //                 or rename AspNetUsers → Users
            // ======================================================

            // 2a. AbpUsers → Users  (rename table + adjust column naming)
            migrationBuilder.Sql(@"
                IF OBJECT_ID('AbpUsers','U') IS NOT NULL AND OBJECT_ID('Users','U') IS NULL
                BEGIN
                    -- Rename Password → PasswordHash
                    IF EXISTS (SELECT 1 FROM sys.columns
                                WHERE object_id = OBJECT_ID('AbpUsers') AND name = 'Password')
                        EXEC sp_rename 'AbpUsers.Password', 'PasswordHash', 'COLUMN';

                    -- Drop non-clustered indexes before rename to avoid orphaned index metadata;
                    -- those backing a key or unique constraint cannot be dropped as indexes
                    DECLARE @sqlDropIdx NVARCHAR(MAX) = N'';
                    SELECT @sqlDropIdx += N'DROP INDEX ' + QUOTENAME(i.name) + N' ON AbpUsers; '
                    FROM sys.indexes i
                    JOIN sys.tables t ON i.object_id = t.object_id
                    WHERE t.name = 'AbpUsers' AND i.type_desc = 'NONCLUSTERED'
                      AND i.is_primary_key = 0 AND i.is_unique_constraint = 0;
                    IF @sqlDropIdx <> N'' EXEC(@sqlDropIdx);

                    EXEC sp_rename 'AbpUsers', 'Users';
                END");

            // 2b. AspNetUsers → rename into Users (rename columns, then the table)
            migrationBuilder.Sql(@"
                IF OBJECT_ID('AspNetUsers','U') IS NOT NULL AND OBJECT_ID('Users','U') IS NULL
                BEGIN
                    -- Rename Identity-style columns to native names
                    IF EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID('AspNetUsers') AND name = 'Email')
                        EXEC sp_rename 'AspNetUsers.Email', 'EmailAddress', 'COLUMN';
                    IF EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID('AspNetUsers') AND name = 'NormalizedEmail')
                        EXEC sp_rename 'AspNetUsers.NormalizedEmail', 'NormalizedEmailAddress', 'COLUMN';
                    IF EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID('AspNetUsers') AND name = 'EmailConfirmed')
                        EXEC sp_rename 'AspNetUsers.EmailConfirmed', 'IsEmailConfirmed', 'COLUMN';
                    IF EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID('AspNetUsers') AND name = 'PhoneNumberConfirmed')
                        EXEC sp_rename 'AspNetUsers.PhoneNumberConfirmed', 'IsPhoneNumberConfirmed', 'COLUMN';
                    IF EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID('AspNetUsers') AND name = 'TwoFactorEnabled')
                        EXEC sp_rename 'AspNetUsers.TwoFactorEnabled', 'IsTwoFactorEnabled', 'COLUMN';
                    IF EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID('AspNetUsers') AND name = 'LockoutEnabled')
                        EXEC sp_rename 'AspNetUsers.LockoutEnabled', 'IsLockoutEnabled', 'COLUMN';
                    IF EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID('AspNetUsers') AND name = 'LockoutEnd')
                        EXEC sp_rename 'AspNetUsers.LockoutEnd', 'LockoutEndDateUtc', 'COLUMN';

                    -- Drop non-clustered indexes, except those backing a key or unique constraint
                    DECLARE @sqlDropIdxAsp NVARCHAR(MAX) = N'';
                    SELECT @sqlDropIdxAsp += N'DROP INDEX ' + QUOTENAME(i.name) + N' ON AspNetUsers; '
                    FROM sys.indexes i
                    JOIN sys.tables t ON i.object_id = t.object_id
                    WHERE t.name = 'AspNetUsers' AND i.type_desc = 'NONCLUSTERED'
                      AND i.is_primary_key = 0 AND i.is_unique_constraint = 0;
                    IF @sqlDropIdxAsp <> N'' EXEC(@sqlDropIdxAsp);

                    EXEC sp_rename 'AspNetUsers', 'Users';
                END");

            // ======================================================
            // STEP 3 — Create native Roles table and migrate data
            // ======================================================

            // 3a. Create native Roles table (replaces both AbpRoles and AspNetRoles)
            migrationBuilder.Sql(@"
                IF OBJECT_ID('Roles','U') IS NULL
                BEGIN
                    CREATE TABLE [Roles] (
                        [Id]                   bigint         IDENTITY(1,1) NOT NULL,
                        [TenantId]             int            NULL,
                        [Name]                 nvarchar(32)   NOT NULL,
                        [NormalizedName]       nvarchar(32)   NOT NULL,
                        [DisplayName]          nvarchar(64)   NOT NULL DEFAULT '',
                        [IsStatic]             bit            NOT NULL DEFAULT 0,
                        [IsDefault]            bit            NOT NULL DEFAULT 0,
                        [Description]          nvarchar(max)  NULL,
                        [ConcurrencyStamp]     nvarchar(128)  NULL,
                        [CreationTime]         datetime2      NOT NULL DEFAULT GETUTCDATE(),
                        [CreatorUserId]        bigint         NULL,
                        [LastModificationTime] datetime2      NULL,
                        [LastModifierUserId]   bigint         NULL,
                        [IsDeleted]            bit            NOT NULL DEFAULT 0,
                        [DeletionTime]         datetime2      NULL,
                        [DeleterUserId]        bigint         NULL,
                        CONSTRAINT PK_Roles PRIMARY KEY ([Id])
                    );
                END");

            // 3b. Copy AbpRoles → Roles (only if AbpRoles still exists; skips ids already present)
            migrationBuilder.Sql(@"
                IF OBJECT_ID('AbpRoles','U') IS NOT NULL
                BEGIN
                    DECLARE @insertAbpRoles NVARCHAR(MAX) = N'
                        SET IDENTITY_INSERT [Roles] ON;
                        INSERT INTO [Roles]
                            (Id, TenantId, Name, NormalizedName, DisplayName, IsStatic, IsDefault,
                             Description, ConcurrencyStamp,
                             CreationTime, CreatorUserId, LastModificationTime, LastModifierUserId,
                             IsDeleted, DeletionTime, DeleterUserId)
                        SELECT
                            CAST(Id AS bigint),
                            TenantId,
                            Name,
                            NormalizedName,
                            ISNULL(DisplayName, Name),
                            IsStatic,
                            IsDefault,
                            Description,
                            ConcurrencyStamp,
                            CreationTime,
                            CreatorUserId,
                            LastModificationTime,
                            LastModifierUserId,
                            IsDeleted,
                            DeletionTime,
                            DeleterUserId
                        FROM AbpRoles
                        WHERE NOT EXISTS (SELECT 1 FROM [Roles] r2 WHERE r2.Id = CAST(AbpRoles.Id AS bigint));
                        SET IDENTITY_INSERT [Roles] OFF;';
                    EXEC(@insertAbpRoles);

                    DECLARE @maxRoleId bigint = ISNULL((SELECT MAX(Id) FROM [Roles]), 0);
                    DBCC CHECKIDENT ('Roles', RESEED, @maxRoleId);
                END");

            // 3c. Copy AspNetRoles → Roles (only if AspNetRoles still exists and not already copied)
            migrationBuilder.Sql(@"
                IF OBJECT_ID('AspNetRoles','U') IS NOT NULL
                BEGIN
                    DECLARE @insertAspRoles NVARCHAR(MAX) = N'
                        SET IDENTITY_INSERT [Roles] ON;
                        INSERT INTO [Roles]
                            (Id, Name, NormalizedName, DisplayName, ConcurrencyStamp,
                             CreationTime, CreatorUserId, LastModificationTime, LastModifierUserId,
                             IsDeleted, DeletionTime, DeleterUserId)
                        SELECT
                            CAST(Id AS bigint),
                            Name,
                            ISNULL(NormalizedName, UPPER(Name)),
                            ISNULL(Name, ''''),
                            ConcurrencyStamp,
                            ISNULL(CreationTime, GETUTCDATE()),
                            CreatorUserId,
                            LastModificationTime,
                            LastModifierUserId,
                            ISNULL(IsDeleted, 0),
                            DeletionTime,
                            DeleterUserId
                        FROM AspNetRoles
                        WHERE NOT EXISTS (SELECT 1 FROM [Roles] r2 WHERE r2.Id = CAST(AspNetRoles.Id AS bigint));
                        SET IDENTITY_INSERT [Roles] OFF;';
                    EXEC(@insertAspRoles);

                    DECLARE @maxRoleId2 bigint = ISNULL((SELECT MAX(Id) FROM [Roles]), 0);
                    DBCC CHECKIDENT ('Roles', RESEED, @maxRoleId2);
                END");

            // 3d. Drop AbpPermissions + old role tables
            migrationBuilder.Sql("IF OBJECT_ID('AbpPermissions','U')         IS NOT NULL DROP TABLE AbpPermissions;");
            // DROP TABLE fails while any foreign key still references the table. The named
            // CompanyUsers and CompanyRole keys and the keys on the user-role tables were removed
            // earlier, and any other key still pointing here makes this batch fail. The rows were
            // copied by 3b with their ids kept, so old RoleId values in CompanyUsers, CompanyRole
            // and the user-role tables still match Roles.Id.
            migrationBuilder.Sql("IF OBJECT_ID('AbpRoles','U')    IS NOT NULL DROP TABLE AbpRoles;");
            // An AspNetRoles row whose id was already in Roles was skipped by 3c. For example,
            // with id 3 in both legacy tables, Roles keeps the AbpRoles row, and the AspNet row
            // for id 3 is lost when this table goes.
            migrationBuilder.Sql("IF OBJECT_ID('AspNetRoles','U') IS NOT NULL DROP TABLE AspNetRoles;");

            // ======================================================
            // STEP 4 — Drop legacy ABP settings / infra tables
            // ======================================================
            // First drop any remaining FK constraints referencing Abp* tables
            migrationBuilder.Sql(@"
                DECLARE @dropAbpFKs NVARCHAR(MAX) = N'';
                SELECT @dropAbpFKs += N'ALTER TABLE ' + QUOTENAME(t.name) + N' DROP CONSTRAINT ' + QUOTENAME(fk.name) + N'; '
                FROM sys.foreign_keys fk
                JOIN sys.tables t  ON fk.parent_object_id     = t.object_id
                JOIN sys.tables rt ON fk.referenced_object_id = rt.object_id
                WHERE t.name LIKE 'Abp%' AND rt.name LIKE 'Abp%';
                IF @dropAbpFKs <> N'' EXEC(@dropAbpFKs);");

            // The cleanup just above only removes foreign keys where both tables are named Abp%,
            // so a key from a non-Abp table into one of these tables is still there and would make
            // that table's drop fail. Settings rows are discarded.
            migrationBuilder.Sql("IF OBJECT_ID('AbpSettings','U')                   IS NOT NULL DROP TABLE AbpSettings;");
            // Background job rows are discarded with the table.
            migrationBuilder.Sql("IF OBJECT_ID('AbpBackgroundJobs','U')             IS NOT NULL DROP TABLE AbpBackgroundJobs;");
            // Feature rows are discarded with the table, and Up creates no native feature table.
            migrationBuilder.Sql("IF OBJECT_ID('AbpFeatures','U')                   IS NOT NULL DROP TABLE AbpFeatures;");
            // AbpTenants is kept until the native Tenants table exists and its rows are copied,
            // with their Id values, so the TenantId values in Roles and Users keep their tenant.
            // It is dropped then.
            // Edition rows are deleted with no native replacement.
            migrationBuilder.Sql("IF OBJECT_ID('AbpEditions','U')                   IS NOT NULL DROP TABLE AbpEditions;");
            // The membership table goes before AbpOrganizationUnits. Foreign keys between Abp
            // tables are already gone, so no constraint between these two forces that order.
            migrationBuilder.Sql("IF OBJECT_ID('AbpUserOrganizationUnits','U')      IS NOT NULL DROP TABLE AbpUserOrganizationUnits;");
            // Organization unit rows are discarded; Up creates no native replacement.
            migrationBuilder.Sql("IF OBJECT_ID('AbpOrganizationUnits','U')          IS NOT NULL DROP TABLE AbpOrganizationUnits;");
            // Language texts are dropped along with their rows.
            migrationBuilder.Sql("IF OBJECT_ID('AbpLanguageTexts','U')              IS NOT NULL DROP TABLE AbpLanguageTexts;");
            // Languages are dropped as well, and Up creates no native localisation table.
            migrationBuilder.Sql("IF OBJECT_ID('AbpLanguages','U')                  IS NOT NULL DROP TABLE AbpLanguages;");
            // Tenant notification rows are discarded; the native Tenants table created later
            // receives no notification data.
            migrationBuilder.Sql("IF OBJECT_ID('AbpTenantNotifications','U')        IS NOT NULL DROP TABLE AbpTenantNotifications;");
            // User notification rows are discarded with the table.
            migrationBuilder.Sql("IF OBJECT_ID('AbpUserNotifications','U')          IS NOT NULL DROP TABLE AbpUserNotifications;");
            // Nothing from AbpAuditLogs is copied, so the native AuditLogs table created later in
            // Up holds no legacy entries.
            migrationBuilder.Sql("IF OBJECT_ID('AbpAuditLogs','U')                  IS NOT NULL DROP TABLE AbpAuditLogs;");
            // Entity change history is removed in three tables: property changes, then changes,
            // then change sets.
            migrationBuilder.Sql("IF OBJECT_ID('AbpEntityPropertyChanges','U')      IS NOT NULL DROP TABLE AbpEntityPropertyChanges;");
            // Change rows are discarded; their property changes are already gone.
            migrationBuilder.Sql("IF OBJECT_ID('AbpEntityChanges','U')              IS NOT NULL DROP TABLE AbpEntityChanges;");
            // Change sets are the last of the history tables to go.
            migrationBuilder.Sql("IF OBJECT_ID('AbpEntityChangeSets','U')           IS NOT NULL DROP TABLE AbpEntityChangeSets;");
            // Dynamic property values go before the property definitions that follow.
            migrationBuilder.Sql("IF OBJECT_ID('AbpDynamicPropertyValues','U')      IS NOT NULL DROP TABLE AbpDynamicPropertyValues;");
            // Entity property values are discarded with the table.
            migrationBuilder.Sql("IF OBJECT_ID('AbpDynamicEntityPropertyValues','U') IS NOT NULL DROP TABLE AbpDynamicEntityPropertyValues;");
            // Entity property definitions are dropped after their values.
            migrationBuilder.Sql("IF OBJECT_ID('AbpDynamicEntityProperties','U')    IS NOT NULL DROP TABLE AbpDynamicEntityProperties;");
            // Dynamic property definitions are dropped last of this group.
            migrationBuilder.Sql("IF OBJECT_ID('AbpDynamicProperties','U')          IS NOT NULL DROP TABLE AbpDynamicProperties;");
            // Webhook send attempts are removed first among the webhook tables.
            migrationBuilder.Sql("IF OBJECT_ID('AbpWebhookSendAttempts','U')        IS NOT NULL DROP TABLE AbpWebhookSendAttempts;");
            // Webhook subscriptions are discarded with the table.
            migrationBuilder.Sql("IF OBJECT_ID('AbpWebhookSubscriptions','U')       IS NOT NULL DROP TABLE AbpWebhookSubscriptions;");
            // Webhook events are dropped after their send attempts.
            migrationBuilder.Sql("IF OBJECT_ID('AbpWebhookEvents','U')              IS NOT NULL DROP TABLE AbpWebhookEvents;");
            // AbpAuditLogActions is dropped after AbpAuditLogs. With the Abp-to-Abp foreign keys
            // removed at the start of this step, the order of these drops does not have to follow
            // their references.
            migrationBuilder.Sql("IF OBJECT_ID('AbpAuditLogActions','U')            IS NOT NULL DROP TABLE AbpAuditLogActions;");

            // ======================================================
            // STEP 5 — Widen int → long for RoleId columns
            // NOTE: FKs were dropped in STEP 1, so we can safely ALTER.
            // ======================================================

            // 5a. CompanyUsers.RoleId: int → bigint
            migrationBuilder.Sql(@"
                IF EXISTS (
                    SELECT 1 FROM sys.columns c
                    JOIN sys.tables t ON c.object_id = t.object_id
                    WHERE t.name = 'CompanyUsers' AND c.name = 'RoleId'
                      AND c.system_type_id = 56  -- 56 = int
                )
                BEGIN
                    -- Drop any index on RoleId before altering the column type
                    IF EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_CompanyUsers_RoleId'
                               AND object_id = OBJECT_ID('CompanyUsers'))
                        DROP INDEX IX_CompanyUsers_RoleId ON CompanyUsers;

                    ALTER TABLE CompanyUsers ALTER COLUMN RoleId bigint NULL;

                    -- Recreate the index
                    CREATE INDEX IX_CompanyUsers_RoleId ON CompanyUsers(RoleId);
                END");

            // 5b. CompanyRole.RoleId: int → bigint  (part of composite PK CompanyId+RoleId)
            migrationBuilder.Sql(@"
                IF EXISTS (
                    SELECT 1 FROM sys.columns c
                    JOIN sys.tables t ON c.object_id = t.object_id
                    WHERE t.name = 'CompanyRole' AND c.name = 'RoleId'
                      AND c.system_type_id = 56
                )
                BEGIN
                    -- Drop PK (includes RoleId) and any index on RoleId
                    IF EXISTS (SELECT 1 FROM sys.key_constraints
                               WHERE name = 'PK_CompanyRole' AND parent_object_id = OBJECT_ID('CompanyRole'))
                        ALTER TABLE CompanyRole DROP CONSTRAINT PK_CompanyRole;

                    IF EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_CompanyRole_RoleId'
                               AND object_id = OBJECT_ID('CompanyRole'))
                        DROP INDEX IX_CompanyRole_RoleId ON CompanyRole;

                    ALTER TABLE CompanyRole ALTER COLUMN RoleId bigint NOT NULL;

                    -- Recreate PK and index
                    ALTER TABLE CompanyRole ADD CONSTRAINT PK_CompanyRole PRIMARY KEY (CompanyId, RoleId);
                    CREATE INDEX IX_CompanyRole_RoleId ON CompanyRole(RoleId);
                END");

            // ======================================================
            // Create UserRoles table (replaces AbpUserRoles + AspNetUserRoles)
            // ======================================================
            migrationBuilder.Sql(@"
                IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'UserRoles')
                BEGIN
                    CREATE TABLE UserRoles (
                        UserId bigint NOT NULL,
                        RoleId bigint NOT NULL,
                        CONSTRAINT PK_UserRoles PRIMARY KEY (UserId, RoleId),
                        CONSTRAINT FK_UserRoles_Users_UserId
                            FOREIGN KEY (UserId) REFERENCES Users(Id) ON DELETE CASCADE,
                        CONSTRAINT FK_UserRoles_Roles_RoleId
                            FOREIGN KEY (RoleId) REFERENCES Roles(Id) ON DELETE CASCADE
                    );
                END");

            // Copy the legacy user-role links into UserRoles, then drop the legacy tables.
            migrationBuilder.Sql(@"
                IF OBJECT_ID('AbpUserRoles','U') IS NOT NULL
                BEGIN
                    EXEC(N'
                        INSERT INTO UserRoles (UserId, RoleId)
                        SELECT DISTINCT CAST(ur.UserId AS bigint), CAST(ur.RoleId AS bigint)
                        FROM AbpUserRoles ur
                        WHERE NOT EXISTS (SELECT 1 FROM UserRoles x
                                          WHERE x.UserId = CAST(ur.UserId AS bigint)
                                            AND x.RoleId = CAST(ur.RoleId AS bigint));');
                    DROP TABLE AbpUserRoles;
                END");

            // This runs after the AbpUserRoles copy, so a pair found in both legacy tables is
            // inserted once. For example, if (UserId 5, RoleId 2) is in each, the first batch
            // inserts it and NOT EXISTS skips it here. DISTINCT removes repeats within this table,
            // so the copy does not collide with PK_UserRoles. Each pair must match an existing
            // Users.Id and Roles.Id, or the foreign keys on UserRoles reject the insert. The copy
            // is passed as a string to EXEC, so it is compiled only when AspNetUserRoles exists.
            migrationBuilder.Sql(@"
                IF OBJECT_ID('AspNetUserRoles','U') IS NOT NULL
                BEGIN
                    EXEC(N'
                        INSERT INTO UserRoles (UserId, RoleId)
                        SELECT DISTINCT CAST(ur.UserId AS bigint), CAST(ur.RoleId AS bigint)
                        FROM AspNetUserRoles ur
                        WHERE NOT EXISTS (SELECT 1 FROM UserRoles x
                                          WHERE x.UserId = CAST(ur.UserId AS bigint)
                                            AND x.RoleId = CAST(ur.RoleId AS bigint));');
                    DROP TABLE AspNetUserRoles;
                END");

            // ======================================================
            // Create native Tenants table
            // We create a new native Tenants table so the entity can be mapped
            // independently of the deleted Abp* infrastructure.
            // ======================================================
            migrationBuilder.Sql(@"
                IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'Tenants')
                BEGIN
                    CREATE TABLE Tenants (
                        Id            int          IDENTITY(1,1) NOT NULL,
                        TenancyName   nvarchar(64) NULL,
                        Name          nvarchar(128) NULL,
                        IsActive      bit          NOT NULL DEFAULT 1,
                        CreationTime  datetime2    NOT NULL DEFAULT GETUTCDATE(),
                        CONSTRAINT PK_Tenants PRIMARY KEY (Id)
                    );
                END");

            // Copy AbpTenants → Tenants (skips ids already present), then drop AbpTenants
            migrationBuilder.Sql(@"
                IF OBJECT_ID('AbpTenants','U') IS NOT NULL
                BEGIN
                    EXEC(N'
                        SET IDENTITY_INSERT Tenants ON;
                        INSERT INTO Tenants (Id, TenancyName, Name, IsActive, CreationTime)
                        SELECT Id, TenancyName, Name, IsActive, CreationTime
                        FROM AbpTenants
                        WHERE NOT EXISTS (SELECT 1 FROM Tenants t2 WHERE t2.Id = AbpTenants.Id);
                        SET IDENTITY_INSERT Tenants OFF;');
                    DROP TABLE AbpTenants;
                END");

            // ======================================================
            // Create RolePermissions table with long RoleId
            // The table may already exist as int → widen it.
            // ======================================================
            migrationBuilder.Sql(@"
                IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'RolePermissions')
                BEGIN
                    CREATE TABLE RolePermissions (
                        Id        int          IDENTITY(1,1) NOT NULL,
                        RoleId    bigint       NOT NULL,
                        Name      nvarchar(128) NOT NULL,
                        IsGranted bit          NOT NULL DEFAULT 1,
                        CONSTRAINT PK_RolePermissions PRIMARY KEY (Id),
                        CONSTRAINT FK_RolePermissions_Roles_RoleId
                            FOREIGN KEY (RoleId) REFERENCES Roles(Id) ON DELETE CASCADE
                    );
                    CREATE INDEX IX_RolePermissions_RoleId ON RolePermissions(RoleId);
                END");

            // Widen RolePermissions.RoleId from int → bigint
            migrationBuilder.Sql(@"
                IF EXISTS (
                    SELECT 1 FROM sys.columns c
                    JOIN sys.tables t ON c.object_id = t.object_id
                    WHERE t.name = 'RolePermissions' AND c.name = 'RoleId'
                      AND c.system_type_id = 56
                )
                BEGIN
                    -- Drop existing FK first
                    DECLARE @fkRPFix NVARCHAR(256);
                    SELECT TOP 1 @fkRPFix = name FROM sys.foreign_keys
                    WHERE parent_object_id = OBJECT_ID('RolePermissions');
                    IF @fkRPFix IS NOT NULL
                        EXEC('ALTER TABLE RolePermissions DROP CONSTRAINT [' + @fkRPFix + ']');

                    ALTER TABLE RolePermissions ALTER COLUMN RoleId bigint NOT NULL;
                END");

            // Recreate FK on RolePermissions.RoleId → Roles
            migrationBuilder.Sql(@"
                IF NOT EXISTS (
                    SELECT 1 FROM sys.foreign_keys
                    WHERE parent_object_id  = OBJECT_ID('RolePermissions')
                      AND referenced_object_id = OBJECT_ID('Roles')
                )
                AND OBJECT_ID('RolePermissions','U') IS NOT NULL
                    ALTER TABLE RolePermissions ADD CONSTRAINT FK_RolePermissions_Roles_RoleId
                        FOREIGN KEY (RoleId) REFERENCES Roles(Id) ON DELETE CASCADE;");

            // ======================================================
            // Create native AuditLogs table
            // Replaces the dropped AbpAuditLogs table.
            // ======================================================
            migrationBuilder.Sql(@"
                IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'AuditLogs')
                BEGIN
                    CREATE TABLE AuditLogs (
                        Id            bigint   IDENTITY(1,1) NOT NULL,
                        UserId        bigint   NULL,
                        MethodName    nvarchar(max) NULL,
                        ServiceName   nvarchar(max) NULL,
                        ExecutionTime datetime2 NOT NULL,
                        CONSTRAINT PK_AuditLogs PRIMARY KEY (Id)
                    );
                END");

            // ======================================================
            // Re-create FKs from CompanyUsers to new tables
            // (FKs were dropped in STEP 1 because target tables changed)
            // ======================================================
            migrationBuilder.Sql(@"
                IF NOT EXISTS (SELECT 1 FROM sys.foreign_keys WHERE name = 'FK_CompanyUsers_Users_UserId')
                    ALTER TABLE CompanyUsers ADD CONSTRAINT FK_CompanyUsers_Users_UserId
                        FOREIGN KEY (UserId) REFERENCES Users(Id);");

            // A new constraint is checked against existing rows by default, so every non-NULL
            // CompanyUsers.RoleId must already match a Roles.Id or this ALTER fails. The role
            // copies in STEP 3 keep the original ids, which lets old values match. No ON DELETE
            // action is given, so deleting a role that is still referenced here is rejected.
            migrationBuilder.Sql(@"
                IF NOT EXISTS (SELECT 1 FROM sys.foreign_keys WHERE name = 'FK_CompanyUsers_Roles_RoleId')
                    ALTER TABLE CompanyUsers ADD CONSTRAINT FK_CompanyUsers_Roles_RoleId
                        FOREIGN KEY (RoleId) REFERENCES Roles(Id);");

            // SQL Server requires both sides of a foreign key to have the same type, so this key
            // to the bigint Roles.Id depends on the widening done in 5b. Unlike the cascading keys
            // on UserRoles and RolePermissions, NO ACTION means a role must be removed from
            // CompanyRole before it can be deleted from Roles.
            migrationBuilder.Sql(@"
                IF NOT EXISTS (SELECT 1 FROM sys.foreign_keys WHERE name = 'FK_CompanyRole_Roles_RoleId')
                    ALTER TABLE CompanyRole ADD CONSTRAINT FK_CompanyRole_Roles_RoleId
                        FOREIGN KEY (RoleId) REFERENCES Roles(Id) ON DELETE NO ACTION;");
        }

        // ── Down (partial – data loss is inevitable after rename + drop) ─────
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // EF-based rollback is destructive once legacy tables are dropped.
            // We only restore the minimum: rename Users back to AbpUsers / Roles back to AbpRoles.
            migrationBuilder.Sql("IF OBJECT_ID('UserRoles','U') IS NOT NULL DROP TABLE UserRoles;");

            // Only PasswordHash is renamed back, which undoes the column rename in 2a. The column
            // renames from 2b stay, and the indexes dropped before the rename are not recreated.
            // sp_rename leaves constraint names as they are, so keys added by Up, such as
            // FK_CompanyUsers_Users_UserId, keep their names and now reference AbpUsers. The whole
            // block is skipped if AbpUsers already exists.
            migrationBuilder.Sql(@"
                IF OBJECT_ID('Users','U') IS NOT NULL AND OBJECT_ID('AbpUsers','U') IS NULL
                BEGIN
                    IF EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID('Users') AND name = 'PasswordHash')
                        EXEC sp_rename 'Users.PasswordHash', 'Password', 'COLUMN';
                    EXEC sp_rename 'Users', 'AbpUsers';
                END");

            // Roles goes back under the old name with all its rows, including any copied from
            // AspNetRoles. Tenants, AuditLogs, RolePermissions and the widened bigint RoleId
            // columns stay as Up left them, and none of the dropped Abp tables is recreated.
            migrationBuilder.Sql(@"
                IF OBJECT_ID('Roles','U') IS NOT NULL AND OBJECT_ID('AbpRoles','U') IS NULL
                    EXEC sp_rename 'Roles', 'AbpRoles';");
        }
    }
}
