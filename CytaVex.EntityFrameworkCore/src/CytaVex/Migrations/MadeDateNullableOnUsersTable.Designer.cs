#pragma warning disable 1591

namespace CytaVex.Migrations
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(global::CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [global::Microsoft.EntityFrameworkCore.Migrations.Migration("20250301075551_MadeDateNullableOnUsersTable")]
    public partial class MadeDateNullableOnUsersTable : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Up(global::Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AlterColumn<global::System.DateTime>(
                name: "DateOfBirth",
                table: "AbpUsers",
                type: "datetime2",
                nullable: true,
                oldClrType: typeof(global::System.DateTime),
                oldType: "datetime2");
        }

        /// <inheritdoc />
        protected override void Down(global::Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AlterColumn<global::System.DateTime>(
                name: "DateOfBirth",
                table: "AbpUsers",
                type: "datetime2",
                nullable: false,
                defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified),
                oldClrType: typeof(global::System.DateTime),
                oldType: "datetime2",
                oldNullable: true);
        }
    }
}
