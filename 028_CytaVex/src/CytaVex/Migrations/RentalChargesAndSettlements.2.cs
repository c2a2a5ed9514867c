using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;


#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class RentalChargesAndSettlements : Migration
    {
    }
}
