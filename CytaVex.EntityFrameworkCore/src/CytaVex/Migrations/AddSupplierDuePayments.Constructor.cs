/*
 * Gives the migration class an empty public parameterless constructor that adds no setup.
 */
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable
namespace CytaVex.Migrations {
    public partial class AddSupplierDuePayments : Migration {
        public AddSupplierDuePayments() {
        }
    }
}
