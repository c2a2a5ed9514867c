/*
 * Holds a construction site's id, a name that defaults to an empty string rather than null,
 * optional notes and a linked flag.
 */
#region Usings

using CytaVex.Carriers;
#endregion

namespace CytaVex.Chantier;

public sealed class ConstructionSiteDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Notes { get; set; }
    public bool IsLinked { get; set; }
}
