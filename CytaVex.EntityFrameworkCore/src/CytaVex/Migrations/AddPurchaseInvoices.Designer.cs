using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable
namespace CytaVex.Migrations
{
    public partial class AddPurchaseInvoices : Migration
    {
        /// <summary>
        /// Describes the whole model as it stands once this migration is applied. EF Core compares
        /// the next model change against this snapshot to produce the following migration, so this
        /// method never runs SQL itself. Editing it by hand changes what the next migration thinks
        /// already exists: a column dropped here but still present in the database will be added
        /// again, and a column added here but not in the database will never be created.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // ProductVersion records the EF Core build that produced the snapshot.
            // MaxIdentifierLength 128 is the SQL Server limit on names. EF Core shortens generated
            // key, index and constraint names that would exceed 128 characters, so long entity or
            // column names can end up with names that differ from the plain convention.
            modelBuilder.HasAnnotation("ProductVersion", "10.0.5")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);
            // Makes integer keys default to SQL Server IDENTITY columns. It affects only the long
            // and int keys (Role, User, RolePermission, AuditLog, Tenant), which also opt in one
            // by one below. The Guid keys are marked ValueGeneratedOnAdd and are filled by EF Core
            // on the client before insert, not by the database.
            SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);
            // Join table with no CLR type, addressed only by the string name. The composite key is
            // (CancelledApartmentsId, Client1Id), so one apartment can be linked to the same
            // client only once. A second insert of the same pair fails on the primary key.
            modelBuilder.Entity("ApartmentClient", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CancelledApartmentsId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Client1Id"), "uniqueidentifier");
                    // The composite key's clustered index starts with CancelledApartmentsId, which
                    // makes lookups by apartment cheap. The separate index on Client1Id below
                    // covers lookups that start from the client.
                    b.HasKey("CancelledApartmentsId", "Client1Id");
                    b.HasIndex("Client1Id");
                    // The table name differs from the entity name. Passing a null schema places
                    // the table in the context's default schema, which is dbo unless changed
                    // elsewhere.
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "CancelledClientApartments", (string)null);
                });
            // Same shape as ApartmentClient, but for parkings: one row per (parking, client) pair,
            // and the pair must be unique.
            modelBuilder.Entity("ClientParking", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CancelledParkingsId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Client1Id"), "uniqueidentifier");
                    b.HasKey("CancelledParkingsId", "Client1Id");
                    b.HasIndex("Client1Id");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "CancelledClientParkings", (string)null);
                });
            // Same shape as ApartmentClient, but for premises: one row per (premise, client) pair,
            // and the pair must be unique.
            modelBuilder.Entity("ClientPremise", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CancelledPremisesId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Client1Id"), "uniqueidentifier");
                    b.HasKey("CancelledPremisesId", "Client1Id");
                    b.HasIndex("Client1Id");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "CancelledClientPremises", (string)null);
                });
            // Join between Company and Role. Unlike the Cancelled* tables, this uses the overload
            // without a schema argument, which also lands in the default schema. Both sides use
            // Restrict further down, so neither a company nor a role can be removed while a row
            // here still points at it.
            modelBuilder.Entity("CompanyRole", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<long>(b.Property<long>("RoleId"), "bigint");
                    // The key starts with CompanyId, so "roles of a company" is served by the
                    // primary key. The index on RoleId serves "companies using a role" and the
                    // foreign key check when a role is deleted.
                    b.HasKey("CompanyId", "RoleId");
                    b.HasIndex("RoleId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "CompanyRole");
                });
            // Chart-of-accounts entry. It carries the audit and soft-delete columns shared by most
            // entities in this model: CreationTime, CreatorUserId, LastModification*, Deleter*,
            // DeletionTime and IsDeleted. IsDeleted is a plain bit here; any filtering on it
            // happens outside this snapshot.
            modelBuilder.Entity("CytaVex.Accounting.Account", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    // Code is required and limited to 32 characters, so the column is nvarchar(32)
                    // rather than nvarchar(max). That limit is what lets Code take part in the
                    // unique index below. An nvarchar(max) column cannot be an index key column in
                    // SQL Server.
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Code").IsRequired().HasMaxLength(32), "nvarchar(32)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CompanyId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired().HasMaxLength(256), "nvarchar(256)");
                    // ParentId is a nullable Guid with no relationship configured in this
                    // snapshot. The database holds no foreign key for it, so a ParentId pointing
                    // at a missing account is not rejected by SQL Server.
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ParentId"), "uniqueidentifier");
                    // rowversion is a SQL Server column that the server changes on every insert
                    // and update. EF Core reads it back after each save, hence
                    // ValueGeneratedOnAddOrUpdate. As a concurrency token it is added to the WHERE
                    // clause of updates and deletes. If another writer changed the row in between,
                    // no row matches and EF Core raises DbUpdateConcurrencyException instead of
                    // overwriting. The same pattern appears on nearly every entity below.
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    // Type is an int column. Any enum mapped to it is stored by its numeric value,
                    // so renumbering enum members changes the meaning of rows already stored.
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Type"), "int");
                    b.HasKey("Id");
                    // Code must be unique per company, but only for rows whose CompanyId is set.
                    // Without the filter, SQL Server would treat NULL as one value in a unique
                    // index: a second account with a null CompanyId and the same Code would then
                    // be rejected. With the filter, accounts that have no company are not checked
                    // for duplicate codes at all. Example: (company A, "512") twice fails, while
                    // (NULL, "512") twice is accepted.
                    RelationalIndexBuilderExtensions.HasFilter(b.HasIndex("CompanyId", "Code").IsUnique(), "[CompanyId] IS NOT NULL");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "Accounts", (string)null);
                });
            // Invoice header, stored in the acc schema. The Client* text columns (name, address,
            // Nif, Nis, RegistreCommerce) keep a copy of the client's details on the invoice row.
            // Editing a Client later does not change these columns.
            modelBuilder.Entity("CytaVex.Accounting.Invoice", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ClientAddress"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ClientId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ClientName"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ClientNif"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ClientNis"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ClientRegistreCommerce"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CompanyId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    // CreditNoteOfInvoiceId points at another invoice, but no relationship is
                    // configured for it. No foreign key exists in the database, so nothing stops
                    // it from naming an invoice that has been removed.
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CreditNoteOfInvoiceId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("Date"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    // Direction is stored as an int. Together with SupplierId and
                    // SupplierReference, it lets one table hold invoices on both the client side
                    // and the supplier side; which value means which is decided by the enum
                    // outside this snapshot.
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Direction"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DueDate"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("IssuedAt"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Notes"), "nvarchar(max)");
                    // Number is nvarchar(450) rather than nvarchar(max) because it is an index key
                    // below. SQL Server caps a nonclustered index key at 1700 bytes and warns
                    // above 900. 450 characters × 2 bytes = 900 bytes, which is the length EF Core
                    // picks by default for indexed strings.
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Number"), "nvarchar(450)");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Status"), "int");
                    // SupplierId has no relationship configured here. It is stored as a plain
                    // value with no foreign key and no index.
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("SupplierId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("SupplierReference"), "nvarchar(max)");
                    b.HasKey("Id");
                    // Supports looking up a client's invoices. The ClientId foreign key has
                    // NoAction delete below, so the database also uses this index to check for
                    // referencing invoices when a client is deleted.
                    b.HasIndex("ClientId");
                    // Plain index on Date for range filters and ordering by date. It is not
                    // unique, so any number of invoices may share a date.
                    b.HasIndex("Date");
                    // Invoice numbers are unique within a company once assigned. The filter is on
                    // Number, not on CompanyId. Rows with a null Number (for example drafts not
                    // yet numbered) are left out, so any number of them may coexist. Rows with a
                    // Number but a null CompanyId are still checked, and SQL Server treats those
                    // NULLs as equal. Two such invoices with the same Number therefore conflict.
                    // Example: (A, "F-1") and (B, "F-1") are both accepted; a second (A, "F-1")
                    // fails; (A, NULL) may repeat freely.
                    RelationalIndexBuilderExtensions.HasFilter(b.HasIndex("CompanyId", "Number").IsUnique(), "[Number] IS NOT NULL");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "Invoices", "acc");
                });
            // One line of an invoice, in the acc schema. Lines belong to exactly one invoice
            // through the required InvoiceId and are deleted with it (cascade below).
            modelBuilder.Entity("CytaVex.Accounting.InvoiceLine", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    // AccountId, PropertyId and PropertyKind are plain nullable columns with no
                    // relationship configured. The database does not check them against Accounts
                    // or any property table.
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("AccountId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CompanyId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Description"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("InvoiceId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("PropertyId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<int?>(b.Property<int?>("PropertyKind"), "int");
                    // Quantity keeps four decimal places and UnitPrice two. decimal(18,4) leaves
                    // 14 digits before the point and decimal(18,2) leaves 16. Example: a quantity
                    // of 1.2345 is stored as is; a quantity with five decimals, such as 1.23456,
                    // is rounded by SQL Server to four decimals.
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Quantity").HasPrecision(18, 4), "decimal(18,4)");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("UnitPrice").HasPrecision(18, 2), "decimal(18,2)");
                    // VatRate is a whole number. Fractional rates such as 9.5 cannot be held in
                    // this column.
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("VatRate"), "int");
                    b.HasKey("Id");
                    b.HasIndex("InvoiceId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "InvoiceLines", "acc");
                });
            // Journal entry header. It has a child collection of JournalLine rows through the
            // Lines navigation, and those lines are deleted with the entry (cascade).
            modelBuilder.Entity("CytaVex.Accounting.JournalEntry", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CompanyId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("Date"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Description").HasMaxLength(512), "nvarchar(512)");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    // IsReversed and ReversalOfEntryId describe a reversal link. ReversalOfEntryId
                    // has no relationship configured, so the link is not enforced by a foreign
                    // key.
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsReversed"), "bit");
                    // JournalCode is an int. Its meaning comes from the enum or constants that
                    // fill it, outside this snapshot.
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("JournalCode"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    // Reference is capped at 64 characters and Description at 512. Saving a longer
                    // value fails on the database side with a truncation error.
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Reference").HasMaxLength(64), "nvarchar(64)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ReversalOfEntryId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    b.HasKey("Id");
                    b.HasIndex("CompanyId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "JournalEntries", (string)null);
                });
            // One debit/credit line of a journal entry. Debit and Credit are separate
            // decimal(18,2) columns, each with 16 integer digits. Example: 1234567890123456.78
            // fits; a value with 17 integer digits does not.
            modelBuilder.Entity("CytaVex.Accounting.JournalLine", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    // AccountId is required. The relationship below uses NoAction, so an account
                    // that any line refers to cannot be deleted from the database while that line
                    // exists.
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("AccountId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CompanyId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Credit").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Debit").HasPrecision(18, 2), "decimal(18,2)");
                    // JournalEntryId is required and cascades, so removing an entry removes its
                    // lines. A line cannot exist without an entry.
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("JournalEntryId"), "uniqueidentifier");
                    b.HasKey("Id");
                    b.HasIndex("AccountId");
                    b.HasIndex("JournalEntryId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "JournalLines", (string)null);
                });
            // Agenda (calendar) entry, in the agendas schema. ClientId, CompanyId and ProjectId
            // are optional links. EntityId and EntityType form an untyped reference with no
            // foreign key behind it.
            modelBuilder.Entity("CytaVex.Agenda.Agenda", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("AgendaType"), "int");
                    // BeginTime and EndTime are both required datetime2 values. Nothing in this
                    // mapping forces EndTime to come after BeginTime.
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("BeginTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ClientId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CompanyId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Description"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("EndTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("EntityId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("EntityType"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ProjectId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    b.HasKey("Id");
                    b.HasIndex("ClientId");
                    b.HasIndex("CompanyId");
                    b.HasIndex("ProjectId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "Agenda", "agendas");
                });
            // A single permission switch for a role. Id is a bigint IDENTITY. Rows are removed
            // together with their role through the cascade below.
            modelBuilder.Entity("CytaVex.Authorization.RolePermission", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<long>(b.Property<long>("Id").ValueGeneratedOnAdd(), "bigint");
                    // Opts this bigint key into IDENTITY. Because the database assigns the value
                    // on insert, the key has no value until SaveChanges runs.
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<long>("Id"));
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsGranted"), "bit");
                    // Name is nvarchar(max) and has no index, so there is no database rule that a
                    // role holds each permission name once. Two rows with the same (RoleId, Name)
                    // are accepted.
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<long>(b.Property<long>("RoleId"), "bigint");
                    b.HasKey("Id");
                    b.HasIndex("RoleId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "RolePermissions");
                });
            // Application role with a bigint IDENTITY key. TenantId is nullable. NormalizedName is
            // nvarchar(max) without an index, so role names are not unique at the database level.
            modelBuilder.Entity("CytaVex.Authorization.Roles.Role", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<long>(b.Property<long>("Id").ValueGeneratedOnAdd(), "bigint");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<long>("Id"));
                    // ConcurrencyStamp is a plain string column here. Only RowVersion is marked as
                    // a concurrency token in this mapping.
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ConcurrencyStamp"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    // The model limits Description to 5000 characters, but the column type is
                    // nvarchar(max). nvarchar(n) only allows n up to 4000, so 5000 cannot be
                    // expressed as nvarchar(5000). The 5000 limit is therefore not enforced by SQL
                    // Server and only applies wherever the model's max length is checked.
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Description").HasMaxLength(5000), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("DisplayName"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDefault"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsStatic"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("NormalizedName"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    RelationalPropertyBuilderExtensions.HasColumnType<int?>(b.Property<int?>("TenantId"), "int");
                    b.HasKey("Id");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "Roles", (string)null);
                });
            // Application user with a bigint IDENTITY key. Login-related columns (normalized
            // names, password hash, security stamp, lockout fields) are all unindexed
            // nvarchar(max) or plain values. Uniqueness of user names or e-mail addresses is not
            // enforced by the database.
            modelBuilder.Entity("CytaVex.Authorization.Users.User", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<long>(b.Property<long>("Id").ValueGeneratedOnAdd(), "bigint");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<long>("Id"));
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("AccessFailedCount"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ConcurrencyStamp"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DateOfBirth"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("EmailAddress"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsActive"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsEmailConfirmed"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsLockoutEnabled"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsPhoneNumberConfirmed"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsTwoFactorEnabled"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Language"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    // LockoutEndDateUtc is a datetime2, which stores no offset. Whether the value
                    // is read as UTC depends entirely on the code that writes and reads it.
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LockoutEndDateUtc"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("NormalizedEmailAddress"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("NormalizedUserName"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PasswordHash"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PhoneNo"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PhoneNumber"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ProfilePictureId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("SecurityStamp"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Sex"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Surname"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<int?>(b.Property<int?>("TenantId"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("UserName"), "nvarchar(max)");
                    b.HasKey("Id");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "Users", (string)null);
                });
            // Join between users and roles with the composite key (UserId, RoleId). There is no
            // separate index on RoleId. Only the User side has a relationship configured below, so
            // RoleId is not checked against Roles by a foreign key.
            modelBuilder.Entity("CytaVex.Authorization.Users.UserRole", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<long>(b.Property<long>("UserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long>(b.Property<long>("RoleId"), "bigint");
                    b.HasKey("UserId", "RoleId");
                    // Explicit table name UserRoles, placed in the default schema.
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "UserRoles", (string)null);
                });
            // Cash count for a company on a date, in the cashiers schema. Expected and Counted are
            // both decimal(18,2). Any difference is recorded through DifferenceCashierId, which
            // has no configured relationship.
            modelBuilder.Entity("CytaVex.Cashiers.CashCount", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CompanyId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Counted").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("Date"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("DifferenceCashierId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Expected").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    b.HasKey("Id");
                    b.HasIndex("CompanyId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "CashCount", "cashiers");
                });
            // Cash movement row, in the cashiers schema. Many optional links hang off it. Only
            // AccountId, CashierNameId, CompanyId and ProjectId have relationships configured
            // below. AttachmentId, EntityId/EntityType, InvoiceId and PropertyId/PropertyType are
            // stored without foreign keys.
            modelBuilder.Entity("CytaVex.Cashiers.Cashier", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("AccountId"), "uniqueidentifier");
                    // Amount and StampDuty are decimal(18,2). VatRate is an int, so only
                    // whole-number rates can be stored.
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Amount").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("AttachmentId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CashierNameId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("CashierType"), "int");
                    // ChequeStatus is nullable, so rows that are not cheques can leave it empty
                    // instead of picking a placeholder value.
                    RelationalPropertyBuilderExtensions.HasColumnType<int?>(b.Property<int?>("ChequeStatus"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Comment"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CompanyId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("Date"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("EntityId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<int?>(b.Property<int?>("EntityType"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("InvoiceId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    // IsRemoved is a separate flag from the soft-delete IsDeleted. The two are
                    // independent columns, and setting one does not change the other.
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsRemoved"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ProjectId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("PropertyId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<int?>(b.Property<int?>("PropertyType"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Reference"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("StampDuty").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("TransactionType"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("VatRate"), "int");
                    b.HasKey("Id");
                    // Index on AccountId. The Account relationship uses SetNull, so when an
                    // account is deleted SQL Server uses this index to find and clear the
                    // referencing rows.
                    b.HasIndex("AccountId");
                    b.HasIndex("CashierNameId");
                    b.HasIndex("CompanyId");
                    b.HasIndex("ProjectId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "Cashier", "cashiers");
                });
            // Named cash register or cash box, in the cashiers schema. Cashier rows point at it
            // through CashierNameId.
            modelBuilder.Entity("CytaVex.Cashiers.CashierName", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    // IsDefault is a plain bit with no filtered unique index, so the database does
                    // not limit how many rows are marked as default.
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDefault"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    b.HasKey("Id");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "CashierName", "cashiers");
                });
            // Client master record, in the clients schema. It holds contact data, CRM fields
            // (status, source, loss reason, follow-up dates, assigned user) and purchase
            // preferences. Related apartments, parkings, premises, listings, agendas and
            // interactions point back at it.
            modelBuilder.Entity("CytaVex.Clients.Client", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Address"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("AssignedToUserId"), "bigint");
                    // BirthDate maps DateOnly to the SQL date type, so it carries no time part.
                    // Other date fields on this entity are datetime2.
                    RelationalPropertyBuilderExtensions.HasColumnType<DateOnly?>(b.Property<DateOnly?>("BirthDate"), "date");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("BirthPlace"), "nvarchar(max)");
                    // BudgetMin and BudgetMax are separate nullable decimals. The database does
                    // not check that BudgetMin stays at or below BudgetMax.
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("BudgetMax").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("BudgetMin").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("City"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CompanyId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CountryId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Email"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Facebook"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("FirstName"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("GroupId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Instagram"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastInteractionAt"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("LastName"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("LossNote"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("LossReason"), "int");
                    // MinSize and Payment are float, not decimal, so values are approximate binary
                    // doubles. Example: 0.1 + 0.2 is not exactly 0.3 in this type.
                    RelationalPropertyBuilderExtensions.HasColumnType<double?>(b.Property<double?>("MinSize"), "float");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("NextFollowUpDate"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Nif"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Nis"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<double>(b.Property<double>("Payment"), "float");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Phone"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("PreferredProjectId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<int?>(b.Property<int?>("PreferredPropertyKind"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ProfessionId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ProfilePictureId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("RegistreCommerce"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Requirements"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("SecondPhone"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Sex"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Source"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Status"), "int");
                    // TagIds is free text in nvarchar(max). The crm.ClientTags join table is the
                    // keyed form of the same idea. This column is not linked to it, and nothing
                    // keeps the two in step.
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("TagIds"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Twitter"), "nvarchar(max)");
                    b.HasKey("Id");
                    b.HasIndex("GroupId");
                    b.HasIndex("ProfessionId");
                    // Composite index serving per-company queries ordered or filtered by
                    // NextFollowUpDate. The leading CompanyId means the index helps only when the
                    // company is part of the filter.
                    b.HasIndex("CompanyId", "NextFollowUpDate");
                    // Composite index for per-company filtering by Status, again usable only when
                    // CompanyId is part of the filter.
                    b.HasIndex("CompanyId", "Status");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "Client", "clients");
                });
            // One statistics row per client, in its own ClientStats schema. The unique index on
            // ClientId makes the relationship one-to-one.
            modelBuilder.Entity("CytaVex.Clients.ClientStats", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    // The counts and totals here are stored values. Nothing in the mapping
                    // recomputes them from the apartments, parkings or payments they describe.
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("AppartmentCount"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("ClientId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("LocauxCount"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("ParkingCount"), "int");
                    // PrograssBar is decimal(18,2) here, while ProjectStats uses a float column of
                    // the same name. Values moving between the two types change representation.
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("PrograssBar").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("RestTotalPayment").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("TotalPayment").HasPrecision(18, 2), "decimal(18,2)");
                    b.HasKey("Id");
                    // The unique index on ClientId allows at most one stats row per client. A
                    // second insert for the same client fails.
                    b.HasIndex("ClientId").IsUnique();
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "ClientStats", "ClientStats");
                });
            // Country lookup table, in the countries schema. Name is not unique at the database
            // level.
            modelBuilder.Entity("CytaVex.Clients.Country", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    b.HasKey("Id");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "Country", "countries");
                });
            // Client group lookup. Deleting a group sets Client.GroupId to null rather than
            // deleting clients (SetNull below).
            modelBuilder.Entity("CytaVex.Clients.Group", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    b.HasKey("Id");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "Groups", "clients");
                });
            // Profession lookup. Deleting one sets Client.ProfessionId to null (SetNull below).
            modelBuilder.Entity("CytaVex.Clients.Profession", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    b.HasKey("Id");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "Professions", "clients");
                });
            // Tag lookup for clients, in the clients schema. A separate table of the same name,
            // Tags, exists in the suppliers schema. The two are distinct tables because their
            // schemas differ.
            modelBuilder.Entity("CytaVex.Clients.Tag", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Color"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    b.HasKey("Id");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "Tags", "clients");
                });
            // Company (business unit) row. Most business tables carry a nullable CompanyId
            // pointing here. Almost all those links are NoAction, so a company cannot be deleted
            // from the database while any row still refers to it.
            modelBuilder.Entity("CytaVex.Company.Company", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    // AccountingLockedUntil is nullable. A null value simply means no lock date is
                    // stored; how it is applied is up to the code that reads it.
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("AccountingLockedUntil"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Address"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ArticleImposition"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("BankAccount"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("City"), "nvarchar(max)");
                    // Stamp-duty settings: a flag plus rate, minimum and maximum, all
                    // decimal(18,2). The rate keeps only two decimals, so a rate such as 1.125
                    // would be rounded by SQL Server on save.
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("CollectsStampDuty"), "bit");
                    // ContactDataJson holds JSON as plain text. SQL Server does not validate its
                    // structure in an nvarchar(max) column.
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ContactDataJson"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Nif"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Nis"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ProfilePictureId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("RegistreCommerce"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("StampDutyMaximum").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("StampDutyMinimum").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("StampDutyRate").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("VatOnCollection"), "bit");
                    b.HasKey("Id");
                    // The table name Companies is placed in the default schema.
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "Companies");
                });
            // Membership of a user in a company with the key (UserId, CompanyId), so a user
            // appears once per company. RoleId is an optional per-company role.
            modelBuilder.Entity("CytaVex.Company.CompanyUser", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<long>(b.Property<long>("UserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("RoleId"), "bigint");
                    b.HasKey("UserId", "CompanyId");
                    // The key leads with UserId, so this index serves "users of a company" and the
                    // NoAction foreign key check when a company is deleted.
                    b.HasIndex("CompanyId");
                    b.HasIndex("RoleId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "CompanyUsers");
                });
            // Keyed client-to-tag link in the crm schema. Only the Client side has a relationship
            // configured, so TagId is indexed but not checked by a foreign key. Rows are removed
            // with their client (cascade).
            modelBuilder.Entity("CytaVex.Crm.ClientTag", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("ClientId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("TagId"), "uniqueidentifier");
                    b.HasKey("ClientId", "TagId");
                    b.HasIndex("TagId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "ClientTags", "crm");
                });
            // Sales opportunity, in the crm schema. ClientId is required and cascades, so deleting
            // a client deletes its deals.
            modelBuilder.Entity("CytaVex.Crm.Deal", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    // Amount is nullable, which lets a deal exist before a value is known.
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("Amount").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("AssignedToUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("ClientId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("ClosedAt"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CompanyId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("ExpectedCloseDate"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("LossNote"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("LossReason"), "int");
                    // PropertyId, PropertyKind and PropertyName together describe the property the
                    // deal concerns, with no foreign key. PropertyName is a copy of the name, so
                    // it does not follow later renames.
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("PropertyId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<int?>(b.Property<int?>("PropertyKind"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PropertyName"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Stage"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Title"), "nvarchar(max)");
                    b.HasKey("Id");
                    b.HasIndex("ClientId");
                    b.HasIndex("CompanyId");
                    // A standalone index on Stage, without CompanyId, so it is broad across all
                    // companies.
                    b.HasIndex("Stage");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "Deals", "crm");
                });
            // Logged interaction (call, visit, note and so on) with either a client or a supplier,
            // in the crm schema. Both links are optional and both cascade. The mapping itself does
            // not stop a row from having both set, or neither.
            modelBuilder.Entity("CytaVex.Crm.PartyInteraction", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    // AgendaId and AttachmentId have no relationships configured, so they are
                    // stored as plain values without foreign keys.
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("AgendaId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("AttachmentId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ClientId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CompanyId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Direction"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("DurationMinutes"), "int");
                    // The FollowUp* fields describe a follow-up task on the interaction itself.
                    // FollowUpRecurrence and FollowUpPriority are ints with no nullable form, so a
                    // row without a follow-up still stores a value for them.
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("FollowUpAssignedToUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("FollowUpDate"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("FollowUpNote"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("FollowUpPriority"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("FollowUpRecurrence"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsFollowUpCompleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsSystemGenerated"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    // PreviousStatus and NewStatus are nullable ints, so rows that do not record a
                    // status change leave them empty.
                    RelationalPropertyBuilderExtensions.HasColumnType<int?>(b.Property<int?>("NewStatus"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Notes"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("OccurredAt"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Outcome"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("PerformedByUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<int?>(b.Property<int?>("PreviousStatus"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("PropertyId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<int?>(b.Property<int?>("PropertyKind"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PropertyName"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Subject"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("SupplierId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Type"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("ViewingFeedback"), "int");
                    b.HasKey("Id");
                    b.HasIndex("CompanyId");
                    // The composite indexes (ClientId, OccurredAt) and (SupplierId, OccurredAt)
                    // serve timelines of one party ordered by time. They also back the cascade
                    // deletes from Client and Supplier.
                    b.HasIndex("ClientId", "OccurredAt");
                    b.HasIndex("SupplierId", "OccurredAt");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "PartyInteractions", "crm");
                });
            // Keyed supplier-to-tag link in the crm schema, mirroring ClientTag. TagId is not
            // checked by a foreign key. Rows are removed with their supplier (cascade).
            modelBuilder.Entity("CytaVex.Crm.SupplierTag", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("SupplierId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("TagId"), "uniqueidentifier");
                    b.HasKey("SupplierId", "TagId");
                    b.HasIndex("TagId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "SupplierTags", "crm");
                });
            // Append-style audit record with a bigint IDENTITY key and no foreign keys. UserId and
            // EntityId are plain values, so audit rows survive deletion of the user or entity they
            // mention.
            modelBuilder.Entity("CytaVex.Domain.AuditLog", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<long>(b.Property<long>("Id").ValueGeneratedOnAdd(), "bigint");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<long>("Id"));
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ChangesJson"), "nvarchar(max)");
                    // EntityId is text, so it can hold Guid, long or int keys from different
                    // tables in the same column.
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("EntityId"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("EntityName"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("ExecutionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("MethodName"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ServiceName"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("UserId"), "bigint");
                    b.HasKey("Id");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "AuditLogs");
                });
            // Numbering counter per company, key and year. LastValue is a bigint. The rowversion
            // token makes two concurrent saves of the same counter row conflict, so the second one
            // fails instead of silently reusing the same value.
            modelBuilder.Entity("CytaVex.Domain.NumberSequence", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CompanyId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    // Key is required and capped at 32 characters, giving an nvarchar(32) column.
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Key").IsRequired().HasMaxLength(32), "nvarchar(32)");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long>(b.Property<long>("LastValue"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Year"), "int");
                    b.HasKey("Id");
                    // The only index is on CompanyId. It is not unique, so several rows with the
                    // same (CompanyId, Key, Year) are accepted by the database.
                    b.HasIndex("CompanyId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "NumberSequences");
                });
            // Stored file, in the file schema. It can carry the bytes inline in Content
            // (varbinary(max), up to 2 GB per value) or point elsewhere through FileKey/Url. It
            // can belong to an apartment, listing, listing piece, parking or premise, and each of
            // those links cascades.
            modelBuilder.Entity("CytaVex.Files.File", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ApartmentId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("Content"), "varbinary(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ContentType"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Description"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("DocumentType"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("FileKey"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("FileName"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    // Length is a bigint, so sizes above the int limit of 2,147,483,647 bytes can
                    // be recorded.
                    RelationalPropertyBuilderExtensions.HasColumnType<long>(b.Property<long>("Length"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ListingId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ListingPieceId"), "uniqueidentifier");
                    // Module and ModuleId form an untyped owner reference with no foreign key,
                    // alongside the typed owner columns.
                    RelationalPropertyBuilderExtensions.HasColumnType<int?>(b.Property<int?>("Module"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ModuleId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ParkingId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("PremiseId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Url"), "nvarchar(max)");
                    // Version is a plain int column. It is not a concurrency token; RowVersion
                    // plays that role.
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Version"), "int");
                    b.HasKey("Id");
                    b.HasIndex("ApartmentId");
                    b.HasIndex("ListingId");
                    b.HasIndex("ListingPieceId");
                    b.HasIndex("ParkingId");
                    b.HasIndex("PremiseId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "Files", "file");
                });
            // Bank account, optionally owned by a supplier, placed in the default schema. Deleting
            // the supplier deletes its bank accounts (cascade).
            modelBuilder.Entity("CytaVex.Finance.BankAccount", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("AccountName"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("AccountNumber"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("BankAddress"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("BankName"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("SupplierId"), "uniqueidentifier");
                    b.HasKey("Id");
                    b.HasIndex("SupplierId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "BankAccount");
                });
            // Property listing, in the listings schema. Address and Name are required. Price
            // fields are nullable decimal(18,2), so a listing can exist without prices.
            modelBuilder.Entity("CytaVex.Listings.Listing", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("ActualSellingPrice").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Address").IsRequired(), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Availability"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("City"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ClientId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CompanyId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Condition"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("District"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Kind"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    // Latitude and Longitude are float here, while Project stores its coordinates
                    // as text. Values copied between the two need conversion.
                    RelationalPropertyBuilderExtensions.HasColumnType<double?>(b.Property<double?>("Latitude"), "float");
                    RelationalPropertyBuilderExtensions.HasColumnType<double?>(b.Property<double?>("Longitude"), "float");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Neighborhood"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Orientation"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("PreferredSellingPrice").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("ReferenceSellingPrice").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("RentByDayPrice").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("RentByMonthPrice").HasPrecision(18, 2), "decimal(18,2)");
                    // RentFromDate and RentToDate are independent nullable values. The database
                    // does not check their order.
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("RentFromDate"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("RentToDate"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    // Size is a required float, so a listing always stores a size, even if it is
                    // 0.
                    RelationalPropertyBuilderExtensions.HasColumnType<double>(b.Property<double>("Size"), "float");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("TotalFloors"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Type"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("YearBuilt"), "int");
                    b.HasKey("Id");
                    b.HasIndex("ClientId");
                    b.HasIndex("CompanyId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "Listings", "listings");
                });
            // Part of a listing (a room or piece), in the listings schema. ListingId is required
            // and NoAction, so a listing that still has pieces cannot be deleted in the database
            // until those pieces are removed first.
            modelBuilder.Entity("CytaVex.Listings.ListingPiece", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("ListingId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    RelationalPropertyBuilderExtensions.HasColumnType<double>(b.Property<double>("Size"), "float");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Type"), "int");
                    b.HasKey("Id");
                    b.HasIndex("ListingId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "ListingPieces", "listings");
                });
            // Tenant with an int IDENTITY key and no foreign keys in this model. TenantId columns
            // on Role and User are not linked to it by a foreign key.
            modelBuilder.Entity("CytaVex.MultiTenancy.Tenant", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Id").ValueGeneratedOnAdd(), "int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsActive"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("TenancyName"), "nvarchar(max)");
                    b.HasKey("Id");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "Tenants");
                });
            // Print template per company, in the print schema. TemplateFileId is a required Guid
            // with no relationship configured, so it must hold some value but is not checked
            // against Files.
            modelBuilder.Entity("CytaVex.Print.PrintTemplate", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CompanyId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDefault"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    // LastUpdateTime is required and separate from the nullable
                    // LastModificationTime audit column. The two are not kept in step by the
                    // mapping.
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("LastUpdateTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ModuleKey"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("TemplateFileId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<int?>(b.Property<int?>("TemplateType"), "int");
                    b.HasKey("Id");
                    b.HasIndex("CompanyId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "PrintTemplate", "print");
                });
            // Apartment unit, in the projects schema. FloorId and ApartmentFacadeId are required.
            // Deleting a facade cascades to its apartments, while deleting a floor that still has
            // apartments is refused (NoAction).
            modelBuilder.Entity("CytaVex.Projects.Apartment", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    // Price is required, while Amount and ReferencePrice are nullable
                    // decimal(18,2). Null means no value is stored, which is different from 0.
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("Amount").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("ApartmentFacadeId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ApartmentTypeId"), "uniqueidentifier");
                    // ClientId is the current buyer or holder, if any. Past clients are tracked
                    // separately in CancelledClientApartments.
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ClientId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Description"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("FloorId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name"), "nvarchar(max)");
                    // NegociationPercentage is a nullable float, so the stored value is
                    // approximate.
                    RelationalPropertyBuilderExtensions.HasColumnType<double?>(b.Property<double?>("NegociationPercentage"), "float");
                    RelationalPropertyBuilderExtensions.HasColumnType<int?>(b.Property<int?>("PaymentType"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Price").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("ReferencePrice").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    RelationalPropertyBuilderExtensions.HasColumnType<double>(b.Property<double>("Size"), "float");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Status"), "int");
                    b.HasKey("Id");
                    b.HasIndex("ApartmentFacadeId");
                    b.HasIndex("ApartmentTypeId");
                    b.HasIndex("ClientId");
                    b.HasIndex("FloorId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "Apartments", "projects");
                });
            // Apartment facade lookup. Deleting a facade deletes every apartment that uses it
            // (cascade), and through them their pictures, since Files cascade from Apartment.
            modelBuilder.Entity("CytaVex.Projects.ApartmentFacade", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Description"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    b.HasKey("Id");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "ApartmentFacades", "projects");
                });
            // Keyed link between apartments and modes with the composite key (ApartmentId,
            // ModeId). Both sides are NoAction, so neither an apartment nor a mode can be deleted
            // while a link row remains.
            modelBuilder.Entity("CytaVex.Projects.ApartmentMode", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("ApartmentId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("ModeId"), "uniqueidentifier");
                    b.HasKey("ApartmentId", "ModeId");
                    b.HasIndex("ModeId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "ApartmentModes", "projects");
                });
            // Apartment type lookup. Apartment.ApartmentTypeId is optional and uses the default
            // delete rule, which is NO ACTION in the database.
            modelBuilder.Entity("CytaVex.Projects.ApartmentType", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Description"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    b.HasKey("Id");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "ApartmentTypes", "projects");
                });
            // Building block of a project. ProjectId is required and NoAction, so a project with
            // blocks cannot be deleted in the database until its blocks are removed.
            modelBuilder.Entity("CytaVex.Projects.Bloc", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("ProjectId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    b.HasKey("Id");
                    b.HasIndex("ProjectId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "Blocs", "projects");
                });
            // Floor within a block. The hierarchy is Project > Bloc > Floor > Apartment, and every
            // step uses NoAction. Removing a project therefore means deleting apartments, then
            // floors, then blocks, in that order.
            modelBuilder.Entity("CytaVex.Projects.Floor", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("BlocId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    b.HasKey("Id");
                    b.HasIndex("BlocId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "Floors", "projects");
                });
            // Mode lookup used by ApartmentMode. A mode still linked to any apartment cannot be
            // deleted (NoAction).
            modelBuilder.Entity("CytaVex.Projects.Mode", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Description"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    b.HasKey("Id");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "Modes", "projects");
                });
            // Parking unit tied directly to a project (no block or floor). ProjectId is required
            // and NoAction. ClientId is optional and also NoAction.
            modelBuilder.Entity("CytaVex.Projects.Parking", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ClientId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<int?>(b.Property<int?>("PaymentType"), "int");
                    // Payments and TotalPrice are nullable decimal(18,2). The mapping does not tie
                    // one to the other.
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("Payments").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("ProjectId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Status"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("TotalPrice").HasPrecision(18, 2), "decimal(18,2)");
                    b.HasKey("Id");
                    b.HasIndex("ClientId");
                    b.HasIndex("ProjectId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "Parkings", "projects");
                });
            // Commercial premise tied directly to a project. Its shape matches Parking, with
            // NumberOfParking added.
            modelBuilder.Entity("CytaVex.Projects.Premise", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ClientId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("NumberOfParking"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<int?>(b.Property<int?>("PaymentType"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("ProjectId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    // Size is an int here, unlike the float Size on Apartment and Listing.
                    // Fractional areas cannot be stored for premises.
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Size"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Status"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("TotalPrice").HasPrecision(18, 2), "decimal(18,2)");
                    b.HasKey("Id");
                    b.HasIndex("ClientId");
                    b.HasIndex("ProjectId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "Premises", "projects");
                });
            // Project root, in the projects schema. It owns agendas (cascade), stats (cascade) and
            // supplier projects (cascade). Blocks, parkings and premises use NoAction and must be
            // removed before the project can be.
            modelBuilder.Entity("CytaVex.Projects.Project", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Address"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CompanyId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("CurrentProjectStatus"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Description"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDraft"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    // Latitude and Longitute are text columns. Any numeric use needs parsing. The
                    // misspelt name is the real column name and must be used as is.
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Latitude"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Longitute"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("ProjectDate"), "datetime2");
                    // ReferencePriceByM2 is a price per square metre. Any total derived from it
                    // would be computed outside this mapping.
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("ReferencePriceByM2").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    b.HasKey("Id");
                    b.HasIndex("CompanyId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "Projects", "projects");
                });
            // One statistics row per project, enforced by the unique index on ProjectId, in its
            // own projectStats schema. Deleting the project deletes it (cascade).
            modelBuilder.Entity("CytaVex.Projects.ProjectStats", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("ApartmentCount"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("AvailableApartmentCount"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("BlocCount"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("FloorCount"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("ParkingCount"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("PaymentByClient").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("PaymentBySupplier").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("PremiseCount"), "int");
                    // PrograssBar is float and TotalSize is float, while the money totals are
                    // decimal(18,2).
                    RelationalPropertyBuilderExtensions.HasColumnType<double>(b.Property<double>("PrograssBar"), "float");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("ProjectId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("ReserveApartmentCount"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("SoldApartmentCount"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("TotalPayment").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("TotalPrice").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<double>(b.Property<double>("TotalSize"), "float");
                    b.HasKey("Id");
                    // The unique index on ProjectId makes the Project–ProjectStats link
                    // one-to-one. A second stats row for the same project fails.
                    b.HasIndex("ProjectId").IsUnique();
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "ProjectStats", "projectStats");
                });
            // One installment line of an apartment payment schedule, stored in the clients schema
            // despite its Projects namespace. IsLatestSchedule is a plain flag; nothing in the
            // database ensures only one latest schedule per apartment.
            modelBuilder.Entity("CytaVex.Projects.ScheduleApartment", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ApartmentId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CashierId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ClientId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsLatestSchedule"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("PaymentStatus"), "int");
                    // PaymentType is required here but nullable on Apartment, so values copied
                    // from the apartment need a fallback when the apartment's value is null.
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("PaymentType"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("PendingAmount").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("PendingPaymentDate"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PendingReference"), "nvarchar(max)");
                    // Percentage is a float share of the price. Example: 0.3 or 30 depending on
                    // the writer's convention; float stores either only approximately.
                    RelationalPropertyBuilderExtensions.HasColumnType<double>(b.Property<double>("Percentage"), "float");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    b.HasKey("Id");
                    b.HasIndex("ApartmentId");
                    // Each cash movement can settle at most one apartment installment. The filter
                    // exempts rows with no CashierId, so any number of unpaid installments may
                    // coexist. Without the filter, SQL Server would allow only one row with a NULL
                    // CashierId.
                    RelationalIndexBuilderExtensions.HasFilter(b.HasIndex("CashierId").IsUnique(), "[CashierId] IS NOT NULL");
                    b.HasIndex("ClientId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "ScheduleApartment", "clients");
                });
            // Parking payment schedule line, same layout as ScheduleApartment, with
            // ChequeReference added.
            modelBuilder.Entity("CytaVex.Projects.ScheduleParking", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CashierId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ChequeReference"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ClientId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsLatestSchedule"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ParkingId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("PaymentStatus"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("PaymentType"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("PendingAmount").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("PendingPaymentDate"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PendingReference"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<double>(b.Property<double>("Percentage"), "float");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    b.HasKey("Id");
                    // Same filtered one-to-one rule: a given cash movement may back at most one
                    // parking installment, and rows without a cash movement are not checked.
                    RelationalIndexBuilderExtensions.HasFilter(b.HasIndex("CashierId").IsUnique(), "[CashierId] IS NOT NULL");
                    b.HasIndex("ClientId");
                    b.HasIndex("ParkingId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "ScheduleParking", "clients");
                });
            // Premise payment schedule line, same layout as ScheduleParking.
            modelBuilder.Entity("CytaVex.Projects.SchedulePremise", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CashierId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ChequeReference"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ClientId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsLatestSchedule"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("PaymentStatus"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("PaymentType"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("PendingAmount").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("PendingPaymentDate"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PendingReference"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<double>(b.Property<double>("Percentage"), "float");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("PremiseId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    b.HasKey("Id");
                    // Same filtered one-to-one rule for premise installments.
                    RelationalIndexBuilderExtensions.HasFilter(b.HasIndex("CashierId").IsUnique(), "[CashierId] IS NOT NULL");
                    b.HasIndex("ClientId");
                    b.HasIndex("PremiseId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "SchedulePremise", "clients");
                });
            // Supplier category lookup. Deleting a category clears SupplierProject.CategoryId
            // (SetNull). Supplier links in SupplierCategory use Restrict and block the delete
            // while any remain.
            modelBuilder.Entity("CytaVex.Suppliers.Category", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    b.HasKey("Id");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "Categories", "suppliers");
                });
            // Supplier master record, in the suppliers schema. It mirrors Client's CRM fields
            // (status, follow-up, assigned user). Bank accounts, interactions and supplier
            // projects hang off it.
            modelBuilder.Entity("CytaVex.Suppliers.Supplier", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("AssignedToUserId"), "bigint");
                    // CompantRegistrationNumber is the real column name; renaming the property
                    // would rename or recreate the column in the next migration.
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("CompantRegistrationNumber"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("CompanyAddress"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("CompanyCity"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CompanyId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("CompanyName"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ContractNotes"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CountryId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Email"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Facebook"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Fax"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Instagram"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsTvaApplicable"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastInteractionAt"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("NextFollowUpDate"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Nis"), "nvarchar(max)");
                    // PaymentTermsDays and Rating are nullable ints. Null means not set, which is
                    // different from 0.
                    RelationalPropertyBuilderExtensions.HasColumnType<int?>(b.Property<int?>("PaymentTermsDays"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Phone"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ProfilePictureId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<int?>(b.Property<int?>("Rating"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Status"), "int");
                    // TagIds is free text, not linked to crm.SupplierTags, so the two can drift
                    // apart.
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("TagIds"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Tva"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Twitter"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Website"), "nvarchar(max)");
                    b.HasKey("Id");
                    b.HasIndex("CountryId");
                    b.HasIndex("CompanyId", "NextFollowUpDate");
                    b.HasIndex("CompanyId", "Status");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "Supplier", "suppliers");
                });
            // A supplier's work or purchase on a project. SupplierId and ProjectId are required
            // and both cascade. CashierId links one cash movement one-to-one and also cascades.
            // Deleting that cash movement therefore deletes this row too.
            modelBuilder.Entity("CytaVex.Suppliers.SupplierProject", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CashierId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CategoryId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("Date"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Description"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("FileId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("PaymentType"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("PendingAmount").HasPrecision(18, 2), "decimal(18,2)");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("ProjectId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Reference"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Status"), "int");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("SupplierId"), "uniqueidentifier");
                    b.HasKey("Id");
                    // One cash movement per supplier project, enforced only for rows where
                    // CashierId is set.
                    RelationalIndexBuilderExtensions.HasFilter(b.HasIndex("CashierId").IsUnique(), "[CashierId] IS NOT NULL");
                    b.HasIndex("CategoryId");
                    // FileId uses the default optional delete rule (NO ACTION in the database). A
                    // file still referenced here cannot be deleted.
                    b.HasIndex("FileId");
                    b.HasIndex("ProjectId");
                    b.HasIndex("SupplierId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "SupplierProjects", "suppliers");
                });
            // Tag lookup for suppliers, in the suppliers schema, separate from clients.Tags.
            modelBuilder.Entity("CytaVex.Suppliers.Tag", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Color"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("CreatorUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("DeleterUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("DeletionTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDeleted"), "bit");
                    RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("LastModificationTime"), "datetime2");
                    RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LastModifierUserId"), "bigint");
                    RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name"), "nvarchar(max)");
                    RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("RowVersion").IsConcurrencyToken().ValueGeneratedOnAddOrUpdate(), "rowversion");
                    b.HasKey("Id");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "Tags", "suppliers");
                });
            // Join table without a CLR type between categories and suppliers. Both sides are
            // Restrict, so a category or supplier that still has links cannot be deleted.
            modelBuilder.Entity("SupplierCategory", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CategoryId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("SupplierId"), "uniqueidentifier");
                    b.HasKey("CategoryId", "SupplierId");
                    b.HasIndex("SupplierId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "SupplierCategory", "suppliers");
                });
            // Join table without a CLR type between suppliers and clients, in the default schema.
            // Both sides are Restrict.
            modelBuilder.Entity("SupplierClient", b =>
                {
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("ClientId"), "uniqueidentifier");
                    RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("SupplierId"), "uniqueidentifier");
                    b.HasKey("ClientId", "SupplierId");
                    b.HasIndex("SupplierId");
                    RelationalEntityTypeBuilderExtensions.ToTable(b, "SupplierClient");
                });
            // Relationships are declared in a second pass, after every entity and its columns
            // exist in the snapshot, because a HasOne target must already be defined.
            // Navigation-only blocks follow in a third pass.
            modelBuilder.Entity("ApartmentClient", b =>
                {
                    // Both sides of the cancelled-apartment link cascade. Deleting either the
                    // apartment or the client removes the link row. SQL Server accepts this
                    // because each side is reached by a single path.
                    b.HasOne("CytaVex.Projects.Apartment", null).WithMany().HasForeignKey("CancelledApartmentsId").IsRequired().OnDelete(DeleteBehavior.Cascade);
                    b.HasOne("CytaVex.Clients.Client", null).WithMany().HasForeignKey("Client1Id").IsRequired().OnDelete(DeleteBehavior.Cascade);
                });
            modelBuilder.Entity("ClientParking", b =>
                {
                    b.HasOne("CytaVex.Projects.Parking", null).WithMany().HasForeignKey("CancelledParkingsId").IsRequired().OnDelete(DeleteBehavior.Cascade);
                    b.HasOne("CytaVex.Clients.Client", null).WithMany().HasForeignKey("Client1Id").IsRequired().OnDelete(DeleteBehavior.Cascade);
                });
            modelBuilder.Entity("ClientPremise", b =>
                {
                    b.HasOne("CytaVex.Projects.Premise", null).WithMany().HasForeignKey("CancelledPremisesId").IsRequired().OnDelete(DeleteBehavior.Cascade);
                    b.HasOne("CytaVex.Clients.Client", null).WithMany().HasForeignKey("Client1Id").IsRequired().OnDelete(DeleteBehavior.Cascade);
                });
            modelBuilder.Entity("CompanyRole", b =>
                {
                    // Restrict leaves the database constraint as NO ACTION and also stops EF Core
                    // from deleting tracked dependents itself. Deleting a company or role that is
                    // still linked fails.
                    b.HasOne("CytaVex.Company.Company", null).WithMany().HasForeignKey("CompanyId").IsRequired().OnDelete(DeleteBehavior.Restrict);
                    b.HasOne("CytaVex.Authorization.Roles.Role", null).WithMany().HasForeignKey("RoleId").IsRequired().OnDelete(DeleteBehavior.Restrict);
                });
            modelBuilder.Entity("CytaVex.Accounting.Account", b =>
                {
                    // NoAction on every company link avoids multiple cascade paths, which SQL
                    // Server rejects when a table can be reached from Company through more than
                    // one cascading route.
                    b.HasOne("CytaVex.Company.Company", "Company").WithMany().HasForeignKey("CompanyId").OnDelete(DeleteBehavior.NoAction);
                    b.Navigation("Company");
                });
            modelBuilder.Entity("CytaVex.Accounting.Invoice", b =>
                {
                    b.HasOne("CytaVex.Clients.Client", "Client").WithMany().HasForeignKey("ClientId").OnDelete(DeleteBehavior.NoAction);
                    // No OnDelete is given, so the optional Company link takes the EF Core
                    // default, ClientSetNull. In the database that is NO ACTION; EF Core nulls
                    // CompanyId only on tracked invoices when the company is deleted.
                    b.HasOne("CytaVex.Company.Company", "Company").WithMany().HasForeignKey("CompanyId");
                    b.Navigation("Client");
                    b.Navigation("Company");
                });
            modelBuilder.Entity("CytaVex.Accounting.InvoiceLine", b =>
                {
                    // Invoice lines cascade with their invoice. WithMany("Lines") ties this to the
                    // Invoice.Lines collection declared at the end of the method.
                    b.HasOne("CytaVex.Accounting.Invoice", "Invoice").WithMany("Lines").HasForeignKey("InvoiceId").IsRequired().OnDelete(DeleteBehavior.Cascade);
                    b.Navigation("Invoice");
                });
            modelBuilder.Entity("CytaVex.Accounting.JournalEntry", b =>
                {
                    b.HasOne("CytaVex.Company.Company", "Company").WithMany().HasForeignKey("CompanyId").OnDelete(DeleteBehavior.NoAction);
                    b.Navigation("Company");
                });
            modelBuilder.Entity("CytaVex.Accounting.JournalLine", b =>
                {
                    // The NoAction link from line to account protects posted lines: an account in
                    // use cannot be deleted.
                    b.HasOne("CytaVex.Accounting.Account", null).WithMany().HasForeignKey("AccountId").IsRequired().OnDelete(DeleteBehavior.NoAction);
                    b.HasOne("CytaVex.Accounting.JournalEntry", "JournalEntry").WithMany("Lines").HasForeignKey("JournalEntryId").IsRequired().OnDelete(DeleteBehavior.Cascade);
                    b.Navigation("JournalEntry");
                });
            modelBuilder.Entity("CytaVex.Agenda.Agenda", b =>
                {
                    b.HasOne("CytaVex.Clients.Client", "Client").WithMany("Agendas").HasForeignKey("ClientId").OnDelete(DeleteBehavior.NoAction);
                    b.HasOne("CytaVex.Company.Company", "Company").WithMany().HasForeignKey("CompanyId").OnDelete(DeleteBehavior.NoAction);
                    // Agenda entries cascade with their project but not with their client or
                    // company (NoAction). Deleting a client that still has agenda rows is refused.
                    b.HasOne("CytaVex.Projects.Project", "Project").WithMany("Agendas").HasForeignKey("ProjectId").OnDelete(DeleteBehavior.Cascade);
                    b.Navigation("Client");
                    b.Navigation("Company");
                    b.Navigation("Project");
                });
            modelBuilder.Entity("CytaVex.Authorization.RolePermission", b =>
                {
                    // Permissions are removed together with their role.
                    b.HasOne("CytaVex.Authorization.Roles.Role", "Role").WithMany("Permissions").HasForeignKey("RoleId").IsRequired().OnDelete(DeleteBehavior.Cascade);
                    b.Navigation("Role");
                });
            modelBuilder.Entity("CytaVex.Authorization.Users.UserRole", b =>
                {
                    // Only the user side of UserRole is mapped. Deleting a user removes the user's
                    // role rows; deleting a role leaves them in place.
                    b.HasOne("CytaVex.Authorization.Users.User", null).WithMany("Roles").HasForeignKey("UserId").IsRequired().OnDelete(DeleteBehavior.Cascade);
                });
            modelBuilder.Entity("CytaVex.Cashiers.CashCount", b =>
                {
                    b.HasOne("CytaVex.Company.Company", "Company").WithMany().HasForeignKey("CompanyId").OnDelete(DeleteBehavior.NoAction);
                    b.Navigation("Company");
                });
            modelBuilder.Entity("CytaVex.Cashiers.Cashier", b =>
                {
                    // SetNull: when an account is deleted, cash movements keep existing with
                    // AccountId cleared.
                    b.HasOne("CytaVex.Accounting.Account", null).WithMany().HasForeignKey("AccountId").OnDelete(DeleteBehavior.SetNull);
                    // The CashierName link has no explicit rule, so it uses the optional default
                    // (NO ACTION in the database). A cash register that still has movements cannot
                    // be deleted.
                    b.HasOne("CytaVex.Cashiers.CashierName", "CashierName").WithMany("Cashiers").HasForeignKey("CashierNameId");
                    b.HasOne("CytaVex.Company.Company", "Company").WithMany().HasForeignKey("CompanyId").OnDelete(DeleteBehavior.NoAction);
                    b.HasOne("CytaVex.Projects.Project", "Project").WithMany().HasForeignKey("ProjectId");
                    b.Navigation("CashierName");
                    b.Navigation("Company");
                    b.Navigation("Project");
                });
            modelBuilder.Entity("CytaVex.Clients.Client", b =>
                {
                    b.HasOne("CytaVex.Company.Company", "Company").WithMany().HasForeignKey("CompanyId").OnDelete(DeleteBehavior.NoAction);
                    // Group and Profession use SetNull, so clients keep existing and lose only the
                    // classification when it is deleted.
                    b.HasOne("CytaVex.Clients.Group", "Group").WithMany("Clients").HasForeignKey("GroupId").OnDelete(DeleteBehavior.SetNull);
                    b.HasOne("CytaVex.Clients.Profession", "Profession").WithMany("Clients").HasForeignKey("ProfessionId").OnDelete(DeleteBehavior.SetNull);
                    b.Navigation("Company");
                    b.Navigation("Group");
                    b.Navigation("Profession");
                });
            modelBuilder.Entity("CytaVex.Clients.ClientStats", b =>
                {
                    // One-to-one with NoAction. A client with a stats row cannot be deleted until
                    // the stats row is removed first.
                    b.HasOne("CytaVex.Clients.Client", "Client").WithOne("ClientStats").HasForeignKey("CytaVex.Clients.ClientStats", "ClientId").IsRequired().OnDelete(DeleteBehavior.NoAction);
                    b.Navigation("Client");
                });
            modelBuilder.Entity("CytaVex.Company.CompanyUser", b =>
                {
                    // All three CompanyUser links use NoAction. Removing a company, role or user
                    // requires removing the membership rows first.
                    b.HasOne("CytaVex.Company.Company", "Company").WithMany("CompanyUsers").HasForeignKey("CompanyId").IsRequired().OnDelete(DeleteBehavior.NoAction);
                    b.HasOne("CytaVex.Authorization.Roles.Role", "UserRole").WithMany().HasForeignKey("RoleId").OnDelete(DeleteBehavior.NoAction);
                    b.HasOne("CytaVex.Authorization.Users.User", "User").WithMany("CompanyUsers").HasForeignKey("UserId").IsRequired().OnDelete(DeleteBehavior.NoAction);
                    b.Navigation("Company");
                    b.Navigation("User");
                    b.Navigation("UserRole");
                });
            modelBuilder.Entity("CytaVex.Crm.ClientTag", b =>
                {
                    b.HasOne("CytaVex.Clients.Client", "Client").WithMany().HasForeignKey("ClientId").IsRequired().OnDelete(DeleteBehavior.Cascade);
                    b.Navigation("Client");
                });
            modelBuilder.Entity("CytaVex.Crm.Deal", b =>
                {
                    // Deals cascade with their client, unlike most other client links, which use
                    // NoAction.
                    b.HasOne("CytaVex.Clients.Client", "Client").WithMany().HasForeignKey("ClientId").IsRequired().OnDelete(DeleteBehavior.Cascade);
                    b.HasOne("CytaVex.Company.Company", "Company").WithMany().HasForeignKey("CompanyId").OnDelete(DeleteBehavior.NoAction);
                    b.Navigation("Client");
                    b.Navigation("Company");
                });
            modelBuilder.Entity("CytaVex.Crm.PartyInteraction", b =>
                {
                    // Interactions cascade from both Client and Supplier. These are two separate
                    // tables, so no table is reached by two cascade paths.
                    b.HasOne("CytaVex.Clients.Client", "Client").WithMany("Interactions").HasForeignKey("ClientId").OnDelete(DeleteBehavior.Cascade);
                    b.HasOne("CytaVex.Company.Company", "Company").WithMany().HasForeignKey("CompanyId").OnDelete(DeleteBehavior.NoAction);
                    b.HasOne("CytaVex.Suppliers.Supplier", "Supplier").WithMany("Interactions").HasForeignKey("SupplierId").OnDelete(DeleteBehavior.Cascade);
                    b.Navigation("Client");
                    b.Navigation("Company");
                    b.Navigation("Supplier");
                });
            modelBuilder.Entity("CytaVex.Crm.SupplierTag", b =>
                {
                    b.HasOne("CytaVex.Suppliers.Supplier", "Supplier").WithMany().HasForeignKey("SupplierId").IsRequired().OnDelete(DeleteBehavior.Cascade);
                    b.Navigation("Supplier");
                });
            modelBuilder.Entity("CytaVex.Domain.NumberSequence", b =>
                {
                    // Optional company link with the default rule (ClientSetNull in EF Core, NO
                    // ACTION in the database).
                    b.HasOne("CytaVex.Company.Company", "Company").WithMany().HasForeignKey("CompanyId");
                    b.Navigation("Company");
                });
            modelBuilder.Entity("CytaVex.Files.File", b =>
                {
                    // Each typed owner column cascades, so deleting an apartment, listing, listing
                    // piece, parking or premise deletes its File rows along with the stored
                    // Content bytes.
                    b.HasOne("CytaVex.Projects.Apartment", null).WithMany("Pictures").HasForeignKey("ApartmentId").OnDelete(DeleteBehavior.Cascade);
                    b.HasOne("CytaVex.Listings.Listing", null).WithMany("Pictures").HasForeignKey("ListingId").OnDelete(DeleteBehavior.Cascade);
                    b.HasOne("CytaVex.Listings.ListingPiece", null).WithMany("Pictures").HasForeignKey("ListingPieceId").OnDelete(DeleteBehavior.Cascade);
                    b.HasOne("CytaVex.Projects.Parking", null).WithMany("Pictures").HasForeignKey("ParkingId").OnDelete(DeleteBehavior.Cascade);
                    b.HasOne("CytaVex.Projects.Premise", null).WithMany("Pictures").HasForeignKey("PremiseId").OnDelete(DeleteBehavior.Cascade);
                });
            modelBuilder.Entity("CytaVex.Finance.BankAccount", b =>
                {
                    b.HasOne("CytaVex.Suppliers.Supplier", null).WithMany("BankAccounts").HasForeignKey("SupplierId").OnDelete(DeleteBehavior.Cascade);
                });
            modelBuilder.Entity("CytaVex.Listings.Listing", b =>
                {
                    b.HasOne("CytaVex.Clients.Client", "Client").WithMany("Listings").HasForeignKey("ClientId").OnDelete(DeleteBehavior.NoAction);
                    b.HasOne("CytaVex.Company.Company", "Company").WithMany().HasForeignKey("CompanyId").OnDelete(DeleteBehavior.NoAction);
                    b.Navigation("Client");
                    b.Navigation("Company");
                });
            modelBuilder.Entity("CytaVex.Listings.ListingPiece", b =>
                {
                    // NoAction between listing and piece means deleting a listing that has pieces
                    // fails. Pictures attached directly to the listing would cascade, but only
                    // once the pieces are gone.
                    b.HasOne("CytaVex.Listings.Listing", "Listing").WithMany("Pieces").HasForeignKey("ListingId").IsRequired().OnDelete(DeleteBehavior.NoAction);
                    b.Navigation("Listing");
                });
            modelBuilder.Entity("CytaVex.Print.PrintTemplate", b =>
                {
                    b.HasOne("CytaVex.Company.Company", "Company").WithMany().HasForeignKey("CompanyId");
                    b.Navigation("Company");
                });
            modelBuilder.Entity("CytaVex.Projects.Apartment", b =>
                {
                    // The facade link is the only cascading one on Apartment. Floor, client and
                    // apartment type all block deletion of their side instead.
                    b.HasOne("CytaVex.Projects.ApartmentFacade", "ApartmentFacade").WithMany("Apartments").HasForeignKey("ApartmentFacadeId").IsRequired().OnDelete(DeleteBehavior.Cascade);
                    b.HasOne("CytaVex.Projects.ApartmentType", "ApartmentType").WithMany().HasForeignKey("ApartmentTypeId");
                    b.HasOne("CytaVex.Clients.Client", "Client").WithMany("Apartments").HasForeignKey("ClientId").OnDelete(DeleteBehavior.NoAction);
                    b.HasOne("CytaVex.Projects.Floor", "Floor").WithMany("Apartments").HasForeignKey("FloorId").IsRequired().OnDelete(DeleteBehavior.NoAction);
                    b.Navigation("ApartmentFacade");
                    b.Navigation("ApartmentType");
                    b.Navigation("Client");
                    b.Navigation("Floor");
                });
            modelBuilder.Entity("CytaVex.Projects.ApartmentMode", b =>
                {
                    // Both mode links are NoAction. An apartment with mode rows cannot be deleted
                    // until those rows are removed.
                    b.HasOne("CytaVex.Projects.Apartment", "Apartment").WithMany("ApartmentModes").HasForeignKey("ApartmentId").IsRequired().OnDelete(DeleteBehavior.NoAction);
                    b.HasOne("CytaVex.Projects.Mode", "Mode").WithMany("AppartmentModes").HasForeignKey("ModeId").IsRequired().OnDelete(DeleteBehavior.NoAction);
                    b.Navigation("Apartment");
                    b.Navigation("Mode");
                });
            modelBuilder.Entity("CytaVex.Projects.Bloc", b =>
                {
                    // Block-to-project NoAction is part of the Project > Bloc > Floor > Apartment
                    // chain, where each level must be emptied before its parent can be deleted.
                    b.HasOne("CytaVex.Projects.Project", "Project").WithMany("Blocs").HasForeignKey("ProjectId").IsRequired().OnDelete(DeleteBehavior.NoAction);
                    b.Navigation("Project");
                });
            modelBuilder.Entity("CytaVex.Projects.Floor", b =>
                {
                    b.HasOne("CytaVex.Projects.Bloc", "Bloc").WithMany("Floors").HasForeignKey("BlocId").IsRequired().OnDelete(DeleteBehavior.NoAction);
                    b.Navigation("Bloc");
                });
            modelBuilder.Entity("CytaVex.Projects.Parking", b =>
                {
                    b.HasOne("CytaVex.Clients.Client", "Client").WithMany("Parkings").HasForeignKey("ClientId").OnDelete(DeleteBehavior.NoAction);
                    b.HasOne("CytaVex.Projects.Project", "Project").WithMany("Parkings").HasForeignKey("ProjectId").IsRequired().OnDelete(DeleteBehavior.NoAction);
                    b.Navigation("Client");
                    b.Navigation("Project");
                });
            modelBuilder.Entity("CytaVex.Projects.Premise", b =>
                {
                    b.HasOne("CytaVex.Clients.Client", "Client").WithMany("Premises").HasForeignKey("ClientId").OnDelete(DeleteBehavior.NoAction);
                    b.HasOne("CytaVex.Projects.Project", "Project").WithMany("Premises").HasForeignKey("ProjectId").IsRequired().OnDelete(DeleteBehavior.NoAction);
                    b.Navigation("Client");
                    b.Navigation("Project");
                });
            modelBuilder.Entity("CytaVex.Projects.Project", b =>
                {
                    b.HasOne("CytaVex.Company.Company", "Company").WithMany().HasForeignKey("CompanyId").OnDelete(DeleteBehavior.NoAction);
                    b.Navigation("Company");
                });
            modelBuilder.Entity("CytaVex.Projects.ProjectStats", b =>
                {
                    // Stats are the only one-to-one link that cascades. Deleting a project removes
                    // its stats row.
                    b.HasOne("CytaVex.Projects.Project", "Project").WithOne("ProjectStats").HasForeignKey("CytaVex.Projects.ProjectStats", "ProjectId").IsRequired().OnDelete(DeleteBehavior.Cascade);
                    b.Navigation("Project");
                });
            modelBuilder.Entity("CytaVex.Projects.ScheduleApartment", b =>
                {
                    // The apartment and client links on schedule rows use default optional rules
                    // (NO ACTION in the database). An apartment or client with schedule rows
                    // cannot be deleted.
                    b.HasOne("CytaVex.Projects.Apartment", "Apartment").WithMany("ScheduleApartment").HasForeignKey("ApartmentId");
                    // One-to-one from a schedule line to a cash movement, with NoAction. A cash
                    // movement used by an installment cannot be deleted while the installment
                    // references it.
                    b.HasOne("CytaVex.Cashiers.Cashier", "Cashier").WithOne().HasForeignKey("CytaVex.Projects.ScheduleApartment", "CashierId").OnDelete(DeleteBehavior.NoAction);
                    b.HasOne("CytaVex.Clients.Client", "Client").WithMany().HasForeignKey("ClientId");
                    b.Navigation("Apartment");
                    b.Navigation("Cashier");
                    b.Navigation("Client");
                });
            modelBuilder.Entity("CytaVex.Projects.ScheduleParking", b =>
                {
                    b.HasOne("CytaVex.Cashiers.Cashier", "Cashier").WithOne().HasForeignKey("CytaVex.Projects.ScheduleParking", "CashierId").OnDelete(DeleteBehavior.NoAction);
                    b.HasOne("CytaVex.Clients.Client", "Client").WithMany().HasForeignKey("ClientId");
                    b.HasOne("CytaVex.Projects.Parking", "Parking").WithMany("ScheduleParkings").HasForeignKey("ParkingId");
                    b.Navigation("Cashier");
                    b.Navigation("Client");
                    b.Navigation("Parking");
                });
            modelBuilder.Entity("CytaVex.Projects.SchedulePremise", b =>
                {
                    b.HasOne("CytaVex.Cashiers.Cashier", "Cashier").WithOne().HasForeignKey("CytaVex.Projects.SchedulePremise", "CashierId").OnDelete(DeleteBehavior.NoAction);
                    b.HasOne("CytaVex.Clients.Client", "Client").WithMany().HasForeignKey("ClientId");
                    b.HasOne("CytaVex.Projects.Premise", "Premise").WithMany("SchedulePremises").HasForeignKey("PremiseId");
                    b.Navigation("Cashier");
                    b.Navigation("Client");
                    b.Navigation("Premise");
                });
            modelBuilder.Entity("CytaVex.Suppliers.Supplier", b =>
                {
                    b.HasOne("CytaVex.Company.Company", "Company").WithMany().HasForeignKey("CompanyId").OnDelete(DeleteBehavior.NoAction);
                    b.HasOne("CytaVex.Clients.Country", "Country").WithMany().HasForeignKey("CountryId");
                    b.Navigation("Company");
                    b.Navigation("Country");
                });
            modelBuilder.Entity("CytaVex.Suppliers.SupplierProject", b =>
                {
                    // Unlike the schedule tables, a supplier project cascades from its cash
                    // movement: deleting the movement deletes the supplier project.
                    b.HasOne("CytaVex.Cashiers.Cashier", "Cashier").WithOne().HasForeignKey("CytaVex.Suppliers.SupplierProject", "CashierId").OnDelete(DeleteBehavior.Cascade);
                    // SetNull on Category keeps the supplier project and clears only CategoryId.
                    b.HasOne("CytaVex.Suppliers.Category", "Category").WithMany("SupplierProjects").HasForeignKey("CategoryId").OnDelete(DeleteBehavior.SetNull);
                    b.HasOne("CytaVex.Files.File", "File").WithMany().HasForeignKey("FileId");
                    // Supplier projects cascade from both Project and Supplier. These paths end in
                    // the same table, which SQL Server accepts only while no other cascading route
                    // reaches SupplierProjects.
                    b.HasOne("CytaVex.Projects.Project", "Project").WithMany("Suppliers").HasForeignKey("ProjectId").IsRequired().OnDelete(DeleteBehavior.Cascade);
                    b.HasOne("CytaVex.Suppliers.Supplier", "Supplier").WithMany("Projects").HasForeignKey("SupplierId").IsRequired().OnDelete(DeleteBehavior.Cascade);
                    b.Navigation("Cashier");
                    b.Navigation("Category");
                    b.Navigation("File");
                    b.Navigation("Project");
                    b.Navigation("Supplier");
                });
            modelBuilder.Entity("SupplierCategory", b =>
                {
                    // Restrict on both sides: categories and suppliers that still share a link
                    // cannot be deleted.
                    b.HasOne("CytaVex.Suppliers.Category", null).WithMany().HasForeignKey("CategoryId").IsRequired().OnDelete(DeleteBehavior.Restrict);
                    b.HasOne("CytaVex.Suppliers.Supplier", null).WithMany().HasForeignKey("SupplierId").IsRequired().OnDelete(DeleteBehavior.Restrict);
                });
            modelBuilder.Entity("SupplierClient", b =>
                {
                    b.HasOne("CytaVex.Clients.Client", null).WithMany().HasForeignKey("ClientId").IsRequired().OnDelete(DeleteBehavior.Restrict);
                    b.HasOne("CytaVex.Suppliers.Supplier", null).WithMany().HasForeignKey("SupplierId").IsRequired().OnDelete(DeleteBehavior.Restrict);
                });
            // Navigation-only blocks name the collection side of relationships already configured
            // above, so EF Core binds each one to its CLR property.
            modelBuilder.Entity("CytaVex.Accounting.Invoice", b =>
                {
                    // Pairs with WithMany("Lines") on InvoiceLine.
                    b.Navigation("Lines");
                });
            modelBuilder.Entity("CytaVex.Accounting.JournalEntry", b =>
                {
                    b.Navigation("Lines");
                });
            modelBuilder.Entity("CytaVex.Authorization.Roles.Role", b =>
                {
                    b.Navigation("Permissions");
                });
            modelBuilder.Entity("CytaVex.Authorization.Users.User", b =>
                {
                    b.Navigation("CompanyUsers");
                    b.Navigation("Roles");
                });
            modelBuilder.Entity("CytaVex.Cashiers.CashierName", b =>
                {
                    b.Navigation("Cashiers");
                });
            // Each name must match a WithMany or WithOne name used above on the dependent side. A
            // mismatch would make EF Core treat it as a different relationship.
            modelBuilder.Entity("CytaVex.Clients.Client", b =>
                {
                    b.Navigation("Agendas");
                    b.Navigation("Apartments");
                    // ClientStats is the single-valued end of the one-to-one declared with
                    // WithOne("ClientStats").
                    b.Navigation("ClientStats");
                    b.Navigation("Interactions");
                    b.Navigation("Listings");
                    b.Navigation("Parkings");
                    b.Navigation("Premises");
                });
            modelBuilder.Entity("CytaVex.Clients.Group", b =>
                {
                    b.Navigation("Clients");
                });
            modelBuilder.Entity("CytaVex.Clients.Profession", b =>
                {
                    b.Navigation("Clients");
                });
            modelBuilder.Entity("CytaVex.Company.Company", b =>
                {
                    b.Navigation("CompanyUsers");
                });
            modelBuilder.Entity("CytaVex.Listings.Listing", b =>
                {
                    b.Navigation("Pictures");
                    b.Navigation("Pieces");
                });
            modelBuilder.Entity("CytaVex.Listings.ListingPiece", b =>
                {
                    b.Navigation("Pictures");
                });
            modelBuilder.Entity("CytaVex.Projects.Apartment", b =>
                {
                    b.Navigation("ApartmentModes");
                    b.Navigation("Pictures");
                    b.Navigation("ScheduleApartment");
                });
            modelBuilder.Entity("CytaVex.Projects.ApartmentFacade", b =>
                {
                    b.Navigation("Apartments");
                });
            modelBuilder.Entity("CytaVex.Projects.Bloc", b =>
                {
                    b.Navigation("Floors");
                });
            modelBuilder.Entity("CytaVex.Projects.Floor", b =>
                {
                    b.Navigation("Apartments");
                });
            modelBuilder.Entity("CytaVex.Projects.Mode", b =>
                {
                    // AppartmentModes is the real property name and pairs with
                    // WithMany("AppartmentModes") on ApartmentMode.
                    b.Navigation("AppartmentModes");
                });
            modelBuilder.Entity("CytaVex.Projects.Parking", b =>
                {
                    b.Navigation("Pictures");
                    b.Navigation("ScheduleParkings");
                });
            modelBuilder.Entity("CytaVex.Projects.Premise", b =>
                {
                    b.Navigation("Pictures");
                    b.Navigation("SchedulePremises");
                });
            modelBuilder.Entity("CytaVex.Projects.Project", b =>
                {
                    b.Navigation("Agendas");
                    b.Navigation("Blocs");
                    b.Navigation("Parkings");
                    b.Navigation("Premises");
                    // ProjectStats is the single-valued end of the one-to-one declared with
                    // WithOne("ProjectStats").
                    b.Navigation("ProjectStats");
                    b.Navigation("Suppliers");
                });
            modelBuilder.Entity("CytaVex.Suppliers.Category", b =>
                {
                    b.Navigation("SupplierProjects");
                });
            modelBuilder.Entity("CytaVex.Suppliers.Supplier", b =>
                {
                    b.Navigation("BankAccounts");
                    b.Navigation("Interactions");
                    b.Navigation("Projects");
                });
#pragma warning restore 612, 618
        }
    }
}
