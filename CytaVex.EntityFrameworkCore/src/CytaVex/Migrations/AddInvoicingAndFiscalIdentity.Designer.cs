using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using CytaVex.EntityFrameworkCore;

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260808083215_AddInvoicingAndFiscalIdentity")]
    public partial class AddInvoicingAndFiscalIdentity : Migration
    {
    }
}
