using CytaVex.Authorization;
using CytaVex.Authorization.Roles;
using CytaVex.Authorization.Users;
using CytaVex.Collaboration;
using CytaVex.Notifications;
using CytaVex.Print;
using CytaVex.Validations;
using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Files;
using CytaVex.Realtime;
using CytaVex.Infrastructure;
using CytaVex.MultiTenancy;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Text.Json;

namespace CytaVex.EntityFrameworkCore
{
    public class PlatformDbContext : DbContext, IEntityChangeLog
    {
        private readonly ICurrentCompany? _currentCompany;
        private readonly ICurrentUser? _currentUser;
        private readonly IEnumerable<IDbModelContributor>? _modelContributors;

        /// <summary>
        /// Returns the row-level changes recorded since the last drain and clears the buffer.
        /// </summary>
        public IReadOnlyList<EntityChange> DrainChanges()
        {
            // An empty buffer returns a shared empty array, with no allocation.
            if (_recordedChanges.Count == 0)
                return Array.Empty<EntityChange>();

            // The array is a copy, so clearing the buffer does not affect what the caller
            // receives.
            var result = _recordedChanges.ToArray();
            _recordedChanges.Clear();
            return result;
        }

        // Entities registered here after Context.Remove(entity) are deleted physically on
        // SaveChanges instead of being converted into a soft delete.
        internal readonly HashSet<object> HardDeleteEntities = new();
        /// <summary>
        /// This buffer grows with every save until DrainChanges is called.
        /// </summary>
        private readonly List<EntityChange> _recordedChanges = new();
        /// <summary>
        /// The audit rows and change records of this save whose entity's key the database
        /// generates: they get the stored key once the insert ran.
        /// </summary>
        private readonly List<(Microsoft.EntityFrameworkCore.ChangeTracking.PropertyEntry Key, AuditLog Row, int Change)> _awaitingStoredKeys = new();

        public PlatformDbContext(DbContextOptions<PlatformDbContext> options,
                                 ICurrentCompany currentCompany,
                                 ICurrentUser currentUser,
                                 IEnumerable<IDbModelContributor>? modelContributors = null)
            : base(options)
        {
            _currentCompany = currentCompany;
            _currentUser = currentUser;
            _modelContributors = modelContributors;
        }

        // For migrations and seeding only — no tenancy context
        public PlatformDbContext(DbContextOptions<PlatformDbContext> options,
                                 IEnumerable<IDbModelContributor>? modelContributors = null)
            : base(options)
        {
            // This constructor sets no current user, so audit and creator fields stay null and
            // creation and deletion audit rows are skipped.
            _currentCompany = new CurrentCompany(); // No company context for migrations
            _modelContributors = modelContributors;
        }

        public DbSet<User> Users { get; set; } = null!;
        public DbSet<Role> Roles { get; set; } = null!;
        public DbSet<UserRole> UserRoles { get; set; } = null!;
        public DbSet<Tenant> Tenants { get; set; } = null!;
        public DbSet<RolePermission> RolePermissions { get; set; } = null!;
        public DbSet<AuditLog> AuditLogs { get; set; } = null!;
        public DbSet<Company.Company> Companies { get; set; } = null!;
        public DbSet<CompanyUser> CompanyUsers { get; set; } = null!;
        public DbSet<CytaVex.Files.File> Files { get; set; } = null!;
        public DbSet<NumberSequence> NumberSequences { get; set; } = null!;
        public DbSet<PrintTemplate> PrintTemplates { get; set; } = null!;
        public DbSet<PrintImage> PrintImages { get; set; } = null!;
        public DbSet<CompanyDocument> CompanyDocuments { get; set; } = null!;

        // Per-user "I dismissed this shell notification" marker (server-synced)
        public DbSet<ShellNotificationRead> ShellNotificationReads { get; set; } = null!;

