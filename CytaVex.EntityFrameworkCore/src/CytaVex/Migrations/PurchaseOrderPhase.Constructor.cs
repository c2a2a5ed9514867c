/*
 * Gives the PurchaseOrderPhase migration an explicit public parameterless constructor whose body
 * is empty, so only base Migration construction runs.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class PurchaseOrderPhase : Migration
    {
        public PurchaseOrderPhase()
        {
        }
    }
}
