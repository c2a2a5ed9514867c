#nullable disable

using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations;

[DbContext(typeof(PlatformDbContext))]
[Migration("20260912092301_DropClientPaymentFossil")]
public partial class DropClientPaymentFossil : Migration
{
}