        // Collaboration: assignments (handoff) + comments + mentions
        public DbSet<EntityAssignment> EntityAssignments { get; set; } = null!;
        public DbSet<EntityComment> EntityComments { get; set; } = null!;
        public DbSet<EntityCommentMention> EntityCommentMentions { get; set; } = null!;

        // Validation System (human-in-the-loop approval)
        public DbSet<ValidationRule> ValidationRules { get; set; } = null!;
        public DbSet<ValidationRequest> ValidationRequests { get; set; } = null!;

        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            base.ConfigureConventions(configurationBuilder);

            // Set default precision for all decimals
            configurationBuilder.Properties<decimal>().HavePrecision(18, 2);

            // Remove the conventions that conflict with our explicit HasMany/WithMany configurations
            configurationBuilder.Conventions.Remove(typeof(Microsoft.EntityFrameworkCore.Metadata.Conventions.NonNullableReferencePropertyConvention));
            // With both conventions removed, non-nullable reference types no longer make
            // properties or navigations required on their own. Requiredness comes only from
            // explicit configuration.
            configurationBuilder.Conventions.Remove(typeof(Microsoft.EntityFrameworkCore.Metadata.Conventions.NonNullableNavigationConvention));
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            modelBuilder.Entity<User>(b =>
            {
                b.ToTable("Users");
                // These members are not mapped, so the Users table has no columns for them.
                b.Ignore(u => u.Email);
                b.Ignore(u => u.Password);
                b.Ignore(u => u.EmailConfirmed);
            });

            modelBuilder.Entity<Role>(b =>
            {
                b.ToTable("Roles");
            });

            modelBuilder.Entity<UserRole>(b =>
            {
                b.ToTable("UserRoles");
                // The composite key lets a user hold a given role only once.
                b.HasKey(ur => new { ur.UserId, ur.RoleId });
            });

            // Configure the one-to-many relationship between User and UserRole
            modelBuilder.Entity<User>()
                .HasMany(u => u.Roles)
                .WithOne()
                .HasForeignKey(ur => ur.UserId)
                .IsRequired();

            // ── Collaboration: one-owner-per-entity ──
            // At most ONE non-deleted Owner assignment per (company, subject). The filtered
            // unique index makes the database the arbiter of "one Owner" — a second live
            // Owner row is rejected at insert. A soft-deleted row no longer matches the
            // filter, so the previous owner can be soft-deleted before the new one is inserted.
            modelBuilder.Entity<EntityAssignment>(b =>
            {
                // A user can hold at most one live assignment per subject, whatever its role.
                b.HasIndex(a => new { a.CompanyId, a.SubjectType, a.SubjectId, a.UserId })
                 .HasFilter("[IsDeleted] = 0")
                 .IsUnique();
                b.HasIndex(a => new { a.CompanyId, a.SubjectType, a.SubjectId })
                 .HasFilter("[Role] = 0 AND [IsDeleted] = 0") // 0 == EntityAssignmentRole.Owner
                 .IsUnique()
                 .HasDatabaseName("UX_EntityAssignments_OneOwner");
                b.HasIndex(a => new { a.CompanyId, a.UserId, a.Role });
            });

            // ── Collaboration: comments + mentions query indexes ──
            modelBuilder.Entity<EntityComment>(b =>
            {
                b.HasIndex(c => new { c.CompanyId, c.SubjectType, c.SubjectId, c.CreationTime });
            });
            modelBuilder.Entity<EntityCommentMention>(b =>
            {
                b.HasIndex(m => new { m.CompanyId, m.UserId, m.ReadAt });
                // Cascade applies only to physical deletes. A soft-deleted comment is an update,
                // so its mentions stay in place.
                b.HasOne(m => m.Comment).WithMany().HasForeignKey(m => m.CommentId)
                    .OnDelete(DeleteBehavior.Cascade);
            });

            // Every entity of the domain (each carries its [Table] name) is in the model, also
            // those that no DbSet or contributor names.
            foreach (var type in typeof(User).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition
                         && t.IsDefined(typeof(System.ComponentModel.DataAnnotations.Schema.TableAttribute), inherit: false)))
                modelBuilder.Entity(type);

