namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20260807154132_GeneralizeInteractionsToParties")]
    public partial class GeneralizeInteractionsToParties : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Up(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // The foreign key and primary key are dropped first because SQL Server refuses to drop
            // or rename a column that a constraint still uses.
            migrationBuilder.DropForeignKey(
                name: "FK_SuppliersInteractions_SuppliersCompanies_CompanyID",
                table: "SuppliersInteractions");

            // The primary key sits on the Id column dropped next, so it has to be removed before
            // that column can go.
            migrationBuilder.DropPrimaryKey(
                name: "PK_SuppliersInteractions",
                table: "SuppliersInteractions");

            // The old Id column must be gone before CompanyID can be renamed to Id, because a
            // table cannot hold two columns with the same name.
            migrationBuilder.DropColumn(
                name: "Id",
                table: "SuppliersInteractions");

            migrationBuilder.DropColumn(
                name: "EventType",
                table: "SuppliersInteractions");

            migrationBuilder.DropColumn(
                name: "ExternalSource",
                table: "SuppliersInteractions");

            migrationBuilder.DropColumn(
                name: "ExternalUrl",
                table: "SuppliersInteractions");

            migrationBuilder.DropColumn(
                name: "Notes",
                table: "SuppliersInteractions");

            migrationBuilder.RenameColumn(
                name: "Type",
                table: "SuppliersInteractions",
                newName: "RecordType");

            migrationBuilder.RenameColumn(
                name: "Timestamp",
                table: "SuppliersInteractions",
                newName: "RecordTimestamp");

            migrationBuilder.RenameColumn(
                name: "Direction",
                table: "SuppliersInteractions",
                newName: "RecordDirection");

            migrationBuilder.RenameColumn(
                name: "Contenu",
                table: "SuppliersInteractions",
                newName: "RecordBody");

            // The old CompanyID values carry over into Id, which becomes the primary key at step
            // 206. That step fails unless every existing row has a distinct, non-null CompanyID.
            // Any two interactions recorded against the same company would stop the migration
            // there.
            migrationBuilder.RenameColumn(
                name: "CompanyID",
                table: "SuppliersInteractions",
                newName: "Id");

            // A rename keeps the column's type and data, so BalanceAmount holds whatever type and
            // values Nom had.
            migrationBuilder.RenameColumn(
                name: "Nom",
                table: "SuppliersInteractions",
                newName: "BalanceAmount");

            // This changes only the index name. The index still covers the renamed RecordType
            // column.
            migrationBuilder.RenameIndex(
                name: "IX_SuppliersInteractions_Type",
                table: "SuppliersInteractions",
                newName: "IX_SuppliersInteractions_InteractionType");

            // The index that was on CompanyID now follows the rename to Id. A second index on Id
            // is created below under the old CompanyID name.
            migrationBuilder.RenameIndex(
                name: "IX_SuppliersInteractions_CompanyID",
                table: "SuppliersInteractions",
                newName: "IX_SuppliersInteractions_Id");

            // Every added column is nullable, so existing rows get NULL and no default value is
            // needed.
            migrationBuilder.AddColumn<string>(
                name: "AccountNote",
                table: "SuppliersInteractions",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CampaignName",
                table: "SuppliersInteractions",
                type: "nvarchar(200)",
                maxLength: 200,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Category",
                table: "SuppliersInteractions",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ClientNom",
                table: "SuppliersInteractions",
                type: "nvarchar(300)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CommercialNom",
                table: "SuppliersInteractions",
                type: "nvarchar(300)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Company",
                table: "SuppliersInteractions",
                type: "nvarchar(300)",
                nullable: true);

            migrationBuilder.AddColumn<System.Guid>(
                name: "ContactID",
                table: "SuppliersInteractions",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Detail",
                table: "SuppliersInteractions",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<decimal>(
                name: "Duration",
                table: "SuppliersInteractions",
                type: "decimal(18,2)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "EntityType",
                table: "SuppliersInteractions",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ExternalID",
                table: "SuppliersInteractions",
                type: "nvarchar(200)",
                maxLength: 200,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "FournisseurNom",
                table: "SuppliersInteractions",
                type: "nvarchar(300)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ID",
                table: "SuppliersInteractions",
                type: "nvarchar(200)",
                maxLength: 200,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "LostReason",
                table: "SuppliersInteractions",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "NextAction",
                table: "SuppliersInteractions",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ProjetNom",
                table: "SuppliersInteractions",
                type: "nvarchar(300)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ProspectNom",
                table: "SuppliersInteractions",
                type: "nvarchar(300)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Source",
                table: "SuppliersInteractions",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Status",
                table: "SuppliersInteractions",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Subject",
                table: "SuppliersInteractions",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddPrimaryKey(
                name: "PK_SuppliersInteractions",
                table: "SuppliersInteractions",
                column: "Id");

            // This index takes the CompanyID name, and Down drops it by that name at step 248. The
            // two names must stay in step.
            migrationBuilder.CreateIndex(
                name: "IX_SuppliersInteractions_CompanyID",
                table: "SuppliersInteractions",
                column: "Id");

            migrationBuilder.CreateIndex(
                name: "IX_SuppliersInteractions_ContactID",
                table: "SuppliersInteractions",
                column: "ContactID");

            // The filter keeps non-null ExternalID values unique while any number of rows may
            // leave ExternalID NULL.
            migrationBuilder.CreateIndex(
                name: "IX_SuppliersInteractions_ExternalID",
                table: "SuppliersInteractions",
                column: "ExternalID",
                unique: true,
                filter: "[ExternalID] IS NOT NULL");

            // With Restrict, deleting a supplier company fails while any interaction row still
            // points to it through Id.
            migrationBuilder.AddForeignKey(
                name: "FK_SuppliersInteractions_SuppliersCompanies_CompanyID",
                table: "SuppliersInteractions",
                column: "Id",
                principalTable: "SuppliersCompanies",
                principalColumn: "ID",
                onDelete: Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // Down also removes the constraints first, because the columns they use are renamed
            // and re-created below.
            migrationBuilder.DropForeignKey(
                name: "FK_SuppliersInteractions_SuppliersCompanies_CompanyID",
                table: "SuppliersInteractions");

            migrationBuilder.DropPrimaryKey(
                name: "PK_SuppliersInteractions",
                table: "SuppliersInteractions");

            // The indexes cover columns that Down drops or renames, so they are removed before
            // those column operations.
            migrationBuilder.DropIndex(
                name: "IX_SuppliersInteractions_CompanyID",
                table: "SuppliersInteractions");

            migrationBuilder.DropIndex(
                name: "IX_SuppliersInteractions_ContactID",
                table: "SuppliersInteractions");

            migrationBuilder.DropIndex(
                name: "IX_SuppliersInteractions_ExternalID",
                table: "SuppliersInteractions");

            migrationBuilder.DropColumn(
                name: "AccountNote",
                table: "SuppliersInteractions");

            migrationBuilder.DropColumn(
                name: "CampaignName",
                table: "SuppliersInteractions");

            migrationBuilder.DropColumn(
                name: "Category",
                table: "SuppliersInteractions");

            migrationBuilder.DropColumn(
                name: "ClientNom",
                table: "SuppliersInteractions");

            migrationBuilder.DropColumn(
                name: "CommercialNom",
                table: "SuppliersInteractions");

            migrationBuilder.DropColumn(
                name: "Company",
                table: "SuppliersInteractions");

            migrationBuilder.DropColumn(
                name: "ContactID",
                table: "SuppliersInteractions");

            migrationBuilder.DropColumn(
                name: "Detail",
                table: "SuppliersInteractions");

            migrationBuilder.DropColumn(
                name: "Duration",
                table: "SuppliersInteractions");

            migrationBuilder.DropColumn(
                name: "EntityType",
                table: "SuppliersInteractions");

            // The filtered unique index on ExternalID has already been dropped at step 256, so the
            // column can be removed here.
            migrationBuilder.DropColumn(
                name: "ExternalID",
                table: "SuppliersInteractions");

            migrationBuilder.DropColumn(
                name: "FournisseurNom",
                table: "SuppliersInteractions");

            migrationBuilder.DropColumn(
                name: "ID",
                table: "SuppliersInteractions");

            migrationBuilder.DropColumn(
                name: "LostReason",
                table: "SuppliersInteractions");

            migrationBuilder.DropColumn(
                name: "NextAction",
                table: "SuppliersInteractions");

            migrationBuilder.DropColumn(
                name: "ProjetNom",
                table: "SuppliersInteractions");

            migrationBuilder.DropColumn(
                name: "ProspectNom",
                table: "SuppliersInteractions");

            migrationBuilder.DropColumn(
                name: "Source",
                table: "SuppliersInteractions");

            migrationBuilder.DropColumn(
                name: "Status",
                table: "SuppliersInteractions");

            migrationBuilder.DropColumn(
                name: "Subject",
                table: "SuppliersInteractions");

            // The renames restore the names that the rest of Down and the earlier schema expect.
            migrationBuilder.RenameColumn(
                name: "RecordType",
                table: "SuppliersInteractions",
                newName: "Type");

            migrationBuilder.RenameColumn(
                name: "RecordTimestamp",
                table: "SuppliersInteractions",
                newName: "Timestamp");

            migrationBuilder.RenameColumn(
                name: "RecordDirection",
                table: "SuppliersInteractions",
                newName: "Direction");

            migrationBuilder.RenameColumn(
                name: "RecordBody",
                table: "SuppliersInteractions",
                newName: "Contenu");

            // Like every rename, this keeps the column's current type and data.
            migrationBuilder.RenameColumn(
                name: "BalanceAmount",
                table: "SuppliersInteractions",
                newName: "Nom");

            // Id must be renamed back to CompanyID before step 380 adds a new Id column, because
            // the name has to be free first.
            migrationBuilder.RenameColumn(
                name: "Id",
                table: "SuppliersInteractions",
                newName: "CompanyID");

            migrationBuilder.RenameIndex(
                name: "IX_SuppliersInteractions_InteractionType",
                table: "SuppliersInteractions",
                newName: "IX_SuppliersInteractions_Type");

            // This brings back the CompanyID index name on what is now the CompanyID column. Its
            // counterpart created by Up under that name was dropped at step 248.
            migrationBuilder.RenameIndex(
                name: "IX_SuppliersInteractions_Id",
                table: "SuppliersInteractions",
                newName: "IX_SuppliersInteractions_CompanyID");

            // The newsequentialid() default gives every existing row a generated value. That lets
            // the NOT NULL column be added to a populated table and gives the primary key at step
            // 414 distinct values.
            migrationBuilder.AddColumn<System.Guid>(
                name: "Id",
                table: "SuppliersInteractions",
                type: "uniqueidentifier",
                nullable: false,
                defaultValueSql: "newsequentialid()");

            // Existing rows receive an empty string, because the column is NOT NULL and there is
            // nothing to fill it from.
            migrationBuilder.AddColumn<string>(
                name: "EventType",
                table: "SuppliersInteractions",
                type: "nvarchar(60)",
                maxLength: 60,
                nullable: false,
                defaultValue: "");

            // The dropped text columns are re-created empty. Values they held before Up are not
            // restored.
            migrationBuilder.AddColumn<string>(
                name: "ExternalSource",
                table: "SuppliersInteractions",
                type: "nvarchar(100)",
                maxLength: 100,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ExternalUrl",
                table: "SuppliersInteractions",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Notes",
                table: "SuppliersInteractions",
                type: "nvarchar(max)",
                nullable: true);

            // The key goes back on the newly generated Id, so CompanyID no longer has to be unique
            // after Down.
            migrationBuilder.AddPrimaryKey(
                name: "PK_SuppliersInteractions",
                table: "SuppliersInteractions",
                column: "Id");

            // With Cascade, deleting a supplier company also deletes its interaction rows, unlike
            // the Restrict rule that Up sets.
            migrationBuilder.AddForeignKey(
                name: "FK_SuppliersInteractions_SuppliersCompanies_CompanyID",
                table: "SuppliersInteractions",
                column: "CompanyID",
                principalTable: "SuppliersCompanies",
                principalColumn: "ID",
                onDelete: Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Cascade);
        }
    }
}
