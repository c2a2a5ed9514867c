/*
 * Declares an explicit, empty, parameterless public constructor for a partial Entity Framework
 * Core migration class.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations;

public partial class FixParkingAndScheduleParkingTables : Migration
{
    /// <summary>
    /// The body is empty, so the only work is the implicit call to the base Migration constructor.
    /// </summary>
    public FixParkingAndScheduleParkingTables()
    {
    }
}
