/*
 * Removes the Id column and the creation, modification and soft-delete audit columns from the
 * ApartmentModes table in the projects schema, and puts them back when rolled back. Up and Down
 * mirror each other column for column. EF Core runs Up when this migration is applied and Down
 * when it is reverted.
 */
using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250430103556_RemoveIdFromApartmentModeJointTable")]
    public partial class RemoveIdFromApartmentModeJointTable : Migration
    {
        /// <summary>
        /// Drops eight columns one by one, all from projects.ApartmentModes. Dropping a column
        /// discards its stored values, so a later rollback cannot bring that data back.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "CreationTime",
                table: "ApartmentModes",
                schema: "projects");

            migrationBuilder.DropColumn(
                name: "CreatorUserId",
                table: "ApartmentModes",
                schema: "projects");

            migrationBuilder.DropColumn(
                name: "DeleterUserId",
                table: "ApartmentModes",
                schema: "projects");

            migrationBuilder.DropColumn(
                name: "DeletionTime",
                table: "ApartmentModes",
                schema: "projects");

            // Id is dropped here like the other columns. After this step nothing in this table is
            // identified by a column of that name.
            migrationBuilder.DropColumn(
                name: "Id",
                table: "ApartmentModes",
                schema: "projects");

            // The soft-delete flag is dropped as well, so rows that were marked deleted stay in
            // the table with no marker left on them.
            migrationBuilder.DropColumn(
                name: "IsDeleted",
                table: "ApartmentModes",
                schema: "projects");

            migrationBuilder.DropColumn(
                name: "LastModificationTime",
                table: "ApartmentModes",
                schema: "projects");

            migrationBuilder.DropColumn(
                name: "LastModifierUserId",
                table: "ApartmentModes",
                schema: "projects");
        }

        /// <summary>
        /// Re-adds the eight columns Up removed, with the same names and SQL Server types. Existing
        /// rows receive defaults or nulls, not their earlier values.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // CreationTime is non-nullable, so existing rows need a default; new
            // DateTime(1,1,1,...) equals DateTime.MinValue, which is what every such row gets.
            migrationBuilder.AddColumn<DateTime>(
                name: "CreationTime",
                table: "ApartmentModes",
                type: "datetime2",
                nullable: false,
                defaultValue: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                schema: "projects");

            migrationBuilder.AddColumn<long>(
                name: "CreatorUserId",
                table: "ApartmentModes",
                type: "bigint",
                nullable: true,
                schema: "projects");

            migrationBuilder.AddColumn<long>(
                name: "DeleterUserId",
                table: "ApartmentModes",
                type: "bigint",
                nullable: true,
                schema: "projects");

            migrationBuilder.AddColumn<DateTime>(
                name: "DeletionTime",
                table: "ApartmentModes",
                type: "datetime2",
                nullable: true,
                schema: "projects");

            // Id comes back as a non-nullable uniqueidentifier with one constant default, so every
            // existing row receives the same Id value.
            migrationBuilder.AddColumn<Guid>(
                name: "Id",
                table: "ApartmentModes",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"),
                schema: "projects");

            // IsDeleted defaults to false, so after a rollback every existing row counts as not
            // deleted.
            migrationBuilder.AddColumn<bool>(
                name: "IsDeleted",
                table: "ApartmentModes",
                type: "bit",
                nullable: false,
                defaultValue: false,
                schema: "projects");

            migrationBuilder.AddColumn<DateTime>(
                name: "LastModificationTime",
                table: "ApartmentModes",
                type: "datetime2",
                nullable: true,
                schema: "projects");

            // The nullable audit columns, such as this one, are added without defaults and stay
            // null for existing rows.
            migrationBuilder.AddColumn<long>(
                name: "LastModifierUserId",
                table: "ApartmentModes",
                type: "bigint",
                nullable: true,
                schema: "projects");
        }
    }
}
