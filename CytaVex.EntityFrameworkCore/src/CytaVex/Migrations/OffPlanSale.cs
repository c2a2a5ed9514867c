/*
 * Adds the Sales_Transaction_Entity table through raw SQL instead of migration builder calls, and
 * removes it again on rollback. Up runs its statements in order: the table comes first, because
 * both CREATE INDEX statements refer to it and would fail on a missing table. The table has no
 * foreign key constraints, so the id columns, such as ClientId or CommercialListingId, accept any
 * value the database itself does not check. Down reverses the whole of Up with a single statement.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260822005546_OffPlanSale")]
    public partial class OffPlanSale : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Id is a plain bigint with no IDENTITY, so SQL Server never generates it and every
            // insert must supply its own key, or the NOT NULL primary key rejects the row. The
            // decimal columns are decimal(18,2), so prices, fees and surfaces keep their cents,
            // e.g. 1234.56 is not rounded to 1235. IsArchived and IsDeleted default to 0 so inserts
            // that omit them still pass NOT NULL, while CreatedOnUtc has no default and must always
            // be given.
            migrationBuilder.Sql(
                """
                CREATE TABLE [Sales_Transaction_Entity] (
                    [Id]                       bigint           NOT NULL,
                    [Reference]                nvarchar(50)     NULL,
                    [Status]                   nvarchar(20)     NULL,
                    [CommercialListingId]      bigint           NULL,
                    [ProductionLotId]          bigint           NULL,
                    [ClientId]                 bigint           NULL,
                    [CoAcquirersJson]          nvarchar(max)    NULL,
                    [ContactId]                bigint           NULL,
                    [AgencyId]                 bigint           NULL,
                    [SaleAgreementId]          bigint           NULL,
                    [RequestDate]              datetimeoffset   NULL,
                    [DecisionDate]             datetimeoffset   NULL,
                    [ValidityDate]             datetimeoffset   NULL,
                    [SignedDate]               datetimeoffset   NULL,
                    [DeedSignatureDate]        datetimeoffset   NULL,
                    [ReservationAmount]        decimal(18,2)    NULL,
                    [AgreedPrice]              decimal(18,2)    NULL,
                    [NotaryFees]               decimal(18,2)    NULL,
                    [AgencyCommission]         decimal(18,2)    NULL,
                    [Currency]                 nvarchar(3)      NULL,
                    [PropertyName]             nvarchar(200)    NULL,
                    [PropertyAddress]          nvarchar(500)    NULL,
                    [PropertyZipCode]          nvarchar(20)     NULL,
                    [PropertySurface]          decimal(18,2)    NULL,
                    [PropertyRooms]            int              NULL,
                    [PropertyFloor]            int              NULL,
                    [PropertyAdditionalInfo]   nvarchar(max)    NULL,
                    [FinancingStatus]          nvarchar(20)     NULL,
                    [FinancingInstitution]     nvarchar(200)    NULL,
                    [LoanAmount]               decimal(18,2)    NULL,
                    [ApprovalDate]             datetimeoffset   NULL,
                    [OfferDocumentId]          bigint           NULL,
                    [IdFilesJson]              nvarchar(max)    NULL,
                    [BankResponseFileId]       bigint           NULL,
                    [Budget]                   decimal(18,2)    NULL,
                    [PrimaryPropertyAddress]   nvarchar(500)    NULL,
                    [PrimaryPropertyZipCode]   nvarchar(20)     NULL,
                    [PrimaryPropertyCity]      nvarchar(100)    NULL,
                    [PrimaryOwnerName]         nvarchar(200)    NULL,
                    [PrimaryPropertySurface]   decimal(18,2)    NULL,
                    [FreeOfOccupants]          bit              NULL,
                    [PrimaryValuation]         decimal(18,2)    NULL,
                    [MandateAmount]            decimal(18,2)    NULL,
                    [LeaseTransferAmount]      decimal(18,2)    NULL,
                    [OtherReferenceValuation]  decimal(18,2)    NULL,
                    [HasCoSignatory]           bit              NULL,
                    [CoSignatoryFirstName]     nvarchar(100)    NULL,
                    [CoSignatoryLastName]      nvarchar(100)    NULL,
                    [IsArchived]               bit      NOT NULL DEFAULT(0),
                    [IsDeleted]                bit      NOT NULL DEFAULT(0),
                    [CreatedOnUtc]             datetimeoffset   NOT NULL,
                    [LastModifiedOnUtc]        datetimeoffset   NULL,
                    CONSTRAINT [PK_Sales_Transaction_Entity] PRIMARY KEY ([Id])
                );
                """
            );

            // A non-unique index on CommercialListingId, so many transactions can point to the
            // same listing. Lookups that filter or join on this column can seek the index instead
            // of scanning the table. Rows whose CommercialListingId is NULL are still stored in
            // the index, since SQL Server indexes NULL keys like any other value.
            migrationBuilder.Sql(
                """
                CREATE INDEX [IX_Sales_Transaction_Entity_CommercialListingId]
                    ON [Sales_Transaction_Entity] ([CommercialListingId]);
                """
            );

            // Indexes ClientId in the same non-unique way, to serve queries that find a client's
            // transactions. ClientId and CommercialListingId are the only columns indexed beyond
            // the primary key. Filters on other id columns, such as ProductionLotId or AgencyId,
            // therefore read the whole table.
            migrationBuilder.Sql(
                """
                CREATE INDEX [IX_Sales_Transaction_Entity_ClientId]
                    ON [Sales_Transaction_Entity] ([ClientId]);
                """
            );
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also drops both indexes and the primary key constraint, so no
            // DROP INDEX statements are needed first. Every stored transaction row is lost on
            // rollback. The statement has no IF EXISTS guard, so it fails if the table is already
            // gone.
            migrationBuilder.Sql("DROP TABLE [Sales_Transaction_Entity];");
        }
    }
}
