/*
 * Declares an empty public parameterless constructor for the ChequeDeposits Entity Framework Core
 * migration.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    public partial class ChequeDeposits : Migration
    {
        public ChequeDeposits()
        {
        }
    }
}
