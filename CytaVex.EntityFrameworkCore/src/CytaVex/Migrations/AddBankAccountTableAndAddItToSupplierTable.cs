using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.SqlServer.Metadata;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class AddBankAccountTableAndAddItToSupplierTable : Migration
    {
    }
}
