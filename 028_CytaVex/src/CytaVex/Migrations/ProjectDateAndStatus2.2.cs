using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations
{
    [DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Migration("20241212115204_ProjectDateAndStatus2")]
    public partial class ProjectDateAndStatus2 : Migration
    {
        /// <summary>
        /// EF Core instantiates migrations by reflection, so this constructor must stay public and
        /// parameterless.
        /// </summary>
        public ProjectDateAndStatus2()
        {
        }
    }
}
