using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [global::Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(PlatformDbContext))]
    [global::Microsoft.EntityFrameworkCore.Migrations.Migration("20260808235711_DeclareDecimalPrecision")]
    public partial class DeclareDecimalPrecision : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
