using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations;

[DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
[Migration("20260811094733_AddInvoiceReconciliation")]
public partial class AddInvoiceReconciliation : Migration
{
}
