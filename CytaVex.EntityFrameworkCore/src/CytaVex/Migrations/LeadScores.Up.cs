using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <summary>
    /// The Migration id orders this step among the others and is recorded in the history table;
    /// applying it changes no schema.
    /// </summary>
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260827115211_LeadScores")]
    public partial class LeadScores : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
        }
    }
}
