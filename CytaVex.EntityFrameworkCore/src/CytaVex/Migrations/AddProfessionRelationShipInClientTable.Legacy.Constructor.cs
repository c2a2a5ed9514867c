/*
 * Declares an EF Core migration bound to cytaVexDbContext, whose attribute identifier orders it
 * among the other migrations.
 */
using cytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace cytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(cytaVexDbContext))]
    [Migration("20241205052826_AddProfessionRelationShipInClientTable")]
    public partial class AddProfessionRelationShipInClientTable : Migration
    {
        /// <summary>
        /// Empty and parameterless, so EF Core can create the migration by reflection.
        /// </summary>
        public AddProfessionRelationShipInClientTable()
        {
        }
    }
}
