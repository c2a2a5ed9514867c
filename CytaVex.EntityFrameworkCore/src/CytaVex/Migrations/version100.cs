/*
 * Adds two many-to-many link tables, each holding only two int foreign keys that together form its
 * primary key. ClientTag in the clients schema ties Client rows to Tag rows, and ApartmentModes in
 * the projects schema ties Apartments to Modes. The tables they reference must already exist when
 * Up runs, or creating the foreign keys fails.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class version100 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "ClientTag",
                schema: "clients",
                columns: table => new
                {
                    GroupId = table.Column<int>(type: "int", nullable: false),
                    TagsId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key lets each client and tag pair appear once, so linking
                    // client 3 to tag 7 a second time is rejected.
                    table.PrimaryKey("PK_ClientTag", x => new { x.GroupId, x.TagsId });
                    // The column named GroupId points at Client.Id, and deleting a client also
                    // deletes its link rows.
                    table.ForeignKey(
                        name: "FK_ClientTag_Client_GroupId",
                        column: x => x.GroupId,
                        principalSchema: "clients",
                        principalTable: "Client",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a tag removes every link row that uses it, and the clients
                    // themselves stay.
                    table.ForeignKey(
                        name: "FK_ClientTag_Tag_TagsId",
                        column: x => x.TagsId,
                        principalSchema: "clients",
                        principalTable: "Tag",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "ApartmentModes",
                schema: "projects",
                columns: table => new
                {
                    ApartmentId = table.Column<int>(type: "int", nullable: false),
                    ModeId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // Each apartment and mode pair can be stored only once.
                    table.PrimaryKey("PK_ApartmentModes", x => new { x.ApartmentId, x.ModeId });
                    // With NoAction on both keys, the database refuses to delete an apartment or a
                    // mode while a link row still refers to it, so link rows must be removed
                    // first.
                    table.ForeignKey(
                        name: "FK_ApartmentModes_Apartments_ApartmentId",
                        column: x => x.ApartmentId,
                        principalSchema: "projects",
                        principalTable: "Apartments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.NoAction);
                    table.ForeignKey(
                        name: "FK_ApartmentModes_Modes_ModeId",
                        column: x => x.ModeId,
                        principalSchema: "projects",
                        principalTable: "Modes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.NoAction);
                });
        }
    }
}
