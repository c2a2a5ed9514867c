using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Crm;

/// <summary>
/// A saved client filter, shown as a tab of the client list. Presets delivered with the product
/// carry their PresetKey.
/// </summary>
[Table("ClientSegments", Schema = "crm")]
public class ClientSegment : CompanyEntityBase<Guid>
{
    public string Name { get; set; } = string.Empty;

    /// <summary>The filter, serialised as JSON.</summary>
    public string FilterJson { get; set; } = string.Empty;
    public string PresetKey { get; set; }
    public int Order { get; set; }
}
