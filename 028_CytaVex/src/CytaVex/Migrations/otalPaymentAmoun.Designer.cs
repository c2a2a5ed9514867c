#pragma warning disable 219, 612, 618
#nullable disable

namespace CytaVex.Migrations
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(global::CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [global::Microsoft.EntityFrameworkCore.Migrations.Migration("20250210225030_otalPaymentAmoun")]
    public partial class otalPaymentAmoun : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
