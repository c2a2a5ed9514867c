#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CytaVex.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    [DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Migration("20260811144401_AdHocSupplierDues")]
    public partial class AdHocSupplierDues : Migration
    {
    }
}
