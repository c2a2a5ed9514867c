/*
 * Declares an EF Core migration tied to PlatformDbContext through its DbContext and Migration
 * attributes, and turns off the CA1814 analyzer warning for this file.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CytaVex.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;
    using CytaVex.EntityFrameworkCore;
    
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260807225426_RemoveMessageTemplates")]
    public partial class RemoveMessageTemplates : Migration
    {
        /// <summary>
        /// An empty, public, parameterless constructor that sets no state.
        /// </summary>
        public RemoveMessageTemplates()
        {
        }
    }
}
