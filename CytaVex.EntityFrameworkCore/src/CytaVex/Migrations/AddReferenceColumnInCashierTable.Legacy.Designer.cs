using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.SqlServer;
using cytaVex.EntityFrameworkCore;

#nullable disable

namespace cytaVex.Migrations
{
    [DbContext(typeof(cytaVexDbContext))]
    [Migration("20250204115318_AddReferenceColumnInCashierTable")]
    /// <inheritdoc />
    public partial class AddReferenceColumnInCashierTable : Migration
    {
    }
}
