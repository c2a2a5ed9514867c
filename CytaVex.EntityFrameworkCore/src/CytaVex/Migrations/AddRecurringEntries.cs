/*
 * Schema migration that adds the dbo.__RecurringEntries table on SQL Server through raw SQL rather
 * than the migration builder's table API. Up and Down each check sys.tables first. Applying Up to
 * a database that already has the table leaves it untouched, and running Down on a database
 * without it does nothing. The attributes tie the migration to PlatformDbContext and give it the
 * identifier that the migration history records.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260809094637_AddRecurringEntries")]
    public partial class AddRecurringEntries : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The CREATE TABLE and its three indexes sit inside one IF NOT EXISTS block, so if the
            // table already exists none of the indexes are created either, even when they are
            // missing. ConcurrencyStamp is a rowversion column that SQL Server fills on each
            // insert and update. IsArchived, IsActive and AutoValidate have column defaults, so
            // inserts may omit them.
            migrationBuilder.Sql(@"
IF NOT EXISTS (SELECT 1 FROM sys.tables WHERE name='__RecurringEntries' AND schema_id=SCHEMA_ID('dbo'))
BEGIN
    CREATE TABLE [dbo].[__RecurringEntries](
        [Id]                uniqueidentifier    NOT NULL,
        [TenantId]          uniqueidentifier    NOT NULL,
        [ProjectId]         uniqueidentifier    NOT NULL,
        [CreatedBy]         uniqueidentifier    NOT NULL,
        [CreatedAt]         datetimeoffset      NOT NULL,
        [UpdatedBy]         uniqueidentifier    NULL,
        [UpdatedAt]         datetimeoffset      NULL,
        [ConcurrencyStamp]  rowversion          NOT NULL,
        [IsArchived]        bit                 NOT NULL DEFAULT 0,

        [Name]              nvarchar(200)       NOT NULL,
        [EntryType]         nvarchar(50)        NOT NULL,
        [Amount]            money               NOT NULL,
        [VatRate]           decimal(5,2)        NOT NULL,
        [VatAmt]            money               NOT NULL,
        [RecoverableVatAmt] money               NOT NULL,
        [NonRecoverVatAmt]  money               NOT NULL,
        [TotalTTC]          money               NOT NULL,
        [BudgetLine]        nvarchar(200)       NULL,
        [PaymentMethod]     nvarchar(50)        NULL,
        [SupplierId]        nvarchar(200)       NULL,
        [Notes]             nvarchar(2000)      NULL,
        [JournalAccount]    nvarchar(20)        NULL,

        [Frequency]         nvarchar(20)        NOT NULL,
        [StartDate]         date                NOT NULL,
        [EndDate]           date                NULL,
        [NextDueDate]       date                NOT NULL,
        [LastGeneratedAt]   datetimeoffset      NULL,
        [IsActive]          bit                 NOT NULL DEFAULT 1,
        [AutoValidate]      bit                 NOT NULL DEFAULT 0
    );

    CREATE INDEX [IX___RecurringEntries_TenantId] ON [dbo].[__RecurringEntries] ([TenantId]);
    CREATE INDEX [IX___RecurringEntries_ProjectId] ON [dbo].[__RecurringEntries] ([ProjectId]);
    CREATE INDEX [IX___RecurringEntries_NextDueDate] ON [dbo].[__RecurringEntries] ([NextDueDate]);
END
");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its indexes, so no separate DROP INDEX is needed,
            // and any rows stored in it are lost.
            migrationBuilder.Sql(@"
IF EXISTS (SELECT 1 FROM sys.tables WHERE name='__RecurringEntries' AND schema_id=SCHEMA_ID('dbo'))
    DROP TABLE [dbo].[__RecurringEntries]
");
        }
    }
}
