using CytaVex.EntityFrameworkCore;
using E = CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(E::PlatformDbContext))]
    [Migration("20241204160654_AddClientsRelationshipInGroups")]
    /// <inheritdoc />
    public partial class AddClientsRelationshipInGroups : Migration
    {
    }
}
