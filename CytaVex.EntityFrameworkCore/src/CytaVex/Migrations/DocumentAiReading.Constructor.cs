/*
 * Gives the partial EF Core migration class a public parameterless constructor.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class DocumentAiReading : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <summary>
        /// Only the base Migration constructor runs; this body sets up nothing.
        /// </summary>
        public DocumentAiReading()
        {
        }
    }
}
