/*
 * Carries the input for creating a supplier. AutoMapTo lets the create path map it onto a
 * Supplier, and Required makes validation reject a request that has no first or last name.
 */
using Abp.AutoMapper;
using System.ComponentModel.DataAnnotations;

namespace cytaVex.Suppliers.Dtos
{
    [AutoMapTo(typeof(Supplier))]
    public class CreateSupplierDto
    {
        [Required]
        public string FirstName { get; set; }

        [Required]
        public string LastName { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }
        public string CompanyName { get; set; }
        public string TypeOfWork { get; set; }
        public string CompanyAddress { get; set; }
        public double Payment { get; set; }
    }
}
