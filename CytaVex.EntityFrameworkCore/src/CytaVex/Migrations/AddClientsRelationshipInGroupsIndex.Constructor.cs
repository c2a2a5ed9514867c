/*
 * Gives this partial EF Core migration class an empty public parameterless constructor.
 */
namespace CytaVex.Migrations
{
    public partial class AddClientsRelationshipInGroupsIndex : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        public AddClientsRelationshipInGroupsIndex()
        {
        }
    }
}
