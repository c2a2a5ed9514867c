/*
 * Gives the norequired migration class an empty public parameterless constructor.
 */
namespace cytaVex.Migrations
{
    using Microsoft.EntityFrameworkCore.Migrations;

    public partial class norequired : Migration
    {
        public norequired()
        {
        }
    }
}
