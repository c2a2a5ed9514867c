namespace cytaVex.Migrations
{
    using cytaVex.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    [DbContext(typeof(cytaVexDbContext))]
    [Migration("20241212115204_ProjectDateAndStatus2")]
    public partial class ProjectDateAndStatus2 : Migration
    {
    }
}
