namespace CytaVex.Migrations
{
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20250122153657_Schedules")]
    public partial class Schedules : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <summary>
        /// EF Core creates migrations through a public parameterless constructor, so keep this one
        /// public.
        /// </summary>
        public Schedules()
        {
        }
    }
}
