/*
 * Declares an empty public parameterless constructor for the ProjectDateAndStatus2 migration
 * partial class.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations
{
    public partial class ProjectDateAndStatus2 : Migration
    {
        public ProjectDateAndStatus2()
        {
        }
    }
}
