using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Migration("20260816160643_TaskSupplierAndOrderLink")]
    public partial class TaskSupplierAndOrderLink : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
