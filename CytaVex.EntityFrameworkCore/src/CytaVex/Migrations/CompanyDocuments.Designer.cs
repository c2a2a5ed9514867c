namespace CytaVex.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;
    using CytaVex.EntityFrameworkCore;

    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260920120221_CompanyDocuments")]
    public partial class CompanyDocuments : Migration
    {
    }
}
