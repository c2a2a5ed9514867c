/*
 * Declares an Entity Framework Core migration, tied by its attributes to cytaVexDbContext and
 * identified by the ID in the Migration attribute.
 */
using cytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace cytaVex.Migrations
{
    [DbContext(typeof(cytaVexDbContext))]
    [Migration("20241204183817_AddClientsRelationshipInGroupsIndex")]
    public partial class AddClientsRelationshipInGroupsIndex : Migration
    {
        /// <summary>
        /// Does nothing; it is public and parameterless so EF Core can create the migration when it
        /// finds it.
        /// </summary>
        public AddClientsRelationshipInGroupsIndex()
        {
        }
    }
}
