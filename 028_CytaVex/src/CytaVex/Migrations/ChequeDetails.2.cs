using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.Modules.Cashier.Data;

#nullable disable

namespace CytaVex.Migrations;

[DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
[Migration("20260912153801_ChequeDetails")]
public partial class ChequeDetails : Migration { }
