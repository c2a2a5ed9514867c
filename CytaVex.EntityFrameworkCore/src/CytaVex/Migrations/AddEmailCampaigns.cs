/*
 * Rolls back the email campaign schema change by dropping three tables from the crm schema.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class AddEmailCampaigns : Migration
    {
        /// <summary>
        /// Entity Framework runs this when the migration is reverted; each DropTable call passes
        /// the table name, then its schema.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable("EmailCampaignRecipients", "crm");
            migrationBuilder.DropTable("SmtpSettings", "crm");
            migrationBuilder.DropTable("EmailCampaigns", "crm");
        }
    }
}
