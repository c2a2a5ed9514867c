/*
 * Names a supplier category, linked many-to-many with suppliers and one-to-many with supplier
 * project entries through their CategoryId.
 */
using CytaVex.Clients;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;
using CytaVex.Domain;

namespace CytaVex.Suppliers;

[Table("Categories", Schema = "suppliers")]
public class Category : CompanyEntityBase<Guid>
{
    public string Name { get; set; }

    public ICollection<Supplier> Suppliers { get; set; }
    public ICollection<SupplierProject> SupplierProjects { get; set; }
}
