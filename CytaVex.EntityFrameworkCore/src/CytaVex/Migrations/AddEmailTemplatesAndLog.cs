/*
 * Reverts this migration's schema changes in the crm schema: it drops the email log and template
 * tables, removes three SmtpSettings columns, renames ProtectedPassword back to Password and
 * restores a UseSsl flag.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class AddEmailTemplatesAndLog : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these tables deletes every row they hold, so the email templates and log
            // entries cannot be recovered by reapplying the migration.
            migrationBuilder.DropTable(
                name: "EmailLogEntries",
                schema: "crm");

            migrationBuilder.DropTable(
                name: "EmailTemplates",
                schema: "crm");

            migrationBuilder.DropColumn(
                name: "ConsecutiveFailures",
                table: "SmtpSettings",
                schema: "crm");

            migrationBuilder.DropColumn(
                name: "Security",
                table: "SmtpSettings",
                schema: "crm");

            migrationBuilder.DropColumn(
                name: "VerifiedAt",
                table: "SmtpSettings",
                schema: "crm");

            // A rename keeps each row's stored value unchanged, so Password receives whatever
            // ProtectedPassword held without any conversion.
            migrationBuilder.RenameColumn(
                name: "ProtectedPassword",
                table: "SmtpSettings",
                newName: "Password",
                schema: "crm");

            // The column is non-nullable, so the default of false fills UseSsl on every existing
            // SmtpSettings row.
            migrationBuilder.AddColumn<bool>(
                name: "UseSsl",
                schema: "crm",
                table: "SmtpSettings",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }
    }
}
