/*
 * Turns a flat list of units into a grid for display. Columns are the distinct blocs, sorted by
 * name ignoring case. Rows are the distinct floors, highest numeric level first. Each cell holds
 * the units at that bloc and floor, sorted by name. Status counts are taken once for the whole
 * project and once per bloc. FloorLevel is only the sort key for rows, and the DTO classes below
 * are the shape that Build returns.
 */
namespace CytaVex.Projects;

/// <summary>
/// Lays a project's flats out as a building plan: one row per floor (top floor first), one cell
/// per bloc, with the counts of available, booked and sold flats per bloc and overall.
/// </summary>
public static class StackingPlan
{
    /// <summary>One flat as the plan needs it.</summary>
    public sealed record Unit(Guid Id, string Bloc, string Floor, string Name, Status Status, string ClientName, double Size);

    public static StackingPlanDto Build(Guid projectId, string projectName, IReadOnlyList<Unit> units)
    {
        // Distinct uses the default, case-sensitive string equality, so "A" and "a" become two
        // separate columns; only the sort order ignores case.
        var blocNames = units.Select(u => u.Bloc).Distinct().OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase).ToList();
        // Floors sort by the number in their name, descending, and floors with the same number
        // sort by name, descending. For example, "Étage 10", "RDC" and "Étage 2" come out as
        // "Étage 10", "Étage 2", then "RDC", because "RDC" has no digits and gets level 0.
        var floorNames = units.Select(u => u.Floor).Distinct()
            .OrderByDescending(FloorLevel).ThenByDescending(n => n, StringComparer.CurrentCultureIgnoreCase).ToList();

        // Every row gets one cell for every bloc, even when that cell has no units, so every row
        // has as many cells as the Blocs list and in the same order. The units list is scanned
        // again for every cell and every bloc count.
        return new StackingPlanDto
        {
            ProjectId = projectId,
            ProjectName = projectName,
            Total = units.Count,
            Available = units.Count(u => u.Status == Status.Available),
            Booked = units.Count(u => u.Status == Status.Booked),
            Sold = units.Count(u => u.Status == Status.Sold),
            Blocs = blocNames.Select(bloc => new StackingPlanBlocDto
            {
                Name = bloc,
                Available = units.Count(u => u.Bloc == bloc && u.Status == Status.Available),
                Booked = units.Count(u => u.Bloc == bloc && u.Status == Status.Booked),
                Sold = units.Count(u => u.Bloc == bloc && u.Status == Status.Sold),
            }).ToList(),
            Rows = floorNames.Select(floor => new StackingPlanRowDto
            {
                Floor = floor,
                Cells = blocNames.Select(bloc => new StackingPlanCellDto
                {
                    Bloc = bloc,
                    Units = units.Where(u => u.Bloc == bloc && u.Floor == floor)
                        .OrderBy(u => u.Name, StringComparer.CurrentCultureIgnoreCase)
                        .Select(u => new StackingPlanUnitDto
                        {
                            Id = u.Id, Name = u.Name, Status = u.Status, ClientName = u.ClientName, Size = u.Size
                        }).ToList()
                }).ToList()
            }).ToList()
        };
    }

    /// <summary>The number in a floor name ("3", "Étage 3"), so floors sort by level; 0 when none.</summary>
    private static int FloorLevel(string floor)
    {
        // Skips to the first digit and keeps that run of digits only. For example, "Étage 12B"
        // gives "12", so level 12, and "B2-3" gives "2". A null or digit-free name gives an empty
        // string, which TryParse rejects, so the level is 0. A digit run too long for an int also
        // gives 0.
        var digits = new string((floor ?? string.Empty).SkipWhile(c => !char.IsDigit(c)).TakeWhile(char.IsDigit).ToArray());
        return int.TryParse(digits, out var level) ? level : 0;
    }
}

/// <summary>
/// Total counts every unit whatever its status, while Available, Booked and Sold count only their
/// own status, so the three together can be less than Total.
/// </summary>
public sealed class StackingPlanDto
{
    public Guid ProjectId { get; set; }
    public string ProjectName { get; set; } = string.Empty;
    public int Total { get; set; }
    public int Available { get; set; }
    public int Booked { get; set; }
    public int Sold { get; set; }
    public List<StackingPlanBlocDto> Blocs { get; set; } = new();
    public List<StackingPlanRowDto> Rows { get; set; } = new();
}

/// <summary>
/// Cells follow the bloc order of the plan's Blocs list, which lets a row line up under the bloc
/// headers by position.
/// </summary>
public sealed class StackingPlanRowDto
{
    public string Floor { get; set; } = string.Empty;
    public List<StackingPlanCellDto> Cells { get; set; } = new();
}

/// <summary>
/// Units in a cell are sorted by name ignoring case, and the list is empty when no unit sits at
/// that bloc and floor.
/// </summary>
public sealed class StackingPlanCellDto
{
    public string Bloc { get; set; } = string.Empty;
    public List<StackingPlanUnitDto> Units { get; set; } = new();
}

public sealed class StackingPlanUnitDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public Status Status { get; set; }
    public string ClientName { get; set; } = string.Empty;
    public double Size { get; set; }
}
