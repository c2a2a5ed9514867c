using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Clients;
using CytaVex.Suppliers;

namespace CytaVex.Crm;

/// <summary>Many-to-many between a Client and a Tag — a pure link row with no
/// soft-delete.</summary>
[Table("ClientTags", Schema = "crm")]
public class ClientTag
{
    /// <summary>
    /// The pair of ClientId and TagId identifies the row; there is no id column of its own.
    /// </summary>
    public Guid ClientId { get; set; }
    public virtual Client? Client { get; set; }

    public Guid TagId { get; set; }
}

/// <summary>See <see cref="ClientTag"/>.</summary>
[Table("SupplierTags", Schema = "crm")]
public class SupplierTag
{
    /// <summary>
    /// Same link shape as ClientTag, for suppliers.
    /// </summary>
    public Guid SupplierId { get; set; }
    public virtual Supplier? Supplier { get; set; }

    public Guid TagId { get; set; }
}
