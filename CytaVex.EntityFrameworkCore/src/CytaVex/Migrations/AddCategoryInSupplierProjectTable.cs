/*
 * An EF Core migration that adds an optional CategoryId link from suppliers.SupplierProjects to
 * suppliers.Categories, with a unique index and a foreign key. Down undoes Up's steps in reverse
 * order.
 */
using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
	/// <inheritdoc />
	[DbContext(typeof(PlatformDbContext))]
	[Migration("20250403054727_AddCategoryInSupplierProjectTable")]
	public partial class AddCategoryInSupplierProjectTable : Migration
	{
		/// <inheritdoc />
		protected override void Up(MigrationBuilder migrationBuilder)
		{
			// Nullable, so existing project rows stay valid with no category.
			migrationBuilder.AddColumn<Guid>(
			    name: "CategoryId",
			    schema: "suppliers",
			    table: "SupplierProjects",
			    type: "uniqueidentifier",
			    nullable: true);

			// The filter lets any number of rows keep CategoryId null, while each non-null
			// category can belong to at most one project.
			migrationBuilder.CreateIndex(
			    name: "IX_SupplierProjects_CategoryId",
			    schema: "suppliers",
			    table: "SupplierProjects",
			    column: "CategoryId",
			    unique: true,
			    filter: "[CategoryId] IS NOT NULL");

			// With SetNull, deleting a category clears CategoryId on its project instead of
			// deleting the project or blocking the delete.
			migrationBuilder.AddForeignKey(
			    name: "FK_SupplierProjects_Categories_CategoryId",
			    schema: "suppliers",
			    table: "SupplierProjects",
			    column: "CategoryId",
			    principalSchema: "suppliers",
			    principalTable: "Categories",
			    principalColumn: "Id",
			    onDelete: ReferentialAction.SetNull);
		}

		/// <inheritdoc />
		protected override void Down(MigrationBuilder migrationBuilder)
		{
			// The foreign key and index depend on the column, so they are dropped before it.
			migrationBuilder.DropForeignKey(
			    name: "FK_SupplierProjects_Categories_CategoryId",
			    schema: "suppliers",
			    table: "SupplierProjects");

			migrationBuilder.DropIndex(
			    name: "IX_SupplierProjects_CategoryId",
			    schema: "suppliers",
			    table: "SupplierProjects");

			migrationBuilder.DropColumn(
			    name: "CategoryId",
			    schema: "suppliers",
			    table: "SupplierProjects");
		}
	}
}
