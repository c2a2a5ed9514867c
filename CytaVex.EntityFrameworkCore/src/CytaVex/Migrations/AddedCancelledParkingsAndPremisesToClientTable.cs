/*
 * Schema migration whose Up creates two link tables, recording which parkings and which premises
 * count as cancelled for each client. Each table stores only a pair of foreign keys: one points to
 * the client and the other to a parking or a premises. The pair forms the table's primary key.
 * Because the keys reference tables in the clients and projects schemas, Client, Parkings and
 * Premises must exist before this runs.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations
{
    [DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Migration("20250421065755_AddedCancelledParkingsAndPremisesToClientTable")]
    public partial class AddedCancelledParkingsAndPremisesToClientTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // With no payload columns and a key over both columns, a given client and parking pair
            // can be stored at most once.
            migrationBuilder.CreateTable(
                name: "CancelledClientParkings",
                columns: table => new
                {
                    CancelledParkingsId = table.Column<int>(type: "int", nullable: false),
                    Client1Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // Key order puts the parking id first. Adding the same parking to the same
                    // client's cancelled set twice fails with a primary key violation.
                    table.PrimaryKey("PK_CancelledClientParkings", x => new { x.CancelledParkingsId, x.Client1Id });
                    // Deleting a client also deletes its cancelled-parking rows, so the delete is
                    // not blocked by them.
                    table.ForeignKey(
                        name: "FK_CancelledClientParkings_Client_Client1Id",
                        column: x => x.Client1Id,
                        principalTable: "Client",
                        principalColumn: "Id",
                        principalSchema: "clients",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade on this side too. Deleting a parking removes it from every client's
                    // cancelled list.
                    table.ForeignKey(
                        name: "FK_CancelledClientParkings_Parkings_CancelledParkingsId",
                        column: x => x.CancelledParkingsId,
                        principalTable: "Parkings",
                        principalColumn: "Id",
                        principalSchema: "projects",
                        onDelete: ReferentialAction.Cascade);
                });

            // Same shape and key rules as the parkings table, applied to premises.
            migrationBuilder.CreateTable(
                name: "CancelledClientPremises",
                columns: table => new
                {
                    CancelledPremisesId = table.Column<int>(type: "int", nullable: false),
                    Client1Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CancelledClientPremises", x => new { x.CancelledPremisesId, x.Client1Id });
                    // Deleting either a client or a premises cascades here, so no orphaned link
                    // row can remain.
                    table.ForeignKey(
                        name: "FK_CancelledClientPremises_Client_Client1Id",
                        column: x => x.Client1Id,
                        principalTable: "Client",
                        principalColumn: "Id",
                        principalSchema: "clients",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_CancelledClientPremises_Premises_CancelledPremisesId",
                        column: x => x.CancelledPremisesId,
                        principalTable: "Premises",
                        principalColumn: "Id",
                        principalSchema: "projects",
                        onDelete: ReferentialAction.Cascade);
                });
        }
    }
}
