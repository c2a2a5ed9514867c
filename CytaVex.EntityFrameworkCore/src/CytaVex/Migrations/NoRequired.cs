/*
 * Declares NoRequired as a partial Entity Framework Core migration, with nullable reference
 * annotations turned off.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    public partial class NoRequired : Migration
    {
        /// <summary>
        /// Takes no arguments and adds nothing beyond the implicit Migration base constructor.
        /// </summary>
        public NoRequired()
        {
        }
    }
}
