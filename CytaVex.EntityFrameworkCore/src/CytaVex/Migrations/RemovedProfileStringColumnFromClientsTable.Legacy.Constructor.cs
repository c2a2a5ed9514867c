/*
 * Gives the Entity Framework Core migration, bound to cytaVexDbContext by its attributes, a public
 * constructor that takes no arguments.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using cytaVex.EntityFrameworkCore;

namespace cytaVex.Migrations
{
    [DbContext(typeof(cytaVexDbContext))]
    [Migration("20241203120958_RemovedProfileStringColumnFromClientsTable")]
    public partial class RemovedProfileStringColumnFromClientsTable : Migration
    {
        /// <summary>
        /// Runs no code of its own, so a new instance holds only what the base Migration
        /// constructor sets up.
        /// </summary>
        public RemovedProfileStringColumnFromClientsTable()
        {
        }
    }
}
