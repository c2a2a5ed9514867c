using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using cytaVex.EntityFrameworkCore;

#nullable disable

namespace cytaVex.Migrations
{
    [DbContext(typeof(cytaVexDbContext))]
    [Migration("20241204160654_AddClientsRelationshipInGroups")]
    public partial class AddClientsRelationshipInGroups : Migration
    {
        
    }
}
