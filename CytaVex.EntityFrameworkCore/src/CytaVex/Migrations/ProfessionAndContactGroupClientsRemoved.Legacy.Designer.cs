using cytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace cytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(cytaVexDbContext))]
    [Migration("20241204084520_ProfessionAndContactGroupClientsRemoved")]
    public partial class ProfessionAndContactGroupClientsRemoved : Migration
    {
    }
}
