#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20260811202018_AddQuotes")]
    public partial class AddQuotes : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