            // Apply model customizations from module contributors
            // Must be AFTER built-in configs so contributors can override/extend
            if (_modelContributors != null)
            {
                foreach (var contributor in _modelContributors)
                {
                    contributor.ConfigureModel(modelBuilder);
                }
            }

            // Apply company filters to all tenant entities
            foreach (var entityType in modelBuilder.Model.GetEntityTypes())
            {
                if (typeof(ICompanyEntity).IsAssignableFrom(entityType.ClrType))
                {
                    ApplyCompanyFilter(modelBuilder, entityType.ClrType);
                }
                else if (typeof(ISoftDelete).IsAssignableFrom(entityType.ClrType))
                {
                    // Non-tenant soft-delete entity (no CompanyId): hide rows marked IsDeleted.
                    ApplySoftDeleteFilter(modelBuilder, entityType.ClrType);
                }
            }

            // Configure RolePermission
            modelBuilder.Entity<RolePermission>()
                .HasOne(rp => rp.Role)
                .WithMany(r => r.Permissions)
                .HasForeignKey(rp => rp.RoleId)
                .OnDelete(DeleteBehavior.Cascade);

            // Configure Company Many-to-Many with CompanyUser
            modelBuilder.Entity<CompanyUser>()
                .HasKey(uc => new { uc.UserId, uc.CompanyId });

            modelBuilder.Entity<CompanyUser>()
                .HasOne(uc => uc.User)
                .WithMany(u => u.CompanyUsers)
                .HasForeignKey(uc => uc.UserId)
                .OnDelete(DeleteBehavior.NoAction);

            modelBuilder.Entity<CompanyUser>()
                .HasOne(uc => uc.Company)
                .WithMany(c => c.CompanyUsers)
                .HasForeignKey(uc => uc.CompanyId)
                .OnDelete(DeleteBehavior.NoAction);

            // Role assigned to the user within the company.
            modelBuilder.Entity<CompanyUser>()
                .HasOne(uc => uc.UserRole)
                .WithMany()
                .HasForeignKey(uc => uc.RoleId)
                .OnDelete(DeleteBehavior.NoAction);

            modelBuilder.Entity<Company.Company>()
                .HasMany(c => c.Roles)
                .WithMany(r => r.Companies)
                .UsingEntity<Dictionary<string, object>>(
                    "CompanyRole",
                    j => j
                        .HasOne<Role>()
                        .WithMany()
                        .HasForeignKey("RoleId")
                        .OnDelete(DeleteBehavior.Restrict),
                    j => j
                        .HasOne<Company.Company>()
                        .WithMany()
                        .HasForeignKey("CompanyId")
                        .OnDelete(DeleteBehavior.Restrict));

