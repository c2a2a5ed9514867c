using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.SqlServer.Metadata.Internal;

#nullable disable

namespace CytaVex.Migrations
{
    public partial class ConstructionCarrier : Migration
    {
    }
}
