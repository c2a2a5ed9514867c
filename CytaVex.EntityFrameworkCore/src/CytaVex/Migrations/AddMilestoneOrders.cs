/*
 * Defines an Entity Framework Core migration as a partial class.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class AddMilestoneOrders : Migration {
        /// <summary>
        /// Empty parameterless constructor; it sets no state.
        /// </summary>
        public AddMilestoneOrders() {
        }
    }
}
