#pragma warning disable CA1861
#pragma warning disable MA0048
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations
{
    public partial class ReserveIntervention : Migration
    {
    }
}
