using cytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace cytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(cytaVexDbContext))]
    [Migration("20241224175918_ClientsRelations")]
    public partial class ClientsRelations : Migration
    {
    }
}
