using Microsoft.EntityFrameworkCore.Migrations;



namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class HrExpenses : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
