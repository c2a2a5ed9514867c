#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations
{
    public partial class AddClientMatchingPreferences : Migration
    {
    }
}
