using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250711073708_BasicsOfAgendaColumnsAndRelationshipsAdded")]
    public partial class BasicsOfAgendaColumnsAndRelationshipsAdded : Migration
    {
    }
}
