
/*
 * Mutable holder of a named bloc's available, booked and sold counts.
 */
namespace CytaVex.Projects;

public sealed class StackingPlanBlocDto
{
    public string Name { get; set; } = string.Empty;
    public int Available { get; set; }
    public int Booked { get; set; }
    public int Sold { get; set; }

    /// <summary>
    /// Summed on every read, so it follows later count changes.
    /// </summary>
    public int Total => Available + Booked + Sold;
}