            if (!Database.IsSqlServer())
                TranslateIndexFilters(modelBuilder);
            if (Database.IsNpgsql())
                ReadRowVersionsFromXmin(modelBuilder);
        }

        /// <summary>
        /// SQL Server writes a new rowversion on every change of a row. PostgreSQL has no such
        /// column, but its xmin system column changes with every write, so on the stand-in the
        /// RowVersion tokens read it.
        /// </summary>
        private static void ReadRowVersionsFromXmin(ModelBuilder modelBuilder)
        {
            var converter = new Microsoft.EntityFrameworkCore.Storage.ValueConversion.ValueConverter<byte[], uint>(
                value => BitConverter.ToUInt32(value, 0), value => BitConverter.GetBytes(value));
            foreach (var property in modelBuilder.Model.GetEntityTypes().SelectMany(entity => entity.GetDeclaredProperties())
                         .Where(property => property.Name == nameof(IHasConcurrencyToken.RowVersion) && property.ClrType == typeof(byte[])))
            {
                property.SetColumnName("xmin");
                property.SetColumnType("xid");
                property.SetValueConverter(converter);
            }
        }

        /// <summary>
        /// The filtered indexes are written in T-SQL ([Column], bit compared with 0/1). On another
        /// provider (the PostgreSQL stand-in) the identifiers are quoted its way and a bit
        /// comparison becomes a boolean one.
        /// </summary>
        private static void TranslateIndexFilters(ModelBuilder modelBuilder)
        {
            foreach (var entityType in modelBuilder.Model.GetEntityTypes())
            {
                foreach (var index in entityType.GetIndexes())
                {
                    var filter = index.GetFilter();
                    if (string.IsNullOrEmpty(filter)) continue;
                    filter = System.Text.RegularExpressions.Regex.Replace(filter, @"\[(\w+)\]\s*(=|<>)\s*([01])\b", m =>
                        entityType.FindProperty(m.Groups[1].Value)?.ClrType == typeof(bool)
                            ? $"[{m.Groups[1].Value}] {m.Groups[2].Value} {(m.Groups[3].Value == "1" ? "true" : "false")}"
                            : m.Value);
                    index.SetFilter(System.Text.RegularExpressions.Regex.Replace(filter, @"\[(\w+)\]", "\"$1\""));
                }
            }
        }

        /// <summary>
        /// Adds a global query filter that hides rows where <see cref="ISoftDelete.IsDeleted"/>
        /// is true, for soft-delete entities without a CompanyId. Only one query filter applies
        /// per entity type, so this is called per matching entity type.
        /// </summary>
        private void ApplySoftDeleteFilter(ModelBuilder modelBuilder, Type entityType)
        {
            // Reflection is needed because SetSoftDeleteFilter's generic constraint needs a
            // compile-time type. nameof keeps the lookup in step with a rename.
            typeof(PlatformDbContext).GetMethod(nameof(SetSoftDeleteFilter), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
                .MakeGenericMethod(entityType)
                .Invoke(this, new object[] { modelBuilder });
        }

        private void ApplyCompanyFilter(ModelBuilder modelBuilder, Type entityType)
        {
            typeof(PlatformDbContext).GetMethod(nameof(SetCompanyFilter), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
                .MakeGenericMethod(entityType)
                .Invoke(this, new object[] { modelBuilder });
        }

        private void SetSoftDeleteFilter<TEntity>(ModelBuilder modelBuilder) where TEntity : class, ISoftDelete
        {
            modelBuilder.Entity<TEntity>().HasQueryFilter(e => !e.IsDeleted);
        }

        /// <summary>
        /// This is public so the query-filter expressions can read it from the context.
        /// </summary>
        public Guid? CurrentCompanyId => _currentCompany?.CompanyId;

        private void SetCompanyFilter<TEntity>(ModelBuilder modelBuilder) where TEntity : class, ICompanyEntity
        {
            // Both conditions go into one expression because a second unnamed HasQueryFilter call
            // on the same type would replace the first.
            if (typeof(ISoftDelete).IsAssignableFrom(typeof(TEntity)))
            {
                // Tenant-owned soft-delete entities: a company filter AND not-deleted.
                modelBuilder.Entity<TEntity>()
                    .HasQueryFilter(e => e.CompanyId == CurrentCompanyId && !((ISoftDelete)e).IsDeleted);
            }
            else
            {
                // Tenant-owned hard-delete entities (no soft-delete support).
                modelBuilder.Entity<TEntity>()
                    .HasQueryFilter(e => e.CompanyId == CurrentCompanyId);
            }
        }

        /// <summary>
        /// The queries and saves of this context take turns (see <see cref="ContextTurns"/>): a
        /// screen's commands and its reloads share the context of the screen's scope.
        /// </summary>
        internal ContextTurns Turns { get; } = new();

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            base.OnConfiguring(optionsBuilder);
            optionsBuilder.ReplaceService<Microsoft.EntityFrameworkCore.Query.IAsyncQueryProvider, TurnTakingQueryProvider>();
        }

        public override int SaveChanges() => Turns.Run(() =>
        {
            var recorded = _recordedChanges.Count;
            try
            {
                ApplyCompanyId();
                ApplyAuditFields();
                var saved = base.SaveChanges();
                if (TakeStoredKeys()) base.SaveChanges();
                return saved;
            }
            catch
            {
                DiscardFailedSave(recorded);
                throw;
            }
        });

        public override Task<int> SaveChangesAsync(CancellationToken cancellationToken = default) => Turns.RunAsync(async () =>
        {
            var recorded = _recordedChanges.Count;
            try
            {
                // ApplyCompanyId runs before ApplyAuditFields, so the cross-company check sees
                // deletions while they are still in the Deleted state, before soft deletes are turned
                // into updates.
                ApplyCompanyId();
                ApplyAuditFields();
                var saved = await base.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
                if (TakeStoredKeys()) await base.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
                return saved;
            }
            catch
            {
                DiscardFailedSave(recorded);
                throw;
            }
        });

        /// <summary>
        /// A save that failed (a row the database refused, a stale edit, a cross-company write)
        /// leaves nothing behind: the change tracker is emptied, with the audit rows and change
        /// records the save staged, so the next save of the same screen writes only its own changes
        /// instead of failing again on the refused ones. The screen reads its rows afresh.
        /// </summary>
        private void DiscardFailedSave(int recordedBefore)
        {
            ForgetChanges();
            _recordedChanges.RemoveRange(recordedBefore, _recordedChanges.Count - recordedBefore);
            _awaitingStoredKeys.Clear();
        }

        /// <summary>
        /// Once the insert ran, the audit rows and change records of new rows whose key the
        /// database generated take that stored key in place of the tracker's temporary one. True
        /// when there were any, so that the save writes those audit rows again.
        /// </summary>
        private bool TakeStoredKeys()
        {
            foreach (var (key, row, change) in _awaitingStoredKeys)
            {
                row.EntityId = key.CurrentValue?.ToString();
                _recordedChanges[change] = _recordedChanges[change] with { EntityId = row.EntityId ?? string.Empty };
            }
            var any = _awaitingStoredKeys.Count > 0;
            _awaitingStoredKeys.Clear();
            return any;
        }

        /// <summary>Empties the change tracker: the rows read so far are read again when needed.</summary>
        internal void ForgetChanges()
        {
            ChangeTracker.Clear();
            HardDeleteEntities.Clear();
        }

        private void ApplyCompanyId()
        {
            var currentCompanyId = _currentCompany?.CompanyId;

            // ── Tenancy write-through guardrail ──
            // Modified/deleted rows must belong to the current company; new rows may not be
            // inserted for another company, and new rows without a CompanyId are stamped with
            // the current one.
            foreach (var entry in ChangeTracker.Entries<ICompanyEntity>())
            {
                switch (entry.State)
                {
                    case EntityState.Deleted:
                    case EntityState.Modified:
                        // The check is skipped when either id is null. With no current company,
                        // rows of any company may be changed or deleted.
                        if (entry.Entity.CompanyId.HasValue && currentCompanyId.HasValue
                            && entry.Entity.CompanyId != currentCompanyId)
                        {
                            throw new InvalidOperationException(
                                $"Cross-company write rejected: {entry.Entity.GetType().Name} belongs to " +
                                $"company {entry.Entity.CompanyId}, current company is {currentCompanyId}.");
                        }
                        break;

                    case EntityState.Added:
                        // A NEW row whose CompanyId is ALREADY set must not name a company other
                        // than the one currently operating.
                        if (entry.Entity.CompanyId.HasValue && currentCompanyId.HasValue
                            && entry.Entity.CompanyId != currentCompanyId)
                        {
                            throw new InvalidOperationException(
                                $"Cross-company write rejected: cannot insert {entry.Entity.GetType().Name} " +
                                $"for company {entry.Entity.CompanyId} while operating as company {currentCompanyId}.");
                        }

                        // A NEW row with no CompanyId is stamped with the current company.
                        if (!entry.Entity.CompanyId.HasValue)
                        {
                            // With no current company, this assigns null and the row is inserted
                            // without a company.
                            entry.Entity.CompanyId = currentCompanyId;
                        }
                        break;
                }
            }
        }

        // ── Row-level change buffer (Notification Engine) ──
        //
        // WriteFieldAudit is called from ApplyAuditFields, which runs in both SaveChanges
        // and SaveChangesAsync. Field-value diffing needs the ChangeTracker's OriginalValue.
        //
        // ChangeKind mapping:
        //   Added     -> AuditChangeKind.Created   ChangesJson = null
        //   Deleted   -> AuditChangeKind.Deleted   ChangesJson = null
        //   Modified  -> AuditChangeKind.Updated   ChangesJson = { "PropertyName": { "from": .., "to": .., "t": .. } }

        private void WriteFieldAudit(Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry entry, long? userId, DateTime now)
        {
            // Types excluded by the audit policy record nothing.
            if (!AuditPolicy.Audits(entry.Metadata.ClrType.Name))
                return;

            var tracked = new Dictionary<string, object?>();

            foreach (var propertyEntry in entry.Properties)
            {
                if (!propertyEntry.IsModified)
                    continue;

                if (AuditPolicy.ExcludedFields.Contains(propertyEntry.Metadata.Name))
                    continue;

                // A property may be flagged as modified although its value is unchanged.
                if (Equals(propertyEntry.OriginalValue, propertyEntry.CurrentValue))
                    continue;

                // Both values are coerced to bounded strings; a value-type tag ("t") is added
                // where AuditValueTypes knows one for the property.
                string? valueType = AuditValueTypes.Of(propertyEntry.Metadata.ClrType, propertyEntry.Metadata.Name);
                var diff = new Dictionary<string, object?>(3)
                {
                    ["from"] = CoerceAuditValue(propertyEntry.OriginalValue),
                    ["to"] = CoerceAuditValue(propertyEntry.CurrentValue),
                };
                if (valueType != null)
                    diff["t"] = valueType;
                tracked[propertyEntry.Metadata.Name] = diff;
            }

            // No tracked columns changed; nothing to record (e.g. modified row with only
            // ExcludedFields touched, or whose other properties happen to round-trip equal).
            if (tracked.Count == 0)
                return;

            // The diff is keyed by property name, and each value is a string already cut to at
            // most 256 characters.
            var changesJson = JsonSerializer.Serialize(tracked);

            AddAuditRow(entry, userId, now, AuditChangeKind.Updated, changesJson);
        }

        /// <summary>
        /// Writes one whole-entity audit row (creation or deletion) carrying no field diff.
        /// </summary>
        private void WriteGestureAudit(Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry entry, long? userId, DateTime now, AuditChangeKind kind)
        {
            // No row is written without a user.
            if (userId is null)
                return;

            // Types excluded by the audit policy get no row either.
            if (!AuditPolicy.Audits(entry.Metadata.ClrType.Name))
                return;

            AddAuditRow(entry, userId, now, kind, changesJson: null);
        }

        /// <summary>
        /// Stages one audit row (ChangeKind an AuditChangeKind name + Changes JSON) and records
        /// the matching row-level change. Per-field Updated rows carry a { "Field": {
        /// "from": .., "to": .. } } blob; whole-entity Created/Deleted rows carry changesJson
        /// = null.
        /// </summary>
        private void AddAuditRow(Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry entry, long? userId, DateTime now, AuditChangeKind kind, string? changesJson)
        {
            // Entities without an "Id" property are not audited.
            string? entityId;
            Microsoft.EntityFrameworkCore.ChangeTracking.PropertyEntry key;
            try
            {
                // Property throws when the entity has no "Id" property. The catch then skips both
                // the audit row and the change record. The value is read before the insert, so a
                // key the database generates is still temporary here: the save puts the stored key
                // in once the insert ran (TakeStoredKeys).
                key = entry.Property("Id");
                entityId = key.CurrentValue?.ToString();
            }
            catch
            {
                return;
            }

            var row = Set<AuditLog>().Add(new AuditLog
            {
                UserId = userId,
                ServiceName = "EntityChange",
                MethodName = entry.Metadata.ClrType.Name,
                ExecutionTime = now,
                EntityName = entry.Metadata.ClrType.Name,
                EntityId = entityId,
                ChangesJson = changesJson,
                ChangeKind = kind.ToString(),
                Origin = AuditOrigin.Current,
            }).Entity;

            // Row-level notification record: entity type + id + kind + user, handed out
            // through DrainChanges.
            _recordedChanges.Add(new EntityChange(
                entry.Metadata.ClrType.Name,
                entityId ?? string.Empty,
                kind.ToString(),
                userId));
            if (key.IsTemporary)
                _awaitingStoredKeys.Add((key, row, _recordedChanges.Count - 1));
        }

        private void ApplyAuditFields()
        {
            var currentUserId = _currentUser?.UserId;
            // One timestamp is shared by every entry and audit row of a single save.
            var now = DateTime.UtcNow;

            // ToList() to allow mutation during enumeration (entity state may change).
            foreach (var entry in ChangeTracker.Entries().ToList())
            {
                // The audit row is written before the switch below changes any state. A soft
                // delete is therefore logged as Deleted, not Updated. The LastModification stamps
                // set below also never appear in the field diff.
                if (entry.State == EntityState.Modified)
                    WriteFieldAudit(entry, currentUserId, now);
                else if (entry.State == EntityState.Added)
                    WriteGestureAudit(entry, currentUserId, now, AuditChangeKind.Created);
                else if (entry.State == EntityState.Deleted)
                    WriteGestureAudit(entry, currentUserId, now, AuditChangeKind.Deleted);

                switch (entry.State)
                {
                    case EntityState.Added:
                        if (entry.Entity is IAuditedEntity added)
                        {
                            // A CreationTime set by the caller is kept; only the default value is
                            // replaced.
                            if (added.CreationTime == default)
                                added.CreationTime = now;
                            // A creator set by the caller is kept.
                            added.CreatorUserId ??= currentUserId;
                        }
                        break;

                    case EntityState.Modified:
                        if (entry.Entity is IAuditedEntity modified)
                        {
                            modified.LastModificationTime = now;
                            modified.LastModifierUserId = currentUserId;
                        }
                        break;

                    case EntityState.Deleted:
                        // Two intents share EntityState.Deleted:
                        //   (a) Soft delete — entity is ISoftDelete; flip IsDeleted and stamp audit
                        //       fields. The row stays in the DB and is hidden by the query filter.
                        //   (b) Hard delete — the entity was registered in HardDeleteEntities;
                        //       let EF run the DELETE as-is.
                        if (entry.Entity is ISoftDelete soft && !HardDeleteEntities.Remove(entry.Entity))
                        {
                            // Setting the state to Modified marks every property as modified, so
                            // the soft delete is written as an UPDATE of all columns rather than a
                            // DELETE.
                            entry.State = EntityState.Modified;
                            soft.IsDeleted = true;
                            if (entry.Entity is IAuditedEntity deletable)
                            {
                                deletable.DeletionTime = now;
                                deletable.DeleterUserId = currentUserId;
                            }
                        }
                        break;
                }
            }
        }

        // ── Audit value coercion ──

        // Every value written into the audit diff passes through here: binary payloads become
        // a fixed marker, decimal and floating-point numbers use the invariant culture, and
        // all other values are cut to 256 characters.
        internal static string? CoerceAuditValue(object? value) =>
            value is byte[] ? "<binary>"
            : value is decimal d ? d.ToString(System.Globalization.CultureInfo.InvariantCulture)
            : value is double dbl ? dbl.ToString(System.Globalization.CultureInfo.InvariantCulture)
            : value is float f ? f.ToString(System.Globalization.CultureInfo.InvariantCulture)
            : value is null ? null
            : (value.ToString() is { Length: > 256 } s ? s[..256] : value.ToString());
    }
}
