using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    public partial class JournalChangeKind : Migration
    {
    }
}
