using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.SqlServer.Infrastructure;
using Microsoft.EntityFrameworkCore.SqlServer.Metadata.Internal;

#nullable disable

namespace CytaVex.Migrations
{
    partial class GenericProjects
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "GenericProjects",
                schema: "projects");
        }
    }
}
